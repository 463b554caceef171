/*
 * Code-behind for the master-detail root page; it only loads its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Pages.Main
{
	public partial class MainPage : MasterDetailPage
	{
		public MainPage()
		{
			InitializeComponent();
		}
	}
}
