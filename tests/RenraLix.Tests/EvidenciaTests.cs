/*
 * Check signature and photo evidence on a guía opened from Mis Guías. Each test seeds two guías
 * through Ayuda.ConGuias, opens 100200 with 7 and works its numbered items, then reads the local
 * db or the server's log. The tests cover a signature saved as a PNG of the typed strokes, one
 * stored row per photo, pending evidence sent once on returning to Mis Guías, and the refusals
 * when there is no camera or no stroke.
 */
using System;
using System.IO;
using SkiaSharp;
using Xunit;

namespace RenraLix.Tests
{
    public class EvidenciaTests
    {
        [Fact]
        public void Firma_GuardaPngDeLosTrazos()
        {
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            {
                telefono.Ejecuta("7");
                telefono.Ejecuta("6");
                // One stroke through three points, typed as x,y pairs.
                telefono.Ejecuta("3 10,10 50,40 90,10");
                Assert.Contains("Status Firma:\n  Correcto", telefono.Ejecuta("2"));
                using (var conn = new connDB())
                using (var firma = SKBitmap.Decode(Convert.FromBase64String(conn.GetGuia("100200").Firma)))
                {
                    // The Firma column holds the PNG in base64. One pixel on the drawn line must
                    // be black and one away from it white.
                    Assert.Equal((86, 36), (firma.Width, firma.Height));
                    Assert.Equal(SKColors.Black, firma.GetPixel(43, 33));
                    Assert.Equal(SKColors.White, firma.GetPixel(43, 5));
                }
            }
        }

        [Fact]
        public void Evidencia_GuardaCadaFoto()
        {
            var foto = Ayuda.Codigo("foto");
            using (new Entorno("RENRALIX_CAMARA", foto))
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            {
                telefono.Ejecuta("7");
                // Each press of item 7 stores one more photo, and the count shown grows by one.
                Assert.Contains("1 Evidencias!", telefono.Ejecuta("7"));
                Assert.Contains("2 Evidencias!", telefono.Ejecuta("7"));
                // Every stored evidence is the picture file's bytes in base64.
                using (var conn = new connDB())
                    Assert.All(conn.GetEvidenciasByGuia("100200"), e => Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(foto)), e.Evidencia));
            }
        }

        [Fact]
        public void EvidenciaPendiente_SeEnviaUnaVezAlAparecerMisGuias()
        {
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            {
                using (var conn = new connDB())
                {
                    conn.InsertEvidencia(new Evidencia_Class { Guia = "100200", Evidencia = "AAAA" });
                    conn.InsertEvidencia(new Evidencia_Class { Guia = "100201", Evidencia = "BBBB" });
                    // 100299 has no guía on the server, so ServiceGeneral answers status 0 for it.
                    conn.InsertEvidencia(new Evidencia_Class { Guia = "100299", Evidencia = "CCCC" });
                }
                telefono.Ejecuta("7");
                telefono.Ejecuta("1");
                servidor.Espera("EnviaEvidencias IDUsuario=chofer1 Guia=100201 Evidencia=BBBB -> 1");
                servidor.Espera("Guia=100299 Evidencia=CCCC -> 0");
                // Going back to Mis Guías sends each pending evidence once, so 100200's goes
                // exactly once, and only the refused one stays pending.
                Assert.Equal(1, servidor.Cuenta("Guia=100200 Evidencia=AAAA"));
                using (var conn = new connDB())
                    Assert.Equal("100299", Assert.Single(conn.GetEvidenciasPorEnviar()).Guia);
                telefono.Ejecuta("7");
                telefono.Ejecuta("1");
                // The second return sends only the one left: three requests before plus one makes
                // 4.
                Assert.Equal(4, servidor.Cuenta("EnviaEvidencias"));
            }
        }

        [Fact]
        public void Evidencia_Rechazos()
        {
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.ConGuias(servidor))
            {
                telefono.Ejecuta("7");
                // With no camera setting, the camera is reported unavailable.
                Assert.Contains("No está habilitada la camara", telefono.Ejecuta("7"));
                telefono.Ejecuta("6");
                var pantalla = telefono.Ejecuta("2");
                // Saving an empty signature raises an alert and keeps the Firma page on screen;
                // nothing is written.
                Assert.Contains("La firma está vacía.", pantalla);
                Assert.Contains("== Firma", pantalla);
                Assert.Contains("Status Firma:\n  Pendiente...", telefono.Ejecuta("1"));
                using (var conn = new connDB())
                {
                    Assert.Null(conn.GetGuia("100200").Firma);
                    Assert.Empty(conn.GetEvidencias());
                }
            }
        }
    }
}
