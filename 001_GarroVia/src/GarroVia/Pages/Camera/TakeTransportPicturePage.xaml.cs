/*
 * Lets the user pick one of five transport stages and take a photo tagged with that stage. Tapping
 * the camera image broadcasts a "TakePicture" message, shows a wait dialog and disables the
 * button. The shared FileProcessingService later raises FileProcessed, which builds a Photo with
 * the currently selected stage, stores it in the object session and rebuilds the stage bar. The
 * bar shows a green image for each stage that already has a photo and preselects the first stage
 * that has none. The page listens to FileProcessed only while it is visible, and
 * SelectedTransportStatus is what links the bar to the saved photos.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarroVia.Interfaces;
using GarroVia.Services;
using GarroVia.Models;
using GarroVia.Localization;
using Acr.UserDialogs;
using PhotoProofLibrary;
using PhotoProofLibrary.Args;
using System.IO;

namespace GarroVia.Pages.Camera
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TakeTransportPicturePage : ContentPage, ITapLock
    {
        /// <summary>
        /// Image resource names for the five stage faces. Each name also identifies the stage when
        /// a face is tapped, because the file name is read back from the image source.
        /// </summary>
        const string BeforePacking = "before_packing";
        const string AfterPacking = "after_packing";
        const string MiscTransport = "transport";
        const string BeforeUnpacking = "before_unpacking";
        const string AfterUnpacking = "after_unpacking";

        /// <summary>
        /// Variants shown when the session already holds a photo with that stage; they map to the
        /// same stage as the plain names.
        /// </summary>
        const string BeforePackingGreen = "before_packing_green";
        const string AfterPackingGreen = "after_packing_green";
        const string MiscTransportGreen = "transport_green";
        const string BeforeUnpackingGreen = "before_unpacking_green";
        const string AfterUnpackingGreen = "after_unpacking_green";

        FileProcessingService fileProcessingService;
        /// <summary>
        /// Prevents a second subscription when OnAppearing runs again before OnDisappearing.
        /// </summary>
        bool registeredToEvent = false;

        /// <summary>
        /// Rebuilt by InitPositionBar with one vertical layout per stage. Each layout holds the
        /// face image, the label and the indicator, in that order.
        /// </summary>
        public List<StackLayout> FaceLayouts = new List<StackLayout>();
        /// <summary>
        /// Stage stamped onto the next processed photo; both InitPositionBar and FaceSelection
        /// overwrite it.
        /// </summary>
        public string SelectedTransportStatus;
        /// <summary>
        /// Layout whose indicator currently shows the "up" image; FaceSelection moves the indicator
        /// from this layout to the tapped one.
        /// </summary>
        public StackLayout CurrentSelectedFace;
        /// <summary>
        /// Created once and reused: shown when a picture is requested, hidden when processing ends
        /// or fails.
        /// </summary>
        IProgressDialog waitDialog;

        #region Properties

        public TapLockVars TapLockVars { get; set; }

        #endregion

        public TakeTransportPicturePage()
		{
			InitializeComponent ();
			
            var takePictureTap = new TapGestureRecognizer();
            takePictureTap.Tapped += TakePictureMessage;

            TakePictureImage.GestureRecognizers.Add(takePictureTap);

            // Shared service whose FileProcessed event delivers the captured file.
            fileProcessingService = FileProcessingService.Instance;
            // The false argument creates the dialog without showing it.
            waitDialog = Acr.UserDialogs.UserDialogs.Instance.Loading(Loc.TPP_Processing, null, null, false, MaskType.None);
            // Provisional value; InitPositionBar below replaces it with the stage of the
            // preselected face.
            SelectedTransportStatus = "BEFORE_PACKING";

            InitPositionBar();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            if (!registeredToEvent)
            {
                registeredToEvent = true;
                // Added here and removed in OnDisappearing, so the shared service does not keep
                // calling into a page that is off screen.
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
        /// Does not take the picture itself; it broadcasts a "TakePicture" message with this page
        /// as sender, for whichever subscriber handles capture. The button stays disabled and the
        /// wait dialog open until FileProcessed runs.
        /// </summary>
        public void TakePictureMessage(object sender, EventArgs eventArgs)
        {
            if (this.AcquireTapLock())
            {
                MessagingCenter.Send(this, "TakePicture", "TakePicture");
                waitDialog.Show();
                TakePictureImage.IsEnabled = false;
                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Builds the Photo from the processed file and the selected stage, then does all UI work
        /// on the main thread.
        /// </summary>
        void FileProcessed(object sender, ProcessedFileEventArgs e)
        {
            try
            {
                // Only the file name is kept, not the directory. The timestamp fields are copied
                // one by one into the app's own Timestamp model, and any exception while reading
                // them goes to the catch.
                Photo photo = new Photo()
                {
                    FilePath = Path.GetFileName(e.File.FilePath),
                    Idx = e.File.Idx,
                    Location = Location.From(e.File.Location),
                    TransportStatus = SelectedTransportStatus,
                    Timestamp = new Timestamp()
                    {
                        DownloadUrl = e.File.Timestamp.downloadUrl,
                        TimestampEpoch = e.File.Timestamp.timestamp,
                        TopicIdx = e.File.Timestamp.topicIdx,
                        TransactionId = e.File.Timestamp.transactionId,
                        Url = e.File.Timestamp.url,
                        TSAUrl = e.File.Timestamp.tsaUrl
                    },
                };

                // The queued work runs later on the main thread, outside this try, so only
                // failures while building the photo reach the catch below.
                Device.BeginInvokeOnMainThread(() => {
                    ObjetSessionService.Instance.AddPhoto(photo);

                    TakePictureImage.IsEnabled = true;
                    // Rebuilding after adding the photo turns the just-photographed stage green
                    // and moves the selection to the next stage still missing a photo.
                    InitPositionBar();
                    waitDialog.Hide();

                    // Once the session reports that no more photos can be taken, the page closes
                    // itself.
                    if (!ObjetSessionService.Instance.CanTakePhotos())
                    {
                        PageNavigationService.Instance.Pop();
                    }
                });
            }
            catch (Exception)
            {
                // On failure the page is closed and an error alert is shown, so the disabled
                // button and open dialog are not left behind.
                Device.BeginInvokeOnMainThread(() => {
                    waitDialog.Hide();
                    PageNavigationService.Instance.Pop();
                    UserDialogs.Instance.Alert(Loc.TPP_ErrorMessage, Loc.Common_Error, Loc.Common_Ok);
                });
            }
        }

        /// <summary>
        /// Rebuilds the stage bar from the session's photos and sets the preselected stage. It runs
        /// from the constructor and after each processed photo, and does nothing if the tap lock
        /// cannot be acquired.
        /// </summary>
        void InitPositionBar()
        {
            if (this.AcquireTapLock())
            {
                // Faces are 40 by 40 and indicators are 20 by 20. The face and indicator images
                // get 20 on the left and right as margins.
                int faceSize = 40;

                List<string> facesGreenFilename = new List<string>();
                string selectedFaceFilename = null;

                // Cleared first because the bar is rebuilt after each photo; otherwise layouts
                // would pile up.
                PositionsLayout.Children.Clear();
                FaceLayouts.Clear();

                // This order sets both the display order and which stage is preselected;
                // DURING_TRANSPORT sits third.
                string[] transportValues = { "BEFORE_PACKING", "AFTER_PACKING", "DURING_TRANSPORT", "BEFORE_UNPACKING", "AFTER_UNPACKING" };

                foreach (string transportValue in transportValues)
                {
                    switch (transportValue)
                    {
                        case "BEFORE_PACKING":
                            if (ObjetSessionService.Instance.ContainsPhotoTransportStatus(transportValue))
                            {
                                facesGreenFilename.Add(BeforePackingGreen);
                            }
                            else
                            {
                                // Only the first stage without a photo, in the order above,
                                // becomes selected. For example, with photos for BEFORE_PACKING
                                // and AFTER_PACKING the list becomes before_packing_green,
                                // after_packing_green, transport, before_unpacking,
                                // after_unpacking, and transport is selected.
                                if(selectedFaceFilename == null)
                                {
                                    selectedFaceFilename = BeforePacking;
                                }
                                facesGreenFilename.Add(BeforePacking);
                            }
                            break;
                        case "AFTER_PACKING":
                            if (ObjetSessionService.Instance.ContainsPhotoTransportStatus(transportValue))
                            {
                                facesGreenFilename.Add(AfterPackingGreen);
                            }
                            else
                            {
                                if (selectedFaceFilename == null)
                                {
                                    selectedFaceFilename = AfterPacking;
                                }
                                facesGreenFilename.Add(AfterPacking);
                            }
                            break;
                        case "BEFORE_UNPACKING":
                            if (ObjetSessionService.Instance.ContainsPhotoTransportStatus(transportValue))
                            {
                                facesGreenFilename.Add(BeforeUnpackingGreen);
                            }
                            else
                            {
                                if (selectedFaceFilename == null)
                                {
                                    selectedFaceFilename = BeforeUnpacking;
                                }
                                facesGreenFilename.Add(BeforeUnpacking);
                            }
                            break;
                        case "AFTER_UNPACKING":
                            if (ObjetSessionService.Instance.ContainsPhotoTransportStatus(transportValue))
                            {
                                facesGreenFilename.Add(AfterUnpackingGreen);
                            }
                            else
                            {
                                if (selectedFaceFilename == null)
                                {
                                    selectedFaceFilename = AfterUnpacking;
                                }
                                facesGreenFilename.Add(AfterUnpacking);
                            }
                            break;
                        case "DURING_TRANSPORT":
                            if (ObjetSessionService.Instance.ContainsPhotoTransportStatus(transportValue))
                            {
                                facesGreenFilename.Add(MiscTransportGreen);
                            }
                            else
                            {
                                if (selectedFaceFilename == null)
                                {
                                    selectedFaceFilename = MiscTransport;
                                }
                                facesGreenFilename.Add(MiscTransport);
                            }
                            break;
                        default:
                            // Cannot be reached with the fixed array above; it guards against the
                            // array and the cases drifting apart.
                            throw new ArgumentException("SelectedPosition is not a valid position !");
                    }
                }

                // When every stage has a photo, all five entries are green, so the last face,
                // after_unpacking_green, is selected by default.
                if (selectedFaceFilename == null)
                {
                    selectedFaceFilename = AfterUnpackingGreen;
                }

                foreach (string face in facesGreenFilename)
                {
                    Image newFaceImage = new Image
                    {
                        Source = face,
                        HeightRequest = faceSize,
                        WidthRequest = faceSize,
                        Margin = new Thickness(faceSize / 2, 0, faceSize / 2, 0),

                    };

                    Image selectedImportIndicator;

                    // Every face gets an indicator of the same size so the columns line up; only
                    // the selected one uses the "up" image.
                    if (face.Equals(selectedFaceFilename))
                    {
                        selectedImportIndicator = new Image
                        {
                            Source = "up",
                            HeightRequest = faceSize / 2,
                            WidthRequest = faceSize / 2,
                            Margin = new Thickness(faceSize / 2, 0, faceSize / 2, 0)
                        };
                    }
                    else
                    {
                        selectedImportIndicator = new Image
                        {
                            Source = "",
                            HeightRequest = faceSize / 2,
                            WidthRequest = faceSize / 2,
                            Margin = new Thickness(faceSize / 2, 0, faceSize / 2, 0)
                        };
                    }

                    var layout = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Start
                    };

                    // Each face image gets its own recognizer, and FaceSelection finds the column
                    // through the image's Parent.
                    var importGesture = new TapGestureRecognizer();
                    importGesture.Tapped += FaceSelection;

                    newFaceImage.GestureRecognizers.Add(importGesture);

                    var positionText = new Label
                    {
                        FontSize = 10,
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = Color.White
                    };
                    // Green and plain names share a label, so a stage's caption does not change
                    // once it has photos.
                    switch (face)
                    {
                        case BeforePacking:
                        case BeforePackingGreen:
                            positionText.Text = Loc.Transport_Status_AvEmb;
                            break;
                        case AfterPacking:
                        case AfterPackingGreen:
                            positionText.Text = Loc.Transport_Status_ApEmb;
                            break;
                        case BeforeUnpacking:
                        case BeforeUnpackingGreen:
                            positionText.Text = Loc.Transport_Status_AvDeb;
                            break;
                        case AfterUnpacking:
                        case AfterUnpackingGreen:
                            positionText.Text = Loc.Transport_Status_ApDeb;
                            break;
                        case MiscTransport:
                        case MiscTransportGreen:
                            positionText.Text = Loc.Transport_Status_Misc;
                            break;
                        default:
                            throw new ArgumentException("SelectedPosition is not a valid position !");
                    }


                    // FaceSelection relies on this order, so the indicator must stay at index 2.
                    layout.Children.Add(newFaceImage);
                    layout.Children.Add(positionText);
                    layout.Children.Add(selectedImportIndicator);

                    FaceLayouts.Add(layout);

                    // Records the selected layout and its stage; in the earlier example, transport
                    // yields DURING_TRANSPORT.
                    if (face.Equals(selectedFaceFilename))
                    {
                        CurrentSelectedFace = layout;
                        switch (face)
                        {
                            case BeforePacking:
                            case BeforePackingGreen:
                                SelectedTransportStatus = "BEFORE_PACKING";
                                break;
                            case AfterPacking:
                            case AfterPackingGreen:
                                SelectedTransportStatus = "AFTER_PACKING";
                                break;
                            case BeforeUnpacking:
                            case BeforeUnpackingGreen:
                                SelectedTransportStatus = "BEFORE_UNPACKING";
                                break;
                            case AfterUnpacking:
                            case AfterUnpackingGreen:
                                SelectedTransportStatus = "AFTER_UNPACKING";
                                break;
                            case MiscTransport:
                            case MiscTransportGreen:
                                SelectedTransportStatus = "DURING_TRANSPORT";
                                break;
                            default:
                                throw new ArgumentException("SelectedPosition is not a valid position !");
                        }
                    }

                    PositionsLayout.Children.Add(layout);
                }
                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Handles a tap on a face: it moves the "up" indicator to the tapped column and sets the
        /// stage for the next photo. Stages that already have photos can be chosen again, since
        /// green names map to the same stages.
        /// </summary>
        void FaceSelection(object sender, EventArgs args)
        {
            if (this.AcquireTapLock())
            {
                Image senderImage = sender as Image;
                // The sender is the face image, and its parent is the column built in
                // InitPositionBar. Index 2 of each column is the indicator: the old column's
                // indicator gets the non-selected source and the tapped one gets "up".
                StackLayout parentLayout = senderImage.Parent as StackLayout;

                (CurrentSelectedFace.Children[2] as Image).Source = "";

                (parentLayout.Children[2] as Image).Source = "up";

                CurrentSelectedFace = parentLayout;

                // The stage is read from the tapped image's file name, which is one of the plain
                // or green constants set as its Source.
                switch ((senderImage.Source as FileImageSource).File)
                {
                    case BeforePacking:
                    case BeforePackingGreen:
                        SelectedTransportStatus = "BEFORE_PACKING";
                        break;
                    case AfterPacking:
                    case AfterPackingGreen:
                        SelectedTransportStatus = "AFTER_PACKING";
                        break;
                    case BeforeUnpacking:
                    case BeforeUnpackingGreen:
                        SelectedTransportStatus = "BEFORE_UNPACKING";
                        break;
                    case AfterUnpacking:
                    case AfterUnpackingGreen:
                        SelectedTransportStatus = "AFTER_UNPACKING";
                        break;
                    case MiscTransport:
                    case MiscTransportGreen:
                        SelectedTransportStatus = "DURING_TRANSPORT";
                        break;
                    default:
                        throw new ArgumentException("SelectedPosition is not a valid position !");
                }
                this.ReleaseTapLock();
            }
        }
    }
}
