/*
 * Holds a token together with profile, company, license and device fields, each opted in for
 * Json.NET with [JsonProperty] under its own name.
 */
using Newtonsoft.Json;

namespace XamarinAlrelioCore.models
{
    public class Credentials
    {
        [JsonProperty]
        public string token { get; set; }

        [JsonProperty]
        public string profileIdx { get; set; }

        [JsonProperty]
        public string firstName { get; set; }

        [JsonProperty]
        public string lastName { get; set; }

        [JsonProperty]
        public string email { get; set; }

        [JsonProperty]
        public string companyCode { get; set; }

        [JsonProperty]
        public string licenseIdx { get; set; }

        [JsonProperty]
        public string uuid { get; set; }

        [JsonProperty]
        public string device { get; set; }

        [JsonProperty]
        public string idiom { get; set; }

        /// <summary>
        /// lastAccess is the only field that is not a string; it is kept as a long.
        /// </summary>
        [JsonProperty]
        public long lastAccess { get; set; }
    }
}
