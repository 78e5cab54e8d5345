/*
 * Drive the guía entry screen end to end through typed commands. Each test starts the
 * ServiceGeneral process and a phone on a fresh database, logs in as chofer1, opens the entry
 * screen with 1 and works its numbered items. The first test checks the lookup, the save to the
 * local db and the ApartaGuia request the server logs, then checks that cancelling clears the
 * form. The second feeds a barcode picture as the camera, and the third checks refusals.
 */
using System;
using Xamarin.Forms;
using Xunit;

namespace RenraLix.Tests
{
    public class AltaGuiaTests
    {
        [Fact]
        public void Alta_ConsultaGuardaYCancela()
        {
            // This location setting is what reaches the server, as the ApartaGuia log line below
            // shows with Ubicacion=19.43,-99.13.
            using (new Entorno("RENRALIX_UBICACION", "19.43,-99.13"))
            using (new Cultura("es-ES"))
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.Inicia(servidor))
            {
                telefono.Entra("chofer1", "clave1");
                telefono.Ejecuta("1");
                telefono.Ejecuta("5 100200");
                // After item 6, the painted screen holds the server's record for 100200 in inputs
                // 8 and 9.
                Assert.Contains("8) [María Gómez]\n  Domicilio:\n  9) [Av. Reforma 222, Col. Juárez, CDMX]", telefono.Ejecuta("6"));
                Assert.Contains("La gúia ha sido guardada correctamente.", telefono.Ejecuta("14"));
                using (var conn = new connDB())
                {
                    var guia = conn.GetGuia("100200");
                    Assert.Equal(("Asignada", 5001, 2, "María Gómez"), (guia.Status, guia.IDRegistro, guia.Piezas, guia.Nombre));
                }
                Assert.Contains("Ubicacion=19.43,-99.13 IDUsuarioMobile=chofer1", servidor.Espera("ApartaGuia Guia=100200"));

                telefono.Ejecuta("5 100201");
                telefono.Ejecuta("6");
                telefono.Ejecuta("13");
                Assert.Equal("", telefono.FindByName<Entry>("txtNombre").Text);
                Assert.Equal("", telefono.FindByName<Entry>("txtGuia").Text);
            }
        }

        [Fact]
        public void Alta_EscanearLlenaLaGuia()
        {
            // The camera setting holds the path of a Code 128 picture of 100201. The field is
            // filled only after the scanner page opens, so the check polls.
            using (new Entorno("RENRALIX_CAMARA", Ayuda.Codigo("100201")))
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.Inicia(servidor))
            {
                telefono.Entra("chofer1", "clave1");
                telefono.Ejecuta("1");
                Assert.Contains("== Escáner", telefono.Ejecuta("4"));
                Ayuda.EsperaQue(() => telefono.FindByName<Entry>("txtGuia")?.Text == "100201");
            }
        }

        [Fact]
        public void Alta_Rechazos()
        {
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.Inicia(servidor))
            {
                telefono.Entra("chofer1", "clave1");
                telefono.Ejecuta("1");
                telefono.Ejecuta("5 999");
                Assert.Contains("ERROR...\n  La guía 999 no existe.", telefono.Ejecuta("6"));
                telefono.Ejecuta("5 100202");
                telefono.Ejecuta("6");
                telefono.Ejecuta("14");
                Assert.Equal("", telefono.FindByName<Editor>("txtIDRegistro").Text);
                // The earlier save cleared the form, so pressing save again reports the missing
                // guía.
                Assert.Contains("Indique la Guía.", telefono.Ejecuta("14"));
                telefono.Ejecuta("5 100202");
                telefono.Ejecuta("6");
                Assert.Contains("Esta Guía ya existe, no se permite duplicar.", telefono.Ejecuta("14"));
                // A guía saved without its own lookup must not take the cancelled lookup's IDRegistro.
                telefono.Ejecuta("5 100203");
                telefono.Ejecuta("6");
                telefono.Ejecuta("13");
                telefono.Ejecuta("5 100299");
                telefono.Ejecuta("7 1");
                telefono.Ejecuta("14");
                // Exactly one row is stored, 100202; the duplicate and the last attempt added
                // none.
                using (var conn = new connDB())
                    Assert.Single(conn.GetGuias());
            }
        }
    }
}
