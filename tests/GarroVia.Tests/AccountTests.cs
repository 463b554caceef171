using System;
using System.Threading.Tasks;
using AndroidLauncher;
using AndroidStandIn;
using GarroVia.Exceptions;
using GarroVia.Models;
using GarroVia.Models.Authentication;
using GarroVia.Models.Http;
using GarroVia.Services;
using Xunit;

namespace GarroVia.Tests
{
    /// <summary>
    /// The account jobs against the server stand-in: register, forgot password and login from the
    /// login page; behind the login check (session set up as Login sets it) the side menu, my
    /// account, the forced password change and the credits; then RestService's error mapping.
    /// </summary>
    [Collection("Server")]
    public class AccountTests : IDisposable
    {
        private readonly ServerFixture server;

        public AccountTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>The permission grants go back to none given, as AndroidTests leaves them.</summary>
        public void Dispose()
        {
            new AndroidTests().Dispose();
        }

        private static string NewEmail()
        {
            return "acc" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        }

        private static string Screen()
        {
            // Pumps before reading, so that work posted with MainThread.Post, such as MainMenu's
            // navigation, has reached the screen.
            Phone.Pump();
            return Phone.Screen();
        }

        /// <summary>The app started with the session set up, on the main menu as LoginPage leaves it.</summary>
        private User MainMenu()
        {
            AndroidTests.StartApp(true);
            // Runs on the thread pool and blocks on Result there, so SignIn's continuations never
            // need the thread that is waiting.
            var user = Task.Run(() => Session.SignIn(server)).Result;
            // Only posted, not run: callers pump (Screen or Phone.Pump) before they read the menu.
            MainThread.Post(() => PageNavigationService.Instance.NavigateToMainMenuAsRoot());
            return user;
        }

        /// <summary>Taps, then lets the main thread run until the screen shows the text: the server's answer may take a while.</summary>
        private static void TapAndSee(string target, string text)
        {
            var screen = Phone.Do("tap " + target);
            // Up to 20 waits of 0.5 s, about 10 s in all; the loop stops as soon as the text
            // shows, and the Assert below fails with the last screen if it never does.
            for (int i = 0; i < 20 && !screen.Contains(text); i++)
                screen = Phone.Do("wait 0.5");
            Assert.Contains(text, screen);
        }

        private static ApiException Fails(Func<Task> call)
        {
            // Wait() wraps the failure in an AggregateException. Both Throws and IsType need those
            // exact types, so a success or any other exception type fails the test.
            return Assert.IsType<ApiException>(Assert.Throws<AggregateException>(() => Task.Run(call).Wait()).InnerException);
        }

        [Fact]
        public void RegisterNeedsTheTermsAndAValidEmail()
        {
            var email = NewEmail();
            AndroidTests.StartApp(true);
            Phone.Do("tap Créer un compte");
            Phone.Do("type emailLabel " + email);
            Phone.Do("type passwordLabel Radium88");
            Phone.Do("type confirmPasswordLabel Radium88");
            Phone.Do("type firstNameLabel Marie");
            Phone.Do("type lastNameLabel Curie");
            // All fields are filled and the passwords match, so this alert comes from the terms
            // switch being off.
            Assert.Contains("Veuillez accepter les conditions", Phone.Do("tap Créer le compte"));
            Phone.Do("tap OK");
            Phone.Do("tap CGVSwitch");
            // With the terms accepted, a malformed email now triggers the field check instead.
            Phone.Do("type emailLabel marie.example.com");
            Assert.Contains("Vérifiez les champs", Phone.Do("tap Créer le compte"));
            Phone.Do("tap OK");
            Phone.Do("type emailLabel " + email);
            // Only this submit reaches the server, so it waits for the answer instead of reading
            // the screen once.
            TapAndSee("Créer le compte", "Compte créé");
            Assert.Contains("== LoginPage", Phone.Do("tap OK"));

            var response = Task.Run(() => RestService.Instance.Login(new LoginRequest { Email = email, Password = "Radium88" })).Result;
            Assert.Equal("Curie", response.User.LastName);
            // No phone was typed on the form, yet the stored account comes back with a ten-zero
            // phone number.
            Assert.Equal("0000000000", response.User.PhoneNumber);
        }

