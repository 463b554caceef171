/*
 * Shows the signed-in user's name, contact details and insurance contracts from the session, and
 * lets the user edit and save their phone number and address. The constructor reads
 * UserSessionService.Instance.User and passes it to CommonInitialization, which fills the labels
 * and entries and adds one row per contract. SaveCoordClicked validates the entries, then sends
 * only the changed groups to the session service and reports one combined outcome. A tap lock from
 * TapLockExtensions wraps saving, and each early return inside the locked block releases the lock
 * first. GenerateDummyUser builds an in-memory user with four contracts spread over three
 * companies.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarroVia.Models;
using GarroVia.Services;
using GarroVia.Customs;
using GarroVia.Localization;
using static PhotoProof.Configs.Consts;
using Acr.UserDialogs;
using GarroVia.Interfaces;
using static GarroVia.Services.PageNavigationService;

namespace GarroVia.Pages.Support
{
    using static TapLockExtensions;
	public partial class MyAccountPage : ContentPage, ITapLock
    {
        /// <summary>
        /// Backing state that the TapLockExtensions helpers use through ITapLock to accept one tap
        /// at a time.
        /// </summary>
        public TapLockVars TapLockVars { get; set; }

        public MyAccountPage ()
		{
			InitializeComponent ();
            BackgroundImage = "fond_ralrimex_background_square";

            User userDummy = UserSessionService.Instance.User;     

            CommonInitialization(userDummy);
        }

        /// <summary>
        /// Copies user fields into the page's controls; called once from the constructor.
        /// </summary>
        public void CommonInitialization(User user)
        {
            LastNameLabel.Text = user.LastName;
            FirstNameLabel.Text = user.Name;

            PhoneEntry.Text = user.PhoneNumber;
            AddressEntry.Text = user.Address;
            // The null-conditional call yields null when PostalCode is null, so a missing code
            // leaves the entry blank.
            CPEntry.Text = user.PostalCode?.ToString();
            CityEntry.Text = user.City;
            CountryEntry.Text = user.Country;

            // Each contract becomes a horizontal row: a 100x50 logo, then a stack indented by 10
            // with the bold company name above the contract number. Rows are appended without
            // clearing InsuranceLayout, so a second call would duplicate them.
            foreach (var contract in user.InsuranceContracts)
            {
                StackLayout contractLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 5, 0, 5)
                };

                var logo = new Image { Source = contract.Company.Logo, HeightRequest = 50, WidthRequest = 100, VerticalOptions = LayoutOptions.Center };

                var name = new Label { Text = contract.Company.Name, FontAttributes = FontAttributes.Bold,TextColor = Color.White, VerticalOptions = LayoutOptions.Center };
                var contractNumber = new Label { Text = contract.ContractNumber, TextColor = Color.White, VerticalOptions = LayoutOptions.Center };
                var includedLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                includedLayout.Children.Add(name);
                includedLayout.Children.Add(contractNumber);

                contractLayout.Children.Add(logo);
                contractLayout.Children.Add(includedLayout);

                InsuranceLayout.Children.Add(contractLayout);
            }
        }

        public async void AddInsuranceClicked(object sender, EventArgs args)
        {
        }

        public async void SaveCoordClicked(object sender, EventArgs args)
        {
            // When the lock is already held, the whole tap is ignored.
            if (this.AcquireTapLock())
            {
                User user = UserSessionService.Instance.User;

                try
                {
                    // The result is discarded because this call only validates the text.
                    // Non-numeric, empty or null text throws here, so an empty postal code gets
                    // the ZIP-code message rather than the generic field message below.
                    int.Parse(CPEntry.Text);
                }
                catch(Exception e)
                {
                    await UserDialogs.Instance.AlertAsync(Loc.MyAccount_ZIPCode_Invalid, Loc.Common_Error, Loc.Common_Ok);
                    this.ReleaseTapLock();
                    return;
                }

                // The postal code is checked again here, but any value that reaches this point has
                // already parsed.
                if (
                        (String.IsNullOrEmpty(PhoneEntry.Text) ||
                        String.IsNullOrEmpty(AddressEntry.Text) ||
                        String.IsNullOrEmpty(CPEntry.Text) ||
                        String.IsNullOrEmpty(CityEntry.Text) ||
                        String.IsNullOrEmpty(CountryEntry.Text))
                    )
                {
                    await UserDialogs.Instance.AlertAsync(Loc.MyAccount_Field_Invalid, Loc.Common_Error, Loc.Common_Ok);
                    this.ReleaseTapLock();
                    return;
                }

                // Starts true and is AND-ed with each update's result, so one failed update gives
                // the failure alert. If nothing changed, no update runs and the success alert
                // still appears.
                bool success = true;

                if (!PhoneEntry.Text.Equals(user.PhoneNumber)) {
                    success &= await UserSessionService.Instance.UpdatePhone(PhoneEntry.Text);
                }

                // The four address fields travel together, so a change to any one of them resends
                // all four. The postal code is compared as text: "064100" against a stored 64100
                // ("64100") counts as a change, even though it parses to the same number.
                if (!AddressEntry.Text.Equals(user.Address) ||
                   !CPEntry.Text.Equals(user.PostalCode?.ToString()) ||
                   !CityEntry.Text.Equals(user.City) ||
                   !CountryEntry.Text.Equals(user.Country))
                {
                    success &= await UserSessionService.Instance.UpdateAddress(AddressEntry.Text, int.Parse(CPEntry.Text), CityEntry.Text, CountryEntry.Text);
                }

                if (success)
                    await UserDialogs.Instance.AlertAsync(Loc.MyAccount_Update_Ok_Message, Loc.MyAccount_Update_Ok_Title, Loc.Common_Ok);
                else
                    await UserDialogs.Instance.AlertAsync(Loc.MyAccount_Update_Ko_Message, Loc.Common_Error, Loc.Common_Ok);

                // Reached after both update calls, whatever their results.
                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Returns a user with fixed values. Its first two contracts share one company instance, so
        /// they show the same logo and name.
        /// </summary>
        public static User GenerateDummyUser()
        {

            InsuranceCompany allCompany = new InsuranceCompany
            {
                Name = "Allianz",
                Logo = "https://upload.wikimedia.org/wikipedia/commons/thumb/4/4b/Allianz.svg/320px-Allianz.svg.png",
                Website = "https://www.allianz.fr/"
            };

            InsuranceCompany genCompany = new InsuranceCompany
            {
                Name = "Generali",
                Logo = "http://www.adppc.fr/blog/wp-content/uploads/2014/04/logo-generali-2014.jpg",
                Website = "https://www.generali.fr/"
            };

            InsuranceCompany eurCompany = new InsuranceCompany
            {
                Name = "Eurofil",
                Logo = "http://www.argusdelassurance.com/mediatheque/9/8/1/000018189_5.jpg",
                Website = "https://www.eurofil.com/"
            };

            InsuranceContract allContract = new InsuranceContract
            {
                Company = allCompany,
                ContractNumber = "1234567890"
            };

            InsuranceContract allContract2 = new InsuranceContract
            {
                Company = allCompany,
                ContractNumber = "1234567891"
            };

            InsuranceContract genContract = new InsuranceContract
            {
                Company = eurCompany,
                ContractNumber = "1234567892"
            };

            InsuranceContract eurContract = new InsuranceContract
            {
                Company = genCompany,
                ContractNumber = "1234567893"
            };

            User user = new User()
            {
                Name = "Jean",
                LastName = "Bon",
                PhoneNumber = "+330123456789",
                Address = "6 rue des champignons",
                PostalCode = 64100,
                City = "Bayonne",
                Country = "France"
            };

            user.InsuranceContracts.Add(allContract);
            user.InsuranceContracts.Add(allContract2);
            user.InsuranceContracts.Add(genContract);
            user.InsuranceContracts.Add(eurContract);

            return user;
        }
    }
}
