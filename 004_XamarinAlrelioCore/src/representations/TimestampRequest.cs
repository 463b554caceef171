/*
 * AbstractJson request pairing a topicIdx with a btcId, both set by its only constructor.
 */
namespace XamarinAlrelioCore.representations
{
    public class TimestampRequest : AbstractJson
    {
        public string topicIdx;
        public string btcId;

        public TimestampRequest(string topicIdx, string btcId)
        {
            this.topicIdx = topicIdx;
            this.btcId    = btcId;
        }
    }
}
