using System;
using System.Reflection;
using System.Threading.Tasks;
using GarroVia.Models;
using GarroVia.Models.Authentication;
using GarroVia.Models.Http;
using GarroVia.Services;

namespace GarroVia.Tests
{
    /// <summary>
    /// The session as UserSessionService.Login sets it after its expiry check (which stays in force
    /// for the app): RestService.Login, the token, the session's user, then the credits.
    /// </summary>
    internal static class Session
    {
        /// <summary>Registers a new account on the server stand-in (or takes the given one), gives it
        /// the credits (JSON members of /test/credits, e.g. "securiser: 1"), and signs it in.</summary>
        internal static async Task<User> SignIn(ServerFixture server, string credits = null, string email = null)
        {
            if (email == null)
                await RestService.Instance.Register(new User { Email = email = "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com", Password = "Secret1", Name = "Jean", LastName = "Dupont", PhoneNumber = "0600000000", Lang = "FR" });
            if (credits != null)
                server.Post("/test/credits", "{\"email\": \"" + email + "\", " + credits + "}").EnsureSuccessStatusCode();
            var response = await RestService.Instance.Login(new LoginRequest { Email = email, Password = "Secret1" });
            var token = new Token { AuthToken = response.Token };
            typeof(UserSessionService).GetField("CurrentUser", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(UserSessionService.Instance, response.User);
            PhotoProof.Helpers.Settings.UserName = email;
            PhotoProof.Helpers.Settings.Password = "Secret1";
            response.User.AuthToken = token;
            RestService.Instance.GarroViaToken = token;
            await UserSessionService.Instance.GetCredits();
            return response.User;
        }
    }
}
