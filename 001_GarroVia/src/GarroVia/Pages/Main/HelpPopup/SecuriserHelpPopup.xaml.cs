/*
 * Popup page laid out by its XAML whose close button awaits PopupNavigation.PopAsync, taking the
 * topmost popup off the screen.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace GarroVia.Pages.Main.HelpPopup
{
    public partial class SecuriserHelpPopup : PopupPage
    {
        public SecuriserHelpPopup()
        {
            InitializeComponent();
        }

        async void CloseClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
        }
    }
}
