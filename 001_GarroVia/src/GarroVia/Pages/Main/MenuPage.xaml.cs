/*
 * Runs the side menu of the master-detail root: a grouped list of entries, a header with the
 * user's name and transport credits, and a logout button. Tap handlers act only when
 * AcquireTapLock succeeds, and they call ReleaseTapLock once their work is done. A menu entry
 * either closes the drawer and pushes an in-app page through PageNavigationService, or opens an
 * external link taken from the localized strings. The header is filled at construction and filled
 * again each time UserSessionService raises UserChanged.
 */
using System;
using System.Collections.Generic;
using GarroVia.Customs;
using GarroVia.Interfaces;
using GarroVia.Models.Menu;
using GarroVia.Localization;
using GarroVia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Pages.Main
{
    public partial class MenuPage : ContentPage, ITapLock
    {
        /// <summary>
        /// One titled section of the grouped ListView. Because it derives from List of
        /// MasterPageItem, the collection initializers below can add entries to it directly.
        /// </summary>
        public class PageTypeGroup : List<MasterPageItem>
        {

            public string Title { get; set; }
            public string ShortName { get; set; }
            public string Subtitle { get; set; }
            

            /// <summary>
            /// The constructor is private, so groups are only built by the static constructor,
            /// which fixes the menu's contents.
            /// </summary>
            private PageTypeGroup( string title, string shortName )
            {
                Title = title;
                ShortName = shortName;
            }

            public static IList<MenuPage.PageTypeGroup> All { get; private set; }
            
            /// <summary>
            /// Runs once, before All is first used, so the localized titles are read from Loc at
            /// that moment. The result is three groups holding four entries in total.
            /// </summary>
            static PageTypeGroup() {
                All = new List<MenuPage.PageTypeGroup>{ 
                    new MenuPage.PageTypeGroup(Loc.Menu_GroupApp, "App") {
                        new MasterPageItem {ID=MasterPageItem.MENU_ITEM_ID.MONCOMPTE, Title=Loc.Menu_ItemMyAccount}
                    },
                    new MenuPage.PageTypeGroup(Loc.Menu_GroupLegal, "L") {
                        new MasterPageItem {ID=MasterPageItem.MENU_ITEM_ID.PRIVACY, Title=Loc.Menu_ItemPrivacyPolicy},
                        new MasterPageItem {ID=MasterPageItem.MENU_ITEM_ID.TERMS, Title=Loc.Menu_ItemTerms}
                    },
                    new MenuPage.PageTypeGroup(Loc.Menu_GroupOnlineServices, "S") {
                        new MasterPageItem {ID=MasterPageItem.MENU_ITEM_ID.MONUMAWEBSITE, Title=Loc.Menu_ItemContact}
                    }
                };
            }
        }

        /// <summary>
        /// State required by ITapLock, used by this page's AcquireTapLock and ReleaseTapLock calls.
        /// </summary>
        public TapLockVars TapLockVars { get; set; }


        public MenuPage()
        {
            InitializeComponent();

            // The same static group list is shared by every MenuPage instance.
            listView.ItemsSource = MenuPage.PageTypeGroup.All;
            listView.ItemTapped += OnItemTapped;

            // Fills the header right away instead of waiting for a UserChanged event.
            // RefreshCredits ignores its sender and args, so nulls are passed.
            RefreshCredits(null, null);
            UserSessionService.Instance.UserChanged += RefreshCredits;
           
            Logout.Clicked += Logout_Clicked;

        }

        private void Logout_Clicked(object sender, EventArgs e)
        {
            // A click is ignored while another tap action holds the lock.
            if (this.AcquireTapLock())
            {
                PageNavigationService.Instance.NavigateToLoginAsRoot();
                
                this.ReleaseTapLock();
            }
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (this.AcquireTapLock())
            {
                if (e == null)
                    return;

                ((ListView)sender).SelectedItem = null;

                // The cast relies on every row coming from PageTypeGroup.All, whose items are all
                // MasterPageItem.
                MasterPageItem item = (MasterPageItem)e.Item;
                // The drawer state is reached through the parent MasterDetailPage, which in-app
                // entries use to close the menu before pushing.
                MasterDetailPage md = this.Parent as MasterDetailPage;

                switch (item.ID)
                {
                    case MasterPageItem.MENU_ITEM_ID.HELP:
                        // The drawer is closed first and the push is awaited, so the tap lock
                        // stays held until navigation completes.
                        md.IsPresented = false;
                        await Services.PageNavigationService.Instance.Push(
                            Services.PageNavigationService.NavigablePage.Help
                        );
                        break;

                    case MasterPageItem.MENU_ITEM_ID.HOMEPAGE:
                        // External entries open their localized link outside the app and leave the
                        // drawer as it is.
                        Device.OpenUri(new Uri(Loc.Menu_LinkAlreLio));
                        break;

                    case MasterPageItem.MENU_ITEM_ID.TERMS:
                        Device.OpenUri(new Uri(Loc.Menu_LinkTerms)); 
                        break;

                    case MasterPageItem.MENU_ITEM_ID.PRIVACY:
                        Device.OpenUri(new Uri(Loc.Menu_LinkPrivacy));
                        break;

                    case MasterPageItem.MENU_ITEM_ID.MONUMAWEBSITE:
                        Device.OpenUri(new Uri(Loc.Menu_LinkContact));
                        break;

                    case MasterPageItem.MENU_ITEM_ID.MONCOMPTE:
                        md.IsPresented = false;
                        await Services.PageNavigationService.Instance.Push(
                            Services.PageNavigationService.NavigablePage.MyAccount
                        );
                        break;
                }
                // Reached after every case, including IDs with no case, so the lock is freed once
                // the switch ends.
                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Rebuilds the header from the current session user. The credit line picks its text by
        /// count: 3 uses the plural format, 1 uses the singular one, and null, 0 or a negative
        /// value uses the zero text.
        /// </summary>
        private void RefreshCredits(object sender, EventArgs e)
        {
            var user = UserSessionService.Instance.User;
            NameLabel.Text = user.Name + " " + user.LastName;

            // Cleared first because each branch appends with +=. Without this, text from earlier
            // refreshes would pile up.
            CreditsLeftLabel.Text = "";
            if (user.RemainingExpertiserTransport != null && user.RemainingExpertiserTransport > 1)
                CreditsLeftLabel.Text += string.Format(Localization.Loc.Transport_Securiser_Credits_2, user.RemainingExpertiserTransport) + "\n";
            else if (user.RemainingExpertiserTransport != null && user.RemainingExpertiserTransport > 0)
                CreditsLeftLabel.Text += string.Format(Localization.Loc.Transport_Securiser_Credits_1, user.RemainingExpertiserTransport) + "\n";
            else
                CreditsLeftLabel.Text += Localization.Loc.Transport_Securiser_Credits_0 + "\n";
        }

        
    }
}
