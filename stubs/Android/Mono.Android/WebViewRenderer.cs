// Part of the Android stand-in: Xamarin.Forms.Platform.Android's WebViewRenderer. The web view loads its
// page as Android's does (Navigating, the page fetched, then Navigated); the screen shows the page's text.
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WebView), typeof(WebViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Views.View>
    {
        public WebViewRenderer(Context context) : base(context) { }

        /// <summary>The text of the loaded page; null until it has loaded.</summary>
        public string PageText { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement?.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url))
                Load(e.NewElement, source.Url);
        }

        async void Load(WebView web, string url)
        {
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url);
            ((IWebViewController)web).SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            var result = WebNavigationResult.Success;
            try
            {
                using (var client = new HttpClient())
                    PageText = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(await client.GetStringAsync(url), "<[^>]*>", " "), @"\s+", " ").Trim());
            }
            catch (Exception)
            {
                result = WebNavigationResult.Failure;
            }
            ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, result));
        }
    }
}
