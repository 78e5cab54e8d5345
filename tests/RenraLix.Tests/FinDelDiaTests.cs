/*
 * Exercises the end-of-day flows on a phone session seeded with guides: closing the route,
 * exiting, reporting location and the refused closes. Each test starts a Servidor and a phone from
 * Ayuda.ConGuias, drives the screen with inputs through Ejecuta, and checks the returned screen
 * text, the server's logged calls and the local tables read through fresh connDB connections. The
 * static Entregadas helper marks every stored guide as Ok first, because a close is refused while
 * deliveries are pending, as Cierre_Rechazos shows.
 */
using Xamarin.Forms;
using Xunit;

namespace RenraLix.Tests
{
    public class FinDelDiaTests
    {
        /// <summary>
        /// Rewrites every stored guide with Status "Ok" so a later route close finds nothing
        /// pending; with no guides stored it does nothing.
        /// </summary>
        static void Entregadas()
        {
            using (var conn = new connDB())
                foreach (var guia in conn.GetGuias())
                {
                    guia.Status = "Ok";
                    conn.UpdateGuia(guia);
                }
        }

        [Fact]
        public void CerrarRuta_EnviaLasGuiasYBorraLosDatos()
        {
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            {
                Entregadas();
                using (var conn = new connDB())
                    conn.InsertEvidencia(new Evidencia_Class { Guia = "100200", Evidencia = "AAAA" });
                // Option 5 starts the close, and two SI confirmations are needed before the result
                // screen appears.
                telefono.Ejecuta("5");
                telefono.Ejecuta("SI");
                var pantalla = telefono.Ejecuta("SI");
                Assert.Contains("RUTA CERRADA CORRECTAMENTE.", pantalla);
                // Item 6 was the first guide line on the list, so its absence shows the guide list
                // is gone from the screen.
                Assert.DoesNotContain("6) ·", pantalla);
                // The server must log one CierraRuta call for chofer1 carrying the two seeded
                // guides and answering 1.
                servidor.Espera("CierraRuta IDUsuario=chofer1 Guias=[2] -> 1");
                using (var conn = new connDB())
                {
                    Assert.Empty(conn.GetGuias());
                    Assert.Empty(conn.GetEvidencias());
                }
            }
        }

        [Fact]
        public void Salir_BorraTodoYMuestraLogin()
        {
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            {
                // Option 3 exits, and after two SI confirmations the app is back on the login page
                // with guides, users and configurations erased.
                telefono.Ejecuta("3");
                telefono.Ejecuta("SI");
                telefono.Ejecuta("SI");
                Assert.IsType<Page_Login>(((NavigationPage)Application.Current.MainPage).CurrentPage);
                using (var conn = new connDB())
                {
                    Assert.Empty(conn.GetGuias());
                    Assert.Empty(conn.GetUsuarios());
                    Assert.Empty(conn.GetConfiguraciones());
                }
            }
        }

        [Fact]
        public void Ubicacion_SeReportaAlServidor()
        {
            // The variable is restored when Entorno is disposed, so it wraps the server and phone
            // to cover the whole session.
            using (new Entorno("RENRALIX_UBICACION", "19.43,-99.13"))
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            {
                // The location is reported once after sign-in, before any screen input.
                servidor.Espera("RegistraUbicacion IDUsuario=chofer1 Latitud=19.43 Longitud=-99.13 -> 1");
                // Opening item 6 and saving it sends AcutalizaGuia for 100201, whose logged line
                // must carry the same coordinates.
                telefono.Ejecuta("6");
                telefono.Ejecuta("4 4");
                telefono.Ejecuta("2");
                Assert.Contains("Ubicacion=19.43,-99.13", servidor.Espera("AcutalizaGuia Guia=100201"));
                // Going back with 1, entering 100202 in field 5 and choosing 6 then 14 leads to
                // ApartaGuia, which must also carry the location.
                telefono.Ejecuta("1");
                telefono.Ejecuta("5 100202");
                telefono.Ejecuta("6");
                telefono.Ejecuta("14");
                Assert.Contains("Ubicacion=19.43,-99.13", servidor.Espera("ApartaGuia Guia=100202"));
            }
        }

        [Fact]
        public void Cierre_Rechazos()
        {
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            {
                // The no-internet flag covers only this first attempt; its scope ends before the
                // next Ejecuta.
                using (new Entorno("RENRALIX_SIN_INTERNET", "1"))
                    Assert.Contains("NO TIENE CONEXIÓN A INTERNET, NO PUEDE CERRAR LA RUTA.", telefono.Ejecuta("5"));
                telefono.Ejecuta("5");
                telefono.Ejecuta("SI");
                // The guides are still Asignada here, so the close is refused.
                Assert.Contains("Hay entregas pendientes.", telefono.Ejecuta("SI"));

                Entregadas();
                // The user row is replaced under an unknown IDUsuario; it is deleted first because
                // its key changes.
                using (var conn = new connDB())
                {
                    var usuario = conn.GetUsuario("chofer1");
                    conn.DeleteUsuario(usuario);
                    usuario.IDUsuario = "desconocido";
                    conn.InsertUsuario(usuario);
                }
                telefono.Ejecuta("5");
                telefono.Ejecuta("SI");
                Assert.Contains("El usuario no existe.", telefono.Ejecuta("SI"));

                // Answering NO to the exit prompt keeps the guide list, both guides and the single
                // user.
                telefono.Ejecuta("3");
                var pantalla = telefono.Ejecuta("NO");
                Assert.Contains("== Mis Guías", pantalla);
                Assert.DoesNotContain("Inicio de Sesión", pantalla);
                using (var conn = new connDB())
                {
                    Assert.Equal(2, conn.GetGuias().Count);
                    Assert.Single(conn.GetUsuarios());
                }
            }
        }
    }
}
