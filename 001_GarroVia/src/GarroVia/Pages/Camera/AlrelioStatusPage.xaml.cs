/*
 * Code-behind for a Xamarin.Forms content page whose constructor only loads its XAML-defined
 * layout.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Pages.Camera
{
	public partial class AlrelioStatusPage : ContentPage
	{
		public AlrelioStatusPage()
		{
            InitializeComponent();
		}

		void Button_Clicked(object sender, EventArgs e)
		{
			
		}
	}
}
