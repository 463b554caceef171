/*
 * Forced password change page, reached from the login page's error-106 branch. The handler
 * requires a non-empty password that matches its confirmation and sends it through the shared
 * session service. On success it shows a confirmation and resets navigation to the login page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using GarroVia.Interfaces;
using GarroVia.Localization;
using PhotoProof.Configs;
using GarroVia.Services;

namespace GarroVia.Pages.UserMgmt
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForceChangePassword : ContentPage, ITapLock
    {
        public TapLockVars TapLockVars { get; set; }

        UserSessionService userSessionService = UserSessionService.Instance;

        public ForceChangePassword()
        {
            InitializeComponent();

            BackgroundImage = "fond_ralrimex_background_square";
        }

        async void Handle_Clicked(object sender, System.EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                // Equals is ordinal and case-sensitive, and a null confirmation is a mismatch.
                if (string.IsNullOrEmpty(passwordEntry.Text) || !passwordEntry.Text.Equals(confirmPasswordEntry.Text))
                {
                    await UserDialogs.Instance.AlertAsync(
                        Loc.ChangePassword_FieldInvalid,
                        Loc.Common_Error,
                        Loc.Common_Ok);

                    this.ReleaseTapLock();
                    return;
                }

                if (await userSessionService.ChangePassword(passwordEntry.Text))
                {
                    await UserDialogs.Instance.AlertAsync(
                        Loc.ChangePassword_Ok_Message,
                        Loc.ChangePassword_Ok_Title,
                        Loc.Common_Ok);

                    // Making login the root replaces the navigation stack, leaving no page to go
                    // back to.
                    PageNavigationService.Instance.NavigateToLoginAsRoot();
                }

                this.ReleaseTapLock();
            }
        }
    }
}
