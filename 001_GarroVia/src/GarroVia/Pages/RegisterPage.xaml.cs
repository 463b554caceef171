/*
 * Registration form whose handler first requires the terms switch. It then checks that email,
 * password and both names are filled, that the password matches its confirmation, and that the
 * email fits the shared pattern. The fields go to the session service with null for a blank
 * partner code and a fixed string for a blank phone, and the page pops back on success. Each
 * rejection shows an alert and releases the tap lock before returning.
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
    public partial class RegisterPage : ContentPage, ITapLock
    {
        public TapLockVars TapLockVars { get; set; }

        public RegisterPage()
        {
            InitializeComponent();

            BackgroundImage = "fond_ralrimex_background_square";
            // No auto-capitalisation or suggestions on the email and phone fields.
            emailLabel.Keyboard = Keyboard.Create(KeyboardFlags.None);
            phoneLabel.Keyboard = Keyboard.Create(KeyboardFlags.None);
        }

        async void btnRegister_Clicked(object sender, System.EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                if (!CGVSwitch.IsToggled)
                {
                    await UserDialogs.Instance.AlertAsync(
                        Loc.Register_AgreeTerms_Message,
                        Loc.Register_AgreeTerms_Title,
                        Loc.Common_Ok);

                    this.ReleaseTapLock();
                    return;
                }

                Regex emailRegex = new Regex(Consts.EMAIL_REGEX);

                // The checks stop at the first failure, so Equals runs only on a non-empty
                // password; it is ordinal and case-sensitive, and a null confirmation counts as a
                // mismatch.
                if (string.IsNullOrEmpty(emailLabel.Text) ||
                    string.IsNullOrEmpty(passwordLabel.Text) ||
                    string.IsNullOrEmpty(firstNameLabel.Text) ||
                    string.IsNullOrEmpty(lastNameLabel.Text) ||
                    !passwordLabel.Text.Equals(confirmPasswordLabel.Text) || !emailRegex.IsMatch(emailLabel.Text))
                {
                    await UserDialogs.Instance.AlertAsync(
                        Loc.ForgotPassword_Error_Message,
                        Loc.Common_Error,
                        Loc.Common_Ok);

                    this.ReleaseTapLock();
                    return;
                }

                string partnerCode = null;

                if (!string.IsNullOrEmpty(partnerCodeLabel.Text))
                {
                    partnerCode = partnerCodeLabel.Text;
                }

				string phone;

				// A blank phone is sent as ten zeros rather than empty.
				if (string.IsNullOrEmpty(phoneLabel.Text))
				{
					phone = "0000000000";
				}
				else
				{
					phone = phoneLabel.Text;
				}

                if (await UserSessionService.Instance.Register(emailLabel.Text, passwordLabel.Text, firstNameLabel.Text, lastNameLabel.Text, phone, partnerCode))
                {
                   // On failure the form stays filled in.
                   await PageNavigationService.Instance.Pop();
                }

                this.ReleaseTapLock();
            }
        }

        void btnCGV_Clicked(object sender, System.EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                // Opens the localized terms link; the lock covers only this synchronous call.
                Device.OpenUri(new System.Uri(Loc.Menu_LinkTerms));
                this.ReleaseTapLock();
            }
        }
    }
}
