/*
 * Central page navigation for the Xamarin.Forms app, exposed as a lazily created singleton that
 * holds the running App and the INavigation of the active NavigationPage. The AsRoot methods
 * replace App.MainPage with a new NavigationPage, either directly or as the Detail of a MainPage,
 * and point Nav at that stack. Nav starts null, and most other methods use it without a null
 * check, so one of the AsRoot methods has to run first. Push maps each enum value to a page
 * constructor and skips the push when the top page already has that type. The remaining methods
 * reshape the stack around object creation, credit purchase and photo viewing.
 */
using System;
using System.Threading.Tasks;
using GarroVia.Config;
using GarroVia.Models;
using GarroVia.Pages;
using GarroVia.Pages.Camera;
using GarroVia.Pages.Main;
using GarroVia.Pages.Objets;
using GarroVia.Pages.Support;
using GarroVia.Pages.UserMgmt;
using PhotoProof;
using PhotoProofLibrary.Service;
using Xamarin.Forms;

namespace GarroVia.Services
{
	/// <summary>
	/// Service to navigate to a different page
	/// </summary>
	public class PageNavigationService
	{
		/// <summary>
		/// Keys accepted by Push; CreateObjetAfterPayment has no case in the single-argument Push,
		/// so passing it there does nothing and only the three-argument overload handles it.
		/// </summary>
		public enum NavigablePage
		{
			Login,
			Register,
			ForgotPassword,
			ForceChangePassword,
			MainMenuPage,
			TakePicture,
			SelectRoom,
			TakeRoomPicture,
			TakeDocument,
			TakeTransportPicture,
			CreateObjet,
			CreateObjetAfterPayment,
			DocumentListPage,
			ObjetListPage,
			MyAccount,
			Help,
			ObjetSpecificHelpPage,
			ValoriserSpecificHelpPage
		}

		/// <summary>
		/// Created on first read of Instance and kept for the life of the process.
		/// </summary>
		private static PageNavigationService _Instance;

		/// <summary>
		/// Captured once in the constructor, so it reflects Application.Current at the moment
		/// Instance is first read.
		/// </summary>
		private App CurrentApp;
		/// <summary>
		/// Stack of the NavigationPage installed by the latest AsRoot call; every AsRoot call
		/// repoints it, so pushes always land on the currently shown root.
		/// </summary>
		private INavigation Nav;

		public static PageNavigationService Instance
		{
			get
			{
				if (_Instance == null)
				{
					_Instance = new PageNavigationService();
				}
				return _Instance;
			}
		}

		private PageNavigationService()
		{
			// The as cast yields null rather than throwing when Application.Current is not an App.
			CurrentApp = Application.Current as App;
		}

		/// <summary>
		/// Navigate the main application to the LoginPage
		/// </summary>
		public async void NavigateToLoginAsRoot()
		{
			// A true result installs LoginPage as root and false installs PermissionPage; the
			// session is cleared in both branches. Because the method is async void, callers
			// cannot await it, and MainPage and Nav change only after the check completes.
			if (await PermissionService.Instance.CheckNeededPermissions())
			{
				UserSessionService.Instance.Clear();
				var NewMainPage = new NavigationPage(new LoginPage())
				{
					BarBackgroundColor = Colors.BackgroundDarkBordeaux,
					BarTextColor = Color.White
				};
				CurrentApp.MainPage = NewMainPage;
				Nav = NewMainPage.Navigation;
			}
			else
			{
				UserSessionService.Instance.Clear();
				var NewMainPage = new NavigationPage(new PermissionPage())
				{
					BarBackgroundColor = Colors.BackgroundDarkBordeaux,
					BarTextColor = Color.White
				};
				CurrentApp.MainPage = NewMainPage;
				Nav = NewMainPage.Navigation;
			}
		}

