/*
 * Shows one objet taken from ObjetSessionService.Instance.CurrentObjet: its name, description, a
 * status and advice text chosen from status, type and goal, and thumbnails of its document and
 * photo captures. The constructor subscribes to the session's ObjetChanged event, wires shared tap
 * recognizers and calls CommonInitialization once. Every later ObjetChanged reruns
 * CommonInitialization on the main thread, so that method is the single place where views are
 * filled. Tap handlers run under the ITapLock lock and read the session's current objet to push
 * capture pages, open help, delete the objet or send it for expertise. Deleting removes the
 * ObjetChanged subscription before asking the session to delete.
 */
using System;
using System.Linq;
using GarroVia.Services;
using GarroVia.Models;
using GarroVia.Localization;
using System.Runtime.Serialization.Json;
using Xamarin.Forms;
using System.Collections.Generic;
using PhotoProof.Helpers;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using PhotoProof.Configs;
using Acr.UserDialogs;
using GarroVia.Config;
using Rg.Plugins.Popup.Services;
using GarroVia.Pages.Main.HelpPopup;
using GarroVia.Interfaces;

namespace GarroVia.Pages.Objets
{
    public partial class ViewObjetPage : ContentPage, ITapLock
    {
        /// <summary>
        /// State backing the ITapLock contract; every handler below runs its body only when
        /// AcquireTapLock returns true and calls ReleaseTapLock once its awaited work has finished.
        /// </summary>
        public TapLockVars TapLockVars { get; set ; }

        /// <summary>
        /// Builds the page around the session's current objet. It falls back to a local
        /// placeholder, subscribes to ObjetChanged, may ask the session to refresh an objet that is
        /// under appraisal, attaches all tap recognizers, and finally fills the views through
        /// CommonInitialization.
        /// </summary>
        public ViewObjetPage()
        {
            InitializeComponent();

            // Handle case where page was opened without an Objet being set
            var objet = ObjetSessionService.Instance.CurrentObjet;
            if (objet == null)
            {
                // The placeholder exists only in this constructor and is not stored in the
                // session, so the handlers below that read
                // ObjetSessionService.Instance.CurrentObjet do not see it.
                objet = new Objet();
                objet.Name = "Empty Constructor Name";
                objet.Description = "Empty Constructor Description";
            }

            // Subscribing before the refresh below means any ObjetChanged raised by that refresh
            // already reaches this page; only DeleteClicked and DeleteButton_Clicked remove this
            // handler.
            ObjetSessionService.Instance.ObjetChanged += ObjetChanged;

            // Only an objet still under appraisal is refreshed when the page opens; with no objet
            // set, the check reads the placeholder's default Status.
            if (objet.Status == Models.Objet.ObjetStatus.APPRAISING)
            {
                // A constructor cannot await, so the error alert is started without waiting for
                // it. Only ArgumentException is caught here; any other exception type leaves the
                // constructor.
                try
                {
                    ObjetSessionService.Instance.RefreshObjetFromRalrimex();
                }
                catch (ArgumentException e)
                {
                    UserDialogs.Instance.AlertAsync(e.Message, Loc.Common_Error, Loc.Common_Ok);
                }
            }

            // Each recognizer is shared by every view of one section (layout, icon, text stack and
            // both labels), so a tap anywhere on that header runs the same handler.
            var tgsTakeDocument = new TapGestureRecognizer();
            tgsTakeDocument.Tapped += TakeDocumentClicked;
            TakeDocumentImage.GestureRecognizers.Add(tgsTakeDocument);
            documentHeaderLayout.GestureRecognizers.Add(tgsTakeDocument);
            documentHeaderImageLayout.GestureRecognizers.Add(tgsTakeDocument);
            documentHeaderTextLayout.GestureRecognizers.Add(tgsTakeDocument);
            DocumentsSectionLabel.GestureRecognizers.Add(tgsTakeDocument);
            DocumentsSectionLabelSubtext.GestureRecognizers.Add(tgsTakeDocument);

            // Same sharing for the photo section: all six views route to TakePictureClicked.
            var tgsTakePicture = new TapGestureRecognizer();
            tgsTakePicture.Tapped += TakePictureClicked;
            TakePictureImage.GestureRecognizers.Add(tgsTakePicture);
            photosHeaderLayout.GestureRecognizers.Add(tgsTakePicture);
            photosHeaderImageLayout.GestureRecognizers.Add(tgsTakePicture);
            photosHeaderTextLayout.GestureRecognizers.Add(tgsTakePicture);
            PhotoSectionLabel.GestureRecognizers.Add(tgsTakePicture);
            PhotoSectionLabelSubtext.GestureRecognizers.Add(tgsTakePicture);

            // The save header, its label, image and both inner layouts all route to SaveClicked,
            // which only navigates back.
            var tgsSave = new TapGestureRecognizer();
            tgsSave.Tapped += SaveClicked;
            SaveSectionLabel.GestureRecognizers.Add(tgsSave);
            SaveImage.GestureRecognizers.Add(tgsSave);
            saveHeaderLayout.GestureRecognizers.Add(tgsSave);
            SaveTextLayout.GestureRecognizers.Add(tgsSave);
            SaveImageLayout.GestureRecognizers.Add(tgsSave);

            // Deleting is reachable only through the delete icon, unlike the other actions, which
            // span whole headers.
            var tgsDelete = new TapGestureRecognizer();
            tgsDelete.Tapped += DeleteClicked;
            DeleteImage.GestureRecognizers.Add(tgsDelete);

            // The expertise header's views all route to AskExpertiseClicked, which decides from
            // type and status whether sending is allowed.
            var tgsExpertise = new TapGestureRecognizer();
            tgsExpertise.Tapped += AskExpertiseClicked;

            expertiseHeaderLayout.GestureRecognizers.Add(tgsExpertise);
            expertiseHeaderImageLayout.GestureRecognizers.Add(tgsExpertise);
            expertiseImage.GestureRecognizers.Add(tgsExpertise);
            expertiseHeaderTextLayout.GestureRecognizers.Add(tgsExpertise);
            expertiseSectionLabel.GestureRecognizers.Add(tgsExpertise);
            expertiseSectionLabelSubtext.GestureRecognizers.Add(tgsExpertise);

            // Runs after every recognizer is attached and fills the views from the objet chosen
            // above, placeholder included.
            CommonInitialization(objet);
        }

        /// <summary>
        /// Shows the photo help popup under the tap lock; the lock is released once PushAsync has
        /// completed.
        /// </summary>
        private async void TgsPhotoPopup_Tapped(object sender, EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                await PopupNavigation.PushAsync(new PhotoHelpPopup());
                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Rebuilds the page from the session's latest current objet, not from the one the page
        /// started with. The work is posted to the main thread because CommonInitialization creates
        /// and changes views, and the event runs on whichever thread the session raises it.
        /// </summary>
        void ObjetChanged(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                CommonInitialization(ObjetSessionService.Instance.CurrentObjet);
            });
        }

