/*
 * Runs the app's main menu: tiles for the service flows and the owned-objet list, help popups, a
 * per-currency value summary, and a set of buttons that call the REST service and report each
 * result in an alert. Each tile handler takes the page's tap lock first, so a second tap that
 * arrives while a navigation or popup is still being awaited is ignored. The tiles read the user's
 * remaining credits from the session and open either the creation flow or the matching buy page.
 * The value summary is rebuilt from the Realm store at construction and again whenever the objet
 * session service raises its change event.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Realms;
using System.Collections.Generic;
using System.Diagnostics;
using GarroVia.Services;
using GarroVia.Models;
using Rg.Plugins.Popup.Services;
using GarroVia.Models.Http;
using Newtonsoft.Json;
using GarroVia.Pages.Main.HelpPopup;
using GarroVia.Pages.Support;
using GarroVia.Exceptions;
using GarroVia.Models.Authentication;
using GarroVia.Pages.UserMgmt;
using PhotoProofLibrary;
using GarroVia.Interfaces;

namespace GarroVia.Pages.Main
{
	public partial class MainMenuPage : ContentPage, ITapLock
	{
		/// <summary>
		/// State used by AcquireTapLock and ReleaseTapLock to let only one guarded tap handler run
		/// at a time.
		/// </summary>
		public TapLockVars TapLockVars { get; set; }
		Token _token;
		/// <summary>
		/// Every assignment also updates HasTokenLabel, so the label shows whether a login token is
		/// currently held.
		/// </summary>
		Token Token { get { return _token; } set { _token = value; if (_token == null) { HasTokenLabel.Text = "HasToken: false"; } else { HasTokenLabel.Text = "HasToken: true"; } } }
		public MainMenuPage()
		{
			InitializeComponent();
			this.BackgroundImage = "fond_ralrimex_background_square";
			// One recognizer is shared by the label, image and layout of a tile, so a tap anywhere
			// on that tile reaches the same handler.
			var tapReco = new TapGestureRecognizer();
			tapReco.Tapped += (sender, e) => SecureTapped(sender,e);
			secureLabel.GestureRecognizers.Add(tapReco);
			secureImage.GestureRecognizers.Add(tapReco);
			secureLayout.GestureRecognizers.Add(tapReco);

			var tapReco2 = new TapGestureRecognizer();
			tapReco2.Tapped += (sender, e) => SecureTapped2(sender,e);
			secureLabel2.GestureRecognizers.Add(tapReco2);
			secureImage2.GestureRecognizers.Add(tapReco2);
			secureLayout2.GestureRecognizers.Add(tapReco2);

			var tapReco4 = new TapGestureRecognizer();
			tapReco4.Tapped += (sender, e) => MyObjetsTapped(sender, e);
			MyObjetsLayout.GestureRecognizers.Add(tapReco4);
			MyObjetsLabel.GestureRecognizers.Add(tapReco4);
			MyObjetsImage.GestureRecognizers.Add(tapReco4);

			// Both help images and both help layouts open the same SecuriserHelpPopup.
			var tapReco13 = new TapGestureRecognizer();
			tapReco13.Tapped += (sender, e) => SecuriserHelpR_Tapped(sender, e);

			helpSecureImage.GestureRecognizers.Add(tapReco13);
			helpSecureImage2.GestureRecognizers.Add(tapReco13);

			helpSecureLayout.GestureRecognizers.Add(tapReco13);
			helpSecureLayout2.GestureRecognizers.Add(tapReco13);


			// Computes the summary once at construction; the subscription below reruns it on every
			// later objet change.
			SetAmount();
			ObjetSessionService.Instance.ObjetChanged += Instance_ObjetChanged;
		}

		private async void ExpertiserHelpR_Tapped(object sender, EventArgs e)
		{
			// Proceeds only when the lock is free; the lock is released after the popup push has
			// been awaited.
			if (this.AcquireTapLock())
			{
				await PopupNavigation.PushAsync(new ExpertiserHelpPopup());
				this.ReleaseTapLock();
			}
		}

		private async void ValoriserHelpR_Tapped(object sender, EventArgs e)
		{
			if (this.AcquireTapLock())
			{
				await PopupNavigation.PushAsync(new ValoriserHelpPopup());
				this.ReleaseTapLock();
			}
		}

		private async void SecuriserHelpR_Tapped(object sender, EventArgs e)
		{
			if (this.AcquireTapLock())
			{
				await PopupNavigation.PushAsync(new SecuriserHelpPopup());
				this.ReleaseTapLock();
			}
		}

		/// <summary>
		/// Totals objet values per currency from the Realm store and formats one line per currency.
		/// Values are divided by 100 when formatted, so they are kept in hundredths. For example,
		/// two EUR objets worth 1500 and 250 give amounts["EUR"] = 1750, which becomes "17.5 EUR".
		/// </summary>
		void SetAmount()
		{
			var amountString = "";
			List<Objet> list = RealmService.Instance.GetAllObjets();
			if (list.Count > 0)
			{
				Dictionary<string, float> amounts = new Dictionary<string, float>();
				foreach (var objet in list)
				{
					// Skips null objets, objets with no value or no currency, and negative values,
					// so none of them reaches the totals.
					if (objet != null && objet.Value != null && objet.Value >= 0 && objet.Currency != null)
					{
						if (amounts.ContainsKey(objet.Currency) == false)
						{
							amounts.Add(objet.Currency, objet.Value.Value);
						}
						else
						{
							amounts[objet.Currency] = amounts[objet.Currency] + objet.Value.Value;
						}
			}
				}

				var dictKeys = amounts.Keys;

				// This count can be zero when the store has objets but none passed the filter
				// above; that case gets the same "no value" text as an empty store.
				if (dictKeys.Count > 0)
				{
					int pos = 0;
					foreach (string currency in dictKeys)
					{
						amountString += (float)amounts[currency] / 100 + " " + currency;
						// Adds a newline after every currency except the last, so the result has
						// no trailing line break.
						if (pos != (dictKeys.Count - 1))
						{
							amountString += "\n";
						}
						pos++;
					}
				}
				else
				{
					amountString = Localization.Loc.MainPage_NoValue;
				}

			}
			else
			{
				amountString = Localization.Loc.MainPage_NoValue;
			}
		}

		/// <summary>
		/// Handler for ObjetSessionService.ObjetChanged; recomputes the per-currency totals.
		/// </summary>
		void Instance_ObjetChanged(object sender, EventArgs e)
		{
			SetAmount();
		}


		private async void SecureTapped(object sender, EventArgs e)
		{
			if (this.AcquireTapLock())
			{
				// With at least one remaining credit the user goes to the CreateObjet page; with
				// none, to the buy page for the same service. The lock is released only after
				// whichever navigation was chosen has been awaited.
				if (UserSessionService.Instance.User.RemainingSecuriserTransport >= 1)
				{
					await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.CreateObjet, 1, 2);
				}
				else
				{
					await PageNavigationService.Instance.OpenBuyPage(BuyCreditsPage.BuyPage.SecuriserTransport);
				}
				this.ReleaseTapLock();
			}
		}

		private async void SecureTapped2(object sender, EventArgs e)
		{
			if (this.AcquireTapLock())
			{
				// Same pattern as SecureTapped, but checks a different credit counter and passes a
				// different first argument to Push.
				if (UserSessionService.Instance.User.RemainingExpertiserTransport >= 1)
				{
					await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.CreateObjet, 3, 2);
				}
				else
				{
					await PageNavigationService.Instance.OpenBuyPage(BuyCreditsPage.BuyPage.ExpertiserTransport);
				}
				this.ReleaseTapLock();
			}
		}

		private async void ExpertiserTapped(object sender, EventArgs e)
		{
			if (this.AcquireTapLock())
			{
				// Credit check and routing follow SecureTapped; each of these handlers passes its
				// own pair of numbers to the CreateObjet push.
				if (UserSessionService.Instance.User.RemainingExpertiser >= 1)
				{
					await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.CreateObjet, 3, 0);
				}
				else
				{
					await PageNavigationService.Instance.OpenBuyPage(BuyCreditsPage.BuyPage.Expertiser);
				}
				this.ReleaseTapLock();
			}
		}

		private async void ValoriserTapped(object sender, EventArgs e)
		{
			if (this.AcquireTapLock())
			{
				if (UserSessionService.Instance.User.RemainingValoriser >= 1)
				{
					await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.CreateObjet, 3, 1);
				}
				else
				{
					await PageNavigationService.Instance.OpenBuyPage(BuyCreditsPage.BuyPage.Valoriser);
				}
				this.ReleaseTapLock();
			}
		}

		private async void MyObjetsTapped(object sender, EventArgs e)
		{
			if (this.AcquireTapLock())
			{
				// Opens the list of objets without any credit check.
				await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.ObjetListPage);
				this.ReleaseTapLock();
			}
		}

		private async void TestLogin_Clicked(object sender, EventArgs e)
		{
			var currentInputUser = new LoginRequest
			{
				Email = "tester@mail.example",
				Password = "PASSWORD_PLACEHOLDER",
			};
			LoginResponse response = null;

			try
			{
				// The login call runs inside Task.Run. An ApiException thrown there comes back
				// through the await and is caught below.
				await Task.Run(async () =>
				{
					response = await RestService.Instance.Login(currentInputUser);
				});

			}
			catch (ApiException loginApiException)
			{
				await DisplayAlert("Error when loggin in", loginApiException.ErrorCodeMessage, "Ok");
				return;
			}

			// The new token is stored on the page, which updates the label through the Token
			// setter, and on RestService, whose later calls can then use it.
			Token = new Token
			{
				AuthToken = response.Token,
			};
			RestService.Instance.GarroViaToken = Token;

			if (response != null)
			{
				await DisplayAlert("Login Debug Window", "Login response ok: " + JsonConvert.SerializeObject(response), "Ok");
			}
			else
			{
				await DisplayAlert("Login Debug Window", "Login response ko", "Ok");
			}

		}

		private async void TestUpdateAddressButton_Clicked(object sender, EventArgs e)
		{
			// Starts from MyAccountPage's dummy user and gives it fresh GUID strings for address
			// and city, so each run sends values that differ from the last.
			var dummyUser = MyAccountPage.GenerateDummyUser();
			dummyUser.Address = Guid.NewGuid().ToString();
			dummyUser.City = Guid.NewGuid().ToString();

			bool result = false;
			try
			{
				result = await RestService.Instance.UpdateAddress(dummyUser);
			}
			catch (ApiException ex)
			{
				await DisplayAlert("Error when Updateaddress", ex.ErrorCodeMessage, "Ok");
				return;
			}

			if (result)
			{
				await DisplayAlert("Updateaddress Debug Window", "Updateaddress response ok: ", "Ok");
			}
			else
			{
				await DisplayAlert("Updateaddress Debug Window", "Updateaddress response ko", "Ok");
			}
		}

		private async void TestUpdatePhoneButton_Clicked(object sender, EventArgs e)
		{
			var dummyUser = MyAccountPage.GenerateDummyUser();
			// The "D" format gives the hyphenated 36-character GUID text, used here as the phone
			// value.
			dummyUser.PhoneNumber = Guid.NewGuid().ToString("D");

			bool result = false;
			try
			{
				result = await RestService.Instance.UpdatePhoneNumber(dummyUser);
			}
			catch (ApiException ex)
			{
				await DisplayAlert("Error when Updatephone", ex.ErrorCodeMessage, "Ok");
				return;
			}


			if (result)
			{
				await DisplayAlert("Updatephone Debug Window", "Updatephone response ok: " + dummyUser.Lang, "Ok");
			}
			else
			{
				await DisplayAlert("Updatephone Debug Window", "Updatephone response ko", "Ok");
			}
		}

		private async void TestUpdateLangButton_Clicked(object sender, EventArgs e)
		{
			var dummyUser = MyAccountPage.GenerateDummyUser();
			dummyUser.Lang = GenerateRandomLang();

			bool result = false;
			try
			{
				result = await RestService.Instance.UpdateLang(dummyUser);
			}
			catch (ApiException ex)
			{
				await DisplayAlert("Error when Updatelang", ex.ErrorCodeMessage, "Ok");
				return;
			}

			if (result)
			{
				await DisplayAlert("Updatelang Debug Window", "Updatelang response ok: " + dummyUser.PhoneNumber, "Ok");
			}
			else
			{
				await DisplayAlert("Updatelang Debug Window", "Updatelang response ko", "Ok");
			}
		}

		/// <summary>
		/// Returns "EN" or "FR": Next(2) yields 0 or 1, which indexes the list.
		/// </summary>
		string GenerateRandomLang()
		{
			var possible = new List<string> { "EN", "FR" };
			var index = new System.Random().Next(possible.Count);
			return possible[index];
		}

		private async void TestCreateObjetButton_Clicked(object sender, EventArgs e)
		{
			// The name and description are random GUID strings, so objets created by repeated taps
			// can be told apart.
			var dummyObj = new Objet
			{
				Name = Guid.NewGuid().ToString(),
				Description = Guid.NewGuid().ToString(),
			};

			Objet result = null;
			try
			{
				result = await RestService.Instance.CreateObjet(dummyObj);
			}
			catch (ApiException ex)
			{
				await DisplayAlert("Error when Updatelang", ex.ErrorCodeMessage, "Ok");
				return;
			}

			if (result != null)
			{
				await DisplayAlert("CreateObjet Debug Window", "CreateObjet response ok", "Ok");
			}
			else
			{
				await DisplayAlert("CreateObjet Debug Window", "CreateObjet response ko", "Ok");
			}
		}

		private async void TestGetAllObjetsButton_Clicked(object sender, EventArgs e)
		{
			List<Objet> result = null;
			try
			{
				result = await RestService.Instance.GetAllObjets();
			}
			catch (ApiException ex)
			{
				await DisplayAlert("Error when Updatelang", ex.ErrorCodeMessage, "Ok");
				return;
			}

			if (result != null && result.Count >= 0)
			{
				await DisplayAlert("CreateObjet Debug Window", "CreateObjet response ok: " + result.Count, "Ok");
			}
			else
			{
				await DisplayAlert("CreateObjet Debug Window", "CreateObjet response ko", "Ok");
			}
		}

		private async void SendObjetAndPhotosButton_Clicked(object sender, EventArgs e)
		{
			// Uses the objet held by the session service rather than a dummy, so this needs an
			// objet created earlier in the app.
			var objet = ObjetSessionService.Instance.CurrentObjet;
			if (objet == null)
			{
				await DisplayAlert("Objet null", "Objet null", "Ok");
				return;
			}

			Objet remoteObj = null;

			try
			{
				remoteObj = await RestService.Instance.CreateObjet(objet);
			}
			catch (ApiException ex)
			{
				await DisplayAlert("Error when CreateObjet", ex.ErrorCodeMessage, "Ok");
				return;
			}

			if (remoteObj != null)
			{
				await DisplayAlert("CreateObjet Debug Window", "CreateObjet response ok", "Ok");
			}
			else
			{
				await DisplayAlert("CreateObjet Debug Window", "CreateObjet response ko", "Ok");
				return;
			}

			// The id assigned by the server is stored through SetId before any photo upload
			// starts.
			ObjetSessionService.Instance.SetId(remoteObj.Id);
			// Photos upload one at a time, in list order. The first ApiException shows an alert
			// and stops the loop, and photos already uploaded are not undone.
			foreach (var photo in objet.PhotosList)
			{
				try
				{
					await RestService.Instance.UploadPhoto(objet, photo);
				}
				catch (ApiException ex)
				{
					await DisplayAlert("Error when CreateObjet", ex.ErrorCodeMessage, "Ok");
					return;
				}
			}
		}

		private async void EstimateButton_Clicked(object sender, EventArgs e)
		{
			var objet = ObjetSessionService.Instance.CurrentObjet;
			// An objet id of 0 is treated like a missing objet.
			if (objet == null || objet.Id == 0)
			{
				await DisplayAlert("Objet null", "Objet null", "Ok");
				return;
			}
		}

		private async void TestForgotPassword_Clicked(object sender, EventArgs e)
		{
			var forgotPasswordRequest = new ForgotPasswordRequest
			{
				Email = "tester@mail.example",
				Phone = "0600000000",
			};

			bool result = false;
			try
			{
				result = await RestService.Instance.ForgotPassword(forgotPasswordRequest);
			}
			catch (ApiException ex)
			{
				await DisplayAlert("Error when ForgotPass", ex.ErrorCodeMessage, "Ok");
				return;
			}

			// Only a true result produces an alert; a false result returns without any message.
			if (result)
			{
				await DisplayAlert("ForgotPass Debug Window", "Estimate response ok", "Ok");
			}

		}

		private async void TestGetCredits_Clicked(object sender, EventArgs e)
		{
			try
			{
				// The call's result is discarded; only an ApiException leads to a visible alert.
				await RestService.Instance.GetCredits();
			}
			catch (ApiException ex)
			{
				await DisplayAlert("Error when TestGetCredits", ex.ErrorCodeMessage, "Ok");
				return;
			}
		}

		private async void TestGetObjet8Button_Clicked(object sender, EventArgs e)
		{
			// Builds an objet that carries only the id 8 and asks the server for that record; a
			// non-null reply is shown as JSON.
			Objet dummyObjet = new Objet
			{
				Id = 8,
			};
			Objet result = null;
			try
			{
				result = await RestService.Instance.GetObjet(dummyObjet);
			}
			catch (ApiException ex)
			{
				await DisplayAlert("Error when GetObj", ex.ErrorCodeMessage, "Ok");
				return;
			}

			if (result != null)
			{
				await DisplayAlert("GetObj Debug Window", "GetObj response ok: " + JsonConvert.SerializeObject(result), "Ok");
			}
			else
			{
				await DisplayAlert("GetObj Debug Window", "GetObj response ko", "Ok");
			}
		}

		private async void Securiser1Button_Clicked(object sender, EventArgs e)
		{
		}

		private async void Securiser5Button_Clicked(object sender, EventArgs e)
		{
		}
	}
}
