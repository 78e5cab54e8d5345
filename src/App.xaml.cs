/*
 * Starts the Xamarin.Forms app and shows the main page. The constructor that takes a database path
 * also registers the Syncfusion license, saves the path and makes sure a configuration row exists
 * before the first page is built.
 */
using Syncfusion.Licensing;
using System;
using System.Linq;
using Xamarin.Forms;

namespace RenraLix
{
    public partial class App : Application
    {
        /// <summary>
        /// Set from the constructor argument before connDB is created below.
        /// </summary>
        public static string RUTA_DB;

        /// <summary>
        /// Sets no database path, license or configuration.
        /// </summary>
        public App()
        {
            InitializeComponent();


            MainPage = new MainPage();
        }

        public App(string ruta_db)
        {
            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY");

            InitializeComponent();

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false); 
            RUTA_DB = ruta_db;
            // Any failure while reading or seeding configuration is ignored, so startup still
            // reaches the main page.
            try
            { 
                Configuracion_Class objConfiguracion = new Configuracion_Class();
                using (connDB dbcon = new connDB())
                {
                    objConfiguracion = dbcon.GetConfiguraciones().FirstOrDefault();
                    // If there are no configuration rows yet, a default row with user "SYS" is
                    // stored.
                    if (objConfiguracion == null)
                    {
                        objConfiguracion = new Configuracion_Class();
                        objConfiguracion.IDUsuario = "SYS";
                        objConfiguracion.URLBase = "http://app.example";
                        dbcon.InsertConfiguracion(objConfiguracion);
                    }
                }
            }
            catch (Exception)
            {
            }

            MainPage = new NavigationPage(new MainPage());
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
