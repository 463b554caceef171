/*
 * Login payload built by Authentication.authenticate; when secure is 1, the password field carries
 * a PBKDF2 hex digest, not plain text.
 */
using System;

namespace XamarinAlrelioCore.representations
{
    public class AuthenticationRequest : AbstractJson
    {
        public String email;
        public String password;
        public int secure;
        
        public AuthenticationRequest(String email, String pwd, int secure)
        {
            this.email = email;
            this.password = pwd;
            this.secure = secure;
        }
    
    }
}
