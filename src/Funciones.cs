/*
 * Static helpers that tie the local SQLite store (connDB), the device location service and
 * RestService together. Most of them read the stored user or evidence rows through a short-lived
 * connDB. Most of them also catch failures and return a default instead of throwing: false, an
 * empty list, an empty location object, or no action. EnviaEvidencias is the sync pass. It reads
 * evidence rows whose Sync flag is 0, posts each one, and sets the flag to 1 through
 * MarcaEvidenciaEnviada, so rows still at 0 are retried on the next pass.
 */
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenraLix
{
    public static class Funciones
    {
        //Valida que exista usuario
        public static bool ValidaUsuario()
        {
            bool UsuarioValido = false;
            Usuario_Class _usuario = new Usuario_Class();
            
            using (connDB conn = new connDB())
            {
                // The result is true as soon as the local user table holds at least one row; the
                // row's contents are not checked, and there is no catch here, so a database error
                // reaches the caller.
                Usuario_Class varDatosUsuario = conn.GetUsuarios().FirstOrDefault();

                if (varDatosUsuario != null)
                {
                    UsuarioValido = true;
                }
            }

            return UsuarioValido;
        }

        //Valida conexion internet
        public static bool ValidaInternet()
        {
            // Any exception from the connectivity plugin is treated the same as being offline.
            try
            {
                if (CrossConnectivity.Current.IsConnected == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        //Obtiene litsdo de evidencias para una guia
        public static List<Evidencia_Class> ObtieneEvidencias(string guia)
        {
            List<Evidencia_Class> lstEvidencias = new List<Evidencia_Class>();
            List<Evidencia_Class> lstEvidenciasGuia = new List<Evidencia_Class>();
            // Any database error is swallowed, and the still-empty list is returned.
            try
            {
                using (connDB datosE = new connDB())
                {
                    lstEvidencias = datosE.GetEvidencias();
                }

                // Every evidence row is loaded and then filtered by guide in memory with exact,
                // case-sensitive string equality, so an unknown guide yields an empty list.
                lstEvidenciasGuia = lstEvidencias.Where(n => n.Guia == guia).ToList();
            }
            catch (Exception)
            {
            }

            return lstEvidenciasGuia;
        }

        //Obtiene ubicacion GPS
        public static async Task<Ubicacion_Class> ObtieneUbicacion()
        {
            Location location;
            Ubicacion_Class _ubicacion = new Ubicacion_Class();

            try
            {
                // Only the cached last known fix is used, not a fresh reading, so it returns
                // quickly but may be stale. When there is no fix or any exception occurs, the
                // returned object keeps the default coordinates of a new Ubicacion_Class.
                location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null)
                {
                    _ubicacion.latitude = location.Latitude;
                    _ubicacion.longitude = location.Longitude;
                }
            }
            catch (FeatureNotSupportedException fnsEx) { }
            catch (FeatureNotEnabledException fneEx) { }
            catch (PermissionException pEx)  {   }
            catch (Exception ex)  {   }

            return _ubicacion;
        }

        /// <summary>
        /// This is a fire-and-forget report of the device position: callers can't await it, and
        /// nothing is sent when there is no last known location.
        /// </summary>
        public static async void RegistraUbicacion()
        {
            RegistraUbicacionRequest _request = new RegistraUbicacionRequest();
            RegistraUbicacionResponse _response = new RegistraUbicacionResponse();
            Usuario_Class _usuario = new Usuario_Class();

            Location location;
            try
            {
                location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null)
                {
                    using (connDB conn = new connDB())
                    {
                        // The first stored user is taken as the sender. The reply from RestService
                        // is not inspected, so a failed post is dropped without notice.
                        _usuario = conn.GetUsuarios().FirstOrDefault();
                    }

                    _request.IDUsuario = _usuario.IDUsuario;
                    _request.Latitud = location.Latitude;
                    _request.Longitud = location.Longitude;

                    await RestService.RegistraUbicacion(_request);
                }
            }
            catch (FeatureNotSupportedException fnsEx) { }
            catch (FeatureNotEnabledException fneEx)   {  }
            catch (PermissionException pEx)  {   }
            catch (Exception ex) {   }
        }

        /// <summary>
        /// This is a fire-and-forget sync pass that does nothing while the device is offline.
        /// </summary>
        public static async void EnviaEvidencias()
        {
            Usuario_Class _usuario = new Usuario_Class();
            ReportaEvidenciasRequest _peticion;
            ReportaEvidenciasResponse _respuesta;
            List<Evidencia_Class> lstEvidencias;

            try
            {
                if (ValidaInternet() == true)
                {
                    lstEvidencias = new List<Evidencia_Class>();

                    using (connDB datosE = new connDB())
                    {
                        _usuario = datosE.GetUsuarios().FirstOrDefault();

                        // Only rows with Sync 0 are pending. The list is fully read before any
                        // post starts, so rows added during the pass wait for the next one.
                        lstEvidencias = datosE.GetEvidenciasPorEnviar();
                        if (lstEvidencias != null)
                        {
                            for (int x = 0; x <= lstEvidencias.Count - 1; x++)
                            {
                                _peticion = new ReportaEvidenciasRequest();
                                _respuesta = new ReportaEvidenciasResponse();

                                _peticion.IDUsuario = _usuario.IDUsuario;
                                _peticion.Guia = lstEvidencias[x].Guia;
                                _peticion.Evidencia = lstEvidencias[x].Evidencia;

                                // Posts are sequential, one awaited request per evidence row.
                                // ReportaEvidencia returns null instead of throwing on network or
                                // parse errors, so one failed item does not stop the loop.
                                _respuesta = await RestService.ReportaEvidencia(_peticion);

                                // Only a response with status 1 marks the evidence as sent; an
                                // error response leaves it for the next call.
                                if (_respuesta != null && _respuesta.status == 1)
                                {
                                    // This runs while the outer connDB is still open;
                                    // MarcaEvidenciaEnviada opens its own second connection to the
                                    // same database file.
                                    MarcaEvidenciaEnviada(lstEvidencias[x].IDEvidencia);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The row is re-read by ID and Sync is set to 1, so GetEvidenciasPorEnviar no longer
        /// returns it. A missing row or a database error leaves everything unchanged.
        /// </summary>
        private static void MarcaEvidenciaEnviada(long IDEvidencia)
        {
            Evidencia_Class _evidencia = new Evidencia_Class();
            try
            {
                using (connDB conn = new connDB())
                {
                    _evidencia = conn.GetEvidencia(IDEvidencia);

                    if (_evidencia != null)
                    {
                        _evidencia.Sync = 1;
                        conn.UpdateEvidencia(_evidencia);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
