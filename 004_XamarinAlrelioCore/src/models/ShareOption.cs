/*
 * Holds the same five share fields as ShareOptionRequest, as plain settable strings.
 */
namespace XamarinAlrelioCore.models
{
    public class ShareOption
    {
        public string secure { get; set; }
        public string method { get; set; }
        public string publicKey { get; set; }
        public string hashSecret { get; set; }
        public string machineID { get; set; }
    }
}
