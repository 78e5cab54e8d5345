/*
 * Checks the first start on an empty database: the login page appears, sign-in without a user ID
 * is refused, and one SYS configuration row with the base URL is written.
 */
using System;
using System.IO;
using RenraLix.Consola;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenraLix.Tests
{
    public class InicioTests
    {
        [Fact]
        public void PrimerInicio_EscribeConfiguracionYMuestraLogin()
        {
            // A temp path named with a new GUID gives each run an empty database file.
            using (var telefono = Telefono.Inicia(new[] { "--db", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3") }))
            {
                Assert.IsType<Page_Login>(((NavigationPage)Application.Current.MainPage).CurrentPage);
                Assert.Contains("Indique el IDUsuario.", telefono.Ejecuta("4"));
                using (var conn = new connDB())
                {
                    var conf = Assert.Single(conn.GetConfiguraciones());
                    Assert.Equal("SYS", conf.IDUsuario);
                    Assert.Equal("http://app.example", conf.URLBase);
                }
            }
        }
    }
}
