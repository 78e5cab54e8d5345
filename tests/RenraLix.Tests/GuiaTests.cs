/*
 * Tests the guide screens: list order, opening a guide from the list or the scanner, saving a
 * delivery, navigation and rejected input. Camera reads come either from the RENRALIX_CAMARA value
 * built by Ayuda.Codigo or, in one test, from calling the scanner page's private OnScanResult
 * delegate through reflection. Each test checks screen text, labels found by name, the server's
 * logged calls and rows read back through connDB.
 */
using System;
using System.Reflection;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xunit;

namespace RenraLix.Tests
{
    public class GuiaTests
    {
        [Fact]
        public void MisGuias_ListaPorFechaAltaYAbreLaGuia()
        {
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            {
                var pantalla = telefono.Ejecuta("");
                // Guide 100201 is item 6 and 100200 item 7, so one expected string checks both
                // entries and their order.
                Assert.Contains("6) · Asignada | 100201 | Luis Torres | Fecha alta: | 2026-12-13 | Domicilio: | 5 de Mayo 10, Puebla\n  7) · Asignada | 100200", pantalla);
                pantalla = telefono.Ejecuta("7");
                // Opening item 7 shows 100200 with its recipient, its address under option 3 and a
                // pending signature.
                Assert.Contains("100200\n  María Gómez\n  3) [Av. Reforma 222]\n  Status Firma:\n  Pendiente...", pantalla);
                Assert.Contains("4) (Asignada)", pantalla);
            }
        }

        [Fact]
        public void BuscaGuia_AbreLaGuiaEscaneada()
        {
            // The camera variable holds the encoded code for guide 100200, so option 4 opens it
            // without a manual read.
            using (new Entorno("RENRALIX_CAMARA", Ayuda.Codigo("100200")))
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            {
                telefono.Ejecuta("4");
                // The scan result arrives asynchronously, so the label is polled instead of read
                // once.
                Ayuda.EsperaQue(() => telefono.FindByName<Label>("lblGuia")?.Text == "100200");
            }
        }

        [Fact]
        public void BuscaGuia_LecturasRepetidasAbrenUnaSolaGuia()
        {
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            {
                telefono.Ejecuta("4");
                // A real scanner reports the code once per camera frame until it closes.
                var scan = ((NavigationPage)((FlyoutPage)((NavigationPage)Application.Current.MainPage).CurrentPage).Detail).CurrentPage;
                var lectura = (Delegate)typeof(ZXingScannerPage).GetField("OnScanResult", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scan);
                // Two identical results in a row imitate consecutive camera frames reading the
                // same code.
                lectura.DynamicInvoke(new Result("100200", null, null, BarcodeFormat.CODE_128));
                lectura.DynamicInvoke(new Result("100200", null, null, BarcodeFormat.CODE_128));
                Ayuda.EsperaQue(() => telefono.FindByName<Label>("lblGuia")?.Text == "100200");
                // Leaving the guide and choosing 1 must show the guide list, confirming only one
                // guide page was opened by the two reads.
                telefono.Ejecuta("");
                Assert.Contains("== Mis Guías", telefono.Ejecuta("1"));
            }
        }

        [Fact]
        public void Actualizar_GuardaAvisaYCierra()
        {
            using (new Entorno("RENRALIX_UBICACION", "19.43,-99.13"))
            using (new Cultura("es-ES"))
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            {
                // Guide 100201 is opened as item 6, field 4 takes value 3, field 5 the recipient,
                // and 2 saves, after which the list shows it as Ok.
                telefono.Ejecuta("6");
                telefono.Ejecuta("4 3");
                telefono.Ejecuta("5 Pedro Luis");
                Assert.Contains("6) · Ok | 100201", telefono.Ejecuta("2"));
                using (var conn = new connDB())
                {
                    var guia = conn.GetGuia("100201");
                    Assert.Equal(("Ok", "Pedro Luis"), (guia.Status, guia.RecibidoPor));
                    Assert.StartsWith(DateTime.Today.ToString("yyyy-MM-dd"), guia.FechaEntregado);
                }
                // Firma is empty because no signature was captured in this flow.
                Assert.Contains("Status=Ok Firma= RecibidoPor=Pedro Luis IDUsuarioMobile=chofer1 Ubicacion=19.43,-99.13", servidor.Espera("AcutalizaGuia Guia=100201"));
            }
        }

        [Fact]
        public void Navegar_AvisaEnRutaYAbreElMapa()
        {
            // es-ES uses a comma as decimal separator, so the map address checks that coordinates
            // are written with a dot.
            using (new Cultura("es-ES"))
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            using (var salida = new Salida())
            {
                // Option 8 on guide 100200 reports En Ruta and opens the map by coordinates; on
                // 100201 the URL-encoded address is used instead.
                telefono.Ejecuta("7");
                telefono.Ejecuta("8");
                servidor.Espera("AcutalizaStatus Guia=100200 Status=En Ruta -> 1");
                telefono.Ejecuta("1");
                telefono.Ejecuta("6");
                telefono.Ejecuta("8");
                Assert.Contains("Abriendo: http://maps.google.com/?daddr=19.4326,-99.1332", salida.ToString());
                Assert.Contains("Abriendo: http://maps.google.com/?daddr=5%20de%20Mayo%2010%2C%20Puebla", salida.ToString());
            }
        }

        [Fact]
        public void Guia_Rechazos()
        {
            // Code 999 matches no seeded guide, so the scan ends with "No existe!" in the captured
            // output.
            using (new Entorno("RENRALIX_CAMARA", Ayuda.Codigo("999")))
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            using (var salida = new Salida())
            {
                telefono.Ejecuta("4");
                Ayuda.EsperaQue(() => salida.ToString().Contains("No existe!"));
                telefono.Ejecuta("6");
                telefono.Ejecuta("4 3");
                // Saving without a recipient is refused: the guide page stays open and the stored
                // status remains Asignada.
                Assert.Contains("Debe indicar quién recibió la guía.", telefono.Ejecuta("2"));
                Assert.Equal("100201", telefono.FindByName<Label>("lblGuia").Text);
                using (var conn = new connDB())
                    Assert.Equal("Asignada", conn.GetGuia("100201").Status);
            }
        }
    }
}
