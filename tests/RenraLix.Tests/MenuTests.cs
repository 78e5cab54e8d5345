/*
 * After sign-in, the menu must show the version from CrossDeviceInfo and its three options, and
 * options 1 and 2 must open the new-guide and guide-list pages.
 */
using Plugin.DeviceInfo;
using Xunit;

namespace RenraLix.Tests
{
    public class MenuTests
    {
        [Fact]
        public void Menu_MuestraVersionYAbrePaginas()
        {
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.Inicia(servidor))
            {
                var pantalla = telefono.Entra("chofer1", "clave1");
                Assert.Contains("TEA Delivery " + CrossDeviceInfo.Current.AppVersion, pantalla);
                Assert.Contains("1) · Alta Guías\n  2) · Guias\n  3) · Salir", pantalla);
                Assert.Contains("== Nueva Guía", telefono.Ejecuta("1"));
                Assert.Contains("== Mis Guías", telefono.Ejecuta("2"));
            }
        }
    }
}
