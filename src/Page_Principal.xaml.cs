/*
 * Shows the guías stored on the device, sorted by creation time, and lets the courier open one by
 * scanning its barcode or tapping it in the list. Closing the route requires internet and two
 * confirmations, and is blocked while any guía is still Creada, Asignada or En Ruta. When allowed,
 * every stored guía and its evidence paths are sent in one CierraRutaRequest to
 * RestService.CierraRuta, and only a response with status 1 wipes the local guías and evidencias
 * and reloads the list. OnAppearing reloads the list and triggers evidence upload and location
 * registration, ignoring their errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;
using System.Collections.ObjectModel;
using Plugin.DeviceInfo;
using Xamarin.Essentials;

namespace RenraLix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_Principal : ContentPage
    {
        /// <summary>
        /// Backing list for lstEntregas. Each CargaListView call refills it and then replaces it
        /// with a new sorted instance that is bound again to ItemsSource.
        /// </summary>
        ObservableCollection<Guia_Class> _servicios;
        public Page_Principal()
        {
            InitializeComponent();
            _servicios = new ObservableCollection<Guia_Class>();

            btnBuscaGuia.Clicked += BtnBuscaGuia_Clicked;
            btnSellaRuta.Clicked += BtnSellaRuta_Clicked;


        }

        /// <summary>
        /// Closes the route. Steps: internet check, two confirmations, busy overlay, ValidaCierre,
        /// build and send the request, then delete local data on success. Every branch ends by
        /// showing a message through MuestraMensaje.
        /// </summary>
        private async void BtnSellaRuta_Clicked(object sender, EventArgs e)
        {
            var confirma = false;
            List<Guia_Class> listaGuias = new List<Guia_Class>();
            Usuario_Class usuario = new Usuario_Class();
            CierraRutaRequest _request = new CierraRutaRequest();
            CierraRutaResponse _response = new CierraRutaResponse();

            try
            {
                if (Funciones.ValidaInternet())
                {

                    confirma = await DisplayAlert("", "¿Seguro desea cerrar la ruta ahora?", "SI", "NO");
                    if (confirma)
                    {

                        // The second prompt warns that all guías will be erased, which is what the
                        // DeleteGuias call does after a successful close.
                        confirma = await DisplayAlert("", " SI CIERRA AHORA, SE BORRARAN TODAS LAS GUIAS. ¿Seguro desea cerrar la ruta ahora?", "SI", "NO");
                        if (confirma)
                        {

                            ActivaEsperando();

                            // Validation runs after the overlay is shown, so the overlay stays up
                            // while ValidaCierre reads the database.
                            if (ValidaCierre() == true)
                            {

                                using (var datos = new connDB())
                                {
                                    // Only the first stored user is used. If there is none,
                                    // usuario is null, reading IDUsuario below throws, and the
                                    // catch block shows the exception message.
                                    usuario = datos.GetUsuarios().FirstOrDefault();
                                }
                                using (var datos = new connDB())
                                {
                                    listaGuias = datos.GetGuias();

                                    // With zero stored guías nothing is sent, and the user only
                                    // gets the message.
                                    if (listaGuias.Count > 0)
                                    {
                                        List<Evidencia_Class> evidencias = new List<Evidencia_Class>();
                                        List<GuiaCierre> _Guias = new List<GuiaCierre>();
                                        // Each stored guía is copied field by field into a
                                        // GuiaCierre, so the request carries one entry per local
                                        // guía.
                                        foreach (Guia_Class _g in listaGuias)
                                        {
                                            GuiaCierre _GuiaRequest = new GuiaCierre();
                                            _GuiaRequest.Guia = _g.Guia;
                                            _GuiaRequest.Firma = _g.Firma;
                                            _GuiaRequest.Status = _g.Status;
                                            _GuiaRequest.FechaEntregado = _g.FechaEntregado;
                                            _GuiaRequest.RecibidoPor = _g.RecibidoPor;
                                            _GuiaRequest.FechaAlta = _g.FechaAlta;
                                            _GuiaRequest.IDRegistro = _g.IDRegistro;

                                            evidencias = new List<Evidencia_Class>();

                                            using (var datos2 = new connDB())
                                            {
                                                // Evidence rows are looked up by guía number. When
                                                // there are none, Evidencias on the request entry is
                                                // left unassigned.
                                                evidencias = datos2.GetEvidenciasByGuiaCierre(_GuiaRequest.Guia);
                                                if (evidencias != null && evidencias.Count > 0)
                                                {
                                                    List<string> listaPath = new List<string>();
                                                    // Collects the Evidencia string of each row in
                                                    // order; for example, three rows give a list of
                                                    // three strings.
                                                    for (int i = 0; i <= evidencias.Count - 1; i++)
                                                    {
                                                        listaPath.Add(evidencias[i].Evidencia);
                                                    }
                                                    if (listaPath.Count > 0)
                                                    {
                                                        _GuiaRequest.Evidencias = listaPath;
                                                    }
                                                }
                                            }
                                            _Guias.Add(_GuiaRequest);
                                        }
                                        if (_Guias.Count > 0)
                                        {
                                            _request.IDUsuario = usuario.IDUsuario;
                                            _request.Guias = _Guias;
                                                                                        
                                            // This awaits the server while the connDB opened for
                                            // listaGuias is still inside its using block.
                                            _response = await RestService.CierraRuta(_request);
                                            if (_response != null) {
                                                // Status 1 is the only case treated as success. Any
                                                // other status shows the server's respuesta text and
                                                // leaves local data untouched, so the close can be
                                                // retried.
                                                if (_response.status == 1)
                                                {
                                                    using (var db = new connDB())
                                                    {
                                                        // Both tables are cleared before CargaListView runs,
                                                        // so the reloaded list comes back empty.
                                                        db.DeleteGuias();
                                                        db.DeleteEvidencias();
                                                    }

                                                    CargaListView();

                                                    MuestraMensaje("RUTA CERRADA CORRECTAMENTE.");

                                                }
                                                else {
                                                    MuestraMensaje(_response.respuesta);

                                                }
                                            }
                                            else
                                            {
                                                MuestraMensaje("No se puede obtener una respuesta del servidor.");
                                            }
                                        }
                                        else
                                        {
                                            MuestraMensaje("No se puede crear la lista de guias.");
                                        }
                                    }
                                    else
                                    {
                                        MuestraMensaje("No se puede recuperar la lista de guias.");
                                    }
                                }
                            }
                            else
                            {
                                MuestraMensaje("Hay entregas pendientes.");
                            }

                            // Hides the overlay after the validation branch, whether it succeeded
                            // or not. An exception skips this line and hides the overlay in the
                            // catch block instead.
                            DesactivaEsperando();
                        }
                    }
                }
                else
                {
                    MuestraMensaje("NO TIENE CONEXIÓN A INTERNET, NO PUEDE CERRAR LA RUTA.");
                }
            }
            catch (Exception ex)
            {
                DesactivaEsperando();
                MuestraMensaje(ex.Message);

            }
            finally
            {
                // Location is registered after every attempt, including cancelled and offline
                // ones. Any failure there is swallowed so it cannot replace the message already
                // shown.
                try
                {
                    Funciones.RegistraUbicacion();
                }
                catch (Exception ex)
                {

                }
            }
        }



        /// <summary>
        /// Pushes the ZXing scanner page and, on the first scan result, pops it and opens the
        /// matching guía modally.
        /// </summary>
        private async void BtnBuscaGuia_Clicked(object sender, EventArgs e)
        {
            Guia_Class _guia = new Guia_Class();
            bool _leido = false;
            try
            {

                ZXingScannerPage scan = new ZXingScannerPage();

                await Navigation.PushAsync(scan);
                // The handler is attached after the push completes. Its work is marshalled to the
                // main thread because it navigates and shows alerts.
                scan.OnScanResult += (result) => Device.BeginInvokeOnMainThread(async () =>
                {
                    // The scanner reports the same code several times before it closes; only the
                    // first report pops it and opens the guía.
                    if (_leido)
                        return;
                    _leido = true;
                    await Navigation.PopAsync();
                    // A null result text means nothing was decoded, so the user is told instead of
                    // querying the database.
                    if (result.Text != null)
                    {
                        using (var datos = new connDB())
                        {
                            // The scanned text is used directly as the guía number; a null result
                            // from GetGuia shows "No existe!".
                            _guia = datos.GetGuia(result.Text);
                            if (_guia != null)
                            {
                                // The page passes itself to Page_Guia along with the guía.
                                await Navigation.PushModalAsync(new Page_Guia(_guia, this));

                            }
                            else
                            {
                                MuestraMensaje("No existe!");
                            }
                        }
                    }
                    else
                    {
                        MuestraMensaje("No se logró leer datos.");
                    }

                });


            }
            catch (Exception ex)
            {
                MuestraMensaje(ex.Message);

            }
        }

        /// <summary>
        /// Two separate try blocks mean a failure while loading the list or sending evidence does
        /// not prevent location registration.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                CargaListView();
                Funciones.EnviaEvidencias();
            }
            catch (Exception ex) { }
            try
            {
                Funciones.RegistraUbicacion();
            }
            catch (Exception x) { }
        }

        /// <summary>
        /// Clears _servicios and refills it from GetGuias. It then orders by FechaAlta ascending,
        /// so a guía created later appears below an earlier one. Errors are shown in an alert
        /// rather than thrown, and a garbage collection is forced at the end.
        /// </summary>
        public async void CargaListView()
        {
            try
            {
                using (var datos = new connDB())
                {
                    _servicios.Clear();
                    foreach (Guia_Class s in datos.GetGuias())
                    {
                        _servicios.Add(s);
                    }
                }
                
                _servicios = new ObservableCollection<Guia_Class>(_servicios.OrderBy(x => x.FechaAlta));
                lstEntregas.ItemsSource = _servicios;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error...", ex.Message, "ok");
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// Handles a tap on a list row. It re-reads the guía from the database by its number and
        /// opens that stored copy, not the bound row object. If the tapped item is not a
        /// Guia_Class, item is null and the resulting exception is shown in the alert.
        /// </summary>
        async void item_clicked(object sender, ItemTappedEventArgs e)
        {
            Guia_Class _guia = new Guia_Class();
            Guia_Class item = e.Item as Guia_Class;
            Usuario_Class usuario = new Usuario_Class();
            try
            {
                using (var datos2 = new connDB())
                {
                    usuario = datos2.GetUsuarios().FirstOrDefault();
                }
                using (var datos = new connDB())
                {
                    _guia = datos.GetGuia(item.Guia);
                    if (_guia != null)
                    {
                        await Navigation.PushModalAsync(new Page_Guia(_guia, this));
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error...", ex.Message, "ok");
            }
            finally
            {
                GC.Collect();
            }
        }


        /// <summary>
        /// Returns true unless some stored guía has status Creada, Asignada or En Ruta. For
        /// example, statuses Ok and En Ruta give false, and an empty table gives true. If reading
        /// fails, the error is shown and the initial true is returned.
        /// </summary>
        public bool ValidaCierre()
        {
            bool resultado = true;
            List<Guia_Class> listaGuias = new List<Guia_Class>();
            List<Guia_Class> listaCreadas = new List<Guia_Class>();
            List<Guia_Class> listaAsignadas = new List<Guia_Class>();
            List<Guia_Class> listaEnRuta = new List<Guia_Class>();
            List<Guia_Class> listaOk = new List<Guia_Class>();
            try
            {
                using (var datos = new connDB())
                {
                    listaGuias = datos.GetGuias();
                }
                // Status matching uses exact, case-sensitive string comparison, so any other
                // spelling is not counted as pending.
                listaCreadas = listaGuias.Where(n => n.Status == "Creada").ToList();
                listaAsignadas = listaGuias.Where(n => n.Status == "Asignada").ToList();
                listaEnRuta = listaGuias.Where(n => n.Status == "En Ruta").ToList();
                listaOk = listaGuias.Where(n => n.Status == "Ok").ToList();

                if (listaCreadas.Count > 0)
                {
                    resultado = false;
                }
                if (listaAsignadas.Count > 0)
                {
                    resultado = false;
                }
                if (listaEnRuta.Count > 0)
                {
                    resultado = false;
                }
            }
            catch (Exception ex)
            {
                MuestraMensaje(ex.Message);

            }
            return resultado;
        }
        /// <summary>
        /// This is async void, so callers continue without waiting for the alert to be dismissed.
        /// </summary>
        private async void MuestraMensaje(string msg)
        {
            await DisplayAlert("", msg, "Ok");
        }
        /// <summary>
        /// Shows the gvEsperando overlay and starts the atEsperando indicator. DesactivaEsperando
        /// reverses both.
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
