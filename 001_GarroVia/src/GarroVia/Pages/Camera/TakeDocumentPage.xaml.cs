/*
 * Page for photographing a document: tapping the capture image broadcasts a "TakePicture" message,
 * shows a loading dialog and disables the button until a result arrives. The page listens for the
 * file processing service's FileProcessed event only while it is visible. When that event fires,
 * it turns the processed file into a Photo with position "DOC", adds it to the session and pops
 * the page; on failure it pops and shows an error alert. A single-entry position bar shows which
 * face is selected.
 */
using GarroVia.Localization;
using GarroVia.Models;
using GarroVia.Services;
using Acr.UserDialogs;
using PhotoProofLibrary;
using PhotoProofLibrary.Args;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Pages.Camera
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TakeDocumentPage : ContentPage
	{
		/// <summary>
		/// Cube dictionary key and image source name for the single face; SelectedPosition uses the
		/// separate code "DOC", and FaceSelection maps between the two.
		/// </summary>
		private const string Doc = "document";

		private FileProcessingService fileProcessingService;
		/// <summary>
		/// Keeps the handler from being added twice when OnAppearing runs again, and lets
		/// OnDisappearing remove it so a hidden page gets no events.
		/// </summary>
		private bool registeredToEvent;
		public string SelectedPosition;
		private Dictionary<string, Image> cubeImages;
		/// <summary>
		/// Maps each face's cube image to the marker below it; marker source "up" shows the
		/// selection and an empty source hides it.
		/// </summary>
		private Dictionary<Image, Image> selectionImages;
		private IProgressDialog waitDialog;

		public TakeDocumentPage()
		{
			InitializeComponent();

			var takePictureGestureRecognizerGestureRecognizer = new TapGestureRecognizer();
			takePictureGestureRecognizerGestureRecognizer.Tapped += TakePictureMessage;
			TakePictureImage.GestureRecognizers.Add(takePictureGestureRecognizerGestureRecognizer);

			fileProcessingService = FileProcessingService.Instance;
			// Created once and reused: shown when a capture starts, hidden on both the success and
			// the error path of FileProcessed.
			waitDialog = UserDialogs.Instance.Loading("Traitement de la photo", null, null, false, MaskType.Gradient);
			InitPositionBar();
			SelectedPosition = "DOC";
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (!registeredToEvent)
			{
				registeredToEvent = true;
				fileProcessingService.FileProcessed += FileProcessed;
			}
		}

		protected override void OnDisappearing()
		{
			if (registeredToEvent)
			{
				fileProcessingService.FileProcessed -= FileProcessed;
				registeredToEvent = false;
			}

			base.OnDisappearing();
		}

		/// <summary>
		/// The capture is done by whatever subscribes to "TakePicture"; the button is not
		/// re-enabled here because the page is popped once processing finishes.
		/// </summary>
		public void TakePictureMessage(object sender, EventArgs eventArgs)
		{
			MessagingCenter.Send(this, "TakePicture", "TakePicture");
			waitDialog.Show();
			TakePictureImage.IsEnabled = false;
		}

		private void FileProcessed(object sender, ProcessedFileEventArgs e)
		{
			try
			{
				// Only the file name is kept, not the directory, and the position is always "DOC".
				var photo = new Models.Photo
				{
					FilePath = System.IO.Path.GetFileName(e.File.FilePath),
					Idx = e.File.Idx,
					Location = Location.From(e.File.Location),
					Position = "DOC",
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


				// Dialog, session and navigation calls go through the main thread whichever thread
				// raised the event.
				Device.BeginInvokeOnMainThread(() =>
				{
					waitDialog.Hide();
					ObjetSessionService.Instance.AddPhoto(photo);
					PageNavigationService.Instance.Pop();
				});
			}
			catch (Exception)
			{
				// Reached if building the photo throws, for example when e.File.Timestamp is null.
				Device.BeginInvokeOnMainThread(() =>
				{
					waitDialog.Hide();
					PageNavigationService.Instance.Pop();
					UserDialogs.Instance.Alert(Loc.TDP_ErrorMessage, Loc.Common_Error, Loc.Common_Ok);
				});
			}
		}

		private void InitPositionBar()
		{
			// With 40, each cube is 40x40 with 20 on each side, and each marker is 20x20.
			var cubesHeightWidth = 40;
			var faces = new List<string> { Doc };
			cubeImages = new Dictionary<string, Image>();
			selectionImages = new Dictionary<Image, Image>();

			foreach (var face in faces)
			{
				var cubeImage = new Image
				{
					Source = face,
					HeightRequest = cubesHeightWidth,
					WidthRequest = cubesHeightWidth,
					Margin = new Thickness(cubesHeightWidth / 2, 0, cubesHeightWidth / 2, 0),
				};

				Image selectionImage;
				// Only the Doc face starts with the "up" marker, matching the "DOC" that the
				// constructor assigns to SelectedPosition.
				if (face.Equals(Doc))
				{
					selectionImage = new Image
					{
						Source = "up",
						HeightRequest = cubesHeightWidth / 2,
						WidthRequest = cubesHeightWidth / 2,
						Margin = new Thickness(cubesHeightWidth / 2, 0, cubesHeightWidth / 2, 0)
					};
				}
				else
				{
					selectionImage = new Image
					{
						Source = "",
						HeightRequest = cubesHeightWidth / 2,
						WidthRequest = cubesHeightWidth / 2,
						Margin = new Thickness(cubesHeightWidth / 2, 0, cubesHeightWidth / 2, 0)
					};
				}


				var faceLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Start
				};

				var faceGestureRecognizer = new TapGestureRecognizer();
				faceGestureRecognizer.Tapped += FaceSelection;
				cubeImage.GestureRecognizers.Add(faceGestureRecognizer);

				cubeImages.Add(face, cubeImage);
				selectionImages.Add(cubeImage, selectionImage);

				faceLayout.Children.Add(cubeImage);
				faceLayout.Children.Add(selectionImage);
				PositionsLayout.Children.Add(faceLayout);
			}
		}

		private void FaceSelection(object sender, EventArgs args)
		{
			var tappedImage = sender as Image;

			var position = Doc;
			// Converts the current code to its cube key; any code other than "DOC" throws.
			switch (SelectedPosition)
			{
				case "DOC":
					position = Doc;
					break;
				default:
					throw new ArgumentException("SelectedPosition is not a valid position !");
			}

			// Clears the old marker before setting the new one so only one shows; with one face,
			// both lines hit the same marker and it ends as "up".
			selectionImages[cubeImages[position]].Source = "";
			selectionImages[tappedImage].Source = "up";
			// Reverse lookup by image reference recovers the tapped face's key, which is then
			// mapped back to its code.
			var faceSelected = cubeImages.FirstOrDefault(x => x.Value == tappedImage).Key;

			if (faceSelected == Doc)
			{
				SelectedPosition = "DOC";
			}
			else
			{
				throw new ArgumentException("SelectedPosition is not a valid position !");
			}
		}
	}
}
