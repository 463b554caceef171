/*
 * Token record with access, id, refresh and alrelio tokens, plus type, scope, profile, email and
 * an expires_in value held as a long.
 */
namespace XamarinAlrelioCore.representations
{
    public class OrangeAccessToken
    {
        public string profile { get; set; }
        public string email { get; set; }
        public string access_token { get; set; }
        public long expires_in { get; set; }
        public string id_token { get; set; }
        public string token_type { get; set; }
        public string alrelio_token { get; set; }
        public string refresh_token { get; set; }
        public string scope { get; set; }
    }
}