        [Fact]
        public void ForgotPasswordKnowsOnlyRegisteredEmails()
        {
            var email = NewEmail();
            // Created directly through RestService, so the page below starts with an email the
            // server already knows.
            Task.Run(() => RestService.Instance.Register(new User { Email = email, Password = "Engine42", Name = "Ada", LastName = "Lovelace" })).Wait();
            AndroidTests.StartApp(true);
            Phone.Do("tap Mot de passe oublié");
            // Neither an empty form nor a phone number alone gets past the page's field check.
            Assert.Contains("Vérifiez les champs", Phone.Do("tap Envoyer"));
            Phone.Do("tap OK");
            Phone.Do("type phoneEntry 0600000000");
            Assert.Contains("Vérifiez les champs", Phone.Do("tap Envoyer"));
            Phone.Do("tap OK");
            // An address the server does not know gets the generic error alert, not the success
            // message.
            Phone.Do("type emailEntry nobody-" + email);
            TapAndSee("Envoyer", "Une erreur est survenue");
            Phone.Do("tap OK");
            Phone.Do("type emailEntry " + email);
            TapAndSee("Envoyer", "Un nouveau mot de passe vous a été envoyé");
            Assert.Contains("== LoginPage", Phone.Do("tap OK"));
        }

        [Fact]
        public void LoginEndsInTheExpiredAlert()
        {
            var email = NewEmail();
            Task.Run(() => RestService.Instance.Register(new User { Email = email, Password = "Engine42", Name = "Ada", LastName = "Lovelace" })).Wait();
            AndroidTests.StartApp(true);
            Phone.Do("type tbLogin " + email);
            Phone.Do("type tbPassword");
            // An empty password is refused by the field check before any login is tried.
            Assert.Contains("Vérifiez les champs", Phone.Do("tap Se connecter"));
            Phone.Do("tap OK");
            Phone.Do("type tbPassword Engine42");
            // Valid credentials end in the expired-application alert; closing it returns to the
            // login page, and no user is left in the session.
            Assert.Contains("Application expirée", Phone.Do("tap Se connecter"));
            Assert.Contains("== LoginPage", Phone.Do("tap OK"));
            Assert.Null(UserSessionService.Instance.User);
        }

        [Fact]
        public void SideMenuShowsTheUserOpensMyAccountAndLogsOut()
        {
            MainMenu();
            var screen = Screen();
            Assert.Contains("Jean Dupont", screen);
            // A new account has no transport credits; the credits test below relies on the same
            // starting text.
            Assert.Contains("Aucun crédit transport", screen);

            screen = Phone.Do("tap Mon compte");
            Assert.Contains("== MyAccountPage", screen);
            Assert.Contains("entry PhoneEntry = \"0600000000\"", screen);

            Assert.Contains("== LoginPage", Phone.Do("tap Déconnexion"));
            Assert.Null(UserSessionService.Instance.User);
        }

        [Fact]
        public void MyAccountSavesAddressAndPhoneAfterItsChecks()
        {
            MainMenu();
            // MyAccount is pushed straight over the main menu instead of being reached through a
            // side-menu tap.
            MainThread.Post(() => PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.MyAccount));
            Phone.Pump();
            Phone.Do("type AddressEntry 12 rue Cuvier");
            Phone.Do("type CPEntry Paris");
            // The postal code is checked first: "Paris" is rejected as a postal code while City
            // and Country are still empty, and only with 75005 does the missing-fields alert
            // appear.
            Assert.Contains("Le code postal n'est pas valide", Phone.Do("tap SaveCoordButton"));
            Phone.Do("tap OK");
            Phone.Do("type CPEntry 75005");
            Assert.Contains("Veuillez remplir tous les champs", Phone.Do("tap SaveCoordButton"));
            Phone.Do("tap OK");
            Phone.Do("type CityEntry Paris");
            Phone.Do("type CountryEntry France");
            Phone.Do("type PhoneEntry 0611223344");
            TapAndSee("SaveCoordButton", "Vos informations ont été mises à jour");
            Phone.Do("tap OK");

            var stored = Task.Run(() => RestService.Instance.GetCredits()).Result;
            // GetCredits returns the stored user, so this reads back from the server what the save
            // sent, compared as one tuple.
            Assert.Equal(("12 rue Cuvier", 75005, "Paris", "France", "0611223344"), (stored.Address, stored.PostalCode, stored.City, stored.Country, stored.PhoneNumber));
            // The session's own user is updated as well, with the postal code held as a number.
            Assert.Equal(75005, UserSessionService.Instance.User.PostalCode);
        }

