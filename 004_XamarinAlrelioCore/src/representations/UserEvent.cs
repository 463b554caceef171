/*
 * Json.NET event record whose type defaults to "STATS" and which carries alrelio and orangeUpload
 * counts as longs.
 */
using System;
using Newtonsoft.Json;

namespace XamarinAlrelioCore.representations
{
    public class UserEvent
    {
        [JsonProperty(PropertyName = "type")]
        public string Type = "STATS";

        [JsonProperty(PropertyName = "alrelio")]
        public long AlreLio;

        [JsonProperty(PropertyName = "orangeUpload")]
        public long OrangeUpload;
    }
}
