/*
 * Login screen that marks QA or preprod hosts with a label, prefills saved credentials, and on
 * login trims and checks the email-format user name before calling the session service. Success
 * replaces the navigation root with the main menu. API error 106 routes to the forced password
 * change instead, and any other API error shows an alert. The register and forgot-password buttons
 * push their pages, each inside the same tap lock.
 */
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using GarroVia.Exceptions;
using GarroVia.Interfaces;
using GarroVia.Localization;
using GarroVia.Services;
using PhotoProof.Configs;
using PhotoProof.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage, ITapLock
    {
        public TapLockVars TapLockVars { get; set; }

        UserSessionService userSessionService = UserSessionService.Instance;

        public LoginPage()
        {
            InitializeComponent();

            BackgroundImage = "fond_ralrimex_background_square";

			// The two host checks are independent, so a host containing both markers shows both
			// labels.
			if(RestService.HOST.Contains(".qa."))
			{
				QALabel.IsVisible = true;
			}

			if (RestService.HOST.Contains(".preprod."))
			{
				PreprodLabel.IsVisible = true;
			}

            tbLogin.Keyboard = Keyboard.Create(KeyboardFlags.None);

            // Saved values are copied in only when non-empty, otherwise the fields keep their XAML
            // defaults.
            if (!string.IsNullOrEmpty(Settings.UserName))
            {
                tbLogin.Text = Settings.UserName;
            }

            if (!string.IsNullOrEmpty(Settings.Password))
            {
                tbPassword.Text = Settings.Password;
            }
        }

        async void btnLogin_Clicked(object sender, System.EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                // Trimming writes back to the entry, so the user sees the value that is validated
                // and sent; a null Text stays null and fails the next check.
                tbLogin.Text = tbLogin.Text?.Trim();

                Regex emailRegex = new Regex(Consts.EMAIL_REGEX);

                // The invalid-input alert reuses the forgot-password error text.
                if (string.IsNullOrEmpty(tbLogin.Text) || string.IsNullOrEmpty(tbPassword.Text) || !emailRegex.IsMatch(tbLogin.Text))
                {
                    await UserDialogs.Instance.AlertAsync(
                        Loc.ForgotPassword_Error_Message,
                        Loc.Common_Error,
                        Loc.Common_Ok);

                    this.ReleaseTapLock();
                    return;
                }

                bool logged = false;

                try
                {
                    // The user name is sent lowercased and the password exactly as typed.
                    logged = await userSessionService.Login(tbLogin.Text.ToLower(), tbPassword.Text);
                }
                catch (ApiException ex)
                {
                    // Only ApiException is caught; in either branch logged stays false, so the
                    // main-menu navigation below is skipped.
                    if (ex.ErrorCode == 106)
                    {
                        PageNavigationService.Instance.NavigateToForceChangePasswordAsRoot();
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(
                            Loc.Login_Cannot_Message,
                            Loc.Common_Error,
                            Loc.Common_Ok);
                    }
                }

                if (logged)
                {
                   PageNavigationService.Instance.NavigateToMainMenuAsRoot();
                }

                this.ReleaseTapLock();
            }
        }

        async void btnRegister_Clicked(object sender, System.EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                // The lock is released only after the push has been awaited.
                await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.Register);
                this.ReleaseTapLock();
            }
        }

        async void btnForgotPass_Clicked(object sender, System.EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.ForgotPassword);
                this.ReleaseTapLock();
            }
        }
    }
}
