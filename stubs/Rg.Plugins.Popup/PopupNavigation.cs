// Stand-in for the Rg.Plugins.Popup package (not served): popup pages pushed over the current
// page; the device's screen shows the top of PopupStack.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static readonly List<PopupPage> popupStack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (popupStack) return popupStack.ToArray(); }
        }

        /// <summary>
        /// Ignores animate and completes at once; the package shows the page, with an animation
        /// when animate is true.
        /// </summary>
        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (popupStack)
                popupStack.Add(page);
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            lock (popupStack)
            {
                if (popupStack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                popupStack.RemoveAt(popupStack.Count - 1);
            }
            return Task.CompletedTask;
        }
    }
}
