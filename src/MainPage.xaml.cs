/*
 * Hosts the app's master-detail shell. The constructor builds the drawer menu, shows the app
 * version in the header and opens Page_Principal as the detail page. Each time the page appears,
 * it sends the user to login when Funciones.ValidaUsuario returns false, makes sure a
 * configuration row exists and registers the location. Choosing "Salir" and accepting two
 * confirmations clears the local tables and returns to login. Any other item opens its page type
 * as the new detail.
 */
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraLix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class MainPage : MasterDetailPage
    {
        public List<MasterPageItem> MenuList { get; set; }

        public MainPage()
        {
            InitializeComponent();
            // Hides the bar this page would otherwise show when it is hosted inside a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
            CargaMenu();
            // The plugin's version string is appended to the header text, so a version of 1.2
            // shows "TEA Delivery 1.2".
            var versionNumber = CrossDeviceInfo.Current.AppVersion;
            lblNameAPP.TextColor = Color.White;
            lblNameAPP.Text = "TEA Delivery " + versionNumber;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!Funciones.ValidaUsuario())
            {
                Application.Current.MainPage = new NavigationPage(new Page_Login());
            }
            // The default instance is replaced by the first stored row. A new row with user "SYS"
            // is inserted only when the table is empty, so later reads always find one
            // configuration.
            Configuracion_Class conf = new Configuracion_Class();
            using (connDB db = new connDB())
            {
                conf = db.GetConfiguraciones().FirstOrDefault();
                if (conf == null)
                {
                    conf = new Configuracion_Class();
                    conf.IDUsuario = "SYS";
                    conf.URLBase = "http://entregas.example";
                    db.InsertConfiguracion(conf);
                }
            }
            // Any exception from registering the location is swallowed, so a failed lookup never
            // stops the page from appearing.
            try
            {
                Funciones.RegistraUbicacion();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Declared async void so the constructor can call it without awaiting. Only the error
        /// alert is awaited.
        /// </summary>
        public async void CargaMenu()
        {
            try
            {
                MenuList = new List<MasterPageItem>();
                //navigation Item creation : its for navigation Drawer
                var page1 = new MasterPageItem() { Title = "Alta Guías", Icon = "inventario.png", TargetType = typeof(Page_AgregaGuia) };
                var page2 = new MasterPageItem() { Title = "Guias", Icon = "barcodes.png", TargetType = typeof(Page_Principal) };
                var page4 = new MasterPageItem() { Title = "Salir", Icon = "exit.png", TargetType = typeof(Page_Login) };

                // The order of these Add calls is the order the entries appear in the drawer.
                MenuList.Add(page1);
                MenuList.Add(page2);
                MenuList.Add(page4);

                navigationDrawerList.ItemsSource = MenuList;
                Detail = new NavigationPage(new Page_Principal());
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error...", ex.Message, "Ok");
            }

        }

        /// <summary>
        /// The exit path depends on the literal title "Salir" set in CargaMenu, so renaming that
        /// menu entry turns it into an ordinary page item.
        /// </summary>
        private async void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            bool _bandera = false;
            try
            {
                var item = (MasterPageItem)e.SelectedItem;
                if (item.Title == "Salir")
                {
                    var resp = await DisplayAlert("Confirmación Requerida", "¿Seguro desea salir ahora?  --SI CIERRA SESIÓN AHORA SE BORRARÁN TODOS LOS DATOS DE USUARIO Y LAS TAREAS PENDIENTES", "SI", "NO");
                    if (resp)
                    {
                        var resp2 = await DisplayAlert("Confirmación Requerida", "Estás a punto de perder todos los datos en la aplicación, ¿deseas continuar?", "SI", "NO");
                        if (resp2)
                        {
                            // The database connection is disposed before navigation replaces the
                            // main page.
                            using (connDB db = new connDB())
                            {
                                //eliminar tareas
                                db.DeleteEvidencias();
                                db.DeleteGuias();
                                db.DeleteUsuarios();
                                db.DeleteConfiguraciones();
                            }
                            _bandera = true;
                        }
                    }
                }

                // True only when both confirmations were accepted and all four deletes finished.
                // An exception goes to the catch and leaves the user on the current page.
                if (_bandera)
                {
                    Application.Current.MainPage = new NavigationPage(new Page_Login());
                }
                else if (item.Title != "Salir")
                {
                    // Ordinary items open their page as the detail page; declining either "Salir"
                    // confirmation leaves the driver where he is.
                    var page = (Page)Activator.CreateInstance(item.TargetType);
                    Detail = new NavigationPage(page);
                    // Closes the drawer once the new detail page is shown.
                    IsPresented = false;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error...", ex.Message, "Ok");
            }
        }
    }
}