		/// <summary>
		/// Recomputes every visible part of the page from one objet: texts, the visibility of the
		/// document, expertise and help sections, and the thumbnails. It runs from the constructor
		/// and on every ObjetChanged. Thumbnail layouts are cleared first, but a visibility flag
		/// that the current branch does not set keeps its value from the XAML or an earlier call. A
		/// null objet leaves the page unchanged.
		/// </summary>
		public void CommonInitialization (Objet objet)
		{
            if (objet != null)
            {
                NameLabel.Text = objet.Name;
                // SECURISER objets hide the documents section. CLASSIC objets with the APPRECIER
                // goal show it along with the help button. Any other combination keeps the
                // visibility it already had.
                if (objet.Goal == (int)Objet.ObjetGoal.SECURISER)
                {
                    DocumentsLayout.IsVisible = false;
                    documentHeaderLayout.IsVisible = false;
                } else if (objet.Type == (int)Objet.ObjetType.CLASSIC && objet.Goal == (int)Objet.ObjetGoal.APPRECIER)
                {
                    PerObjetHelpButton.IsVisible = true;
                    DocumentsLayout.IsVisible = true;
                    documentHeaderLayout.IsVisible = true;
                }
                // Name and description are copied as they are; the remaining text depends on the
                // status switch below.
                DescriptionLabel.Text = objet.Description;
                
                // Store the current objet ID to check if we have taken a picture for this one
                PhotoProof.Helpers.Settings.CurrentObjetId = objet.Id is int ? (int) objet.Id : 0;

                // Status picks the status and advice pair; a status with no case here leaves both
                // labels with their previous text.
                switch (objet.Status)
                {
                    // For STARTED, a CLASSIC objet with the APPRECIER goal gets the
                    // not-yet-appraised wording. Every other CLASSIC or TRANSPORT objet gets the
                    // not-secured wording and a hidden expertise header. Any other type gets the
                    // not-yet-valorised wording with the header shown.
                    case (int) Models.Objet.ObjetStatus.STARTED:
                        if (objet.Type == (int)Models.Objet.ObjetType.CLASSIC || objet.Type.Equals((int)Models.Objet.ObjetType.TRANSPORT))
                        {
                            if (objet.Goal == (int)Objet.ObjetGoal.APPRECIER && objet.Type == (int)Models.Objet.ObjetType.CLASSIC)
                            {
                                StatusLabel.Text = Loc.View_Status_NotExpertiseYet;
                                AdviceLabel.Text = Loc.View_Advice_NotExpertiseYet;
                            }
                            else
                            {
                                StatusLabel.Text = Loc.View_Status_NotSecuredYet;
                                AdviceLabel.Text = Loc.View_Advice_NotSecuredYet;
                                expertiseHeaderLayout.IsVisible = false;

                                // This transport check matches the one after the switch, which
                                // hides the help button for transport objets whatever their
                                // status.
                                if (objet.Type.Equals((int)Models.Objet.ObjetType.TRANSPORT))
                                {
                                    PerObjetHelpButton.IsVisible = false;
                                }
                            }
                        }
                        else
                        {
                            // Types other than CLASSIC and TRANSPORT, MEUBLES among them, take
                            // this branch.
                            StatusLabel.Text = Loc.View_Status_NotValoriseYet;
                            AdviceLabel.Text = Loc.View_Advice_NotValoriseYet;
                            expertiseHeaderLayout.IsVisible = true;
                        }
                        break;
                    // For APPRAISED, CLASSIC and other non-transport types show a value when one
                    // is usable, and transport objets show the secured wording.
                    case (int)Models.Objet.ObjetStatus.APPRAISED:
                        if (objet.Type == (int)Models.Objet.ObjetType.CLASSIC)
                        {
                            if (!string.IsNullOrEmpty(objet.Currency) && objet.Value >= 0) // If we have a proper value
                            {
                                // Value is divided by 100 as a float and the currency is appended.
                                // Value 12345 with Currency "€" gives "123.45€", and the decimal
                                // separator follows the current culture. Value 0 passes the check
                                // and shows "0€".
                                StatusLabel.Text = String.Format(Loc.View_Status_ExpertiseValue, objet.Value / 100f + objet.Currency);
                            }
                            else
                            {
                                // Reached when Currency is null or empty, or Value is negative.
                                StatusLabel.Text = Loc.View_Status_ExpertiseNoValue;
                            }
                        }
                        else if (objet.Type == (int)Models.Objet.ObjetType.TRANSPORT)
                        {
                            // The transport advice set here survives because the generic advice
                            // below is applied only to non-transport objets.
                            StatusLabel.Text = Loc.View_Status_Secured;
                            AdviceLabel.Text = Loc.Transport_Status_Appraised;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(objet.Currency) && objet.Value >= 0) // If we have a proper value
                            {
                                // Same conversion for valorisation: Value 250 with "€" gives
                                // "2.5€" inside View_Status_ValoriseValue.
                                StatusLabel.Text = String.Format(Loc.View_Status_ValoriseValue, objet.Value / 100f + objet.Currency);
                            }
                            else
                            {
                                StatusLabel.Text = Loc.View_Status_ValoriseNoValue;
                            }
                        }
                        // This runs after the type branches; a transport keeps the advice set
                        // a few lines above.
                        if (objet.Type != (int)Models.Objet.ObjetType.TRANSPORT)
                            AdviceLabel.Text = Loc.View_Advice_ExpertiseValorise;
                        // Every APPRAISED objet shows the expertise header, transport included.
                        expertiseHeaderLayout.IsVisible = true;
                        break;
                    case (int)Models.Objet.ObjetStatus.APPRAISING:
                        // While appraisal runs, the advice label is hidden and so is the expertise
                        // header. Nothing in this method sets AdviceLabel.IsVisible back to true,
                        // so the advice label stays hidden on later rebuilds of the same page.
                        AdviceLabel.IsVisible = false;
                        if (objet.Type == (int)Models.Objet.ObjetType.CLASSIC)
                        {
                            StatusLabel.Text = Loc.View_Status_ExpertiseInProgress;
                        }
                        else if (objet.Type == (int)Models.Objet.ObjetType.TRANSPORT)
                        {
                            // Transport objets use the long transport wording; types other than
                            // CLASSIC and TRANSPORT use the valorisation wording.
                            StatusLabel.Text = Loc.Transport_Status_Appraising_Long;
                        }
                        else
                        {
                            StatusLabel.Text = Loc.View_Status_ValoriseInProgress;
                        }
                        expertiseHeaderLayout.IsVisible = false;
                        break;
                    // A SECURED objet with the APPRECIER goal counts as ready once its photos
                    // cover at least three distinct Position values.
                    case (int)Models.Objet.ObjetStatus.SECURED:
                        if (objet.Goal == (int)Objet.ObjetGoal.APPRECIER)
                        {
                            // Distinct positions are counted over every photo, DOC photos
                            // included. Positions FRONT, FRONT, BACK, DOC give three entries and
                            // pass the check, while five FRONT photos give one entry and do not.
                            List<string> photoPositions = new List<string>();
                            foreach (Photo p in objet.PhotosList)
                                if (!photoPositions.Contains(p.Position))
                                    photoPositions.Add(p.Position);
                            // Three is the threshold here and in AskExpertiseClicked's CLASSIC
                            // branch.
                            if (photoPositions.Count >= 3)
                            {
                                if (objet.Type == (int)Models.Objet.ObjetType.CLASSIC)
                                {
                                    StatusLabel.Text = Loc.View_Status_ExpertiseReady;
                                    AdviceLabel.Text = Loc.View_Advice_ExpertiseReady;
                                }
                                else if (objet.Type == (int)Models.Objet.ObjetType.TRANSPORT)
                                {
                                    StatusLabel.Text = Loc.Transport_Status_Secured;
                                    AdviceLabel.Text = Loc.Transport_Status_Secured_Long;
                                }
                                else
                                {
                                    StatusLabel.Text = Loc.View_Status_ValoriseReady;
                                    AdviceLabel.Text = Loc.View_Advice_ValoriseReady;
                                }
                                expertiseHeaderLayout.IsVisible = true;
                            }
                            else
                            {
                                if (objet.Type == (int)Models.Objet.ObjetType.CLASSIC)
                                {
                                    StatusLabel.Text = Loc.View_Status_NotExpertiseYet;
                                    AdviceLabel.Text = Loc.View_Advice_NotExpertiseYet;
                                }
                                else if (objet.Type == (int)Models.Objet.ObjetType.TRANSPORT)
                                {
                                    StatusLabel.Text = Loc.Transport_Status_Secured;
                                    AdviceLabel.Text = Loc.Transport_Status_Secured_Long;
                                }
                                else
                                {
                                    StatusLabel.Text = Loc.View_Status_NotValoriseYet;
                                    AdviceLabel.Text = Loc.View_Advice_NotValoriseYet;
                                }
                                // Both outcomes show the expertise header; only the texts depend
                                // on the photo count.
                                expertiseHeaderLayout.IsVisible = true;
                            }
                        }
                        else
                        {
                            // For any goal other than APPRECIER the result does not depend on the
                            // count: both branches show the secured status, empty advice and a
                            // hidden expertise header.
                            List<string> photoPositions = new List<string>();
                            foreach (Photo p in objet.PhotosList)
                                if (!photoPositions.Contains(p.Position))
                                    photoPositions.Add(p.Position);
                            if (photoPositions.Count >= 3)
                            {
                                StatusLabel.Text = Loc.View_Status_Secured;
                                AdviceLabel.Text = "";
                                expertiseHeaderLayout.IsVisible = false;
                            }
                            else
                            {
                                StatusLabel.Text = Loc.View_Status_Secured;
                                AdviceLabel.Text = "";
                                expertiseHeaderLayout.IsVisible = false;
                            }
                        }
                        break;
                }
                // Applied after the status switch, so it overrides any help button made visible
                // above; in this method, transport objets end with the help button hidden.
                if (objet.Type.Equals((int)Models.Objet.ObjetType.TRANSPORT))
                {
                    PerObjetHelpButton.IsVisible = false;
                }
                // The see-expertise button follows DocumentsList, a collection separate from the
                // DOC-position photos listed below.
                if (objet.DocumentsList.Count > 0)
                    SeeExpertiseButton.IsVisible = true;
                else SeeExpertiseButton.IsVisible = false;

                // Update photos
                PhotosLayout.Children.Clear();
                // Both layouts are emptied before rebuilding, so repeated calls from ObjetChanged
                // do not stack duplicate thumbnails.
                DocumentsLayout.Children.Clear();
                // One recognizer serves every thumbnail built below; Tgr_Tapped finds the tapped
                // photo through the ImagePhoto sender's CurrentPhoto.
                var tgr = new TapGestureRecognizer();
                tgr.Tapped += Tgr_Tapped;
                // CLASSIC and TRANSPORT objets split PhotosList into documents (Position "DOC")
                // and photos (every other position). MEUBLES objets group photos by room instead.
                // Any other type gets no thumbnails.
                if (objet.Type == (int)Models.Objet.ObjetType.CLASSIC || objet.Type == (int)Models.Objet.ObjetType.TRANSPORT)
                {
                    // The query is deferred, so each Count() and the foreach below enumerate
                    // PhotosList again.
                    var documents = from photo in objet.PhotosList
                                    where photo.Position == "DOC"
                                    select photo;

                    // With two DOC photos the label reads View_Documents followed by "(2/N)",
                    // where N is Consts.MaxPhotos.DOCUMENTS.
                    DocumentsSectionLabel.Text = Loc.View_Documents + " (" + documents.Count() + "/" + Consts.MaxPhotos.DOCUMENTS +")";

                    if (documents != null)
                    {
                        // At least one DOC photo forces the documents section visible, even for a
                        // SECURISER objet whose section was hidden earlier in this call. No DOC
                        // photos leaves the visibility as it was.
                        if (documents.Count() > 0)
                        {
                            documentHeaderLayout.IsVisible = true;
                            DocumentsLayout.IsVisible = true;
                        }
                        foreach (var photo in documents)
                        {
                            var photoStack = new StackLayout
                            {
                                Orientation = StackOrientation.Vertical,
                                Margin = new Thickness(0, 5, 0, 5)
                            };
                            // CurrentPhoto keeps the Photo on the image, which lets the shared
                            // recognizer know which photo was tapped.
                            var photoImage = new ImagePhoto
                            {
                                Source = ImageSource.FromFile(photo.ImageSourceFilePath),
                                HeightRequest = 100,
                                WidthRequest = 100,
                                VerticalOptions = LayoutOptions.Center,
                                CurrentPhoto = photo
                            };

                            photoImage.GestureRecognizers.Add(tgr);

                            var typeLabelText = "";
                            var date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); // Unix epoch timestamp
                            // TimestampEpoch is read as milliseconds after the Unix epoch, so
                            // 90000 gives one minute thirty seconds past it. ToString uses the
                            // current culture's format, and " UTC" is appended because the
                            // DateTime is in UTC.
                            date = date.AddMilliseconds(photo.Timestamp.TimestampEpoch);
                            var dateS = date.ToString () + " UTC";
                            // Only DOC photos reach this switch, so every document gets the same
                            // View_Document_Type caption.
                            switch (photo.Position)
                            {
                                case "DOC":
                                    {
                                        typeLabelText += string.Format(Loc.View_Document_Type, Loc.View_Document);
                                        break;
                                    }
                                default:
                                    {
                                        throw new ArgumentException("SelectedPosition is not a valid position !");
                                    }
                            }

                            // The caption row is horizontal: the type label first, then the
                            // capture date, both indented by 10.
                            var typeLabel = new Label
                            {
                                Margin = new Thickness(10, 0, 0, 0),
                                Text = typeLabelText,
                                TextColor = Color.Black,
                                VerticalOptions = LayoutOptions.Center
                            };

                            var dateLabel = new Label
                            {
                                Margin = new Thickness(10, 0, 0, 0),
                                Text = dateS,
                                TextColor = Color.Black,
                                VerticalOptions = LayoutOptions.Center
                            };

                            var labelStack = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            };

                            labelStack.Children.Add(typeLabel);
                            labelStack.Children.Add(dateLabel);

                            photoStack.Children.Add(photoImage);
                            photoStack.Children.Add(labelStack);
                            // Each document stack goes into DocumentsLayout in PhotosList order.
                            DocumentsLayout.Children.Add(photoStack);
                        }
                    }

