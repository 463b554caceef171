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
        /// This always builds a base AbstractJson, so any subclass fields in the JSON are dropped.
        /// </summary>
        public static AbstractJson fromJson(string json)
        {
            return JsonConvert.DeserializeObject<AbstractJson>(json);
        }

    }
}
