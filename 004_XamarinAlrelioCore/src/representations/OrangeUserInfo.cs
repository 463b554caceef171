/*
 * User profile record with a subject id, names, email and two phone fields, all held as strings.
 */
namespace XamarinAlrelioCore.representations
{
    public class OrangeUserInfo
    {
        public string sub { get; set; }
        public string name { get; set; }
        public string family_name { get; set; }
        public string given_name { get; set; }
        public string email { get; set; }
        public string subscriber_msisdn { get; set; }
        public string phone_number { get; set; }
    }
}