                    // All non-DOC photos, which are counted and listed in the photo section.
                    IEnumerable<Photo> notWallets =
                                   from photo in objet.PhotosList
                                   where photo.Position != "DOC"
                                   select photo;

                    // The denominator of the photo count depends on type and goal. A combination
                    // not listed leaves it at 0, so four photos would read "(4/0)".
                    var maxNbPhotos = 0;
                    if (objet.Type == (int)Models.Objet.ObjetType.CLASSIC && objet.Goal == (int)Models.Objet.ObjetGoal.SECURISER)
                    {
                        maxNbPhotos = PhotoProof.Configs.Consts.MaxPhotos.SECURISER;
                    } else if (objet.Type == (int)Models.Objet.ObjetType.CLASSIC && objet.Goal == (int)Models.Objet.ObjetGoal.APPRECIER)
                    {
                        maxNbPhotos = PhotoProof.Configs.Consts.MaxPhotos.EXPERTISER;
                    } else if (objet.Type == (int)Models.Objet.ObjetType.TRANSPORT && objet.Goal == (int)Models.Objet.ObjetGoal.SECURISER)
                    {
                        maxNbPhotos = PhotoProof.Configs.Consts.MaxPhotos.SECURISER_TRANSPORT;
                    } else if (objet.Type == (int)Models.Objet.ObjetType.TRANSPORT && objet.Goal == (int)Models.Objet.ObjetGoal.APPRECIER)
                    {
                        maxNbPhotos = PhotoProof.Configs.Consts.MaxPhotos.EXPERTISER_TRANSPORT;
                    }

