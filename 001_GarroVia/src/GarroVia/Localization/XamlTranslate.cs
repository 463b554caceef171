/*
 * Turns a XAML Text key into a localized string: on iOS and Android the culture comes once from
 * the platform ILocalize service, and each lookup in the Loc resources falls back to the key
 * itself when no entry exists.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarroVia.Localization;
using System.Globalization;

namespace GarroVia.Localization
{
	[ContentProperty("Text")]
	public class XamlTranslate : IMarkupExtension
	{
		private readonly CultureInfo ci;
		private const string ResourceId = "GarroVia.Localization.Loc";

		public XamlTranslate()
		{
			if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
			{
				ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
			}
		}

		public string Text { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			if (Text == null)
				return "";

			// On other platforms ci stays null, and GetString then uses the current UI culture.
			var translation = Loc.ResourceManager.GetString(Text, ci);
			if (translation == null)
			{
				translation = Text; 
            }
			return translation;
		}
	}
}
