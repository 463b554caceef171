/*
 * Lists stored objets read through RealmService and opens the tapped one through
 * ObjetSessionService. The parameterless constructor shows every objet. The status constructor
 * sets a tab icon and title and shows a filtered subset. Both constructors subscribe to
 * ObjetChanged so that the list is re-read and re-filtered whenever the session reports a change.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarroVia.Services;
using GarroVia.Models;
using GarroVia.Localization;
using GarroVia.Pages.Objets;
using Acr.UserDialogs;
using Plugin.Settings.Abstractions;
using GarroVia.Interfaces;
using System.Runtime.CompilerServices;

namespace GarroVia.Pages.Objets
{
	public partial class ObjetList : ContentPage, ITapLock
	{
		public TapLockVars TapLockVars { get; set; }

		public ObjetList()
		{			
			InitializeComponent();
			BackgroundImage = "fond_ralrimex_background_square";
			var objets = RealmService.Instance.GetAllObjets();
			listView.ItemsSource = objets;

			ObjetSessionService.Instance.ObjetChanged += (sender, e) => {
				objets = RealmService.Instance.GetAllObjets();
				this.listView.ItemsSource = objets;
			};
		}

		/// <summary>
		/// Statuses 0, 2 and 3 get an icon and a title; any other value, including 1, leaves them
		/// unset but still reaches the filters below.
		/// </summary>
		public ObjetList(int status)
		{
			InitializeComponent();
			BackgroundImage = "fond_ralrimex_background_square";
			switch (status)
			{
				case 0:
					if (Device.RuntimePlatform.Equals("Android"))
					{
						Icon = "tb_addphoto";
					}
					else if (Device.RuntimePlatform.Equals("iOS"))
					{
						Icon = "tb_addphoto";
					}
					Title = Loc.OL_Status_NotFinished;
					break;

				case 2:
					if (Device.RuntimePlatform.Equals("Android"))
					{
						Icon = "tb_link";
					}
					else if (Device.RuntimePlatform.Equals("iOS"))
					{
						Icon = "tb_link";
					}
					Title = Loc.OL_Status_InReview;
					break;

				case 3:
					if (Device.RuntimePlatform.Equals("Android"))
					{
						Icon = "tb_contract";
					}
					else if (Device.RuntimePlatform.Equals("iOS"))
					{
						Icon = "tb_contract";
					}
					Title = Loc.OL_Status_Finished;
					break;
			}

			// Keeps only objets whose Status has reached their Goal, with both at 1 or both at 3;
			// an objet with Status 1 and Goal 3 is left out here.
			if (status == 3 || status == 1)
			{
				var objets = RealmService.Instance.GetAllObjets();
				var filteredObjets = objets.Where(
					obj => obj.Status == 3 && obj.Goal == 3
					|| obj.Status == 1 && obj.Goal == 1);
				listView.ItemsSource = filteredObjets;

				ObjetSessionService.Instance.ObjetChanged += (sender, e) => {
					objets = RealmService.Instance.GetAllObjets();
					filteredObjets = objets.Where(
						obj => obj.Status == 3 && obj.Goal == 3
						|| obj.Status == 1 && obj.Goal == 1);

					this.listView.ItemsSource = filteredObjets;
				};

			}
			else if (status == 2)
			{
				var objets = RealmService.Instance.GetAllObjets();
				// Where is deferred, so the filter runs when the list view enumerates ItemsSource
				// rather than at this line.
				var filteredObjets = objets.Where(obj => obj.Status == status);
				listView.ItemsSource = filteredObjets;

				ObjetSessionService.Instance.ObjetChanged += (sender, e) => {
					objets = RealmService.Instance.GetAllObjets();
					filteredObjets = objets.Where(obj => obj.Status == status);
					this.listView.ItemsSource = filteredObjets;
				};

			}
			else
			{
				var objets = RealmService.Instance.GetAllObjets();
				// Covers status 0 and any value not handled above: objets not in review (Status 2)
				// whose Status still differs from Goal, so the Status 1, Goal 3 objet left out of
				// the finished list appears here.
				var filteredObjets = objets.Where(obj => obj.Status != 2 && obj.Goal != obj.Status);
				listView.ItemsSource = filteredObjets;

				ObjetSessionService.Instance.ObjetChanged += (sender, e) => {
					objets = RealmService.Instance.GetAllObjets();
					filteredObjets = objets.Where(obj => obj.Status != 2 && obj.Goal != obj.Status);
					this.listView.ItemsSource = filteredObjets;
				};
			}
		}

		public async void ItemTapped(object sender, ItemTappedEventArgs args)
		{
			if (this.AcquireTapLock())
			{
				// Clearing the selection lets the same row be tapped again later.
				listView.SelectedItem = null;
				await ObjetSessionService.Instance.OpenObjet(args.Item as Objet);
				// Released only after OpenObjet completes, so taps made while an objet is opening
				// are ignored.
				this.ReleaseTapLock();
			}
		}
	}
}
