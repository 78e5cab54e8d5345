// Stand-in for Syncfusion.SfRichTextEditor.XForms (not served here): the rich text editor hands on
// to the Xamarin.Forms Editor (Text, AutoSize, MinimumHeightRequest are the Editor's own).
using Xamarin.Forms;

namespace Syncfusion.XForms.RichTextEditor
{
    public class SfRichTextEditor : Editor
    {
        public double MaximumHeightRequest { get; set; }
    }
}
