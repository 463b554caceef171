using Newtonsoft.Json;

namespace XamarinAlrelioCore.representations
{
	public class AbstractJson
	{
		public string toJson()
		{
			return JsonConvert.SerializeObject(this);
		}
		public static AbstractJson fromJson(string json)
		{
            return JsonConvert.DeserializeObject<AbstractJson>(json);
		}
    }
}
