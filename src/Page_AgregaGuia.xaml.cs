/*
 * Looks up a guide number from the remote service, shows what it returns, and saves it as a new
 * local record. The guide number is typed or scanned. A lookup fills the form fields and the
 * coordinates kept in _lat and _lng, and saving reads those same fields and coordinates back, so a
 * save normally follows a lookup. Saving inserts the record locally first, then notifies the
 * service; a failure in that second step is swallowed, so the success message still appears. Both
 * async handlers show a waiting overlay while they run, and every message goes through one shared
 * popup.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace RenraLix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_AgregaGuia : ContentPage
    {
        /// <summary>
        /// Rebuilt on every MuestraMensaje call; the template's factory assigns popupContent each
        /// time the popup creates its content.
        /// </summary>
        private DataTemplate templateView;
        private Label popupContent;
        /// <summary>
        /// Coordinates from the last successful lookup, copied into the saved record. Scanning,
        /// cancelling, starting a lookup and a completed save all reset them to 0, so a save
        /// without a lookup stores 0,0.
        /// </summary>
        private float _lat;
        private float _lng;

        public Page_AgregaGuia()
        {
            InitializeComponent();
            btnEscanear.Clicked += BtnEscanear_Clicked;
            btnCancelar.Clicked += BtnCancelar_Clicked;
            btnGuardar.Clicked += BtnGuardar_Clicked;
            btnConsultaGuia.Clicked += BtnConsultaGuia_Clicked;
            _lat = 0;
            _lng = 0;
        }

        /// <summary>
        /// A failed location registration is ignored so the page still appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                Funciones.RegistraUbicacion();
            }
            catch (Exception) { }
        }
        private async void BtnConsultaGuia_Clicked(object sender, EventArgs e)
        {
            ObtieneGuiaRequest requestGuia = new ObtieneGuiaRequest();
            ObtieneGuiaResponse responseGuia = new ObtieneGuiaResponse();
            Usuario_Class usuario = new Usuario_Class();

            ActivaEsperando();

            try
            {
                // Cleared before the request so that a failed lookup cannot leave the previous
                // guide's coordinates to be saved with this one.
                _lat = 0;
                _lng = 0;

                using (var datos = new connDB())
                {
                    // Takes the first stored user. With no users, FirstOrDefault gives null, and
                    // the next line throws a NullReferenceException that the catch below shows as
                    // a message.
                    usuario = datos.GetUsuarios().FirstOrDefault();
                }

                requestGuia.IDUsuario = usuario.IDUsuario;
                requestGuia.Guia = txtGuia.Text;
                responseGuia = await RestService.ObtieneGuia(requestGuia);

                if (responseGuia != null)
                {
                    // Only status 1 fills the form; any other status shows the service's own
                    // respuesta text.
                    if (responseGuia.status == 1)
                    {
                        txtPiezas.Text = responseGuia.Piezas.ToString();
                        txtNombre.Text = responseGuia.Nombre;
                        txtDireccion.Text = responseGuia.Domicilio;
                        txtEDD.Text = responseGuia.EDD;
                        txtFechaRuta.Text = responseGuia.FechaRegistro;
                        txtIDRegistro.Text = responseGuia.IDRegistro.ToString();
                        _lat = responseGuia.Latitud;
                        _lng = responseGuia.Longitud;
                    }
                    else
                    {
                        MuestraMensaje(responseGuia.respuesta, "error");
                    }
                }
                else
                {
                    MuestraMensaje("No se logró obtener los datos de la guía.", "error");
                }
            }
            catch (Exception ex)
            {
                MuestraMensaje(ex.Message, "error");
            }

            // Reached after success and after a caught error alike, so the overlay is always
            // hidden once the handler finishes.
            DesactivaEsperando();
        }

        private async void BtnGuardar_Clicked(object sender, EventArgs e)
        {
            Guia_Class guia = new Guia_Class();
            ApartaGuiaRequest _request = new ApartaGuiaRequest();
            ApartaGuiaResponse _response = new ApartaGuiaResponse();
            Usuario_Class usuario = new Usuario_Class();
            Ubicacion_Class _ubicacion = new Ubicacion_Class();

            ActivaEsperando();

            try
            {
                // If this throws, _ubicacion keeps the blank instance created above. The null
                // check further down therefore only skips a null return.
                _ubicacion = await Funciones.ObtieneUbicacion();

            }
            catch (Exception ex) { }

            try
            {
                if (txtGuia.Text == "")
                {
                    MuestraMensaje("Indique la Guía.", "error");
                }
                else
                {
                    using (var datos = new connDB())
                    {
                        // An existing local record with the same guide number blocks the insert,
                        // giving the duplicate message below.
                        guia = datos.GetGuia(txtGuia.Text);
                        if (guia == null)
                        {
                            guia = new Guia_Class();

                            guia.Guia = txtGuia.Text;
                            guia.Nombre = txtNombre.Text;
                            guia.Domicilio = txtDireccion.Text;
                            guia.Sync = 0;
                            guia.FechaAlta = txtFechaRuta.Text;
                            guia.Status = "Asignada";
                            guia.EDD = txtEDD.Text;
                            // Without a prior lookup txtPiezas is empty, so int.Parse("") throws a
                            // FormatException. The outer catch then shows it and nothing is
                            // inserted.
                            guia.Piezas = int.Parse(txtPiezas.Text);
                            guia.IDRegistro = int.Parse(txtIDRegistro.Text);
                            guia.Latitud = _lat;
                            guia.Longitud = _lng;

                            datos.InsertGuia(guia);

                            // txtIDRegistro is read-only, so it is cleared here with the rest;
                            // the next save needs its own lookup.
                            txtGuia.Text = "";
                            txtNombre.Text = "";
                            txtDireccion.Text = "";
                            txtPiezas.Text = "";
                            txtEDD.Text= "";
                            txtFechaRuta.Text = "";
                            txtIDRegistro.Text = "";
                            _lat = 0;
                            _lng = 0;
                            // The remote call comes only after the local insert, and its errors
                            // are discarded, so the local record stays whether or not the service
                            // is reached.
                            try
                            {
                                using (var datosUsuario = new connDB())
                                {
                                    // A separate connection from the outer one, again taking the
                                    // first stored user.
                                    usuario = datosUsuario.GetUsuarios().FirstOrDefault();
                                }

                                _request.Guia = guia.Guia;
                                _request.IDUsuarioMobile = usuario.IDUsuario;                                

                                if (_ubicacion != null)
                                {
                                    // Sent as "lat,lng" in the invariant culture, so a decimal
                                    // comma never adds extra commas to the string.
                                    _request.Ubicacion = _ubicacion.latitude.ToString(CultureInfo.InvariantCulture) + "," + _ubicacion.longitude.ToString(CultureInfo.InvariantCulture);                        
                                }
                                await RestService.ApartaGuia(_request);                                
                            }
                            catch (Exception ex) { };

                            // Shown even when the remote call above failed.
                            MuestraMensaje("La gúia ha sido guardada correctamente.", "correcto");
                            // Focus returns to the guide box, ready for the next entry.
                            txtGuia.Focus();
                        }
                        else
                        {
                            MuestraMensaje("Esta Guía ya existe, no se permite duplicar.", "error");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MuestraMensaje(ex.Message, "error");
            }

            DesactivaEsperando();
        }

        /// <summary>
        /// Unlike scanning, this leaves txtFechaRuta untouched.
        /// </summary>
        private void BtnCancelar_Clicked(object sender, EventArgs e)
        {
            txtGuia.Text = "";
            txtNombre.Text = "";
            txtDireccion.Text = "";
            txtPiezas.Text = "";
            txtEDD.Text = "";
            txtIDRegistro.Text = "";
            // Coordinates are cleared too, so a later save does not reuse the cancelled lookup's
            // values.
            _lat = 0;
            _lng = 0;
        }

        private async void BtnEscanear_Clicked(object sender, EventArgs e)
        {
            ZXingScannerPage scan;
            // Captured by the result handler and created fresh on each click, so every scanning
            // session starts unread.
            bool _leido = false;
            try
            {
                txtGuia.Text = "";
                txtNombre.Text = "";
                txtDireccion.Text = "";
                txtPiezas.Text = "";
                txtEDD.Text = "";
                txtFechaRuta.Text = "";
                txtIDRegistro.Text = "";
                _lat = 0;
                _lng = 0;
                // The form is cleared before the scanner opens, so a scan always starts a new
                // entry. The result handler is attached only after the page is pushed.
                scan = new ZXingScannerPage();
                await Navigation.PushAsync(scan);
                // The result may arrive off the UI thread, so the work is posted to the main
                // thread before it navigates or touches controls.
                scan.OnScanResult += (result) =>
                  Device.BeginInvokeOnMainThread(async () =>
                  {
                      // The scanner reports the same code several times before it closes; only
                      // the first report pops it.
                      if (_leido)
                          return;
                      _leido = true;
                      scan.AutoFocus();
                      scan.DefaultOverlayTopText = "Centre la linea roja para escanear";
                      // The scanner page is popped before the code is written into txtGuia.
                      await Navigation.PopAsync();
                      txtGuia.Text = result.Text;
                      // Only the guide number is filled; the other fields stay empty until the
                      // user runs a lookup.
                      txtPiezas.Focus();
                  });
            }
            catch (Exception ex)
            {
                // Catches failures while opening the scanner; errors inside the posted result
                // handler are not routed here.
                MuestraMensaje(ex.Message, "error");
            }
        }

        /// <summary>
        /// Only "error" and "correcto" set colours and a header title. Any other value gives a
        /// plain centred label and keeps whatever header the popup last had.
        /// </summary>
        private void MuestraMensaje(string msg, string tipoMensaje)
        {
            templateView = new DataTemplate(() =>
            {
                popupContent = new Label();
                popupContent.Text = msg;
                if (tipoMensaje == "error")
                {
                    popupContent.TextColor = Color.DarkRed;
                    popupContent.BackgroundColor = Color.White;
                    popupContent.FontAttributes = FontAttributes.Bold;
                    popupContent.FontSize = 25;
                }
                if (tipoMensaje == "correcto")
                {
                    popupContent.TextColor = Color.DarkGreen;
                    popupContent.BackgroundColor = Color.White;
                    popupContent.FontAttributes = FontAttributes.Bold;
                    popupContent.FontSize = 25;
                }
                popupContent.HorizontalTextAlignment = TextAlignment.Center;
                return popupContent;
            });

            // The template is replaced on each call, so the popup always shows the latest message.
            popupLayout.PopupView.ContentTemplate = templateView;
            if (tipoMensaje == "error")
            {
                popupLayout.PopupView.HeaderTitle = "ERROR...";
            }
            if (tipoMensaje == "correcto")
            {
                popupLayout.PopupView.HeaderTitle = "CORRECTO...";
            }
            popupLayout.PopupView.ShowCloseButton = true;
            popupLayout.PopupView.ShowFooter = false;
            // Shows the popup with the content, header and close button configured above; the
            // footer is hidden.
            popupLayout.Show(false);
        }

        /// <summary>
        /// Shows the overlay grid and starts the spinner. DesactivaEsperando reverses both, and
        /// each async handler calls them as a pair around its work.
        /// </summary>
        private void ActivaEsperando()
        {
            gvEsperando.IsVisible = true;
            atEsperando.IsRunning = true;
        }

        private void DesactivaEsperando()
        {
            gvEsperando.IsVisible = false;
            atEsperando.IsRunning = false;
        }
    }
}
