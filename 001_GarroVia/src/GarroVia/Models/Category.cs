using Realms;
using Newtonsoft.Json;
using GarroVia.Localization;

namespace GarroVia.Models
{
    /// <summary>
    /// A room of a MEUBLES objet. Rooms are shared by Id, so an upsert updates the stored one.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Category : RealmObject
    {
        [PrimaryKey]
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Room name prefix in the app's language, for example "Pièce" in "Pièce 3".
        /// </summary>
        public static string PrefixPerLang
        {
            get { return Loc.Category_Prefix; }
        }
    }
}
