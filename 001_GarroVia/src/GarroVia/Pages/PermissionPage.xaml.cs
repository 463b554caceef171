/*
 * Offers two ways out: asking for the permissions again, which on success makes the login page the
 * navigation root, or opening the device's settings through the platform's IOpenSettings. The
 * request runs only when AcquireTapLock succeeds, so repeated taps don't stack requests.
 */
using System;
using GarroVia.Interfaces;
using GarroVia.Services;
using PhotoProof.Source;
using PhotoProofLibrary.Service;
using Xamarin.Forms;

namespace GarroVia.Pages
{
    /// <summary>
    /// Shown instead of the login while a needed permission is missing.
    /// </summary>
    public partial class PermissionPage : ContentPage, ITapLock
    {
        public TapLockVars TapLockVars { get; set; }

        public PermissionPage()
        {
            InitializeComponent();
        }

        async void btnAsk_Clicked(object sender, EventArgs e)
        {
            if (this.AcquireTapLock())
            {
                if (await PermissionService.Instance.RequestNeededPermissions())
                {
                    PageNavigationService.Instance.NavigateToLoginAsRoot();
                }
                // Released on refusal too, so the user can ask again.
                this.ReleaseTapLock();
            }
        }

        void btnSettings_Clicked(object sender, EventArgs e)
        {
            DependencyService.Get<IOpenSettings>().OpenSettings();
        }
    }
}