                    PhotoSectionLabel.Text = Loc.View_Photos + " (" + notWallets.Count() + "/" + maxNbPhotos + ")";
                    // Thumbnails are built as for documents, but the caption source depends on
                    // type: CLASSIC uses Position and TRANSPORT uses TransportStatus.
                    foreach (var photo in notWallets)
                        {
                            var photoStack = new StackLayout
                            {
                                Orientation = StackOrientation.Vertical,
                                Margin = new Thickness(0, 5, 0, 5)
                            };

                            var photoImage = new ImagePhoto
                            {
                                Source = ImageSource.FromFile(photo.ImageSourceFilePath),
                                HeightRequest = 100,
                                WidthRequest = 100,
                                VerticalOptions = LayoutOptions.Center,
                                CurrentPhoto = photo
                            };

                            // The same recognizer instance as the documents, so photos and
                            // documents open through the same handler.
                            photoImage.GestureRecognizers.Add(tgr);

                            var positionLabelText = "";
                            var date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); // Unix epoch timestamp
                            date = date.AddMilliseconds(photo.Timestamp.TimestampEpoch);
                            var dateS = date.ToString() + " UTC";
                            // CLASSIC positions map to side names or, for NORTH, SOUTH, EAST and
                            // WEST, to four numbered angle texts. Any other value throws
                            // ArgumentException, which leaves CommonInitialization and ends the
                            // rebuild with the layouts only partly filled.
                            if (objet.Type == (int)Models.Objet.ObjetType.CLASSIC)
                            {
                                switch (photo.Position)
                                {
                                    case "DOC":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.View_Document);
                                            break;
                                        }
                                    case "FRONT":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.Common_Front);
                                            break;
                                        }
                                    case "BACK":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.Common_Back);
                                            break;
                                        }
                                    case "LEFT":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.Common_Left);
                                            break;
                                        }
                                    case "RIGHT":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.Common_Right);
                                            break;
                                        }
                                    case "TOP":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.Common_Up);
                                            break;
                                        }
                                    case "BOTTOM":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.Common_Down);
                                            break;
                                        }
                                    // Angles for classic objects, pour Valoriser
                                    case "NORTH":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.View_Angle1);
                                            break;
                                        }
                                    case "SOUTH":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.View_Angle2);
                                            break;
                                        }
                                    case "EAST":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.View_Angle3);
                                            break;
                                        }
                                    case "WEST":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.View_Angle4);
                                            break;
                                        }
                                    default:
                                        {
                                            throw new ArgumentException("SelectedPosition is not a valid position !");
                                        }
                                }
                            }
                            else if (objet.Type == (int)Models.Objet.ObjetType.TRANSPORT)
                            {
                                // TRANSPORT captions come from the packing stage, not the
                                // position. DURING_TRANSPORT and a null stage share the
                                // miscellaneous caption, and an unknown stage throws
                                // ArgumentException.
                                switch (photo.TransportStatus)
                                {
                                    case "BEFORE_PACKING":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.Transport_Status_AvEmb);
                                            break;
                                        }
                                    case "AFTER_PACKING":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.Transport_Status_ApEmb);
                                            break;
                                        }
                                    case "BEFORE_UNPACKING":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.Transport_Status_AvDeb);
                                            break;
                                        }
                                    case "AFTER_UNPACKING":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.Transport_Status_ApDeb);
                                            break;
                                        }
                                    case "DURING_TRANSPORT":
                                    case null:
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.Transport_Status_Misc);
                                            break;
                                        }
                                    default:
                                        {
                                            throw new ArgumentException("SelectedPosition is not a valid position !");
                                        }
                                }
                            }

                            var typeLabel = new Label
                            {
                                Margin = new Thickness(10, 0, 0, 0),
                                Text = positionLabelText,
                                TextColor = Color.Black,
                                VerticalOptions = LayoutOptions.Center
                            };

                            var dateLabel = new Label
                            {
                                Margin = new Thickness(10, 0, 0, 0),
                                Text = dateS,
                                TextColor = Color.Black,
                                VerticalOptions = LayoutOptions.Center
                            };

                            var labelStack = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            };

                            labelStack.Children.Add(typeLabel);
                            labelStack.Children.Add(dateLabel);

                            photoStack.Children.Add(photoImage);
                            photoStack.Children.Add(labelStack);
                            // Each photo stack goes into PhotosLayout in PhotosList order.
                            PhotosLayout.Children.Add(photoStack);
                        }
                    } else if (objet.Type == (int)Models.Objet.ObjetType.MEUBLES)
                    {
                        // MEUBLES objets show one overall count. Inside this branch the type is
                        // MEUBLES, so the total is VALORISER_PER_ROOM times the number of
                        // categories; three rooms give 3 × VALORISER_PER_ROOM.
                        PhotoSectionLabel.Text = Loc.View_Photos + " (" + objet.PhotosList.Count() + "/" +
                                                 (objet.Type == (int)Models.Objet.ObjetType.CLASSIC ? Consts.MaxPhotos.EXPERTISER
                                                     : Consts.MaxPhotos.VALORISER_PER_ROOM * objet.Categories.Count) + ")";
                        // Each category becomes a bold heading followed by its photos. A photo
                        // whose Category matches no room's Id is counted in the section total but
                        // not displayed.
                        foreach (var room in objet.Categories)
                        {
                            var wallets =
                                from photo in objet.PhotosList
                                where photo.Category == room.Id
                                select photo;

                            // The per-room count uses a fixed 4, so a room named Salon with two
                            // photos reads "Salon (2/4)".
                            string name = room.Name + string.Format(" ({0}/4)", wallets.Count());
                            var roomLabel = new Label
                            {
                                Text = name,
                                Margin = new Thickness(30, 20, 20, 5),
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Colors.TextBordeaux
                            };
                            // The room heading is added before its photos, so PhotosLayout
                            // alternates headings and their thumbnails.
                            PhotosLayout.Children.Add(roomLabel);
                            foreach (var photo in wallets)
                            {
                                var photoStack = new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical,
                                    Margin = new Thickness(0, 5, 0, 5)
                                };
                                var photoImage = new ImagePhoto
                                {
                                    Source = ImageSource.FromFile(photo.ImageSourceFilePath),
                                    HeightRequest = 100,
                                    WidthRequest = 100,
                                    VerticalOptions = LayoutOptions.Center,
                                    CurrentPhoto = photo
                                };

                                photoImage.GestureRecognizers.Add(tgr);

                                var positionLabelText = "";
                                var date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); // Unix epoch timestamp
                                date = date.AddMilliseconds(photo.Timestamp.TimestampEpoch);
                                var dateS = date.ToString() + " UTC";
                                // Room photos accept only the four angle positions; any other
                                // position, DOC included, throws ArgumentException out of
                                // CommonInitialization.
                                switch (photo.Position)
                                {
                                    case "NORTH":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.View_Angle1);
                                            break;
                                        }
                                    case "SOUTH":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.View_Angle2);
                                            break;
                                        }
                                    case "EAST":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.View_Angle3);
                                            break;
                                        }
                                    case "WEST":
                                        {
                                            positionLabelText += string.Format(Loc.View_Document_Type, Loc.View_Angle4);
                                            break;
                                        }
                                    default:
                                        {
                                            throw new ArgumentException("SelectedPosition is not a valid position !");
                                        }
                                }

                                var typeLabel = new Label
                                {
                                    Margin = new Thickness(10, 0, 0, 0),
                                    Text = positionLabelText,
                                    TextColor = Color.Black,
                                    VerticalOptions = LayoutOptions.Center
                                };

                                var dateLabel = new Label
                                {
                                    Margin = new Thickness(10, 0, 0, 0),
                                    Text = dateS,
                                    TextColor = Color.Black,
                                    VerticalOptions = LayoutOptions.Center
                                };

                                var labelStack = new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center
                                };

                                labelStack.Children.Add(typeLabel);
                                labelStack.Children.Add(dateLabel);

                                photoStack.Children.Add(photoImage);
                                photoStack.Children.Add(labelStack);
                                PhotosLayout.Children.Add(photoStack);
                            }
                        }
                    }
                }
			}

        /// <summary>
        /// Opens the document list under the tap lock; the lock is held until the push completes.
        /// </summary>
        async public void SeeExpertiseClicked (object sender, EventArgs args)
		{
            if (this.AcquireTapLock())
			{
                await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.DocumentListPage);
                this.ReleaseTapLock();
			}
		}

		/// <summary>
		/// Only pops this page under the tap lock; this handler writes no data itself.
		/// </summary>
		async public void SaveClicked (object sender, EventArgs args)
		{
            if (this.AcquireTapLock())
			{
                await PageNavigationService.Instance.Pop();
                this.ReleaseTapLock();
			}
		}

        // Action methods
		async public void DeleteClicked (object sender, EventArgs args)
		{
            // Asks for confirmation first. On yes, the page drops its ObjetChanged subscription
            // before the session deletes the objet, so an ObjetChanged raised during deletion no
            // longer reaches CommonInitialization here. The app then returns to the main menu as
            // root and shows a five-second toast. On no, it shows only a toast.
            if (this.AcquireTapLock())
			{              
                var response = await UserDialogs.Instance.ConfirmAsync(Loc.View_Alert_DeleteMessage, Loc.View_Alert_DeleteTitle, Loc.Common_Yes, Loc.Common_No);
			
				if (response)
				{
					ObjetSessionService.Instance.ObjetChanged -= ObjetChanged;
					ObjetSessionService.Instance.DeleteCurrentObjet();
					// The navigation is not awaited, so the toast is requested right after
					// navigation starts.
					PageNavigationService.Instance.NavigateToMainMenuAsRoot();
                    UserDialogs.Instance.Toast(Loc.View_Toast_Deleted, TimeSpan.FromSeconds(5));
				} else
				{
                    UserDialogs.Instance.Toast(Loc.View_Toast_NotDeleted, TimeSpan.FromSeconds(5));
				}
                this.ReleaseTapLock();
			}
		}

        /// <summary>
        /// Decides whether the current objet may be sent for expertise, dispatching first on type,
        /// then on status. STARTED and too-few-photo cases show an alert, APPRAISING and APPRAISED
        /// say the work is in progress or done, and a ready SECURED objet is sent after a yes/no
        /// confirmation. A status or type with no case does nothing. The lock covers the whole
        /// flow, dialogs and send included.
        /// </summary>
        async public void AskExpertiseClicked (object sender, EventArgs args)
		{
            if (this.AcquireTapLock())
			{              
                // ig holds the session's current objet as read at tap time; it is not read again
                // while the dialogs are open.
                var ig = ObjetSessionService.Instance.CurrentObjet;

                if (ig.Type == (int)(Models.Objet.ObjetType.CLASSIC))
				{
                    switch (ig.Status)
					{
						case Models.Objet.ObjetStatus.STARTED:
							{
								if (ig.Type == (int)Models.Objet.ObjetType.CLASSIC) {
									// A STARTED CLASSIC objet always gets the not-enough-pictures
									// alert, whatever its photo count.
									await UserDialogs.Instance.AlertAsync(Loc.View_Alert_Expertise_NotEnoughPicturesMessage,
											Loc.View_Alert_Expertise_NotEnoughPicturesTitle, Loc.Common_Ok);
								} else if (ig.Type == (int)Models.Objet.ObjetType.MEUBLES) {
									await UserDialogs.Instance.AlertAsync(Loc.View_Alert_Valoriser_NotEnoughPicturesMessage,
										   Loc.View_Alert_Valoriser_NotEnoughPicturesTitle, Loc.Common_Ok);
								}
							}
							break;
						case Models.Objet.ObjetStatus.APPRAISING:
							{
                                await UserDialogs.Instance.AlertAsync(Loc.View_Alert_InProgressMessage,
                                    Loc.View_Alert_InProgressTitle, Loc.Common_Ok);
							}
							break;
						case Models.Objet.ObjetStatus.SECURED:
                        {
                            // CLASSIC readiness is checked here by counting distinct photo
                            // positions, DOC included, with three needed for both goals. The break
                            // inside leaves the switch and skips the confirmation.
                            if (ig.Goal == (int)Objet.ObjetGoal.APPRECIER)
							{
								List<string> photoPositions = new List<string>();
								foreach (Photo p in ig.PhotosList)
									if (!photoPositions.Contains(p.Position))
										photoPositions.Add(p.Position);
								if (photoPositions.Count < 3)
								{
									if (ig.Type == (int)Models.Objet.ObjetType.CLASSIC) {
										await UserDialogs.Instance.AlertAsync(Loc.View_Alert_Expertise_NotEnoughPicturesMessage,
												 Loc.View_Alert_Expertise_NotEnoughPicturesTitle, Loc.Common_Ok);
									} else if (ig.Type == (int)Models.Objet.ObjetType.MEUBLES) {
										await UserDialogs.Instance.AlertAsync(Loc.View_Alert_Valoriser_NotEnoughPicturesMessage,
												 Loc.View_Alert_Valoriser_NotEnoughPicturesTitle, Loc.Common_Ok);
									}
									break;
								}
							} else
							{
								List<string> photoPositions = new List<string>();
								foreach (Photo p in ig.PhotosList)
									if (!photoPositions.Contains(p.Position))
										photoPositions.Add(p.Position);
								if (photoPositions.Count < 3)
								{
                                    if (ig.Type == (int)Models.Objet.ObjetType.CLASSIC)
							        {
								        await UserDialogs.Instance.AlertAsync(Loc.View_Alert_Expertise_NotEnoughPicturesMessage,
										        Loc.View_Alert_Expertise_NotEnoughPicturesTitle, Loc.Common_Ok);
							        }
							        else if (ig.Type == (int)Models.Objet.ObjetType.MEUBLES)
							        {
                                        await UserDialogs.Instance.AlertAsync(Loc.View_Alert_Valoriser_NotEnoughPicturesMessage,
										        Loc.View_Alert_Valoriser_NotEnoughPicturesTitle, Loc.Common_Ok);
							        }
									break;
								}
							}

							// Reached only by a SECURED objet that passed the count check above.
							var response = await UserDialogs.Instance.ConfirmAsync(Loc.View_ConfirmSendMessage, Loc.View_ConfirmSendTitle, Loc.Common_Yes, Loc.Common_No);
                            if (response)
							{
								// If the send throws ArgumentException, its message is shown and
								// the method returns early. The lock is released here because the
								// return skips the release at the end. Other exception types are
								// not caught.
								try
								{
									await ObjetSessionService.Instance.SendCurrentObjetToRalrimexForExpertise();
								} catch (ArgumentException e)
								{
									await UserDialogs.Instance.AlertAsync(e.Message, Loc.Common_Error, Loc.Common_Ok);
									this.ReleaseTapLock();
									return;
								}
                                // The sent toast appears only when the send finished without an
                                // exception.
                                UserDialogs.Instance.Toast(Loc.View_Toast_Sent, TimeSpan.FromSeconds(5));
							} else
							{
                                UserDialogs.Instance.Toast(Loc.View_Toast_CanceledSend, TimeSpan.FromSeconds(5));
							}
							break;
						}
						case Models.Objet.ObjetStatus.APPRAISED:
							{
								await UserDialogs.Instance.AlertAsync(Loc.View_Alert_AlreadyDoneMessage,
									Loc.View_Alert_AlreadyDoneTitle, Loc.Common_Ok);
							} break;
					}
				} else if (ig.Type == (int)Models.Objet.ObjetType.MEUBLES)
				{
					// For MEUBLES objets, readiness comes from the session's ReadyToSend instead
					// of a local count. Both goals show the valorisation alert when it returns
					// false.
					switch (ig.Status)
					{
						case Models.Objet.ObjetStatus.STARTED:
							{
								if (ig.Type == (int)Models.Objet.ObjetType.CLASSIC) {
									await UserDialogs.Instance.AlertAsync(Loc.View_Alert_Expertise_NotEnoughPicturesMessage,
											Loc.View_Alert_Expertise_NotEnoughPicturesTitle, Loc.Common_Ok);
								} else if (ig.Type == (int)Models.Objet.ObjetType.MEUBLES) {
									await UserDialogs.Instance.AlertAsync(Loc.View_Alert_Valoriser_NotEnoughPicturesMessage,
										   Loc.View_Alert_Valoriser_NotEnoughPicturesTitle, Loc.Common_Ok);
								}
							}
							break;
						case Models.Objet.ObjetStatus.APPRAISING:
							{
								await UserDialogs.Instance.AlertAsync(Loc.View_Alert_InProgressMessage,
									Loc.View_Alert_InProgressTitle, Loc.Common_Ok);
							}
							break;
						case Models.Objet.ObjetStatus.APPRAISED:
							{
								await UserDialogs.Instance.AlertAsync(Loc.View_Alert_AlreadyDoneMessage,
									Loc.View_Alert_AlreadyDoneTitle, Loc.Common_Ok);
							}
							break;
						case Models.Objet.ObjetStatus.SECURED:
							{
								if (ig.Goal == (int)Objet.ObjetGoal.APPRECIER)
								{
									if (!ObjetSessionService.Instance.ReadyToSend())
									{
										if (ig.Type == (int)Models.Objet.ObjetType.CLASSIC) {
											await UserDialogs.Instance.AlertAsync(Loc.View_Alert_Expertise_NotEnoughPicturesMessage,
													Loc.View_Alert_Expertise_NotEnoughPicturesTitle, Loc.Common_Ok);
										} else if (ig.Type == (int)Models.Objet.ObjetType.MEUBLES) {
											await UserDialogs.Instance.AlertAsync(Loc.View_Alert_Valoriser_NotEnoughPicturesMessage,
													Loc.View_Alert_Valoriser_NotEnoughPicturesTitle, Loc.Common_Ok);
										}
										break;
									}
								} else
								{
									if (!ObjetSessionService.Instance.ReadyToSend())
									{
                                        await UserDialogs.Instance.AlertAsync(Loc.View_Alert_Valoriser_NotEnoughPicturesMessage,
											Loc.View_Alert_Valoriser_NotEnoughPicturesTitle, Loc.Common_Ok);
										break;
									}
								}
								// Same confirm, send and early-return handling as the CLASSIC
								// branch.
								var response = await UserDialogs.Instance.ConfirmAsync(Loc.View_ConfirmSendMessage, Loc.View_ConfirmSendTitle, Loc.Common_Yes, Loc.Common_No);
                                if (response)
								{
									try
									{
										await ObjetSessionService.Instance.SendCurrentObjetToRalrimexForExpertise();
									} catch (ArgumentException e)
									{
										await UserDialogs.Instance.AlertAsync(e.Message, Loc.Common_Error, Loc.Common_Ok);
										this.ReleaseTapLock();
										return;
									}
                                UserDialogs.Instance.Toast(Loc.View_Toast_Sent, TimeSpan.FromSeconds(5));
								} else
								{
                                    UserDialogs.Instance.Toast(Loc.View_Toast_CanceledSend, TimeSpan.FromSeconds(5));
								}
								break;
							}
					}
				} else if (ig.Type == (int)Models.Objet.ObjetType.TRANSPORT)
				{
					// For TRANSPORT objets, STARTED uses the transport-specific
					// not-enough-pictures text with the expertise title.
					switch (ig.Status)
					{
						case Models.Objet.ObjetStatus.STARTED:
							{
                                await UserDialogs.Instance.AlertAsync(Loc.Transport_Report_NotEnoughPics,
									Loc.View_Alert_Expertise_NotEnoughPicturesTitle, Loc.Common_Ok);
							}
							break;
						case Models.Objet.ObjetStatus.APPRAISING:
							{
                                await UserDialogs.Instance.AlertAsync(Loc.View_Alert_InProgressMessage,
									Loc.View_Alert_InProgressTitle, Loc.Common_Ok);
							}
							break;
						case Models.Objet.ObjetStatus.APPRAISED:
							{
                                await UserDialogs.Instance.AlertAsync(Loc.View_Alert_AlreadyDoneMessage,
									Loc.View_Alert_AlreadyDoneTitle, Loc.Common_Ok);
							}
							break;
						case Models.Objet.ObjetStatus.SECURED:
							{
								// Only the APPRECIER goal checks ReadyToSend; a SECURED transport
								// objet with any other goal goes straight to the confirmation.
								if (ig.Goal == (int)Objet.ObjetGoal.APPRECIER)
								{
									if (!ObjetSessionService.Instance.ReadyToSend())
									{
                                        await UserDialogs.Instance.AlertAsync(Loc.Transport_Report_NotEnoughPics,
                                            Loc.View_Alert_Expertise_NotEnoughPicturesTitle, Loc.Common_Ok);
										break;
									}
								}
								var response = await UserDialogs.Instance.ConfirmAsync(Loc.View_ConfirmSendMessage,
									Loc.View_ConfirmSendTitle, Loc.Common_Yes, Loc.Common_No);
                                if (response)
								{
									try
									{
										await ObjetSessionService.Instance.SendCurrentObjetToRalrimexForExpertise();
									} catch (ArgumentException e)
									{
										await UserDialogs.Instance.AlertAsync(e.Message, Loc.Common_Error, Loc.Common_Ok);
										this.ReleaseTapLock();
										return;
									}
                                UserDialogs.Instance.Toast(Loc.View_Toast_Sent, TimeSpan.FromSeconds(5));
								} else
								{
                                    UserDialogs.Instance.Toast(Loc.View_Toast_CanceledSend, TimeSpan.FromSeconds(5));
								}
								break;
							}
					}
				}
                // Common release for every path that did not return early, including statuses with
                // no matching case.
                this.ReleaseTapLock();
			}    
		}

		// Photo methods
        async void TakePictureClicked (object sender, EventArgs args)
		{
            // Capture is allowed only while CanTakePhotos is true and the objet is neither
            // APPRAISED nor APPRAISING. Each type may then show the photo help popup and an advice
            // dialog before pushing its own capture page: TakePicture for CLASSIC, SelectRoom for
            // MEUBLES, TakeTransportPicture for TRANSPORT. Any other type pushes nothing.
            if (this.AcquireTapLock())
			{              
                if (ObjetSessionService.Instance.CanTakePhotos ())
                {
					// Cannot take pictures if we have sent
					if (ObjetSessionService.Instance.CurrentObjet.Status == Models.Objet.ObjetStatus.APPRAISED ||
                        ObjetSessionService.Instance.CurrentObjet.Status == Models.Objet.ObjetStatus.APPRAISING)
					{
                        // Once the objet has been sent or appraised, no capture page opens, even
                        // when CanTakePhotos allows more photos.
                        await UserDialogs.Instance.AlertAsync(Loc.View_Alert_CannotAddPicturesMessage, Loc.View_Alert_CannotAddPicturesTitle, Loc.Common_Ok);
					} else if (ObjetSessionService.Instance.CurrentObjet.Type == (int)Models.Objet.ObjetType.CLASSIC)
	                {
                        if (Settings.ShowPhotoFormsPopUp)
                        {
                            await PopupNavigation.PushAsync(new PhotoHelpPopup());
                        }
                        if (Settings.ShowPhotoPopUp)
                        {
                            // The dialog's second button means "do not display anymore", so a
                            // false answer clears ShowPhotoPopUp and this advice is skipped while
                            // the flag stays false. The help popup above is governed separately by
                            // ShowPhotoFormsPopUp.
                            var response = await UserDialogs.Instance.ConfirmAsync(Loc.View_Confirm_ExpertiseAdviceMessage,
                               Loc.View_Confirm_ExpertiseAdviceTitle, Loc.Common_Ok, Loc.Common_DoNotDisplayAnymore);
                            if (!response)
                                Settings.ShowPhotoPopUp = false;
                        }
                        	
			            await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.TakePicture);	
	                } else if (ObjetSessionService.Instance.CurrentObjet.Type == (int)Models.Objet.ObjetType.MEUBLES)
	                {
                        if (Settings.ShowPhotoFormsPopUp)
                        {
                            await PopupNavigation.PushAsync(new PhotoHelpPopup());
                        }
                        if (Settings.ShowPhotoPopUpValorisation)
                        {
                            // MEUBLES uses its own flag, so opting out of the CLASSIC and
                            // TRANSPORT advice does not silence this one.
                            var response = await UserDialogs.Instance.ConfirmAsync(Loc.View_Confirm_ValoriserAdviceMessage,
			                    Loc.View_Confirm_ValoriserAdviceTitle, Loc.Common_Ok, Loc.Common_DoNotDisplayAnymore);
                            if (!response)
                                Settings.ShowPhotoPopUpValorisation = false;
                        }
		
			            await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.SelectRoom);
	                } else if (ObjetSessionService.Instance.CurrentObjet.Type == (int)Models.Objet.ObjetType.TRANSPORT)
	                {
                        if (Settings.ShowPhotoFormsPopUp)
                        {
                            await PopupNavigation.PushAsync(new PhotoHelpPopup());
                        }
                        if (Settings.ShowPhotoPopUp)
                        {
                            // TRANSPORT shares ShowPhotoPopUp and the expertise advice text with
                            // CLASSIC, so opting out on either type silences both.
                            var response = await UserDialogs.Instance.ConfirmAsync(Loc.View_Confirm_ExpertiseAdviceMessage,
			                    Loc.View_Confirm_ExpertiseAdviceTitle, Loc.Common_Ok, Loc.Common_DoNotDisplayAnymore);
                            if (!response)
                                Settings.ShowPhotoPopUp = false;
                        }
		
			            await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.TakeTransportPicture);
                    }
				} else
				{
                    // Shown when CanTakePhotos returns false, before the status is looked at.
                    await UserDialogs.Instance.AlertAsync(Loc.View_Alert_FullPicturesMessage,
                        Loc.View_Alert_FullPicturesTitle, Loc.Common_Ok);
				}
                this.ReleaseTapLock();
			}	
		}

		async void TakeDocumentClicked (object sender, EventArgs args)
		{
            // Same gating as photo capture, but through CanTakeDocuments and the ShowDocPopUp
            // flag. It pushes the TakeDocument page for every objet type that passes.
            if (this.AcquireTapLock())
			{              
                if (ObjetSessionService.Instance.CanTakeDocuments()) 
                {
                    // Cannot take documents if we have sent
                    if (ObjetSessionService.Instance.CurrentObjet.Status == Models.Objet.ObjetStatus.APPRAISED ||
                        ObjetSessionService.Instance.CurrentObjet.Status == Models.Objet.ObjetStatus.APPRAISING)
                    {
                        await UserDialogs.Instance.AlertAsync(Loc.View_Alert_CannotAddPicturesMessage, Loc.View_Alert_CannotAddPicturesTitle, Loc.Common_Ok);
                    }
                    else
                    {
                        if (Settings.ShowPhotoFormsPopUp)
                        {
                            await PopupNavigation.PushAsync(new PhotoHelpPopup());
                        }
                        if (Settings.ShowDocPopUp)
                        {
                            var response = await UserDialogs.Instance.ConfirmAsync(Loc.View_Confirm_DocumentsAdviceMessage, Loc.View_Confirm_DocumentsAdviceTitle,
                               Loc.Common_Ok, Loc.Common_DoNotDisplayAnymore);
                            // A false answer means "do not display anymore", which clears
                            // ShowDocPopUp so later taps skip this advice.
                            if (!response)
                                Settings.ShowDocPopUp = false;
                        }
                        await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.TakeDocument);
                    }
				} else
				{
                    await UserDialogs.Instance.AlertAsync(Loc.View_Alert_FullPicturesMessage,
					   Loc.View_Alert_FullPicturesTitle, Loc.Common_Ok);
				}
                this.ReleaseTapLock();
            }	
		}

        #region Debug Button Event Handlers

        /// <summary>
        /// Each handler in this region acts on the session directly, with no confirmation and no
        /// tap lock.
        /// </summary>
        private void SetEmptyButton_Clicked(object sender, EventArgs e)
        {
            ObjetSessionService.Instance.ChangeStatus(Models.Objet.ObjetStatus.STARTED);
        }

        private void SetSecuredButton_Clicked(object sender, EventArgs e)
        {
            ObjetSessionService.Instance.ChangeStatus(Models.Objet.ObjetStatus.SECURED);
        }

        private void SetAppraisingButton_Clicked(object sender, EventArgs e)
        {
            ObjetSessionService.Instance.ChangeStatus(Models.Objet.ObjetStatus.APPRAISING);
        }

        private void SetAppraised123Button_Clicked(object sender, EventArgs e)
        {
            // Besides setting APPRAISED, this adds a sample document of Type 1 with Value 123,
            // Currency "€" and a YES insurance response to the current objet.
            ObjetSessionService.Instance.ChangeStatus(Models.Objet.ObjetStatus.APPRAISED);

            ObjetSessionService.Instance.AddDocument
            (
                new Models.Document
                {
                    Type = 1, URL = "http://files.example/downloads/documents/sample-document.pdf",
                    ProductionDate = DateTimeOffset.Now, InsuranceResponse = Models.DocumentInsuranceResponse.YES,
                    Value = 123, Currency = "€" 
                }
            );
        }

        private void SetAppraisedButton_Clicked(object sender, EventArgs e)
        {
            ObjetSessionService.Instance.ChangeStatus(Models.Objet.ObjetStatus.APPRAISED);
        }

        private void DeletePicturesButton_Clicked(object sender, EventArgs e)
        {
            // Removes every photo of the current objet in one call.
            ObjetSessionService.Instance.DeleteAllPhotos();
        }

        private void DeleteButton_Clicked(object sender, EventArgs e)
        {
            // Same order as DeleteClicked (unsubscribe, delete, return to the main menu), without
            // the confirmation dialog or toast.
            ObjetSessionService.Instance.ObjetChanged -= ObjetChanged;
			ObjetSessionService.Instance.DeleteCurrentObjet();
			PageNavigationService.Instance.NavigateToMainMenuAsRoot();
        }

        #endregion

        async private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                // The cast matches how CommonInitialization attaches this recognizer, which is
                // only to ImagePhoto thumbnails; the full image is opened from the photo's file
                // path.
                var photo = ((ImagePhoto)sender).CurrentPhoto;      
                await PageNavigationService.Instance.ViewPicture(photo.ImageSourceFilePath);
                this.ReleaseTapLock();
            }
        }
			
		async private void SeeAideClicked(object sender, EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                // CLASSIC and TRANSPORT objets open the objet help page; every other type, MEUBLES
                // included, opens the valorisation help page.
                if (ObjetSessionService.Instance.CurrentObjet.Type == (int)Models.Objet.ObjetType.CLASSIC || ObjetSessionService.Instance.CurrentObjet.Type == (int)Models.Objet.ObjetType.TRANSPORT)
                {
                    await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.ObjetSpecificHelpPage); 
                } else
                {
                    await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.ValoriserSpecificHelpPage);
                }		
                this.ReleaseTapLock();
            }
        }
    }
}
