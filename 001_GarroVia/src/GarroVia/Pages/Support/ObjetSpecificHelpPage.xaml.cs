/*
 * Help page laid out in XAML; back pops it through PageNavigationService under the tap lock, which
 * is released only once the awaited pop has completed.
 */
using System;
using GarroVia.Interfaces;
using GarroVia.Services;
using Xamarin.Forms;

namespace GarroVia.Pages.Support
{
    public partial class ObjetSpecificHelpPage : ContentPage, ITapLock
    {
        public TapLockVars TapLockVars { get; set; }

        public ObjetSpecificHelpPage()
        {
            InitializeComponent();
        }

        async void BackClicked(object sender, EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                await PageNavigationService.Instance.Pop();
                this.ReleaseTapLock();
            }
        }
    }
}
