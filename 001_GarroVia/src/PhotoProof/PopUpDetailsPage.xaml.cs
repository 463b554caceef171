using System;
using System.Threading.Tasks;
using GarroVia.Interfaces;
using GarroVia.Localization;
using PhotoProof.Source.UI.Gallery;
using PhotoProofLibrary;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

namespace PhotoProof
{
	public partial class PopUpDetailsPage : PopupPage, ITapLock
    {
		/// <summary>
		/// Colors
		/// </summary>
		Color Orange = Color.FromHex("#f3921f");
		Color Red = Color.FromHex("#d33215");
		Color Green = Color.FromHex("#8ab832");
		public TapLockVars TapLockVars { get; set; }

        ProcessingFile currentFile;
        string timestampUrl;

		public PopUpDetailsPage()
		{
			InitializeComponent();

			// Darken the popup background
			this.BackgroundColor = new Color(0, 0, 0, 0.4);
		}

		/// <summary>
		/// Fills the three status rows from one file. Timestamp details are only read once the file
		/// is not NOCONNECTION; without a connection the row shows the no-connection message
		/// instead.
		/// </summary>
		public PopUpDetailsPage(ProcessingFile processingFile)
		{
			InitializeComponent();
			currentFile = processingFile;

			// Darken the popup background
            this.BackgroundColor = new Color(0, 0, 0, 0.4);

			// Set integrity status & color
			SetIntegrity(processingFile);

			// Set location status & color
			SetLocation(processingFile);

			// Set Timestamp
			if (processingFile.Status != ProcessingFile.StatusCode.NOCONNECTION) // Not NOCONNECTION
				SetTimestamp(processingFile);
			else
			    SetNoConnection();
        }

        /// <summary>
        /// Pops the top popup with animation; the returned task is not awaited.
        /// </summary>
        void BtnCloseOnClicked(object sender, EventArgs eventArgs)
		{
			PopupNavigation.PopAsync(true);
		}

        async void OnCancelTimestamp(object sender, EventArgs eventArgs)
        {
        }

        /// <summary>
        /// Shown in orange with a warning icon when the timestamp could not be fetched.
        /// </summary>
        public void SetNoConnection()
        {
            // Set the Text
            TimestampLabel.Text = Loc.PUDP_TS_NoNet;
            TimestampLabel.TextColor = Orange;
            TimestampStatus.Source = ImageSource.FromFile("ic_report_problem_white_24dp.png");
        }

