/*
 * Declares a Button subclass that adds no behaviour; its constructor is empty.
 */
using Xamarin.Forms;

namespace GarroVia.Customs
{
	public class FlatButton : Button
	{
		public FlatButton ()
		{
		}
	}
}
