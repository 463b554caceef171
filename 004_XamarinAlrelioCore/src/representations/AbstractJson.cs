/*
 * Gives subclasses JSON round-tripping through Newtonsoft.Json: it serializes the runtime object
 * and deserializes into a chosen subclass.
 */
using Newtonsoft.Json;

namespace XamarinAlrelioCore.representations
{
	public class AbstractJson
	{
		public string toJson()
		{
			return JsonConvert.SerializeObject(this);
		}
		public static T fromJson<T>(string json) where T : AbstractJson
		{
            return JsonConvert.DeserializeObject<T>(json);
		}
    }
}