		/// <summary>
		/// Nav points at the Detail NavigationPage rather than at MainPage itself, so later pushes
		/// stay inside the detail area of the MainPage.
		/// </summary>
		public void NavigateToMainMenuAsRoot()
		{
			var NewMainPage = new MainPage();
			var MenuPage = new NavigationPage(new MainMenuPage())
			{
				BarBackgroundColor = Colors.BackgroundDarkBordeaux,
				BarTextColor = Color.White
			};
			NewMainPage.Detail = MenuPage;

			CurrentApp.MainPage = NewMainPage;

			Nav = MenuPage.Navigation;
		}

		/// <summary>
		/// Same layout as the main-menu root, but the Detail stack starts on ForceChangePassword.
		/// </summary>
		public void NavigateToForceChangePasswordAsRoot()
		{
			var NewMainPage = new MainPage();
			var MenuPage = new NavigationPage(new ForceChangePassword())
			{
				BarBackgroundColor = Colors.BackgroundDarkBordeaux,
				BarTextColor = Color.White
			};
			NewMainPage.Detail = MenuPage;

			CurrentApp.MainPage = NewMainPage;

			Nav = MenuPage.Navigation;
		}

		/// <summary>
		/// Navigate to a new page of the Main window
		/// </summary>
		/// <param name="page">The target page</param>
		public async Task Push(NavigablePage page)
		{
			// Each case compares the exact runtime type of the last stack entry with the target,
			// so a repeated request such as two quick Help taps pushes HelpPage once. Indexing
			// Count - 1 relies on the NavigationPage always holding its root page.
			switch (page)
			{
                case NavigablePage.ValoriserSpecificHelpPage:
                    if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
                   typeof(ValoriserSpecificHelpPage))
                    {
                        await Nav.PushAsync(new ValoriserSpecificHelpPage());
                    }
                    break;
                case NavigablePage.ObjetSpecificHelpPage:
                    if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
                   typeof(ObjetSpecificHelpPage))
                    {
                        await Nav.PushAsync(new ObjetSpecificHelpPage());
                    }
                    break;
				case NavigablePage.Login:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (LoginPage))
					{
						await Nav.PushAsync(new LoginPage());
					}
					break;

