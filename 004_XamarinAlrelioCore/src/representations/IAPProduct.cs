/*
 * Json.NET shape of a product, mapping camelCase JSON keys onto its public fields. The price is a
 * long and the credits sit in a nested object.
 */
using Newtonsoft.Json;

namespace XamarinAlrelioCore.representations
{
    public class IAPProduct
    {
        [JsonProperty(PropertyName = "productId")]
        public string ProductId;

        [JsonProperty(PropertyName = "name")]
        public string Name;

        [JsonProperty(PropertyName = "description")]
        public string Description;

        [JsonProperty(PropertyName = "price")]
        public long Price;

        [JsonProperty(PropertyName = "available")]
        public bool Available;

        [JsonProperty(PropertyName = "credits")]
        public CreditsGiven Credits;

        public class CreditsGiven
        {
            /// <summary>
            /// These are nullable, so a missing credit kind stays null instead of reading as 0.
            /// </summary>
            [JsonProperty(PropertyName = "alrelio")]
            public long? AlreLio;

            [JsonProperty(PropertyName = "timestamp")]
            public long? Timestamp;
        }
    }
}
