// Stand-in for ZXing.Net.Mobile.Forms (not served here): the scanner page. While shown it reads
// frames from the camera stand-in (the picture named by RENRALIX_CAMARA), decodes them with
// ZXing.Net and raises OnScanResult once, for the first code found. No picture or no code: it
// keeps waiting until the driver goes back.
using System;
using System.IO;
using SkiaSharp;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);
        public event ScanResultDelegate OnScanResult;

        bool _visible;
        bool _leido;
        readonly Label _texto = new Label();

        public ZXingScannerPage()
        {
            Title = "Escáner";
            Content = _texto;
        }

        public string DefaultOverlayTopText
        {
            get { return _texto.Text; }
            set { _texto.Text = value; }
        }

        public void AutoFocus() { }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _visible = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(100), LeeCuadro);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _visible = false;
        }

        // One camera frame a tick; the timer stops once a code is read or the page is gone.
        bool LeeCuadro()
        {
            if (!_visible || _leido)
                return false;
            var resultado = Decodifica(Environment.GetEnvironmentVariable("RENRALIX_CAMARA"));
            if (resultado != null)
            {
                _leido = true;
                OnScanResult?.Invoke(resultado);
            }
            return !_leido;
        }

        static Result Decodifica(string imagen)
        {
            if (!File.Exists(imagen))
                return null;
            using (var cuadro = SKBitmap.Decode(imagen))
            using (var bgra = cuadro?.Copy(SKColorType.Bgra8888))
            {
                if (bgra == null)
                    return null;
                var lector = new BarcodeReaderGeneric { Options = { TryHarder = true } };
                return lector.Decode(new RGBLuminanceSource(bgra.Bytes, bgra.Width, bgra.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
            }
        }
    }
}
