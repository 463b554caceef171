/*
 * Holds a login email and password, written under the keys email and password by the inherited
 * toJson.
 */
using Newtonsoft.Json;
using GarroVia.Models.Abstracts;

namespace GarroVia.Models.Http
{
	public class LoginRequest : AbstractJson
    {
        

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password {get; set;}

    }
}
