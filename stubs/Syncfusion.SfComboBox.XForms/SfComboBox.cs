// Stand-in for Syncfusion.SfComboBox.XForms (not served here): the combo box hands on to the
// Xamarin.Forms Picker; SelectedIndex is the Picker's own.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SfComboBox : Picker
    {
        public IList ComboBoxSource
        {
            get { return ItemsSource; }
            set { ItemsSource = value; }
        }
    }
}
