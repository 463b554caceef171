/*
 * Json.NET result holding a long status together with a product id and a transaction id.
 */
using Newtonsoft.Json;

namespace XamarinAlrelioCore.representations
{
    public class VerifyResponse
    {
        [JsonProperty(PropertyName = "status")]
        public long Status;

        [JsonProperty(PropertyName = "productId")]
        public string ProductId;

        [JsonProperty(PropertyName = "transactionId")]
        public string TransactionId;
    }
}
