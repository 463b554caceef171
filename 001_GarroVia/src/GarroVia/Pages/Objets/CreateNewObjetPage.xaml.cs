/*
 * Shows a form for creating a new Objet from a name and a description. The constructor picks the
 * title, the validate icon and sometimes the labels from the goal and type, and can show a scan
 * image whose tap fills the name from a scanned barcode. Validate checks the name, builds an Objet
 * from the form and the stored goal and type, and passes it to ObjetSessionService. The validate
 * and help handlers share the tap lock, so only one of them runs at a time.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using GarroVia.Localization;
using GarroVia.Services;
using GarroVia.Interfaces;
using GarroVia.Models;

namespace GarroVia.Pages.Objets
{
    public partial class CreateNewObjetPage : ContentPage, ITapLock
    {
        /// <summary>
        /// Holds the state that the ITapLock interface requires of this page; the AcquireTapLock
        /// and ReleaseTapLock calls below work through it.
        /// </summary>
        public TapLockVars TapLockVars { get; set; }

        private int Type;
        private int Goal = 1;

        private string ScannedText;

        /// <summary>
        /// With this constructor, Goal keeps its default of 1 and Type stays 0, yet the scan image
        /// is always enabled, unlike the goal and type constructor.
        /// </summary>
        public CreateNewObjetPage()
        {
            InitializeComponent();

            this.BackgroundImage = "fond_ralrimex_background_square";
            
            QRTapInit();
        }

        public CreateNewObjetPage(int goal, int type)
        {
            InitializeComponent();

            // This runs before goal is checked, so it has already happened when an unsupported
            // goal makes the constructor throw.
            PageNavigationService.Instance.RemoveBuyPageFromNavigationStack();

            Goal = goal;
            Type = type;

            // Only goals 1 and 3 are accepted; for example, goal 2 throws ArgumentException. Goal
            // 3 with type 5 falls to the default branch and gets the valoriser title and labels.
            switch (Goal)
            {
                case 1:
                    Title = Loc.CNO_TitleSecuriser;
                    ValidateImage.Source = "link.png";

                    // Under goal 1, the scan image appears only for type 2; other types keep it
                    // hidden.
                    if (Type.Equals(2)) QRTapInit();
                    break;

                case 3:
                    switch (Type)
                    {
                        case 0:
                            Title = Loc.CNO_TitleExpertiser;
                            ValidateImage.Source = "find.png";
                            break;

                        case 2:
                            Title = Loc.CNO_TitleSecuriser;
                            ValidateImage.Source = "link.png";

                            if (Type.Equals(2)) QRTapInit();
                            break;

                        default:
                            Title = Loc.CNO_TitleValoriser;
                            ValidateImage.Source = "column.png";

                            // Only the valoriser branch renames the name and description labels
                            // and placeholders; every other branch keeps the ones set by
                            // InitializeComponent.
                            NameLabel.Text = Loc.CNO_ObjetNameValoriser;
                            NameEntry.Placeholder = Loc.CNO_ObjetNameValoriser;

                            DescriptionLabel.Text = Loc.CNO_ObjetDescriptionValoriser;
                            DescriptionPlaceholderLabel.Text = Loc.CNO_ObjetDescriptionPlaceholderValoriser;
                            break;
                    }
                    break;

                default:
                    throw new ArgumentException("type ou goal incorrect");
            }
        }

        private void QRTapInit()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += CodeScanTapped;
            QRCodeImage.GestureRecognizers.Add(tapGestureRecognizer);

            QRCodeImage.IsVisible = true;
        }

        public async void btnValidate_Clicked(object sender, EventArgs e)
        {
            // Every path that passes this check must reach ReleaseTapLock, the empty-name return
            // too, or later taps on any lock-guarded control return at once.
            if (!this.AcquireTapLock()) return;
            {
                //verification name != vide
                if (string.IsNullOrEmpty(NameEntry.Text))
                {
                    await UserDialogs.Instance.AlertAsync(
                        Loc.CNO_ObjetErrorNoName,
                        Loc.Common_Error,
                        Loc.Common_Ok);
                    this.ReleaseTapLock();
                    return;
                }
                
                // Type and Goal come from the constructor, so the new Objet matches the mode the
                // page was opened in. Status 0, Value -1 and a null Currency are its starting
                // values.
                Objet theNewObjet = new Objet()
                {
                    Name = NameEntry.Text,
                    Description = DescriptionEditor.Text,
                    Type = Type,
                    Goal = Goal,
                    Status = 0,
                    Value = -1,
                    Currency = null,
                };

                // The lock is released only after creation has finished, so taps during the await
                // return without starting a second creation.
                await ObjetSessionService.Instance.CreateObjet(theNewObjet);

                this.ReleaseTapLock();
            }
        }

        public async void btnHelp_Clicked(object sender, EventArgs e)
        {
            if (!this.AcquireTapLock()) return;
            {
                // The lock stays held until the push completes, which stops repeated taps from
                // stacking several help pages.
                await PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.Help);

                this.ReleaseTapLock();
            }
        }

        private async void CodeScanTapped(object sender, EventArgs e)
        {
            var scanner = new MobileBarcodeScanner();
            // AutoRotate is off, and many 1D and 2D formats are accepted, so most common barcodes
            // can supply the name, not only QR codes.
            var options = new MobileBarcodeScanningOptions()
            {
                AutoRotate = false,
                PossibleFormats = new List<BarcodeFormat>()
                {
                    BarcodeFormat.AZTEC,
                    BarcodeFormat.All_1D,
                    BarcodeFormat.CODABAR,
                    BarcodeFormat.CODE_128,
                    BarcodeFormat.CODE_39,
                    BarcodeFormat.CODE_93,
                    BarcodeFormat.DATA_MATRIX,
                    BarcodeFormat.EAN_13,
                    BarcodeFormat.EAN_8,
                    BarcodeFormat.IMB,
                    BarcodeFormat.ITF,
                    BarcodeFormat.MAXICODE,
                    BarcodeFormat.MSI,
                    BarcodeFormat.PDF_417,
                    BarcodeFormat.PLESSEY,
                    BarcodeFormat.QR_CODE,
                    BarcodeFormat.RSS_14,
                    BarcodeFormat.RSS_EXPANDED,
                    BarcodeFormat.UPC_A,
                    BarcodeFormat.UPC_E,
                    BarcodeFormat.UPC_EAN_EXTENSION
                },
            };
            scanner.BottomText = Loc.Transport_Scan_Bottom;
            scanner.TopText = Loc.Transport_Scan_Top;
            // A null result is ignored and leaves the form unchanged.
            var result = await scanner.Scan(options);
            if (result != null)
            {
                // The Entry is written through the main thread because the code after the awaited
                // scan may not run on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A blank or whitespace-only scan keeps whatever name the user already typed.
                    if (!string.IsNullOrWhiteSpace(result.Text))
                    {
                        NameEntry.Text = result.Text;
                    }
                });
            }
        }
    }
}
