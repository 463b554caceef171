/*
 * AbstractJson record of a topic's transaction id, a long timestamp and three URL strings.
 */
namespace XamarinAlrelioCore.representations
{
    public class TimestampResponse : AbstractJson
    {
        public string topicIdx;
        public string transactionId;
        public long timestamp;
        public string url;
        public string downloadUrl;
        public string tsaUrl;
    }
}
