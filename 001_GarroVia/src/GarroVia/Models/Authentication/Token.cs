/*
 * Stores an auth token string as a Realm object, read from the JSON key authToken.
 */
using Newtonsoft.Json;
using Realms;

namespace GarroVia.Models.Authentication
{
    public class Token : RealmObject
    {
        [JsonProperty(PropertyName="authToken")]
        public string AuthToken { get; set;}
    }
}
