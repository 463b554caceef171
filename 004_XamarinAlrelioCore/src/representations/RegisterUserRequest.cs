/*
 * AbstractJson registration payload with name, email, password, security level, language, app and
 * two flags.
 */
using Newtonsoft.Json;

namespace XamarinAlrelioCore.representations
{

    public class RegisterUserRequest : AbstractJson
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public int secureLvl { get; set; }
        public string lang { get; set; }
        public string app { get; set; }
        public bool noDefaultAvatar { get; set; }
        public bool subcribeNewsletter { get; set; }

        /// <summary>
        /// Every property except noDefaultAvatar is set here, so it stays false unless it is
        /// assigned afterwards; subscribe is stored in subcribeNewsletter.
        /// </summary>
        public RegisterUserRequest(string firstName, string lastName,
            string email, string password, int secureLvl,string lang, string app, bool subscribe)
        {
            this.firstName = firstName;
            this.lastName = lastName;
            this.email = email;
            this.password = password;
            this.secureLvl = secureLvl;
            this.lang = lang;
            this.app = app;
            this.subcribeNewsletter = subscribe;
        }
    }
}