        /// <summary>
        /// Picks one of four states in order: none or error (red), blockchain and TSA (green, with
        /// view button), TSA only, blockchain only, otherwise still in progress (orange). Branch
        /// order matters: the first test needs both URLs and the TIMESTAMPED status.
        /// </summary>
        public void SetTimestamp(ProcessingFile processingFile)
		{
			// No Timestamp
            if (processingFile.Status == ProcessingFile.StatusCode.CANNOTTIMESTAMP || processingFile.Timestamp == null)
			{
                TimestampLabel.Text = Loc.PUDP_TS_No;
				TimestampLabel.TextColor = Red;
				TimestampStatus.Source = ImageSource.FromFile("timestamp_red.png");
			}
			else
            {
                // Stored before the branches so the click handler can read it later; it may be
                // null if the timestamp has no url.
                timestampUrl = processingFile.Timestamp.url;

                // Timestamp OK and Download Url OK so Blockchain And TSA timestamp
                if (processingFile.Status == ProcessingFile.StatusCode.TIMESTAMPED && processingFile.Timestamp.downloadUrl != null && processingFile.Timestamp.tsaUrl != null)
				{
					long date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
					// Timestamp is milliseconds since the Unix epoch; times 10000 gives ticks (100
					// ns each), so 1500 ms adds 15,000,000 ticks, 1.5 s past 1970-01-01. The
					// result has Kind Unspecified but holds UTC time, which is why " GMT" is added
					// by hand.
					DateTime dateTime = new DateTime(date + (processingFile.Timestamp.timestamp * 10000));

                    // Three lines: status, date (e.g. 2020-Jan-05), then time with a GMT suffix.
                    TimestampLabel.Text = Loc.PUDP_TS_Ok+"\n"+string.Format(Loc.PUDP_TS_Ok_Date, dateTime.ToString("yyyy-MMM-dd"))+"\n"+string.Format(Loc.PUDP_TS_Ok_Time, dateTime.ToString("HH:mm:ss")+" GMT");
                    
					TimestampLabel.TextColor = Green;
					TimestampStatus.Source = ImageSource.FromFile("timestamp_green.png");

					ViewTimestampButton.IsVisible = true;
					// The handler is attached only in this branch, which is the only one that
					// shows the button, so timestampUrl was set just above before any tap can
					// reach it.
					ViewTimestampButton.Clicked += ViewTimestampButton_Clicked;
                }
                // Timestamp OK ans TSA Ok - No download Url is TSA Timestamp
				else if (processingFile.Timestamp.tsaUrl != null)
				{
					long date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
					// Same millisecond-to-tick conversion as the blockchain-and-TSA branch.
					DateTime dateTime = new DateTime(date + (processingFile.Timestamp.timestamp * 10000));

                    TimestampLabel.Text = Loc.PUDP_TS_TSAOk+"\n"+string.Format(Loc.PUDP_TS_Ok_Date, dateTime.ToString("yyyy-MMM-dd"))+"\n"+string.Format(Loc.PUDP_TS_Ok_Time, dateTime.ToString("HH:mm:ss")+" GMT");
                    
					TimestampLabel.TextColor = Green;
					TimestampStatus.Source = ImageSource.FromFile("timestamp_green.png");

					// Cancel TSA Button
					CancelTimestampButton.IsVisible = false;
                }
                // Timestamp OK - Download URL - No TSA URL So Blockchain Ok - No TSA Ok So Waiting
				else if (processingFile.Timestamp.downloadUrl != null)
				{
					long date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
					// Same millisecond-to-tick conversion as the blockchain-and-TSA branch.
					DateTime dateTime = new DateTime(date + (processingFile.Timestamp.timestamp * 10000));

                    TimestampLabel.Text = Loc.PUDP_TS_OkBlkCh+"\n"+string.Format(Loc.PUDP_TS_Ok_Date, dateTime.ToString("yyyy-MMM-dd"))+"\n"+string.Format(Loc.PUDP_TS_Ok_Time, dateTime.ToString("HH:mm:ss")+" GMT");

					TimestampLabel.TextColor = Green;
					TimestampStatus.Source = ImageSource.FromFile("timestamp_green.png");

                    // Cancel TSA Button
					CancelTimestampButton.IsVisible = false;
				}
				else
                {
                    // Timestamp encours
                    TimestampLabel.Text = Loc.PUDP_TS_InProcessing;
                    TimestampLabel.TextColor = Orange;
                    TimestampStatus.Source = ImageSource.FromFile("timestamp_orange.png");
                }
			}
		}

