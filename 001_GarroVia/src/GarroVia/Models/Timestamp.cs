/*
 * Stores a timestamp record in Realm and in JSON, and copies it field by field into the
 * XamarinAlrelioCore TimestampResponse type. OptIn serialization means only members marked with
 * JsonProperty are read or written, which keeps the RealmObject base members out of the JSON.
 */
using Realms;
using Newtonsoft.Json;

namespace GarroVia.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Timestamp : RealmObject
    {
        [JsonProperty(PropertyName = "downloadUrl")]
		public string DownloadUrl { get; set;}

        /// <summary>
        /// A long holding the raw timestamp value; ToTimeStampResponse passes it through without
        /// conversion.
        /// </summary>
        [JsonProperty(PropertyName = "timestamp")]
        public long TimestampEpoch { get; set; }

        [JsonProperty(PropertyName = "topicIdx")]
		public string TopicIdx { get; set;}

        [JsonProperty(PropertyName = "transactionId")]
		public string TransactionId {get; set;}

        [JsonProperty(PropertyName = "tsaUrl")]
		public string TSAUrl { get; set; }

        [JsonProperty(PropertyName = "url")]
		public string Url { get; set;}

        public XamarinAlrelioCore.representations.TimestampResponse ToTimeStampResponse()
        {
			XamarinAlrelioCore.representations.TimestampResponse representation = 
				new XamarinAlrelioCore.representations.TimestampResponse {
                downloadUrl = DownloadUrl,
                topicIdx = TopicIdx,
                timestamp = TimestampEpoch,
                transactionId = TransactionId,
                url = Url,
				tsaUrl = TSAUrl
			};
			return representation;
        }
    }
}
