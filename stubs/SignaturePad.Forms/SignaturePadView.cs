// Stand-in for SignaturePad.Forms (not served here): a pad that keeps the strokes drawn on it by
// touch and gives them as an image drawn with SkiaSharp.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    public class SignaturePadView : View
    {
        public string CaptionText { get; set; }
        public Color CaptionTextColor { get; set; }
        public string ClearText { get; set; }
        public string PromptText { get; set; }
        public Color PromptTextColor { get; set; }
        public Color SignatureLineColor { get; set; }
        public Color StrokeColor { get; set; }
        public float StrokeWidth { get; set; }

        // Each stroke is the points one touch went through, in the pad's coordinates.
        public List<List<Point>> Strokes { get; } = new List<List<Point>>();

        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            var puntos = Strokes.SelectMany(t => t).ToList();
            if (puntos.Count == 0)
                return Task.FromResult<Stream>(null);

            // Cropped: the strokes' bounds plus the stroke width; else the whole pad. Nothing is
            // scaled, so the aspect ratio is always kept.
            var margen = StrokeWidth;
            var izquierda = shouldCrop ? puntos.Min(p => p.X) - margen : 0;
            var arriba = shouldCrop ? puntos.Min(p => p.Y) - margen : 0;
            var ancho = shouldCrop ? puntos.Max(p => p.X) + margen - izquierda : WidthRequest;
            var alto = shouldCrop ? puntos.Max(p => p.Y) + margen - arriba : HeightRequest;

            using (var superficie = SKSurface.Create(new SKImageInfo((int)System.Math.Ceiling(ancho), (int)System.Math.Ceiling(alto))))
            using (var pincel = new SKPaint { Color = ColorSkia(strokeColor), StrokeWidth = StrokeWidth, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round })
            {
                superficie.Canvas.Clear(ColorSkia(fillColor));
                superficie.Canvas.Translate((float)-izquierda, (float)-arriba);
                foreach (var trazo in Strokes.Where(t => t.Count > 0))
                {
                    using (var ruta = new SKPath())
                    {
                        // A stroke of one point is drawn as a dot.
                        ruta.MoveTo(PuntoSkia(trazo[0]));
                        foreach (var p in trazo.Skip(1).DefaultIfEmpty(trazo[0]))
                            ruta.LineTo(PuntoSkia(p));
                        superficie.Canvas.DrawPath(ruta, pincel);
                    }
                }
                using (var imagen = superficie.Snapshot())
                using (var datos = imagen.Encode(format == SignatureImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100))
                    return Task.FromResult<Stream>(new MemoryStream(datos.ToArray()));
            }
        }

        static SKPoint PuntoSkia(Point p) => new SKPoint((float)p.X, (float)p.Y);

        static SKColor ColorSkia(Color c) => new SKColor((byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255), (byte)(c.A * 255));
    }
}
