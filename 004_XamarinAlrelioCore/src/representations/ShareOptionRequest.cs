/*
 * AbstractJson subtype with the same five share fields as ShareOption, plus an email string.
 */
using Newtonsoft.Json;

namespace XamarinAlrelioCore.representations
{
    public class ShareOptionRequest : AbstractJson
    {
        public string email { get; set; }
        public string secure { get; set; }
        public string publicKey { get; set; }
        public string method { get; set; }
        public string hashSecret { get; set; }
        public string machineID { get; set; }
    }
}