		/// <summary>
		/// Missing location, UNAVAILABLE and UNINITIALIZED all count as lost (orange); MOCK is red; any other
		/// status shows coordinates and the map.
		/// </summary>
		public void SetLocation(ProcessingFile file)
		{
			// Location Lost
            if (file.Location == null || file.Location.Status == KXLocation.StatusCode.UNAVAILABLE || file.Location.Status == KXLocation.StatusCode.UNINITIALIZED)
			{
				LocationLabel.Text = Loc.PUDP_GPS_Ko;
				LocationLabel.TextColor = Orange;
				LocationStatus.Source = ImageSource.FromFile("location_orange.png");
			}
			else if (file.Location.Status == KXLocation.StatusCode.MOCK)
			{
                LocationLabel.Text = Loc.PUDP_GPS_MaybeFake;
				LocationLabel.TextColor = Red;
				LocationStatus.Source = ImageSource.FromFile("location_red.png");
			}
            else
            {
                LocationLabel.Text = String.Format(Loc.PUDP_GPS_Lat, file.Location.Latitude) + "\n" + String.Format(Loc.PUDP_GPS_Long, file.Location.Longitude);

                LocationLabel.TextColor = Green;
                LocationStatus.Source = ImageSource.FromFile("location_green.png");

                // Set the map
                Task.Run(async() =>
                {
                    // Polls every 500 ms off the UI thread until the named map field is set, then
                    // does all map work on the main thread as Xamarin.Forms requires.
                    do
                    {
                        await Task.Delay(500);
                    }
                    while (SmallMap == null);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SmallMap.IsVisible = true;
                        // Centres a 200 m radius region on the photo position.
                        SmallMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(file.Location.Latitude, file.Location.Longitude), Distance.FromMeters(200)));

                        var pin = new Pin
                        {
                            Type = PinType.Place,
                            Position = new Position(file.Location.Latitude, file.Location.Longitude),
                            Label = file.Idx.Substring(0, 5)
                        };
                        SmallMap.Pins.Add(pin);

                        SmallMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(file.Location.Latitude, file.Location.Longitude), Distance.FromMeters(200)));
                        SmallMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(file.Location.Latitude, file.Location.Longitude), Distance.FromMeters(200)));

                    });
                });
            }
		}

		/// <summary>
		/// Every status that reaches a verdict other than MODIFIED, INVALIDSIGNATURE or CANNOTKEEEX
		/// shows the green "ok" text with the first 17 characters of Idx; Substring throws if Idx
		/// is shorter than 17. Unlisted statuses leave the row untouched.
		/// </summary>
		public void SetIntegrity(ProcessingFile file)
		{
			// Check file integrity 
			switch (file.Status)
			{
			case ProcessingFile.StatusCode.TIMESTAMPINPROGRESS:
                VerificationLabel.Text = String.Format(Loc.PUDP_KX_Ok, file.Idx.Substring(0, 17));
				VerificationLabel.TextColor = Green;
				VerificationStatus.Source = ImageSource.FromFile("integrity_green.png");
				break;
			case ProcessingFile.StatusCode.TIMESTAMPED:
                VerificationLabel.Text = String.Format(Loc.PUDP_KX_Ok, file.Idx.Substring(0, 17));
				VerificationLabel.TextColor = Green;
				VerificationStatus.Source = ImageSource.FromFile("integrity_green.png");
				break;
			case ProcessingFile.StatusCode.CANNOTTIMESTAMP:
                VerificationLabel.Text = String.Format(Loc.PUDP_KX_Ok, file.Idx.Substring(0, 17));
				VerificationLabel.TextColor = Green;
				VerificationStatus.Source = ImageSource.FromFile("integrity_green.png");
				break;
			case ProcessingFile.StatusCode.NOCONNECTION:
                VerificationLabel.Text = String.Format(Loc.PUDP_KX_Ok, file.Idx.Substring(0, 17));
				VerificationLabel.TextColor = Green;
				VerificationStatus.Source = ImageSource.FromFile("integrity_green.png");
				break;
			case ProcessingFile.StatusCode.KEEEXED:
                VerificationLabel.Text = String.Format(Loc.PUDP_KX_Ok, file.Idx.Substring(0, 17));
				VerificationLabel.TextColor = Green;
				VerificationStatus.Source = ImageSource.FromFile("integrity_green.png");
           		break;
			case ProcessingFile.StatusCode.MODIFIED:
                VerificationLabel.Text = Loc.PUDP_KX_Modified;
				VerificationLabel.TextColor = Red;
				VerificationStatus.Source = ImageSource.FromFile("integrity_red.png");
				break;
			case ProcessingFile.StatusCode.INVALIDSIGNATURE:
                VerificationLabel.Text = Loc.PUDP_KX_InvalidSignature;
				VerificationLabel.TextColor = Red;
				VerificationStatus.Source = ImageSource.FromFile("integrity_red.png");
				break;
			case ProcessingFile.StatusCode.CANNOTKEEEX:
				{
                    VerificationLabel.Text = Loc.PUDP_KX_NotKeeexed;
					VerificationLabel.TextColor = Red;
                    VerificationStatus.Source = ImageSource.FromFile("integrity_red.png");

					break;
				}
			default:
				break;
			}
		}

		void ViewTimestampButton_Clicked(object sender, EventArgs e)
		{
			// The tap lock keeps a quick double tap from opening the proof twice.
			if (this.AcquireTapLock())
			{
                // new Uri throws if timestampUrl is null or not an absolute URI.
                Device.OpenUri(new Uri(timestampUrl));
				this.ReleaseTapLock();
			}
		}

	}
}
