using System.Collections.Generic;
using Realms;
using Newtonsoft.Json;

namespace GarroVia.Models
{
    /// <summary>
    /// An object photographed by the user. Only members marked JsonProperty go to and come from the
    /// backend; the photos are uploaded one by one, and IsMigrated and CategoryPrefix stay local.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Objet : RealmObject
    {
        // Realm has no support for enums, so these are int consts like DocumentType.
        public static class ObjetStatus
        {
            public const int STARTED = 0;
            public const int SECURED = 1;
            public const int APPRAISING = 2;
            public const int APPRAISED = 3;
        }

        public static class ObjetType
        {
            public const int CLASSIC = 0;
            public const int MEUBLES = 1;
            public const int TRANSPORT = 2;
        }

        public static class ObjetGoal
        {
            public const int SECURISER = 1;
            public const int APPRECIER = 3;
        }

        /// <summary>
        /// Server id; null until the backend has created the objet.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }

        [JsonProperty(PropertyName = "goal")]
        public int Goal { get; set; }

        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }

        /// <summary>
        /// In hundredths of Currency; -1 when there is no value yet.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public int? Value { get; set; }

        [JsonProperty(PropertyName = "currency")]
        public string Currency { get; set; }

        public IList<Photo> PhotosList { get; } = new List<Photo>();

        [JsonProperty(PropertyName = "documents")]
        public IList<Document> DocumentsList { get; } = new List<Document>();

        [JsonProperty(PropertyName = "categories")]
        public IList<Category> Categories { get; } = new List<Category>();

        public bool IsMigrated { get; set; }

        public string CategoryPrefix { get; set; }
    }
}
