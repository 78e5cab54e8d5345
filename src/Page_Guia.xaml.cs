/*
 * Shows one delivery guide and lets the courier photograph evidence, capture a signature, open
 * navigation to the address and save the delivery outcome. CargaDatos fills the screen from
 * `_guia` and from the evidence rows read through connDB. It runs on every OnAppearing and again
 * after a photo is stored. Saving turns the picker index back into a status string, writes the
 * guide locally and refreshes the main page's list. It then tries to send a summary through
 * RestService before closing the modal page. ObtieneEstadoEntrega and GeneraEstadoEntrega share
 * one index-to-status table, so the picker round-trips the status.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraLix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_Guia : ContentPage
    {
        /// <summary>
        /// The guide given to the constructor; every handler reads or updates it, and it is handed
        /// on to Page_Firma.
        /// </summary>
        Guia_Class _guia;
        /// <summary>
        /// Used only to call CargaListView after a save, so the main list shows the updated guide.
        /// </summary>
        Page_Principal _principal;
        /// <summary>
        /// Rebuilt on each MuestraMensaje call; popupContent ends up as the label the template
        /// factory created last.
        /// </summary>
        DataTemplate templateView;
        Label popupContent;

        public String _ruta { get; set; }
        /// <summary>
        /// Base64 text of the last photo taken, which is also what the evidence row stores.
        /// </summary>
        public String _imgBase64 { get; set; }
        /// <summary>
        /// Guide number, an underscore, a timestamp to the second and ".jpg"; two photos taken in
        /// the same second get the same name.
        /// </summary>
        public string _nombre { get; set; }

        public Page_Guia(Guia_Class guia, Page_Principal _PaginaPrincipal)
        {
            _guia = new Guia_Class();
            _guia = guia;
            _principal = _PaginaPrincipal;
            // The buttons exist only after InitializeComponent, so the handlers must be attached
            // after it.
            InitializeComponent();

            btnSalir.Clicked += BtnSalir_Clicked;
            btnNavega.Clicked += BtnNavega_Clicked;
            btnObtieneFirma.Clicked += BtnObtieneFirma_Clicked;
            btnGuardar.Clicked += BtnGuardar_Clicked;
            btnObtieneEvidencia.Clicked += BtnObtieneEvidencia_Clicked;
        }
        
        /// <summary>
        /// Takes a small photo, copies its bytes and stores them Base64-encoded as a new evidence
        /// row keyed by the guide number. It then calls CargaDatos so the evidence count updates.
        /// Cancelling the camera stores nothing, and any exception is shown in an alert.
        /// </summary>
        private async void BtnObtieneEvidencia_Clicked(object sender, EventArgs e)
        {
            Evidencia_Class _evidencia = new Evidencia_Class();
            List<Evidencia_Class> _evidencias = new List<Evidencia_Class>();

            try
            {
                // The plugin must be initialized before IsTakePhotoSupported is read or a photo is
                // taken.
                await CrossMedia.Current.Initialize();
                // Gives up when the device cannot take photos; only taking is used below.
                if (!CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Error...", "No está habilitada la camara", "Ok");
                    return;
                }

                _nombre = _guia.Guia + "_" + DateTime.Now.ToString("yyyyMMdd HHmmss") + ".jpg";
                var _file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "images",
                    Name = _nombre,
                    PhotoSize = PhotoSize.Small
                });

                // TakePhotoAsync returns null when the user backs out of the camera.
                if (_file == null)
                    return;

                byte[] _byte;
                // The photo stream is disposed as soon as its bytes are copied.
                using (var _foto = _file.GetStream())
                {
                    _byte = ConvierteImage(_foto);
                }
                // Base64 grows the data by a third, so for example a 3000-byte photo becomes 4000
                // characters.
                _imgBase64 = Convert.ToBase64String(_byte);

                _evidencia.Guia = _guia.Guia;
                _evidencia.Evidencia = _imgBase64;
                using (var datos = new connDB())
                {
                    var _insert = datos.InsertEvidencia(_evidencia);
                }

                // Rereads the evidence rows so the count label includes the photo just inserted.
                CargaDatos();

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error...", ex.Message, "Ok");
                return;
            }
        }

        /// <summary>
        /// Reads a whole stream into an exactly sized array. A seekable stream is read from
        /// position 0, and its original position is restored afterwards, even on error. A
        /// non-seekable stream is read from wherever it currently is.
        /// </summary>
        public static byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = 0;

            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                // The buffer starts at 4 KB and doubles each time it fills while data remains.
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // When the buffer is full, the next Read would ask for zero bytes, return 0
                    // and end the loop early. Probing one byte tells a stream that ends exactly
                    // here from one that has more. For example, with a 5000-byte stream the buffer
                    // fills at 4096, the probe finds a byte and the buffer grows to 8192 holding
                    // 4097 bytes. The remaining 903 bytes are then read.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                // A stream that exactly fills the buffer, such as 4096 bytes, is returned without
                // a trimming copy.
                byte[] buffer = readBuffer;

                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];

                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }

            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

        /// <summary>
        /// Copies from the stream's current position to its end in 16 KB chunks, without rewinding
        /// or closing it. An empty stream gives an empty array.
        /// </summary>
        public static byte[] ConvierteImage(Stream input)
        {
            byte[] _buffer = new byte[16384];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(_buffer, 0, _buffer.Length)) > 0)
                {
                    ms.Write(_buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        
        /// <summary>
        /// Shows the waiting overlay, tries to get the location and reads the first stored user. It
        /// checks that a receiver is named when the status is "Ok", then updates the guide locally
        /// and refreshes the main list. Finally it tries the remote update and closes the page.
        /// Every path handled here ends at salida, which hides the overlay.
        /// </summary>
        private async void BtnGuardar_Clicked(object sender, EventArgs e)
        {
            ActualizaGuiaRequest _request = new ActualizaGuiaRequest();
            ActualizaGuiaResponse _response = new ActualizaGuiaResponse();
            Usuario_Class _usuario = new Usuario_Class();
            Ubicacion_Class _ubicacion = new Ubicacion_Class();
            ActivaEsperando();

            try
            {
                // A location failure is ignored, so the save goes on without waiting for a fix.
                _ubicacion = await Funciones.ObtieneUbicacion();
            }
            catch (Exception)
            {
            }

            try
            {
                using (var datos = new connDB())
                {
                    // If no user row exists, _usuario is null. Reading IDUsuario below then throws
                    // inside the inner try, so the remote update is skipped, but the page still
                    // closes.
                    _usuario = datos.GetUsuarios().FirstOrDefault();
                }

                // Index 3 maps to "Ok" in GeneraEstadoEntrega, and only that status requires a
                // receiver name.
                if (dpEstadoEntrega.SelectedIndex == 3 && txtRecibidoPor.Text == "")
                {
                    MuestraMensaje("Debe indicar quién recibió la guía.", "error");
                    // Skips saving and leaves the page open; the finally block still runs before
                    // salida.
                    goto salida;
                }

                _guia.RecibidoPor = txtRecibidoPor.Text;
                _guia.Status = GeneraEstadoEntrega();
                // Stored as "yyyy-MM-dd HH:mm:ss", built from today's date and the current time.
                _guia.FechaEntregado = DateTime.Today.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss");

                using (var datos = new connDB())
                {
                    // The local update comes before the server call, so the device keeps the new
                    // status even if the call fails.
                    var _update = datos.UpdateGuia(_guia);
                    _principal.CargaListView();

                    // Any failure while building or sending the request is ignored, and the page
                    // is closed anyway.
                    try
                    {
                        _request.Guia = _guia.Guia;
                        // Only whether a signature exists is sent, as "CORRECTO" or an empty
                        // string, not the signature itself.
                        if (_guia.Firma != null)
                        {
                            _request.Firma = "CORRECTO";
                        }
                        else
                        {
                            _request.Firma = "";
                        }
                        _request.Status = GeneraEstadoEntrega();
                        _request.RecibidoPor = _guia.RecibidoPor;
                        _request.IDUsuarioMobile = _usuario.IDUsuario;
                        if (_ubicacion != null)
                        {
                            // Sent as "lat,lon" in the invariant culture, whatever the device's.
                            _request.Ubicacion = _ubicacion.latitude.ToString(CultureInfo.InvariantCulture) + "," + _ubicacion.longitude.ToString(CultureInfo.InvariantCulture);
                        }
                        _response = await RestService.ActualizaGuia(_request);
                    }
                    catch (Exception)
                    {
                    }
                    
                    await Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                MuestraMensaje(ex.Message, "error");
            }
            finally
            {
                try
                {
                    // Runs after a save, a skipped save or an error alike.
                    Funciones.RegistraUbicacion();
                }
                catch (Exception)
                {
                }
            }

            salida:
            DesactivaEsperando();
        }

        /// <summary>
        /// Page_Firma gets the same guide object; CargaDatos, which OnAppearing calls, rereads
        /// _guia.Firma to show the signature status.
        /// </summary>
        private async void BtnObtieneFirma_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new Page_Firma(_guia, this));
        }
        /// <summary>
        /// Sends the remote status "En Ruta" and opens maps with the guide as destination. The two
        /// steps sit in separate try blocks, so a failed status call still opens navigation. The
        /// local _guia.Status is left unchanged.
        /// </summary>
        private async void BtnNavega_Clicked(object sender, EventArgs e)
        {
            ActualizaStatusRequest _request = new ActualizaStatusRequest();
            ActualizaStatusResponse _response = new ActualizaStatusResponse();

            try
            {
                _request.Guia = _guia.Guia;
                _request.Status = "En Ruta";
                _response = await RestService.ActualizaStatus(_request);
            }
            catch (Exception ex)
            {
                MuestraMensaje(ex.Message, "error");
            }

            try
            {
                // A latitude of 0 counts as no coordinates, so the escaped address is used
                // instead; a null address becomes empty. The invariant culture keeps a dot as the
                // decimal separator, so 19.43 never becomes 19,43.
                if (_guia.Latitud != 0)
                {
                    await Launcher.OpenAsync("http://maps.google.com/?daddr=" + _guia.Latitud.ToString(CultureInfo.InvariantCulture) + "," + _guia.Longitud.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    await Launcher.OpenAsync("http://maps.google.com/?daddr=" + Uri.EscapeDataString(_guia.Domicilio ?? ""));
                }
            }
            catch (Exception ex)
            {
                MuestraMensaje(ex.Message, "error");
            }
        }
        private async void BtnSalir_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
        
        /// <summary>
        /// Reloads the screen and registers the location each time the page appears, including
        /// after the signature page closes.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            CargaDatos();

            try
            {
                Funciones.RegistraUbicacion();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Fills the labels, the status picker, the receiver name and the evidence count from _guia
        /// and the local evidence rows. Any error is shown in the popup.
        /// </summary>
        public void CargaDatos()
        {
            try
            {
                lblGuia.Text = _guia.Guia;
                lblNombre.Text = _guia.Nombre;
                txtDomicilio.Text = _guia.Domicilio;

                if (_guia.Firma == null)
                {
                    lblStatusFirma.Text = "Pendiente...";
                    lblStatusFirma.TextColor = Color.DarkRed;
                }
                else
                {
                    lblStatusFirma.Text = "Correcto";
                    lblStatusFirma.TextColor = Color.DarkGreen;
                }

                dpEstadoEntrega.SelectedIndex = ObtieneEstadoEntrega();

                // Only a non-null name replaces the field, so text already typed is kept when the
                // guide has none.
                if (_guia.RecibidoPor != null)
                {
                    txtRecibidoPor.Text = _guia.RecibidoPor;
                }

                List<Evidencia_Class> _evidencia = new List<Evidencia_Class>();
                using (var datos = new connDB())
                {
                    _evidencia = datos.GetEvidenciasByGuia(_guia.Guia);
                }

                // A null list and an empty list both show the pending state.
                if (_evidencia != null)
                {

                    if (_evidencia.Count > 0)
                    {
                        lblStatusEvidencias.TextColor = Color.DarkGreen;
                        lblStatusEvidencias.Text = _evidencia.Count.ToString() + " Evidencias!";
                    }
                    else
                    {
                        lblStatusEvidencias.TextColor = Color.DarkRed;
                        lblStatusEvidencias.Text = "Pendiente...";
                    }
                }
                else
                {
                    lblStatusEvidencias.TextColor = Color.DarkRed;
                    lblStatusEvidencias.Text = "Pendiente...";
                }
            }
            catch (Exception ex)
            {
                MuestraMensaje(ex.Message, "error");
            }
        }
        /// <summary>
        /// Maps the guide's status to the picker index. The strings are distinct, so at most one
        /// test matches. An unknown or null status gives 0, the same as "Creada".
        /// </summary>
        public int ObtieneEstadoEntrega()
        {
            int _orden = 0;
            if (_guia.Status == "Creada") { _orden = 0; }
            if (_guia.Status == "Asignada") { _orden = 1; }
            if (_guia.Status == "En Ruta") { _orden = 2; }
            if (_guia.Status == "Ok") { _orden = 3; }
            if (_guia.Status == "RD-No Efectivo") { _orden = 4; }
            if (_guia.Status == "RD-No Conoce al Contacto") { _orden = 5; }
            if (_guia.Status == "RD-No Solicitó") { _orden = 6; }
            if (_guia.Status == "HN-Nadie en Domicilio") { _orden = 7; }
            if (_guia.Status == "CA-Cerrado al Arribo") { _orden = 8; }
            if (_guia.Status == "BA-Dirección Incorrecta") { _orden = 9; }
            if (_guia.Status == "BA-Número Incorrecto") { _orden = 10; }
            if (_guia.Status == "ND-No Visitó") { _orden = 11; }
            if (_guia.Status == "AD-Fecha Programada") { _orden = 12; }

            return _orden;
        }
        /// <summary>
        /// Reverses ObtieneEstadoEntrega and must keep the same order. An index outside 0–12, such
        /// as -1 with nothing selected, gives an empty string.
        /// </summary>
        public string GeneraEstadoEntrega()
        {
            string _cadena = "";
            if (dpEstadoEntrega.SelectedIndex == 0) { _cadena = "Creada"; }
            if (dpEstadoEntrega.SelectedIndex == 1) { _cadena = "Asignada"; }
            if (dpEstadoEntrega.SelectedIndex == 2) { _cadena = "En Ruta"; }
            if (dpEstadoEntrega.SelectedIndex == 3) { _cadena = "Ok"; }
            if (dpEstadoEntrega.SelectedIndex == 4) { _cadena = "RD-No Efectivo"; }
            if (dpEstadoEntrega.SelectedIndex == 5) { _cadena = "RD-No Conoce al Contacto"; }
            if (dpEstadoEntrega.SelectedIndex == 6) { _cadena = "RD-No Solicitó"; }
            if (dpEstadoEntrega.SelectedIndex == 7) { _cadena = "HN-Nadie en Domicilio"; }
            if (dpEstadoEntrega.SelectedIndex == 8) { _cadena = "CA-Cerrado al Arribo"; }
            if (dpEstadoEntrega.SelectedIndex == 9) { _cadena = "BA-Dirección Incorrecta"; }
            if (dpEstadoEntrega.SelectedIndex == 10) { _cadena = "BA-Número Incorrecto"; }
            if (dpEstadoEntrega.SelectedIndex == 11) { _cadena = "ND-No Visitó"; }
            if (dpEstadoEntrega.SelectedIndex == 12) { _cadena = "AD-Fecha Programada"; }
            return _cadena;
        }
        /// <summary>
        /// Shows msg in a popup with a centered label. Only "error" and "correcto" set colors and a
        /// header title; any other type shows plain text under whatever header was set last.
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
            popupLayout.Show(false);
        }

        /// <summary>
        /// Shows the overlay and spinner; DesactivaEsperando must be called to hide them again.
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
