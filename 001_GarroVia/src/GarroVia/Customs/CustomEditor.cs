using Xamarin.Forms;

namespace GarroVia.Customs
{
    /// <summary>
    /// The standard editor does not expand on vertical size when more text is typed.
    /// Here we remeasure it whenever the text changes.
    /// </summary>
    public class CustomEditor : Editor
    {
        public CustomEditor () : base()
        {
            this.TextChanged += OnTextChanged_Grow;
        }

        /// <summary>
        /// Invalidating the measure makes the layout ask for the size again, so the editor's height
        /// follows the text.
        /// </summary>
        private void OnTextChanged_Grow(object sender, TextChangedEventArgs e)
        {
            this.InvalidateMeasure();
        }
    }

}
