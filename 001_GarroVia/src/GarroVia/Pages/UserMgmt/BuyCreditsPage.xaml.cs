/*
 * Shows a purchase web page chosen by BuyPage, with the user's auth token and language code
 * formatted into the URL. It watches the web view's navigation for the purchase-done address and
 * then routes the user onward. After a purchase, most kinds push the object-creation page with two
 * integer arguments, while AddRoom refreshes credits and categories and pops back. Credits are
 * also refreshed in the background whenever the page disappears. Page navigation is queued through
 * Device.BeginInvokeOnMainThread so that it runs on the UI thread even after the handler has
 * awaited.
 */
using static PhotoProof.Configs.Consts;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarroVia.Services;
using GarroVia.Localization;
using static GarroVia.Services.PageNavigationService;

namespace GarroVia.Pages.UserMgmt
{
    public partial class BuyCreditsPage : ContentPage
    {
        /// <summary>
        /// Each member selects both a URL template in the constructor and a follow-up action in
        /// OnNavigating.
        /// </summary>
        public enum BuyPage
        {
            Securiser,
            Expertiser,
            Valoriser,
            AddRoom,
            SecuriserTransport,
            ExpertiserTransport
        }

        /// <summary>
        /// Zero is Securiser, so the parameterless constructor leaves this as Securiser without
        /// loading any URL.
        /// </summary>
        BuyPage CurrentBuyPage = 0;

        /// <summary>
        /// Sets the background but no browser source, so the web view has nothing to load.
        /// </summary>
        public BuyCreditsPage()
        {
            InitializeComponent();
            BackgroundImage = "fond_ralrimex_background_square";
        }

        public BuyCreditsPage(BuyPage page)
        {
            InitializeComponent();

            CurrentBuyPage = page;

            // Each case passes the session token as the first format argument and the language
            // code as the second. The constructor reads User.AuthToken directly, so it needs a
            // signed-in user.
            switch (page)
            {
                case BuyPage.Securiser:
                    Browser.Source = String.Format(BuyURLs.SECURISER_BUY_URL, UserSessionService.Instance.User.AuthToken.AuthToken, Loc.Common_LangCode);
                    break;
                case BuyPage.Valoriser:
                    Browser.Source = String.Format(BuyURLs.VALORISER_BUY_URL, UserSessionService.Instance.User.AuthToken.AuthToken, Loc.Common_LangCode);
                    break;
                case BuyPage.AddRoom:
                    Browser.Source = String.Format(BuyURLs.AJOUTER_PIECE_URL, UserSessionService.Instance.User.AuthToken.AuthToken, Loc.Common_LangCode);
                    break;
                case BuyPage.Expertiser:
                    Browser.Source = String.Format(BuyURLs.EXPERTISER_BUY_URL, UserSessionService.Instance.User.AuthToken.AuthToken, Loc.Common_LangCode);
                    break;
                case BuyPage.SecuriserTransport:
                    Browser.Source = String.Format(BuyURLs.SECURISER_TRANSPORT_URL, UserSessionService.Instance.User.AuthToken.AuthToken, Loc.Common_LangCode);
                    break;
                case BuyPage.ExpertiserTransport:
                    Browser.Source = String.Format(BuyURLs.EXPERTISER_TRANSPORT_URL, UserSessionService.Instance.User.AuthToken.AuthToken, Loc.Common_LangCode);

                    break;
            }

            Title = Loc.Buy_Title;
        }

        private async void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // This is a prefix match, so the done address still matches with a query string or a
            // longer path. Any other URL passes through, and the navigation itself is never
            // cancelled.
            if (e.Url.StartsWith("https://" + RestService.HOST + "/purchase/done"))
            {
                switch (CurrentBuyPage)
                {
                    // The integer pairs pushed are Securiser (1,0), Expertiser (3,0), Valoriser
                    // (3,1), SecuriserTransport (1,2) and ExpertiserTransport (3,2).
                    case BuyPage.Securiser:
                        {
                            Device.BeginInvokeOnMainThread(
                                () => PageNavigationService.Instance.Push(
                                    NavigablePage.CreateObjet,
                                    1,
                                    0
                                )
                            );
                            break;
                        }
                    case BuyPage.Expertiser:
                        {
                            Device.BeginInvokeOnMainThread(
                                () => PageNavigationService.Instance.Push(
                                    NavigablePage.CreateObjet,
                                    3,
                                    0
                                )
                            );
                            break;
                        }
                    case BuyPage.Valoriser:
                        {
                            Device.BeginInvokeOnMainThread(
                                () => PageNavigationService.Instance.Push(
                                    NavigablePage.CreateObjet,
                                    3,
                                    1
                                )
                            );
                            break;
                        }
                    case BuyPage.AddRoom:
                        {
                            // Both refreshes finish before the pop is queued, so the page is left
                            // only after they complete.
                            await UserSessionService.Instance.GetCredits();
                            ObjetSessionService.Instance.AddCategories();
                            Device.BeginInvokeOnMainThread(
                                () => PageNavigationService.Instance.Pop()
                            );
                            break;
                        }
                    case BuyPage.SecuriserTransport:
                        {
                            // The transport kinds refresh credits before pushing, unlike
                            // Securiser, Expertiser and Valoriser.
                            await UserSessionService.Instance.GetCredits();
                            Device.BeginInvokeOnMainThread(
                               () => PageNavigationService.Instance.Push(
                                   NavigablePage.CreateObjet,
                                   1,
                                   2
                                   )
                            );
                            break;
                        }
                    case BuyPage.ExpertiserTransport:
                        {
                            await UserSessionService.Instance.GetCredits();
                            Device.BeginInvokeOnMainThread(
                                () => PageNavigationService.Instance.Push(
                                    NavigablePage.CreateObjet,
                                    3,
                                    2
                                )
                            );
                            break;
                        }
                }

            }
        }

        private async void OnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            // Runs after each completed load, hiding the indicator and showing the web view again.
            DisplayLoading(false);
        }

        protected override void OnDisappearing()
        {
            // Not awaited, so leaving the page is not held up by the credit request.
            var task = Task.Run(() => UserSessionService.Instance.GetCredits());
           
            base.OnDisappearing();
        }

        /// <summary>
        /// Displays loading indicator while request is running.
        /// </summary>
        /// <param name="isLoading">Is loading : Show or hide indicator and Hide or show webview</param>
        private void DisplayLoading(Boolean isLoading)
        {
            Loading.IsVisible = isLoading;
            Browser.IsVisible = !isLoading;
        }
    }
}
