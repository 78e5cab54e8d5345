/*
 * Helpers the tests share. Servidor runs ServiceGeneral as a child process and collects its stdout
 * lines, which tests search for the requests the app made. Salida, Entorno and Cultura each change
 * a process-wide setting and undo it on Dispose. Ayuda starts a Telefono against a Servidor on a
 * database of its own, logs in, seeds guías and makes barcode pictures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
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
            // This assumes the ServiceGeneral build output mirrors the test project's path, with
            // tests/RenraLix.Tests swapped for stubs/ServiceGeneral.
            var carpeta = AppContext.BaseDirectory.Replace(Path.Combine("tests", "RenraLix.Tests"), Path.Combine("stubs", "ServiceGeneral"));
            // Port 0 lets the system choose a free port; the real address is taken from the Now
            // listening on line that the host prints.
            _proceso = Process.Start(new ProcessStartInfo("dotnet", new[] { "ServiceGeneral.dll", "--urls", "http://127.0.0.1:0" }) { WorkingDirectory = carpeta, RedirectStandardOutput = true });
            // Data is null when the stream ends, hence the null checks when the log is searched.
            _proceso.OutputDataReceived += (s, e) => { lock (_log) _log.Add(e.Data); };
            _proceso.BeginOutputReadLine();
            var linea = Espera("Now listening on: ");
            Url = linea.Substring(linea.IndexOf("http"));
        }

        public string Url { get; }

        public string Espera(string texto)
        {
            // Polls every 50 ms, 200 times, for about ten seconds, and returns the first matching
            // line seen since start, so text that was already logged matches again.
            for (int i = 0; i < 200; i++, Thread.Sleep(50))
                lock (_log)
                    if (_log.FirstOrDefault(l => l?.Contains(texto) == true) is string linea)
                        return linea;
            throw new Xunit.Sdk.XunitException("El servidor no escribió: " + texto);
        }

        public int Cuenta(string texto)
        {
            // The pause lets lines still in flight arrive before counting.
            Thread.Sleep(200);
            lock (_log)
                return _log.Count(l => l?.Contains(texto) == true);
        }

        public void Dispose() => _proceso.Kill();
    }

    /// <summary>
    /// What the app prints on the console while it lives (alerts, the launcher).
    /// </summary>
    public sealed class Salida : IDisposable
    {
        readonly TextWriter _original = Console.Out;
        readonly StringWriter _texto = new StringWriter();

        public Salida() => Console.SetOut(TextWriter.Synchronized(_texto));

        public override string ToString() { lock (Console.Out) return _texto.ToString(); }

        public void Dispose() => Console.SetOut(_original);
    }

    /// <summary>
    /// A device setting (environment variable) for the length of a test.
    /// </summary>
    public sealed class Entorno : IDisposable
    {
        readonly string _nombre;

        public Entorno(string nombre, string valor)
        {
            _nombre = nombre;
            Environment.SetEnvironmentVariable(nombre, valor);
        }

        /// <summary>
        /// Clears the variable rather than restoring an earlier value.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable(_nombre, null);
    }

    /// <summary>
    /// The device's culture for the length of a test.
    /// </summary>
    public sealed class Cultura : IDisposable
    {
        /// <summary>
        /// Sets the default culture for threads that have not set their own, including Telefono's
        /// main thread when it is started later in the test.
        /// </summary>
        public Cultura(string nombre) => CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(nombre);

        public void Dispose() => CultureInfo.DefaultThreadCurrentCulture = null;
    }

    static class Ayuda
    {
        /// <summary>
        /// A new file per call, so each test gets a database of its own.
        /// </summary>
        public static string NuevaDb() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");

        public static Telefono Inicia(Servidor servidor, string db = null) =>
            Telefono.Inicia(new[] { "--db", db ?? NuevaDb(), "--servidor", servidor.Url });

        /// <summary>
        /// Types the user into item 1 and the password into item 2, then presses item 4, and
        /// returns the screen that follows.
        /// </summary>
        public static string Entra(this Telefono telefono, string usuario, string clave)
        {
            telefono.Ejecuta("1 " + usuario);
            telefono.Ejecuta("2 " + clave);
            return telefono.Ejecuta("4");
        }

        // Logged in, with two guías stored and Mis Guías showing them: row 6 is 100201 (latitude 0,
        // the older FechaAlta), row 7 is 100200.
        public static Telefono ConGuias(Servidor servidor)
        {
            var telefono = Inicia(servidor);
            telefono.Entra("chofer1", "clave1");
            using (var conn = new connDB())
            {
                conn.InsertGuia(new Guia_Class { IDRegistro = 5001, Guia = "100200", Nombre = "María Gómez", Domicilio = "Av. Reforma 222", FechaAlta = "2026-12-14", Status = "Asignada", Latitud = 19.4326f, Longitud = -99.1332f });
                conn.InsertGuia(new Guia_Class { IDRegistro = 5002, Guia = "100201", Nombre = "Luis Torres", Domicilio = "5 de Mayo 10, Puebla", FechaAlta = "2026-12-13", Status = "Asignada" });
            }
            telefono.Ejecuta("2");
            return telefono;
        }

        public static void EsperaQue(Func<bool> condicion)
        {
            // Polls for about ten seconds like Servidor.Espera, then asserts the condition once
            // more so that a timeout fails the test.
            for (int i = 0; i < 200 && !condicion(); i++)
                Thread.Sleep(50);
            Assert.True(condicion());
        }

        // A picture of a Code 128 barcode, for the camera stand-in.
        public static string Codigo(string texto)
        {
            // The pixel data holds four bytes per pixel in BGRA order, matching Bgra8888, so the
            // bytes are copied as they are.
            var pixeles = new BarcodeWriterPixelData { Format = BarcodeFormat.CODE_128, Options = new EncodingOptions { Width = 400, Height = 120, Margin = 20 } }.Write(texto);
            var ruta = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var imagen = new SKBitmap(new SKImageInfo(pixeles.Width, pixeles.Height, SKColorType.Bgra8888)))
            using (var archivo = File.Create(ruta))
            {
                Marshal.Copy(pixeles.Pixels, 0, imagen.GetPixels(), pixeles.Pixels.Length);
                imagen.Encode(archivo, SKEncodedImageFormat.Png, 100);
            }
            // The file is left in the temp folder.
            return ruta;
        }
    }
}
