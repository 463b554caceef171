/*
 * Shows the current objet's categories as a list of rooms, each tagged with a status icon and
 * advice based on how many pictures it still needs. The list is rebuilt whenever the objet session
 * reports a change. Tapping a room stores its id as the wanted category and pushes the picture
 * page. Tapping the buy area tries to add a category and opens the buy page if that throws. Both
 * tap handlers are guarded by the tap lock, and a user change releases that lock and hides any
 * loading dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GarroVia.Models;
using GarroVia.Localization;
using GarroVia.Services;
using GarroVia.Config;
using Acr.UserDialogs;
using GarroVia.Interfaces;
using GarroVia.Pages.UserMgmt;

namespace GarroVia.Pages.Objets
{
    public partial class SelectRoomPage : ContentPage, INoTimeUnlockTapLock
    {
        public NoTimeUnlockTapLockVars TapLockVars { get; set; }

        /// <summary>
        /// Kept as a field so UserChanged can also hide a dialog opened by BuyNewRoomClicked.
        /// </summary>
        private IProgressDialog LoadingScreen;
         
        public SelectRoomPage()
        {
            InitializeComponent();

            BackgroundImage = "fond_ralrimex_background_square";
            listView.ItemsSource = CreateList();
            // Rebuilds the list each time the session's current objet changes.
            ObjetSessionService.Instance.ObjetChanged += Instance_ObjetChanged;

            BuyLayout.BackgroundColor = Colors.BackgroundDarkBordeaux;

            // One recognizer is shared by the image, the label and the layout, so tapping any of
            // the three starts the same buy flow.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += BuyNewRoomClicked;
            BuyImage.GestureRecognizers.Add(tgr);
            BuyLabel.GestureRecognizers.Add(tgr); 
            BuyLayout.GestureRecognizers.Add(tgr);

            UserSessionService.Instance.UserChanged += UserChanged;
        }

        private void UserChanged(object sender, EventArgs e)
        {
            // A user change ends any pending buy flow: the lock is freed and the loading dialog is
            // closed if it is still showing.
            this.ReleaseTapLock();
            if (LoadingScreen != null && LoadingScreen.IsShowing)
            {
                LoadingScreen.Hide();
            }
        }

        private async void BuyNewRoomClicked(object sender, EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                LoadingScreen = UserDialogs.Instance.Loading(Loc.Loading);
                try
                {
                    // Any exception from AddCategory sends the user to the AddRoom buy page after
                    // the dialog is hidden.
                    await ObjetSessionService.Instance.AddCategory();
                }
                catch (Exception)
                {
                    if (LoadingScreen != null && LoadingScreen.IsShowing)
                    {
                        LoadingScreen.Hide();
                    }
                    await PageNavigationService.Instance.OpenBuyPage(BuyCreditsPage.BuyPage.AddRoom);
                }
            }
        }

        void Instance_ObjetChanged(object sender, EventArgs e)
        {
            listView.ItemsSource = CreateList();
        }

        public List<Piece> CreateList()
        {
            // With no current objet, null is returned, so the list view is given no items.
            if (ObjetSessionService.Instance.CurrentObjet == null)
            {
                return null;
            }

            IList<Category> categories = ObjetSessionService.Instance.CurrentObjet.Categories;
            List<Piece> Pieces = new List<Piece>();

            foreach (var category in categories)
            {
                Pieces.Add(new Piece() { Id = category.Id, PieceName = category.Name });
            }
            foreach (var item in Pieces)
            {
                List<string> RPlist = ObjetSessionService.Instance.RemainingPictureForRoom(item.Id);
                // The remaining-picture count picks the status. 0 gives room_ok, 4 gives room_add,
                // and any other count, such as 2, gives room_notok with 2 formatted into the
                // advice.
                switch (RPlist.Count)
                {
                    case 0:
                        {
                            item.Status = "room_ok";
                            item.Advice = Loc.OLT_RoomFinished;
                            break;
                        }
                    case 4:
                        {
                            item.Status = "room_add";
                            item.Advice = Loc.OLT_RoomCreate;
                            break;
                        }
                    default:
                        {
                            item.Status = "room_notok";
                            item.Advice = string.Format(Loc.OLT_RoomIncomplete, RPlist.Count);
                            break;
                        }
                }

            }
            return Pieces;
        }

        public async void ItemTapped(object sender, ItemTappedEventArgs args)
        {
            if (this.AcquireTapLock())
            {
                if (args == null)
                {
                    return;
                }
                // Stores the tapped room's Id in the session before navigating. The lock is
                // released only after the push completes.
                ObjetSessionService.Instance.CurrentCategoryWanted = (args.Item as Piece).Id;
                await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.TakeRoomPicture);
                this.ReleaseTapLock();
            }
        }
    }
}
