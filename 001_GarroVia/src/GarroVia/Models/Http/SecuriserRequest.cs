/*
 * Pairs a request that lists item idxs with its response, which holds remaining credit counts for
 * each service and a list of Timestamp records.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GarroVia.Models.Http
{
    public class SecuriserRequest
    {
        [JsonProperty(PropertyName = "idxs")]
        public List<string> Idxs = new List<string>();

    }

    public class SecuriserResponse
    {
        [JsonProperty(PropertyName="securiser")]
        public int? Securiser;

        [JsonProperty(PropertyName = "expertiser")]
        public int? Expertiser;

        [JsonProperty(PropertyName="valoriser")]
        public int? Valoriser;

        [JsonProperty(PropertyName = "ajouterPiece")]
        public int? AjouterPiece;

        [JsonProperty(PropertyName="securiserTransport")]
        public int? SecuriserTransport;

        [JsonProperty(PropertyName = "expertiserTransport")]
        public int? ExpertiserTransport;

        /// <summary>
        /// Stays null when the key is absent from the JSON.
        /// </summary>
        [JsonProperty(PropertyName="timestamps")]
        public List<Timestamp> Timestamps;
    }
}
