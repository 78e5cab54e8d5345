/*
 * Covers sign-in: a valid login stores the user and opens the guide list, a later start on the
 * same database skips the login, and missing or wrong credentials or a deactivated account leave
 * no user stored.
 */
using System.Linq;
using Xunit;

namespace RenraLix.Tests
{
    public class LoginTests
    {
        [Fact]
        public void Login_GuardaUsuarioAbreMenuYElSiguienteInicioLoSalta()
        {
            // Both starts below share this database path, so the second one finds the saved user.
            var db = Ayuda.NuevaDb();
            using (var servidor = new Servidor())
            {
                using (var telefono = Ayuda.Inicia(servidor, db))
                    Assert.Contains("== Mis Guías", telefono.Entra("chofer1", "clave1"));
                using (var conn = new connDB())
                {
                    var usuario = Assert.Single(conn.GetUsuarios());
                    Assert.Equal(("chofer1", "Juan Pérez", true), (usuario.IDUsuario, usuario.Nombre, usuario.Activo));
                }
                // Empty input on the second start already shows Mis Guías, with no login step.
                using (var telefono = Ayuda.Inicia(servidor, db))
                    Assert.Contains("== Mis Guías", telefono.Ejecuta(""));
            }
        }

        [Fact]
        public void Login_Rechazos()
        {
            using (var servidor = new Servidor())
            using (var telefono = Ayuda.Inicia(servidor))
            {
                // Option 4 submits, so it first reports the missing ID, then the missing password
                // once the ID is typed in field 1.
                Assert.Contains("Indique el IDUsuario.", telefono.Ejecuta("4"));
                telefono.Ejecuta("1 chofer1");
                Assert.Contains("Indique la contraseña.", telefono.Ejecuta("4"));
                Assert.Contains("Usuario o contraseña incorrectos.", telefono.Entra("chofer1", "mala"));
                Assert.Contains("Su cuenta está desactivada", telefono.Entra("baja", "clave3"));
                using (var conn = new connDB())
                    Assert.Empty(conn.GetUsuarios());
            }
        }
    }
}
