/*
 * Shows the verification results for one photo file. The path constructor titles the page with the
 * text after the last '/', previews the file and starts a FileInformationWorker. Its Verified,
 * GotLocation and GotTimestamp events each refresh one status icon on the main thread through the
 * Set* methods, which map ProcessingFile and location statuses to image files. The share and
 * view-timestamp actions are guarded by the ITapLock acquire/release pair, and CanDelete turns
 * true only once the timestamp result has arrived.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PhotoProofLibrary;
using Rg.Plugins.Popup.Services;
using PhotoProofLibrary.Args;
using Plugin.Settings;
using GarroVia.Localization;
using GarroVia.Interfaces;
using GarroVia;

namespace PhotoProof {
	public partial class PhotoDetailsPage : ContentPage, ITapLock {
		/// <summary>
		/// The path passed to the constructor; it feeds the title, the preview and the share call.
		/// </summary>
		private string FilePath;
		private string smallIdx;
		private string timestampUrl;
		private ProcessingFile processingFile;
		/// <summary>
		/// Stays false until FileInformationWorker_GotTimestamp has run.
		/// </summary>
		private bool CanDelete;
        

		/// <summary>
		/// State required by ITapLock, which this page implements so that AcquireTapLock and
		/// ReleaseTapLock can guard the share and view-timestamp taps.
		/// </summary>
		public TapLockVars TapLockVars { get; set;} 

		// STATUS COLORS
		private Xamarin.Forms.Color Orange = new Xamarin.Forms.Color(0xFF/255.0,0x8D/255.0,0x0/255.0);
		/// <summary>
		/// Channels are byte values divided by 255.0 so Color receives values from 0 to 1; for
		/// example, Orange's green channel 0x8D gives 141/255 ≈ 0.553.
		/// </summary>
		private Xamarin.Forms.Color Red = new Xamarin.Forms.Color(0xFF/255.0,0x00/255.0,0x0/255.0);
		private Xamarin.Forms.Color Green = new Xamarin.Forms.Color(0x0/255.0,0xFF/255.0,0x0/255.0);

		// PUBLIC FUNCTIONS
		// ================
		public PhotoDetailsPage() {
			// Only builds the XAML; no worker is started, so the status icons keep their XAML
			// state.
			InitializeComponent();
		}

		public PhotoDetailsPage(string filePath) {
			InitializeComponent();
			CanDelete = false;
			FilePath = filePath;
			// remove folder structure for title
			this.Title = filePath.Substring(FilePath.LastIndexOf('/') + 1, (FilePath.Length - (FilePath.LastIndexOf('/') + 1)));
			Preview.Source = FilePath;
            
			this.SizeChanged += OnSizeChanged;
			//add onclick event handler to all 3 statuses
			TapGestureRecognizer onTap = new TapGestureRecognizer();
			onTap.Tapped += OpenHelp;
			VerificationStatus.GestureRecognizers.Add(onTap);
			LocationStatus.GestureRecognizers.Add(onTap);
			TimestampStatus.GestureRecognizers.Add(onTap);

			//Add events for results
			FileInformationWorker worker = new FileInformationWorker(filePath);
			worker.Verified += FileInformationWorker_Verified;
			worker.GotLocation += FileInformationWorker_GotLocation;
			worker.GotTimestamp += FileInformationWorker_GotTimestamp;
			worker.Run();
		}

        //HELP BUTTON PRESSED
		async void OpenHelp(object sender, EventArgs e)
		{
		}

		private async void OnDeleteFile(object sender, EventArgs e)
		{
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		// EVENT HANDLERS
		// ==============

		private void Handle_RefreshCurrentViewedFile(object sender, ProcessedFileEventArgs e)
		{
			// Applies all three updates in order on the caller's thread, with no main-thread
			// marshalling.
			SetIntegrity(e.File);
			SetLocation(e.File);
			SetTimestamp(e.File);
		}

		void FileInformationWorker_Verified(object sender, ProcessedFileEventArgs e)
		{
			// Queued with BeginInvokeOnMainThread because SetIntegrity changes view properties.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
				SetIntegrity(e.File);
			});
		}

		void FileInformationWorker_GotLocation(object sender, ProcessedFileEventArgs e)
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {

				SetLocation(e.File);

			});
		}

		void FileInformationWorker_GotTimestamp(object sender, ProcessedFileEventArgs e)
		{
			// The handler opens a popup for this file's ProcessingFile and disables the button
			// while the push is awaited, so a second tap cannot push a second popup.
			DetailsPopupButton.Clicked += async (sender1, e1) =>
			{
				DetailsPopupButton.IsEnabled = false;
				// Slide up popup
				await PopupNavigation.PushAsync(new PopUpDetailsPage(e.File), true);
				DetailsPopupButton.IsEnabled = true;
			};
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {

				DetailsPopupButton.IsEnabled = true;
				// A file whose timestamp could not be fetched (NOCONNECTION) is shown as having no
				// connection instead of a timestamp state.
				if (e.File.Status != ProcessingFile.StatusCode.NOCONNECTION) {
					SetTimestamp(e.File);
				} else {
					SetNoConnection();
				}
			});
			// Set right after the UI update is queued, not after it has run.
			CanDelete = true;
		}
			

		private void OnDemoing()
		{
		}

		private void OnShareClick(object sender, EventArgs e)
		{
			// When the lock is already held the tap is ignored.
			if (this.AcquireTapLock()) {

				Device.BeginInvokeOnMainThread(() => {
					DependencyService.Get<IShare> ().ShareDocumentFile (FilePath);
					DisplayAlert(Loc.PDP_AlertShareTitle,  Loc.PDP_AlertShareMessage,Loc.Common_Ok);
					// DisplayAlert is not awaited, so the lock is released once the alert is shown
					// rather than when it is dismissed.
					this.ReleaseTapLock();
				});
			}
		}

		// PRIVATE FUNCTIONS
		// =================

		// Fill in Status for Present
		public void SetNoConnection()
		{
			// Replaces only the timestamp icon; the integrity and location icons are untouched.
			TimestampStatus.Source = ImageSource.FromFile("ic_report_problem_white_24dp.png");
		}

		// Fill in Status for Timestamp
		public void SetTimestamp(ProcessingFile processingFile)
		{
			if (processingFile.Status == ProcessingFile.StatusCode.CANNOTTIMESTAMP) {
				TimestampStatus.Source = ImageSource.FromFile("timestamp_red.png");

			} else {
				// Stored for the view-timestamp button; it is set only when the status is not
				// CANNOTTIMESTAMP, so before that the button opens a null URL.
				timestampUrl = processingFile.Timestamp.url;
				if (processingFile.Status == ProcessingFile.StatusCode.TIMESTAMPED &&
				    processingFile.Timestamp.downloadUrl != null &&
				    processingFile.Timestamp.transactionId != null) {

					TimestampStatus.Source = ImageSource.FromFile("timestamp_green.png");
				} else {
					TimestampStatus.Source = ImageSource.FromFile("timestamp_green.png");
				}
			}
		}

		public void SetLocation(ProcessingFile file)
		{
			// A missing location, UNINITIALIZED or UNAVAILABLE all show orange; only MOCK shows red
			// and every other status shows green.
			if (file.Location == null
			    || file.Location.Status == KXLocation.StatusCode.UNINITIALIZED
			    || file.Location.Status == KXLocation.StatusCode.UNAVAILABLE) {
				LocationStatus.Source = ImageSource.FromFile("location_orange.png");
			} else if (file.Location.Status == KXLocation.StatusCode.MOCK) {
				LocationStatus.Source = ImageSource.FromFile("location_red.png");
			} else {
				LocationStatus.Source = ImageSource.FromFile("location_green.png");
			}
		}

		// Fill in Status for Integrity
		public void SetIntegrity(ProcessingFile file)
		{
			// Only KEEEXED shows the certified badge and category icon; statuses not listed here leave
			// the integrity icon unchanged.
			switch (file.Status) {
                case ProcessingFile.StatusCode.KEEEXED:
                    VerificationStatus.Source = ImageSource.FromFile("integrity_green.png");
                    CertifiedImage.IsVisible = true;
                    CategoryImage.IsVisible = true;

					// The category is matched exactly against four fixed strings, each picking its
					// own icon; any other value falls through to situations_misc.png.
					if (file.Category.Equals("ruroh-vihed-pokos-vuhek-digan-carak-gemuv-figib-zeryg-torep-sicoh-momus-bynuv-niduk-fynyt-sosag-lyxor")) {
						CategoryImage.Source = "situations_car.png";
					} else if (file.Category.Equals("recov-tycin-mozac-gyzam-mehok-nokyn-gyreb-depal-pabal-camul-lokyc-kizib-fimeh-teluz-zihup-mipol-lixyr")) {
						CategoryImage.Source = "situations_audit.png";
					} else if (file.Category.Equals("retok-hiduk-hucif-masad-mycip-kusuz-gucim-gafop-monur-vedus-zikur-gogev-cynuc-havuv-vupuc-nevar-vuxor")) {
						CategoryImage.Source = "situations_home.png";
					} else if (file.Category.Equals("rivec-hufob-fezot-paceh-myvic-meryc-timen-ticok-syveh-purad-vusaf-lupib-pasob-kazuk-gemar-mehas-sexir")) {
						CategoryImage.Source = "situations_logistics.png";
                    } else { 
						CategoryImage.Source = "situations_misc.png";
                    }
                    break;
                // MODIFIED, INVALIDSIGNATURE and ORIGINAL all show the red icon. Unlike KEEEXED,
                // these cases do not change CertifiedImage or CategoryImage visibility, so those
                // images keep their previous state.
                case ProcessingFile.StatusCode.MODIFIED:
					VerificationStatus.Source = ImageSource.FromFile("integrity_red.png");
                    break;
                case ProcessingFile.StatusCode.INVALIDSIGNATURE:
					VerificationStatus.Source = ImageSource.FromFile("integrity_red.png");
                    break;
                case ProcessingFile.StatusCode.ORIGINAL:
					VerificationStatus.Source = ImageSource.FromFile("integrity_red.png");
                    break;

			}
		}
			
		void OnSizeChanged(object sender, EventArgs e)
		{
			//scale and layout code
			if (Preview.Width / Preview.Height > 0) {
				// Sizes the preview to the page's full Width and Height each time the page size
				// changes.
				Preview.WidthRequest = Width;
				Preview.HeightRequest = Height;
			} else {
				Preview.WidthRequest = Width;
				Preview.HeightRequest = Height;
			}
		}

		void ViewTimestampButton_Clicked(object sender, EventArgs e)
		{
			if (this.AcquireTapLock ()) {
				// The page's lock is released as soon as OpenUri returns.
				Device.OpenUri (new Uri (timestampUrl));
				this.ReleaseTapLock ();
			}
		}
 	}
}
