/*
 * Tabbed container page whose code-behind loads its XAML-defined tabs and sets the shared square
 * background image.
 */
using GarroVia.Interfaces;
using GarroVia.Localization;
using GarroVia.Services;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Pages.Objets
{
	public partial class ObjetListTabbedPage : TabbedPage
	{
		public ObjetListTabbedPage ()
		{
			InitializeComponent();
			BackgroundImage = "fond_ralrimex_background_square";
		}
	}
}
