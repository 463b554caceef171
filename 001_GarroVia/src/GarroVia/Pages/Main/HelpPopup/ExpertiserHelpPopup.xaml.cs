/*
 * A help popup laid out by its XAML; its close handler awaits PopupNavigation.PopAsync, which
 * removes the top popup, normally this one.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace GarroVia.Pages.Main.HelpPopup
{
    public partial class ExpertiserHelpPopup : PopupPage
    {
        public ExpertiserHelpPopup()
        {
            InitializeComponent();
        }

        async void CloseClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
        }
    }
}