				case NavigablePage.ForgotPassword:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (ForgotPassword))
					{
						await Nav.PushAsync(new ForgotPassword());
					}
					break;

				case NavigablePage.Register:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (RegisterPage))
					{
						await Nav.PushAsync(new RegisterPage());
					}
					break;

				case NavigablePage.ForceChangePassword:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (ForceChangePassword))
					{
						await Nav.PushAsync(new ForceChangePassword());
					}
					break;

				case NavigablePage.CreateObjet:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (CreateNewObjetPage))
					{
						await Nav.PushAsync(new CreateNewObjetPage());
					}
					break;


				case NavigablePage.MainMenuPage:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (MainMenuPage))
					{
						await Nav.PushAsync(new MainMenuPage());
					}
					break;

				case NavigablePage.TakePicture:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (TakePicturePage))
					{
						await Nav.PushAsync(new TakePicturePage());
					}
					break;

				case NavigablePage.TakeTransportPicture:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (TakeTransportPicturePage))
					{
						await Nav.PushAsync(new TakeTransportPicturePage());
					}
					break;

				case NavigablePage.TakeDocument:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof(TakeDocumentPage))
					{
						await Nav.PushAsync(new TakeDocumentPage());
					}
					break;

				case NavigablePage.TakeRoomPicture:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (TakeRoomPicturePage))
					{
						await Nav.PushAsync(new TakeRoomPicturePage());
					}
					break;

				case NavigablePage.SelectRoom:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (SelectRoomPage))
					{
						await Nav.PushAsync(new SelectRoomPage());
					}
					break;

				case NavigablePage.DocumentListPage:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (DocumentsListPage))
					{
						await Nav.PushAsync(new DocumentsListPage());
					}
					break;

				case NavigablePage.ObjetListPage:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (ObjetListTabbedPage))
					{
						await Nav.PushAsync(new ObjetListTabbedPage());
					}
					break;

				case NavigablePage.MyAccount:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (MyAccountPage))
					{
						await Nav.PushAsync(new MyAccountPage());
					}
					break;

				case NavigablePage.Help:
					if (Nav.NavigationStack[Nav.NavigationStack.Count - 1].GetType() !=
						typeof (HelpPage))
					{
						await Nav.PushAsync(new HelpPage());
					}
					break;
			}
		}

		/// <summary>
		/// Navigate to a new page of the Main window
		/// </summary>
		/// <param name="page">The target page</param>
		public async Task Push(NavigablePage page, int goal, int type)
		{
			// goal and type reach only CreateNewObjetPage; unlike the single-argument Push, these
			// cases push without the duplicate-type check. Any other value falls through to
			// Push(page) and ignores both numbers.
			switch (page)
			{
				case NavigablePage.CreateObjet:
					await Nav.PushAsync(new CreateNewObjetPage(goal, type));
					break;
				case NavigablePage.CreateObjetAfterPayment:
					// The current top page is removed before the push, so the new creation page
					// takes its place and Back skips the removed page.
					Nav.RemovePage(Nav.NavigationStack[Nav.NavigationStack.Count - 1]);
					await Nav.PushAsync(new CreateNewObjetPage(goal, type));
					break;
				default:
					await Push(page);
					break;
			}

		}

		/// <summary>
		/// Push the ViewObjetPage after creating a new objet
		/// </summary>
		public async Task CreateObjet(Objet objet)
		{
			// Supprimer la page de création d'objet de la pile
			await Nav.PopAsync(false);

			// Afficher l'objet
			await Nav.PushAsync(new ViewObjetPage(), true);
		}


		#region open objet
		/// <summary>
		/// Push the ViewObjetPage
		/// </summary>
		public async Task ViewObjet(Objet objet)
		{
			// Pushed with animation and without a duplicate check, so repeated calls stack several
			// ViewObjetPage instances.
			await Nav.PushAsync(new ViewObjetPage(),true);
		}
		#endregion

		public async Task OpenBuyPage(BuyCreditsPage.BuyPage page)
		{
			// The BuyPage value selects which variant BuyCreditsPage shows;
			// RemoveBuyPageFromNavigationStack can later drop this page from below other pages.
			await Nav.PushAsync(new BuyCreditsPage(page), true);
		}

		public async Task ViewPicture(String filepath)
		{
			// A null or empty path pushes nothing.
			if (!String.IsNullOrEmpty(filepath))
			{
				await Nav.PushAsync(new PhotoDetailsPage(filepath), true);
			}
		}

		/// <summary>
		/// Switch from the current page to the previous one
		/// </summary>
		public async Task Pop()
		{
			await Nav.PopAsync();
		}

		/// <summary>
		/// Remove the current page, then navigate to the given page
		/// </summary>
		/// <param name="pageToShow"></param>
		private async Task PopAndNavigateTo(NavigablePage pageToShow)
		{
			// Returns without acting when no AsRoot call has set Nav or the stack is empty.
			if (Nav != null && Nav.NavigationStack != null && Nav.NavigationStack.Count > 0)
			{
				Nav.RemovePage(Nav.NavigationStack[Nav.NavigationStack.Count - 1]);

				// The duplicate check in Push now sees the page that was below the removed one.
				// For example, with stack [MainMenuPage, HelpPage], PopAndNavigateTo(MainMenuPage)
				// removes HelpPage and pushes nothing, leaving the existing MainMenuPage on top.
				await Push(pageToShow);
			}
		}

		/// <summary>
		/// Remove the BuyPage from the navigation stack
		/// </summary>
		public void RemoveBuyPageFromNavigationStack()
		{
			var elements = Nav.NavigationStack;
			// Starting at 1 keeps the root page at index 0 from ever being removed; only entries
			// whose exact type is BuyCreditsPage are removed.
			for (int i = 1; i < elements.Count; i++)
			{
				var page = elements[i];
				if (page.GetType() == typeof(BuyCreditsPage))
				{
					Nav.RemovePage(page);
				}
			}
		}
	}
}
