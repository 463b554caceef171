/*
 * Lets the user photograph the remaining faces of a room, one selected face at a time, and records
 * each result in the session. Tapping the camera image sends a "TakePicture" message, shows a wait
 * dialog and disables the image. FileProcessingService later raises FileProcessed, which turns the
 * file into a Photo tagged with SelectedPosition and Room. The session then stores it, and the
 * position bar is rebuilt. InitPositionBar and FaceSelection share cubeImages, selectionImages and
 * SelectedPosition to track which face is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;

using GarroVia.Services;
using GarroVia.Models;
using Loc = GarroVia.Localization.Loc;

using PhotoProofLibrary;
using PhotoProofLibrary.Args;

namespace GarroVia.Pages.Camera
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TakeRoomPicturePage : ContentPage
	{
		/// <summary>
		/// Image resource names for the four faces; InitPositionBar and FaceSelection translate
		/// between these and the "NORTH"/"SOUTH"/"EAST"/"WEST" strings the session uses.
		/// </summary>
		private const string North = "room_north";
		private const string South = "room_south";
		private const string West = "room_west";
		private const string East = "room_east";

		private FileProcessingService fileProcessingService;
		private bool registeredToEvent;

		/// <summary>
		/// Written only by InitPositionBar and FaceSelection, and stamped onto each processed photo
		/// as its Position.
		/// </summary>
		public string SelectedPosition;
		public int Room;


		public TakeRoomPicturePage()
		{
			InitializeComponent();
			TapGestureRecognizer tgr = new TapGestureRecognizer();
			tgr.Tapped += TakePictureMessage;
			TakePictureImage.GestureRecognizers.Add(tgr);

			// Subscription happens only here, so once OnDisappearing unsubscribes, this instance
			// receives no further processed files.
			this.fileProcessingService = FileProcessingService.Instance;
			if(!this.registeredToEvent)
			{
				this.registeredToEvent = true;
				this.fileProcessingService.FileProcessed += FileProcessed;
			}
			// Created hidden because show is false; it is shown when a picture is requested and
			// hidden by FileProcessed on success or failure.
			this.waitDialog = UserDialogs.Instance.Loading(Loc.TRP_Processing, null, null, false, MaskType.Gradient);

			this.Room = ObjetSessionService.Instance.CurrentCategoryWanted;
			this.InitPositionBar();
		}


		protected override void OnDisappearing()
		{
			this.fileProcessingService.FileProcessed -= FileProcessed;
			this.registeredToEvent = false;

			base.OnDisappearing();
		}


		// Gesture
		public void TakePictureMessage(object sender, EventArgs eventArgs)
		{
			// The image stays disabled until FileProcessed re-enables it, blocking repeat taps
			// while one capture is pending.
			MessagingCenter.Send(this, "TakePicture", "TakePicture");
			this.waitDialog.Show();
			TakePictureImage.IsEnabled = false;
		}

		private void FileProcessed(object sender, ProcessedFileEventArgs e)
		{
			// Builds the session photo from the processed file, tagging it with the position
			// selected when the event arrives and the current room; only the file name is kept,
			// e.g. "/data/x/p1.jpg" becomes "p1.jpg".
			try
			{
				// File
				Models.Photo f = new Models.Photo()
				{
					FilePath = System.IO.Path.GetFileName(e.File.FilePath),
					Idx = e.File.Idx,
					Location = Models.Location.From(e.File.Location),
					// Photo
					Position = SelectedPosition,
					Category = Room,
					// Timestamp
					Timestamp = new Models.Timestamp
					{
						DownloadUrl = e.File.Timestamp.downloadUrl,
						TimestampEpoch = e.File.Timestamp.timestamp,
						TopicIdx = e.File.Timestamp.topicIdx,
						TransactionId = e.File.Timestamp.transactionId,
						Url = e.File.Timestamp.url,
						TSAUrl = e.File.Timestamp.tsaUrl
					}
				};

				// Session and UI updates run on the main thread; rebuilding the bar drops the face
				// just photographed and selects the next remaining one, and the page is popped
				// once the room needs no more pictures.
				Device.BeginInvokeOnMainThread(() =>
				{
					this.waitDialog.Hide();
					ObjetSessionService.Instance.AddPhoto(f);
					this.InitPositionBar();
					if (!ObjetSessionService.Instance.CanTakeRoomPictures(Room))
					{
						PageNavigationService.Instance.Pop();
					}
					TakePictureImage.IsEnabled = true;
				});
			}
			catch (Exception)
			{
				// Any failure while building the photo leaves the page and shows a generic error;
				// no photo is added.
				Device.BeginInvokeOnMainThread(() =>
				{
					this.waitDialog.Hide();
					PageNavigationService.Instance.Pop();
					UserDialogs.Instance.Alert(Loc.TRP_ErrorMessage, Loc.Common_Error, Loc.Common_Ok);
				});
			}
		}

		private void InitPositionBar()
		{
			// A size of 40 gives 40x40 face icons and 20x20 indicators, each with 20 units of
			// margin on left and right.
			var Size = 40;
			PositionsLayout.Children.Clear();

			List<string> desired_res = new List<string>();
			List<string> result = ObjetSessionService.Instance.RemainingPictureForRoom(Room);

			// The order is fixed as north, south, east, west regardless of the returned order;
			// e.g. remaining ["WEST","SOUTH"] yields room_south then room_west, and SOUTH becomes
			// selected. If none remain, the bar is empty and SelectedPosition keeps its previous
			// value.
			if (result.Contains("NORTH"))
			{
				desired_res.Add(North);
			}
			if (result.Contains("SOUTH"))
			{
				desired_res.Add(South);
			}
			if (result.Contains("EAST"))
			{
				desired_res.Add(East);
			}
			if (result.Contains("WEST"))
			{
				desired_res.Add(West);
			}

			// Fresh maps on each rebuild: cubeImages finds a face icon by resource name, and
			// selectionImages finds the indicator under an icon.
			cubeImages = new Dictionary<string, Image>();
			selectionImages = new Dictionary<Image, Image>();

			bool first = true;
			foreach (string res in desired_res)
			{
				Image img = new Image
				{
					Source = res,
					HeightRequest = Size,
					WidthRequest = Size,
					Margin = new Thickness(Size / 2, 0, Size / 2, 0)
				};
				Image selectionImg;

				if (first)
				{
					switch (res)
					{
						case North:
							SelectedPosition = "NORTH";
							break;
						case South:
							SelectedPosition = "SOUTH";
							break;
						case East:
							SelectedPosition = "EAST";
							break;
						case West:
							SelectedPosition = "WEST";
							break;
					}
					selectionImg = new Image
					{
						Source = "up",
						HeightRequest = Size / 2,
						WidthRequest = Size / 2,
						Margin = new Thickness(Size / 2, 0, Size / 2, 0)
					};
					first = false;
				}
				else
				{
					// Unselected faces get an indicator with an empty source, keeping its 20-unit
					// slot but showing nothing.
					selectionImg = new Image
					{
						Source = "",
						HeightRequest = Size / 2,
						WidthRequest = Size / 2,
						Margin = new Thickness(Size / 2, 0, Size / 2, 0)
					};
				}

				StackLayout dispositionLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Start
				};


				TapGestureRecognizer tappyFaces = new TapGestureRecognizer();
				tappyFaces.Tapped += FaceSelection;
				img.GestureRecognizers.Add(tappyFaces);

				cubeImages.Add(res, img);

				selectionImages.Add(img, selectionImg);

				dispositionLayout.Children.Add(img);
				dispositionLayout.Children.Add(selectionImg);

				PositionsLayout.Children.Add(dispositionLayout);
			}
		}




		private Dictionary<string, Image> cubeImages;
		private Dictionary<Image, Image> selectionImages;
		
		private IProgressDialog waitDialog;

		private void FaceSelection(object sender, EventArgs args)
		{
			Image tappedImage = sender as Image;


			string pos = "";
			switch (SelectedPosition)
			{
				case "NORTH":
					pos = North;
					break;
				case "SOUTH":
					pos = South;
					break;
				case "WEST":
					pos = West;
					break;
				case "EAST":
					pos = East;
					break;
				default:
					throw new ArgumentException("SelectedPosition is not a valid position !");
			}

			// Clears the current selection's indicator before marking the tapped face; tapping the
			// already selected face clears and then sets the same indicator.
			selectionImages[cubeImages[pos]].Source = "";
			
			selectionImages[tappedImage].Source = "up";

			// Reverse lookup from the tapped icon to its resource name, which is then mapped back
			// to the session position string.
			var key = cubeImages.FirstOrDefault(x => (x.Value == tappedImage)).Key;
			switch (key)
			{
				case North:
					SelectedPosition = "NORTH";
					break;
				case South:
					SelectedPosition = "SOUTH";
					break;
				case East:
					SelectedPosition = "EAST";
					break;
				case West:
					SelectedPosition = "WEST";
					break;
				default:
					throw new ArgumentException("SelectedPosition is not a valid position !");
			}
		}
	}
}