        [Fact]
        public void ForceChangePasswordReplacesTheLockedPassword()
        {
            var user = MainMenu();
            // The server marks the account LOCKED, and a fresh login then reports that status
            // before the forced change.
            server.Post("/test/lock", "{\"email\": \"" + user.Email + "\"}").EnsureSuccessStatusCode();
            var locked = Task.Run(() => RestService.Instance.Login(new LoginRequest { Email = user.Email, Password = "Secret1" })).Result;
            Assert.Equal("LOCKED", locked.User.Status);

            MainThread.Post(() => PageNavigationService.Instance.NavigateToForceChangePasswordAsRoot());
            Phone.Pump();
            Phone.Do("type passwordEntry Nouveau2");
            // The confirmation differs (Nouveau2 against Nouveau3), so the page refuses before
            // saving.
            Phone.Do("type confirmPasswordEntry Nouveau3");
            Assert.Contains("Le mot de passe est vide ou les deux saisies diffèrent", Phone.Do("tap Enregistrer"));
            Phone.Do("tap OK");
            Phone.Do("type confirmPasswordEntry Nouveau2");
            TapAndSee("Enregistrer", "Votre mot de passe a été modifié");
            Assert.Contains("== LoginPage", Phone.Do("tap OK"));

            // After the change, the old password fails with BadUsernameOrPassword, and the new one
            // logs in with no status, so the lock was cleared.
            var old = Fails(() => RestService.Instance.Login(new LoginRequest { Email = user.Email, Password = "Secret1" }));
            Assert.Equal(ApiException.ErrorCodes.BadUsernameOrPassword, old.ErrorCode);
            var renewed = Task.Run(() => RestService.Instance.Login(new LoginRequest { Email = user.Email, Password = "Nouveau2" })).Result;
            Assert.Null(renewed.User.Status);
        }

        [Fact]
        public void CreditsAddedAtTheServerReachTheMenu()
        {
            var user = MainMenu();
            Assert.Contains("Aucun crédit transport", Screen());
            // Each round adds one expertiserTransport credit at the server, then GetCredits
            // refreshes the session. The menu goes from "Aucun crédit" to "1 crédit" to "2
            // crédits", which checks both that credits add up and that the plural is used.
            foreach (var expected in new[] { "1 crédit transport", "2 crédits transport" })
            {
                server.Post("/test/credits", "{\"email\": \"" + user.Email + "\", \"expertiserTransport\": 1}").EnsureSuccessStatusCode();
                Assert.True(Task.Run(() => UserSessionService.Instance.GetCredits()).Result);
                Assert.Contains(expected, Screen());
            }
        }

        [Fact]
        public void ErrorsMapByStatusWithTheServersCode()
        {
            var email = NewEmail();
            var rest = RestService.Instance;
            Task.Run(() => rest.Register(new User { Email = email, Password = "Engine42" })).Wait();

            // The first Register made the email taken, so registering it again maps to BadRequest
            // with the server's code 108.
            var taken = Fails(() => rest.Register(new User { Email = email, Password = "Other1" }));
            Assert.Equal((ApiException.ExceptionType.BadRequest, 108), (taken.Type, taken.ErrorCode));
            var wrong = Fails(() => rest.Login(new LoginRequest { Email = email, Password = "Nope" }));
            Assert.Equal((ApiException.ExceptionType.Forbidden, ApiException.ErrorCodes.BadUsernameOrPassword), (wrong.Type, wrong.ErrorCode));

            // Set directly on the shared RestService.Instance: a token the server does not accept
            // maps to Uncategorized with BadToken.
            rest.GarroViaToken = new Token { AuthToken = "not-a-token" };
            var badToken = Fails(() => rest.GetCredits());
            Assert.Equal((ApiException.ExceptionType.Uncategorized, ApiException.ErrorCodes.BadToken), (badToken.Type, badToken.ErrorCode));

            // With no token at all, the error is NoTokenProvided instead of BadToken.
            rest.GarroViaToken = null;
            var noToken = Fails(() => rest.UpdateLang(new User { Lang = "EN" }));
            Assert.Equal(ApiException.ErrorCodes.NoTokenProvided, noToken.ErrorCode);
        }

        [Fact]
        public void UnavailableServerIsUnavailableAtLoginOnly()
        {
            server.Post("/test/unavailable", "{\"on\": true}").EnsureSuccessStatusCode();
            // The 503 switch is server-wide, so finally turns it off even when an assertion fails;
            // otherwise every later test in the collection would get 503 from /api and /rest.
            try
            {
                var login = Fails(() => RestService.Instance.Login(new LoginRequest { Email = NewEmail(), Password = "Engine42" }));
                // The same 503 maps to Unavailable and ServerUnavailable for Login, but to
                // Uncategorized and UnregisteredRalrimexError for ForgotPassword below.
                Assert.Equal((ApiException.ExceptionType.Unavailable, ApiException.ErrorCodes.ServerUnavailable), (login.Type, login.ErrorCode));
                var forgot = Fails(() => RestService.Instance.ForgotPassword(new ForgotPasswordRequest { Email = NewEmail() }));
                Assert.Equal((ApiException.ExceptionType.Uncategorized, ApiException.ErrorCodes.UnregisteredRalrimexError), (forgot.Type, forgot.ErrorCode));
            }
            finally
            {
                server.Post("/test/unavailable", "{\"on\": false}").EnsureSuccessStatusCode();
            }
        }
    }
}
