using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using RenraLix.Consola;
using SkiaSharp;
using ZXing;
using ZXing.Common;
using Xunit;

namespace RenraLix.Tests
{
    /// <summary>
    /// The server stand-in in a process of its own, on a free port of 127.0.0.1, with its log.
    /// </summary>
    public sealed class Servidor : IDisposable
    {
        readonly Process _proceso;
        readonly List<string> _log = new List<string>();

        public Servidor()
        {
            var carpeta = AppContext.BaseDirectory.Replace(Path.Combine("tests", "RenraLix.Tests"), Path.Combine("stubs", "ServiceGeneral"));
            _proceso = Process.Start(new ProcessStartInfo("dotnet", new[] { "ServiceGeneral.dll", "--urls", "http://127.0.0.1:0" }) { WorkingDirectory = carpeta, RedirectStandardOutput = true });
            _proceso.OutputDataReceived += (s, e) => { lock (_log) _log.Add(e.Data); };
            _proceso.BeginOutputReadLine();
            var linea = Espera("Now listening on: ");
            Url = linea.Substring(linea.IndexOf("http"));
        }

        public string Url { get; }

        public string Espera(string texto)
        {
            for (int i = 0; i < 200; i++, Thread.Sleep(50))
                lock (_log)
                    if (_log.FirstOrDefault(l => l?.Contains(texto) == true) is string linea)
                        return linea;
            throw new Xunit.Sdk.XunitException("El servidor no escribió: " + texto);
        }

        public void Dispose() => _proceso.Kill();
    }

    static class Ayuda
    {
        public static string NuevaDb() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");

        public static Telefono Inicia(Servidor servidor, string db = null) =>
            Telefono.Inicia(new[] { "--db", db ?? NuevaDb(), "--servidor", servidor.Url });

        public static string Entra(this Telefono telefono, string usuario, string clave)
        {
            telefono.Ejecuta("1 " + usuario);
            telefono.Ejecuta("2 " + clave);
            return telefono.Ejecuta("4");
        }

        public static void EsperaQue(Func<bool> condicion)
        {
            for (int i = 0; i < 200 && !condicion(); i++)
                Thread.Sleep(50);
            Assert.True(condicion());
        }

        // A picture of a Code 128 barcode, for the camera stand-in.
        public static string Codigo(string texto)
        {
            var pixeles = new BarcodeWriterPixelData { Format = BarcodeFormat.CODE_128, Options = new EncodingOptions { Width = 400, Height = 120, Margin = 20 } }.Write(texto);
            var ruta = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var imagen = new SKBitmap(new SKImageInfo(pixeles.Width, pixeles.Height, SKColorType.Bgra8888)))
            using (var archivo = File.Create(ruta))
            {
                Marshal.Copy(pixeles.Pixels, 0, imagen.GetPixels(), pixeles.Pixels.Length);
                imagen.Encode(archivo, SKEncodedImageFormat.Png, 100);
            }
            return ruta;
        }
    }
}
