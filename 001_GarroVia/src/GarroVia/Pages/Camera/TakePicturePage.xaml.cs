/*
 * Lets the user photograph an object face by face, tagging each photo with the face it shows. A
 * bar of six cube icons marks the faces that already have a photo in green and points an arrow at
 * the face the next photo is for. Tapping the picture button sends a "TakePicture" message and
 * shows a wait dialog; when the file-processing service raises FileProcessed, the photo is stored
 * with the current SelectedPosition and the bar is rebuilt so the selection moves to the next face
 * without a photo. The page listens to that event only while it is on screen, and it pops itself
 * once the session says no more photos can be taken.
 */
using PhotoProofLibrary;
using Xamarin.Forms;
using System;
using System.IO;
using GarroVia.Services;
using Xamarin.Forms.Xaml;
using PhotoProofLibrary.Args;
using System.Collections.Generic;
using GarroVia.Models;
using Acr.UserDialogs;
using GarroVia.Localization;

namespace GarroVia.Pages.Camera
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TakePicturePage : ContentPage
    {
        /// <summary>
        /// Image names for the cube icons; a plain name marks a face with no photo yet in the
        /// session, and the matching Green name marks a face that has one.
        /// </summary>
        private const string Front = "CubeFront";
        private const string Back = "CubeBack";
        private const string Up = "CubeUp";
        private const string Down = "CubeDown";
        private const string Left = "CubeLeft";
        private const string Right = "CubeRight";
        private const string FrontGreen = "CubeFrontGreen";
        private const string BackGreen = "CubeBackGreen";
        private const string UpGreen = "CubeUpGreen";
        private const string DownGreen = "CubeDownGreen";
        private const string LeftGreen = "CubeLeftGreen";
        private const string RightGreen = "CubeRightGreen";

        private FileProcessingService fileProcessingService;
        /// <summary>
        /// Guards the FileProcessed subscription so repeated OnAppearing calls never attach the
        /// handler twice, which would store each processed file twice.
        /// </summary>
        private bool registeredToEvent;

        /// <summary>
        /// One of "FRONT", "BACK", "LEFT", "RIGHT", "TOP" or "BOTTOM"; FileProcessed stamps it onto
        /// the photo it builds.
        /// </summary>
        public string SelectedPosition;
        /// <summary>
        /// The face column whose arrow slot currently shows the "up" image; FaceSelection clears
        /// this one before marking the tapped column.
        /// </summary>
        public StackLayout CurrentSelectedFace;
        /// <summary>
        /// Rebuilt on every InitPositionBar call with the six face columns in display order.
        /// </summary>
        public List<StackLayout> FaceLayouts = new List<StackLayout>();

        /// <summary>
        /// Built once and reused: TakePictureMessage shows it and both paths of FileProcessed hide
        /// it.
        /// </summary>
        IProgressDialog waitDialog;

        public TakePicturePage()
        {
            InitializeComponent();
            var imageTapped = new TapGestureRecognizer();
            imageTapped.Tapped += TakePictureMessage;
            TakePictureImage.GestureRecognizers.Add(imageTapped);
            fileProcessingService = FileProcessingService.Instance;
            waitDialog = UserDialogs.Instance.Loading(Loc.TPP_Processing, null, null, false, MaskType.Clear);
            // Only a starting value; InitPositionBar replaces it with the first face that has no
            // photo yet.
            SelectedPosition = "FRONT";
            InitPositionBar();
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
                // Detaching here keeps a hidden page from storing photos and popping navigation
                // when files are processed elsewhere.
                fileProcessingService.FileProcessed -= FileProcessed;
                registeredToEvent = false;
            }

            base.OnDisappearing();
        }

        public void TakePictureMessage(object sender, EventArgs eventArgs)
        {
            MessagingCenter.Send(this, "TakePicture", "TakePicture");
            waitDialog.Show();
            // The button stays disabled until FileProcessed runs, so taps during processing can't
            // start a second capture.
            TakePictureImage.IsEnabled = false;
        }

        private void FileProcessed(object sender, ProcessedFileEventArgs e)
        {
            try
            {
                // The photo takes SelectedPosition as it is when processing ends, so a face tapped
                // while the wait dialog is up would be the one recorded. Only the file name of the
                // path is kept.
                var photo = new Photo
                {
                    FilePath = Path.GetFileName(e.File.FilePath),
                    Idx = e.File.Idx,
                    Location = Location.From(e.File.Location),
                    Position = SelectedPosition,
                    Timestamp = new Timestamp
                    {
                        DownloadUrl = e.File.Timestamp.downloadUrl,
                        TimestampEpoch = e.File.Timestamp.timestamp,
                        TopicIdx = e.File.Timestamp.topicIdx,
                        TransactionId = e.File.Timestamp.transactionId,
                        Url = e.File.Timestamp.url,
                        TSAUrl = e.File.Timestamp.tsaUrl
                    }
                };

                // Page, dialog and navigation changes are queued to the UI thread. The catch below
                // covers only building the Photo, because this queued block runs later, outside
                // the try.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ObjetSessionService.Instance.AddPhoto(photo);
                    TakePictureImage.IsEnabled = true;
                    // Rebuilding the bar turns the face just photographed green and moves the
                    // arrow and SelectedPosition on to the next face without a photo.
                    InitPositionBar();

                    waitDialog.Hide();

                    if (!ObjetSessionService.Instance.CanTakePhotos())
                    {
                        PageNavigationService.Instance.Pop();
                    }
                });
            }
            catch (Exception)
            {
                // On any failure while reading the event data, the page closes and an error alert
                // is shown instead of saving a photo.
                Device.BeginInvokeOnMainThread(() =>
                {
                    waitDialog.Hide();
                    PageNavigationService.Instance.Pop();
                    UserDialogs.Instance.Alert(Loc.TPP_ErrorMessage, Loc.Common_Error, Loc.Common_Ok);
                });
            }
        }

        private void InitPositionBar()
        {
            // Base size in device units: icons are 40 by 40, arrows 20 by 20, and both get 20 of
            // margin on the left and right.
            int imageSource = 40;
            List<string> images = new List<string>();
            string selectedFace = null;
            PositionsLayout.Children.Clear();
            FaceLayouts.Clear();

            // Faces are checked in this fixed order, and the first one without a photo becomes the
            // selection. For example, with FRONT and BACK already taken the list is FrontGreen,
            // BackGreen, Left, Right, Up, Down and the selection is Left. If every face has a
            // photo, selectedFace stays null: no arrow is drawn, and CurrentSelectedFace and
            // SelectedPosition keep their earlier values.
            foreach (string POS in new string[] { "FRONT", "BACK", "LEFT", "RIGHT", "TOP", "BOTTOM" })
            {
                switch (POS)
                {
                    case "FRONT":
                        if (ObjetSessionService.Instance.ContainsPhotoPosition(POS))
                        {
                            images.Add(FrontGreen);
                            break;
                        }
                        if (selectedFace == null)
                        {
                            selectedFace = Front;
                        }
                        images.Add(Front);
                        break;
                    case "BACK":
                        if (ObjetSessionService.Instance.ContainsPhotoPosition(POS))
                        {
                            images.Add(BackGreen);
                            break;
                        }
                        if (selectedFace == null)
                        {
                            selectedFace = Back;
                        }
                        images.Add(Back);
                        break;
                    case "LEFT":
                        if (ObjetSessionService.Instance.ContainsPhotoPosition(POS))
                        {
                            images.Add(LeftGreen);
                            break;
                        }
                        if (selectedFace == null)
                        {
                            selectedFace = Left;
                        }
                        images.Add(Left);
                        break;
                    case "RIGHT":
                        if (ObjetSessionService.Instance.ContainsPhotoPosition(POS))
                        {
                            images.Add(RightGreen);
                            break;
                        }
                        if (selectedFace == null)
                        {
                            selectedFace = Right;
                        }
                        images.Add(Right);
                        break;
                    case "TOP":
                        if (ObjetSessionService.Instance.ContainsPhotoPosition(POS))
                        {
                            images.Add(UpGreen);
                            break;
                        }
                        if (selectedFace == null)
                        {
                            selectedFace = Up;
                        }
                        images.Add(Up);
                        break;
                    case "BOTTOM":
                        if (ObjetSessionService.Instance.ContainsPhotoPosition(POS))
                        {
                            images.Add(DownGreen);
                            break;
                        }
                        if (selectedFace == null)
                        {
                            selectedFace = Down;
                        }
                        images.Add(Down);
                        break;
                    default:
                        // Not reached, since the loop only walks the six fixed names above.
                        throw new ArgumentException("SelectedPosition is not a valid position !");
                }
            }

            // Each icon becomes a vertical column holding the image, its label and an arrow slot,
            // added in that order.
            foreach (string IMAGE in images)
            {
                Image image = new Image { Source = IMAGE, HeightRequest = imageSource, WidthRequest = imageSource, Margin = new Thickness(imageSource / 2, 0, imageSource / 2, 0) };
                Image arrowImage;
                if (IMAGE.Equals(selectedFace))
                {
                    arrowImage = new Image { Source = "up", HeightRequest = imageSource / 2, WidthRequest = imageSource / 2, Margin = new Thickness(imageSource / 2, 0, imageSource / 2, 0) };
                } else
                {
                    // Unselected faces still get an arrow image of the same size, so every column
                    // lines up and FaceSelection can always reach a child at index 2.
                    arrowImage = new Image { Source = "", HeightRequest = imageSource / 2, WidthRequest = imageSource / 2, Margin = new Thickness(imageSource / 2, 0, imageSource / 2, 0) };
                }
                StackLayout faceLayout = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
                var gesture = new TapGestureRecognizer();
                gesture.Tapped += FaceSelection;
                // Only the icon takes taps, and FaceSelection relies on the sender being this
                // Image whose parent is the column.
                image.GestureRecognizers.Add(gesture);
                Label label = new Label { FontSize = 10, TextColor = Color.White, HorizontalOptions = LayoutOptions.Center };

                // Plain and green icons of the same face share one localized label.
                switch (IMAGE)
                {
                    case Front:
                    case FrontGreen:
                        label.Text = Loc.Common_Front;
                        break;
                    case Back:
                    case BackGreen:
                        label.Text = Loc.Common_Back;
                        break;
                    case Left:
                    case LeftGreen:
                        label.Text = Loc.Common_Left;
                        break;
                    case Right:
                    case RightGreen:
                        label.Text = Loc.Common_Right;
                        break;
                    case Up:
                    case UpGreen:
                        label.Text = Loc.Common_Up;
                        break;
                    case Down:
                    case DownGreen:
                        label.Text = Loc.Common_Down;
                        break;
                    default:
                        throw new ArgumentException("SelectedPosition is not a valid position !");
                }
                
                faceLayout.Children.Add(image);
                faceLayout.Children.Add(label);
                faceLayout.Children.Add(arrowImage);
                FaceLayouts.Add(faceLayout);

                if (IMAGE.Equals(selectedFace))
                {
                    CurrentSelectedFace = faceLayout;
                    // Maps the icon name back to the position string stored on photos; note that
                    // Up and Down become "TOP" and "BOTTOM".
                    switch (IMAGE)
                    {
                        case Front:
                        case FrontGreen:
                            SelectedPosition = "FRONT";
                            break;
                        case Back:
                        case BackGreen:
                            SelectedPosition = "BACK";
                            break;
                        case Left:
                        case LeftGreen:
                            SelectedPosition = "LEFT";
                            break;
                        case Right:
                        case RightGreen:
                            SelectedPosition = "RIGHT";
                            break;
                        case Up:
                        case UpGreen:
                            SelectedPosition = "TOP";
                            break;
                        case Down:
                        case DownGreen:
                            SelectedPosition = "BOTTOM";
                            break;
                        default:
                            throw new ArgumentException("SelectedPosition is not a valid position !");
                    }
                } 

                PositionsLayout.Children.Add(faceLayout);
            }
        }

        /// <summary>
        /// Moves the selection to whichever face icon was tapped, including a green one that
        /// already has a photo.
        /// </summary>
        private void FaceSelection(object sender, EventArgs args)
        {
            Image tappedImage = sender as Image;
            // Index 2 is the arrow slot because InitPositionBar adds image, label and arrow in
            // that order; the arrow moves from the old column to the tapped one.
            StackLayout tappedLayout = tappedImage.Parent as StackLayout;
            (CurrentSelectedFace.Children[2] as Image).Source = "";
            (tappedLayout.Children[2] as Image).Source = "up";
            CurrentSelectedFace = tappedLayout;

            // The icon's Source was set from a string, which Xamarin.Forms turns into a
            // FileImageSource, so File gives back the constant name and the switch below can map
            // it to a position.
            string selectedImageName = (tappedImage.Source as FileImageSource).File;
            switch (selectedImageName)
            {
                case Front:
                case FrontGreen:
                    SelectedPosition = "FRONT";
                    break;
                case Back:
                case BackGreen:
                    SelectedPosition = "BACK";
                    break;
                case Left:
                case LeftGreen:
                    SelectedPosition = "LEFT";
                    break;
                case Right:
                case RightGreen:
                    SelectedPosition = "RIGHT";
                    break;
                case Up:
                case UpGreen:
                    SelectedPosition = "TOP";
                    break;
                case Down:
                case DownGreen:
                    SelectedPosition = "BOTTOM";
                    break;
                default:
                    throw new ArgumentException("SelectedPosition is not a valid position !");
            }
        }
    }
}
