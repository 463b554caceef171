/*
 * Shows the documents attached to the objet currently held by ObjetSessionService. On tap, a
 * document whose file name is an https link is opened outside the app, and any other document
 * produces an error alert. The ITapLock lock stops a second tap from being handled while one is
 * still in progress.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarroVia.Services;
using GarroVia.Models;
using GarroVia.Localization;

using Acr.UserDialogs;
using GarroVia.Interfaces;
using System.Runtime.CompilerServices;

namespace GarroVia.Pages.Objets
{
	public partial class DocumentsListPage : ContentPage, ITapLock
	{
		public TapLockVars TapLockVars { get; set; }

		public DocumentsListPage ()
		{
			InitializeComponent();
			BackgroundImage = "fond_ralrimex_background_square";

			// Read once at construction, so the list shows the documents of whichever objet was
			// current when the page was created.
			var documents = ObjetSessionService.Instance.CurrentObjet.DocumentsList;
			listView.ItemsSource = documents;
		}

		public async void ItemTapped(object sender, ItemTappedEventArgs args)
		{
			if (this.AcquireTapLock())
			{
				if (args == null)
					return;

				Document document = (args.Item as Document);
				if(string.IsNullOrEmpty(document.FileName) == false && document.FileName.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase) == true)
				{
					var link = document.FileName;

					// The documents host in the link is rewritten to match the preprod or QA
					// environment found in RestService.HOST; for any other host the stored link is
					// opened unchanged.
					if (RestService.HOST.Contains(".clients.preprod."))
					{
						// Preprod
						link = link.Replace("docs.service.example", "docs.clients.preprod.service.example");
					}
					else if (RestService.HOST.Contains(".clients.qa."))
					{
						// Qa
						link = link.Replace("docs.service.example", "docs.clients.qa.service.example");
					}

					Device.OpenUri(new UriBuilder(link).Uri);
				}
				else
				{
					await DisplayAlert(GarroVia.Localization.Loc.Common_Error, GarroVia.Localization.Loc.DLP_ErrorCannotOpen, Loc.Common_Ok);
				}

				this.ReleaseTapLock();
			}
		}
	}
}
