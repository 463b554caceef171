/*
 * Parses a login reply and joins its token onto the returned user.
 */
using Newtonsoft.Json;

namespace GarroVia.Models.Http
{
	public class LoginResponse
	{
        [JsonProperty(PropertyName = "token")]
        public string Token{ get; set; }

        [JsonProperty(PropertyName = "user")]
        public User User {get; set;}

        public User GetUserWithToken()
        {
            // A null User makes the method return null; an empty token returns User with AuthToken
            // left as it was.
            if (this.User != null && !string.IsNullOrEmpty(Token))
            {
                this.User.AuthToken = new Authentication.Token { AuthToken = this.Token };
            }
            
            return User;
        }
        
    }
}
