/*
 * Reads an integer errorCode from an error response body; if the key is missing, the value stays
 * 0.
 */
using Newtonsoft.Json;

namespace GarroVia.Models.Http
{
    public class ErrorResponse
    {
        [JsonProperty(PropertyName = "errorCode")]
        public int ErrorCode { get; set; }
        
    }
}
