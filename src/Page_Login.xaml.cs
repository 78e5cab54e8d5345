/*
 * Handles the login screen: a button click checks that the user ID and password fields are filled
 * in, sends them through RestService.SolicitaLogin and reads the response. When the server accepts
 * the login and reports the account as active, the local user store is replaced with the returned
 * user and the app moves to MainPage. Every other outcome ends in an alert.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraLix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_Login : ContentPage
    {
        public Page_Login()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            btnEntrar.Clicked += BtnEntrar_Clicked;
        }

        /// <summary>
        /// Runs as an async void event handler, so any exception thrown after an await is not
        /// returned to the button that raised the event.
        /// </summary>
        private async void BtnEntrar_Clicked(object sender, System.EventArgs e)
        {
            Usuario_Class _usuario = new Usuario_Class();
            LoginRequest _request = new LoginRequest();
            LoginResponse _response = new LoginResponse();


            // When this returns false, ValidaFormulario has already shown its own alert, so
            // nothing else is done here.
            if (ValidaFormulario())
            {
                _request.IDUsuario = txtIDUsuario.Text;
                _request.Password = txtPassword.Text;
                _request.PushID = "1";
                _request.TipoOS = "1";
                _request.Device = "1";

                _response = await RestService.SolicitaLogin(_request);

                // A null response is treated as the server giving no answer.
                if (_response == null)
                {
                    MuestraMensaje("No se logró obtener una respuesta del servidor.");
                }
                else
                {
                    // A status of 0 means the login was rejected, and the server's own message is
                    // shown.
                    if (_response.status == 0)
                    {
                        MuestraMensaje(_response.respuesta);
                    }
                    else
                    {
                        _usuario.IDUsuario = txtIDUsuario.Text;
                        _usuario.Nombre = _response.Nombre;
                        _usuario.Email = _response.Email;
                        _usuario.IDPerfil = _response.IDPerfil;
                        _usuario.IDCuenta = _response.IDCuenta;

                        // The numeric flag becomes a bool: 0 gives false and any other value, such
                        // as 2, gives true.
                        if (_response.Activo == 0)
                        {
                            _usuario.Activo = false;
                        }
                        else
                        {
                            _usuario.Activo = true;
                        }

                        if (_usuario.Activo)
                        {
                            // Stored users are deleted before this one is inserted, and the
                            // connection is disposed before navigation starts.
                            using (connDB _conndb = new connDB())
                            {
                                _conndb.DeleteUsuarios();
                                _conndb.InsertUsuario(_usuario);
                            }

                            await Navigation.PushAsync(new MainPage());
                        }
                        else
                        {
                            MuestraMensaje("Su cuenta está desactivada, contacte al administrador del sistema.");
                        }
                    }
                }
            }
        }

        public bool ValidaFormulario()
        {
            bool _resultado = true;

            // Only one field is checked per attempt, and the user ID comes first. If both fields
            // are empty, only the user ID alert appears.
            if (string.IsNullOrEmpty(txtIDUsuario.Text))
            {
                MuestraMensaje("Indique el IDUsuario.");
                _resultado = false;
            }
            else if (string.IsNullOrEmpty(txtPassword.Text))
            {
                MuestraMensaje("Indique la contraseña.");
                _resultado = false;
            }

            return _resultado;
        }

        /// <summary>
        /// Declared async void, so callers go on without waiting for the alert to close.
        /// </summary>
        public async void MuestraMensaje(string msg)
        {
            await DisplayAlert("", msg, "Ok");
        }

        void ActivaEsperando()
        {
            // Shows the waiting overlay and starts its activity indicator, and DesactivaEsperando
            // reverses both.
            gvEsperando.IsVisible = true;
            atEsperando.IsRunning = true;
        }

        void DesactivaEsperando()
        {
            gvEsperando.IsVisible = false;
            atEsperando.IsRunning = false;
        }
    }
}
