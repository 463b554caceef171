using Newtonsoft.Json;

namespace GarroVia.Models.Abstracts
{
    public class AbstractJson
    {

        /// <summary>
        /// This serializes the runtime type, so subclasses also write out their own JSON
        /// properties.
        /// </summary>
        public string toJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// This builds the asked subclass, so its fields in the JSON are kept.
        /// </summary>
        public static T fromJson<T>(string json) where T : AbstractJson
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

    }
}
