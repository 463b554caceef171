using System;
using Realms;
using Newtonsoft.Json;

namespace GarroVia.Models
{
    /// <summary>
    /// A document the backend attaches to an objet, such as the appraisal report.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Document : RealmObject
    {
        /// <summary>
        /// DocumentType value.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string URL { get; set; }

        /// <summary>
        /// The https link the documents list opens.
        /// </summary>
        [JsonProperty(PropertyName = "fileName")]
        public string FileName { get; set; }

        [JsonProperty(PropertyName = "productionDate")]
        public DateTimeOffset ProductionDate { get; set; }

        /// <summary>
        /// DocumentInsuranceResponse value.
        /// </summary>
        [JsonProperty(PropertyName = "insuranceResponse")]
        public int InsuranceResponse { get; set; }

        /// <summary>
        /// In hundredths of Currency.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public int Value { get; set; }

        [JsonProperty(PropertyName = "currency")]
        public string Currency { get; set; }
    }
}
