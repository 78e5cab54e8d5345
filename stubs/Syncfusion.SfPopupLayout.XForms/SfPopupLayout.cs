// Stand-in for Syncfusion.SfPopupLayout.XForms (not served here): Show opens the popup over the
// layout's content (header title, the view made from ContentTemplate, a close button when
// ShowCloseButton); closing it takes it away.
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupView
    {
        public DataTemplate ContentTemplate { get; set; }
        public string HeaderTitle { get; set; }
        public bool ShowCloseButton { get; set; } = true;
        /// <summary>
        /// Never read in this stub, so no footer is ever drawn, unlike Syncfusion's popup, which
        /// shows a footer with its buttons when this is true.
        /// </summary>
        public bool ShowFooter { get; set; } = true;
    }

    public class SfPopupLayout : Grid
    {
        View _content;
        View _popup;

        public PopupView PopupView { get; set; } = new PopupView();

        public View Content
        {
            get { return _content; }
            set
            {
                if (_content != null)
                    Children.Remove(_content);
                _content = value;
                Children.Insert(0, value);
            }
        }

        public void Show(bool relativeToView)
        {
            Dismiss();
            var vista = new StackLayout { BackgroundColor = Color.White };
            vista.Children.Add(new Label { Text = PopupView.HeaderTitle, FontAttributes = FontAttributes.Bold });
            if (PopupView.ContentTemplate?.CreateContent() is View contenido)
                vista.Children.Add(contenido);
            if (PopupView.ShowCloseButton)
            {
                var cerrar = new Button { Text = "X" };
                cerrar.Clicked += (s, e) => Dismiss();
                vista.Children.Add(cerrar);
            }
            _popup = vista;
            Children.Add(vista);
        }

        public void Dismiss()
        {
            if (_popup != null)
                Children.Remove(_popup);
            _popup = null;
        }
    }
}
