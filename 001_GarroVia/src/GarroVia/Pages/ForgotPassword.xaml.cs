/*
 * Password-reset page whose button handler checks the email and phone fields, asks the shared
 * session service to send a reset, and on success shows a confirmation and pops back. A tap lock
 * wraps the handler so further taps are ignored while it runs; both the early return and the
 * normal end release it.
 */
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using GarroVia.Interfaces;
using GarroVia.Localization;
using GarroVia.Services;
using PhotoProof.Configs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPassword : ContentPage, ITapLock
    {
        public TapLockVars TapLockVars { get; set; }

        UserSessionService userSessionService = UserSessionService.Instance;

        public ForgotPassword()
        {
            InitializeComponent();

            BackgroundImage = "fond_ralrimex_background_square";
            // KeyboardFlags.None turns off auto-capitalisation, spell-check and suggestions, which
            // would otherwise alter a typed email.
            emailEntry.Keyboard = Keyboard.Create(KeyboardFlags.None);
        }

        async void Handle_Clicked(object sender, System.EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                Regex emailRegex = new Regex(Consts.EMAIL_REGEX);

                // Fails when both fields are empty, but the email is tested against the pattern as
                // well, with null read as an empty string, so a phone alone passes only if the
                // pattern accepts an empty string.
                if ((string.IsNullOrEmpty(emailEntry.Text) && string.IsNullOrEmpty(phoneEntry.Text)) || !emailRegex.IsMatch(emailEntry.Text ?? ""))
                {
                    await UserDialogs.Instance.AlertAsync(
                        Loc.ForgotPassword_Error_Message,
                        Loc.Common_Error,
                        Loc.Common_Ok);

                    this.ReleaseTapLock();
                    return;
                }

                // A false result leaves the user on the page with the lock released.
                if (await userSessionService.ForgotPassword(emailEntry.Text, phoneEntry.Text))
                {
                    await UserDialogs.Instance.AlertAsync(
                        Loc.ForgotPassword_Ok_Message,
                        Loc.ForgotPassword_Ok_Title,
                        Loc.Common_Ok);

                    await PageNavigationService.Instance.Pop();
                }

                this.ReleaseTapLock();
            }
        }
    }
}
