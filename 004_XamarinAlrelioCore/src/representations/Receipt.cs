/*
 * Json.NET record of a product id, signature, signed data and transaction id, each mapped to a
 * camelCase JSON key.
 */
using Newtonsoft.Json;

namespace XamarinAlrelioCore.representations
{
    public class Receipt
    {
        [JsonProperty(PropertyName = "productId")]
        public string ProductId;

        [JsonProperty(PropertyName = "signature")]
        public string Signature;

        [JsonProperty(PropertyName = "signedData")]
        public string SignedData;

        [JsonProperty(PropertyName = "transactionId")]
        public string TransactionId;
    }
}
