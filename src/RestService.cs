/*
 * Client for the remote ServiceGeneral.svc operations, with one static method per operation. Each
 * method reads the base URL from the first stored configuration row and serializes its request
 * object to JSON. It then posts the JSON to a fixed path under /API/ServiceGeneral.svc and
 * deserializes the reply text into the matching response type. All seven methods share one error
 * contract: any failure while loading configuration, sending, reading or parsing yields null, so
 * callers must check for null before using a response.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace RenraLix
{
    public static class RestService
    {
        /// <summary>
        /// Posts one evidence item. Funciones.EnviaEvidencias treats a non-null reply with status 1
        /// as accepted.
        /// </summary>
        public async static Task<ReportaEvidenciasResponse> ReportaEvidencia(ReportaEvidenciasRequest _peticion)
        {
            // This stays empty unless a reply body is read, and that emptiness drives the null
            // result below.
            string result = string.Empty;
            // This starts as an empty object, but every path below reassigns it, so callers get
            // either a deserialized reply or null.
            ReportaEvidenciasResponse _datos = new ReportaEvidenciasResponse();
            Configuracion_Class _config = new Configuracion_Class();

            try
            {
                try
                {
                    using (connDB conn = new connDB())
                    {
                        // A configuration row must already be stored. With no row, _config is
                        // null, the URLBase access throws, and the method returns null.
                        _config = conn.GetConfiguraciones().FirstOrDefault();
                    }

                    // The body is the JSON form of the request object, sent as UTF-8 with the
                    // text/json media type.
                    StringContent _stringContent = new StringContent(JsonConvert.SerializeObject(_peticion), System.Text.Encoding.UTF8, "text/json");

                    HttpClient client = new HttpClient();
                    // URLBase must be an absolute URI. Because the method path starts with a
                    // slash, it replaces any path part of the base instead of being appended: a
                    // base ending in /app/ still posts to /API/ServiceGeneral.svc/EnviaEvidencias
                    // at the host root.
                    client.BaseAddress = new Uri(_config.URLBase);
                    string requestMetodo = string.Format("/API/ServiceGeneral.svc/EnviaEvidencias");
                    // The reply body is read whatever the HTTP status code is, so an error page
                    // also reaches the JSON parser below.
                    var response = await client.PostAsync(requestMetodo, _stringContent);
                    result = response.Content.ReadAsStringAsync().Result;
                }
                catch (Exception ex)
                {
                    // Send failures end here. Because result is still empty, the following check
                    // also produces null.
                    string error = ex.Message;
                    _datos = null;
                }

                // An empty body means no reply was read or the server returned nothing.
                if (string.IsNullOrEmpty(result))
                {
                    _datos = null;
                }
                else
                {
                    // A body that isn't valid JSON for this type throws here; the outer handler
                    // catches it and returns null.
                    _datos = JsonConvert.DeserializeObject<ReportaEvidenciasResponse>(result);
                }
            }
            catch (Exception)
            {
                _datos = null;
            }
            finally
            {
                // A full garbage collection is forced after every call, on success and on failure
                // alike.
                GC.Collect();
            }

            return _datos;
        }

        /// <summary>
        /// Same flow as ReportaEvidencia, posting the user ID, latitude and longitude to the
        /// RegistraUbicacion path. Funciones.RegistraUbicacion ignores the value returned.
        /// </summary>
        public async static Task<RegistraUbicacionResponse> RegistraUbicacion(RegistraUbicacionRequest _peticion)
        {
            string result = string.Empty;
            RegistraUbicacionResponse _datos = new RegistraUbicacionResponse();
            Configuracion_Class _config = new Configuracion_Class();

            try
            {
                try
                {
                    using (connDB conn = new connDB())
                    {
                        // Like every method here, this one needs a stored configuration row,
                        // because the base URL comes from it.
                        _config = conn.GetConfiguraciones().FirstOrDefault();
                    }

                    StringContent _stringContent = new StringContent(JsonConvert.SerializeObject(_peticion), System.Text.Encoding.UTF8, "text/json");

                    HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(_config.URLBase);
                    string requestMetodo = string.Format("/API/ServiceGeneral.svc/RegistraUbicacion");
                    var response = await client.PostAsync(requestMetodo, _stringContent);
                    // Any HTTP status still produces a body to parse, so only a missing or empty
                    // body turns into null directly.
                    result = response.Content.ReadAsStringAsync().Result;
                }
                catch (Exception ex)
                {
                    string error = ex.Message;
                    _datos = null;
                }

                if (string.IsNullOrEmpty(result))
                {
                    _datos = null;
                }
                else
                {
                    _datos = JsonConvert.DeserializeObject<RegistraUbicacionResponse>(result);
                }
            }
            catch (Exception)
            {
                _datos = null;
            }
            finally
            {
                // Collection is forced in the finally block, so it also runs when the request
                // fails.
                GC.Collect();
            }

            return _datos;
        }

        /// <summary>
        /// Same pattern for the Login path. A null result covers both a failed request and an
        /// unreadable reply, so callers can't tell the two apart.
        /// </summary>
        public async static Task<LoginResponse> SolicitaLogin(LoginRequest _peticion)
        {
            string result = string.Empty;
            LoginResponse _datos = new LoginResponse();
            Configuracion_Class _config = new Configuracion_Class();

            try
            {
                try
                {
                    using (connDB conn = new connDB())
                    {
                        _config = conn.GetConfiguraciones().FirstOrDefault();
                    }

                    StringContent _stringContent = new StringContent(JsonConvert.SerializeObject(_peticion), System.Text.Encoding.UTF8, "text/json");

                    HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(_config.URLBase);
                    string requestMetodo = string.Format("/API/ServiceGeneral.svc/Login");
                    var response = await client.PostAsync(requestMetodo, _stringContent);
                    // The body is read whatever the status code, so a server error page becomes a
                    // parse failure and then null.
                    result = response.Content.ReadAsStringAsync().Result;
                }
                catch (Exception ex)
                {
                    string error = ex.Message;
                    _datos = null;
                }

                if (string.IsNullOrEmpty(result))
                {
                    _datos = null;
                }
                else
                {
                    // Only a non-empty body reaches deserialization; missing JSON fields keep the
                    // defaults of LoginResponse.
                    _datos = JsonConvert.DeserializeObject<LoginResponse>(result);
                }
            }
            catch (Exception)
            {
                _datos = null;
            }
            finally
            {
                GC.Collect();
            }

            return _datos;
        }

        /// <summary>
        /// Same request-and-parse pattern against the ObtieneGuia path; the reply is null on any
        /// failure.
        /// </summary>
        public async static Task<ObtieneGuiaResponse> ObtieneGuia(ObtieneGuiaRequest _peticion)
        {
            string result = string.Empty;
            ObtieneGuiaResponse _datos = new ObtieneGuiaResponse();
            Configuracion_Class _config = new Configuracion_Class();

            try
            {
                try
                {
                    using (connDB conn = new connDB())
                    {
                        _config = conn.GetConfiguraciones().FirstOrDefault();
                    }

                    StringContent _stringContent = new StringContent(JsonConvert.SerializeObject(_peticion), System.Text.Encoding.UTF8, "text/json");

                    HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(_config.URLBase);
                    // The path is fixed in code, so only the base URL from the stored
                    // configuration can change where the request goes.
                    string requestMetodo = string.Format("/API/ServiceGeneral.svc/ObtieneGuia");
                    var response = await client.PostAsync(requestMetodo, _stringContent);
                    result = response.Content.ReadAsStringAsync().Result;
                }
                catch (Exception ex)
                {
                    string error = ex.Message;
                    _datos = null;
                }

                if (string.IsNullOrEmpty(result))
                {
                    _datos = null;
                }
                else
                {
                    _datos = JsonConvert.DeserializeObject<ObtieneGuiaResponse>(result);
                }
            }
            catch (Exception)
            {
                _datos = null;
            }
            finally
            {
                GC.Collect();
            }

            return _datos;
        }

        /// <summary>
        /// Same pattern for the status update operation; callers must check for null before reading
        /// the reply.
        /// </summary>
        public async static Task<ActualizaStatusResponse> ActualizaStatus(ActualizaStatusRequest _peticion)
        {
            string result = string.Empty;
            ActualizaStatusResponse _datos = new ActualizaStatusResponse();
            Configuracion_Class _config = new Configuracion_Class();

            try
            {
                try
                {
                    using (connDB conn = new connDB())
                    {
                        _config = conn.GetConfiguraciones().FirstOrDefault();
                    }

                    StringContent _stringContent = new StringContent(JsonConvert.SerializeObject(_peticion), System.Text.Encoding.UTF8, "text/json");

                    HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(_config.URLBase);
                    // The path string is sent exactly as written and must match the server route
                    // character for character.
                    string requestMetodo = string.Format("/API/ServiceGeneral.svc/AcutalizaStatus");
                    var response = await client.PostAsync(requestMetodo, _stringContent);
                    result = response.Content.ReadAsStringAsync().Result;
                }
                catch (Exception ex)
                {
                    string error = ex.Message;
                    _datos = null;
                }

                if (string.IsNullOrEmpty(result))
                {
                    _datos = null;
                }
                else
                {
                    _datos = JsonConvert.DeserializeObject<ActualizaStatusResponse>(result);
                }
            }
            catch (Exception)
            {
                _datos = null;
            }
            finally
            {
                GC.Collect();
            }

            return _datos;
        }

        /// <summary>
        /// Same pattern for the guide update operation.
        /// </summary>
        public async static Task<ActualizaGuiaResponse> ActualizaGuia(ActualizaGuiaRequest _peticion)
        {
            string result = string.Empty;
            ActualizaGuiaResponse _datos = new ActualizaGuiaResponse();
            Configuracion_Class _config = new Configuracion_Class();

            try
            {
                try
                {
                    using (connDB conn = new connDB())
                    {
                        _config = conn.GetConfiguraciones().FirstOrDefault();
                    }

                    StringContent _stringContent = new StringContent(JsonConvert.SerializeObject(_peticion), System.Text.Encoding.UTF8, "text/json");

                    HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(_config.URLBase);
                    // As above, the path is sent exactly as written and must match the server
                    // route character for character.
                    string requestMetodo = string.Format("/API/ServiceGeneral.svc/AcutalizaGuia");
                    var response = await client.PostAsync(requestMetodo, _stringContent);
                    result = response.Content.ReadAsStringAsync().Result;
                }
                catch (Exception ex)
                {
                    string error = ex.Message;
                    _datos = null;
                }

                if (string.IsNullOrEmpty(result))
                {
                    _datos = null;
                }
                else
                {
                    _datos = JsonConvert.DeserializeObject<ActualizaGuiaResponse>(result);
                }
            }
            catch (Exception)
            {
                _datos = null;
            }
            finally
            {
                GC.Collect();
            }

            return _datos;
        }

        /// <summary>
        /// Same pattern for the ApartaGuia path; a null result means the outcome is unknown to the
        /// caller.
        /// </summary>
        public async static Task<ApartaGuiaResponse> ApartaGuia(ApartaGuiaRequest _peticion)
        {
            string result = string.Empty;
            ApartaGuiaResponse _datos = new ApartaGuiaResponse();
            Configuracion_Class _config = new Configuracion_Class();

            try
            {
                try
                {
                    using (connDB conn = new connDB())
                    {
                        _config = conn.GetConfiguraciones().FirstOrDefault();
                    }

                    StringContent _stringContent = new StringContent(JsonConvert.SerializeObject(_peticion), System.Text.Encoding.UTF8, "text/json");

                    HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(_config.URLBase);
                    string requestMetodo = string.Format("/API/ServiceGeneral.svc/ApartaGuia");
                    var response = await client.PostAsync(requestMetodo, _stringContent);
                    // The body is read even for non-success status codes.
                    result = response.Content.ReadAsStringAsync().Result;
                }
                catch (Exception ex)
                {
                    string error = ex.Message;
                    _datos = null;
                }

                if (string.IsNullOrEmpty(result))
                {
                    _datos = null;
                }
                else
                {
                    _datos = JsonConvert.DeserializeObject<ApartaGuiaResponse>(result);
                }
            }
            catch (Exception)
            {
                _datos = null;
            }
            finally
            {
                GC.Collect();
            }

            return _datos;
        }

        /// <summary>
        /// Same pattern for the CierraRuta path.
        /// </summary>
        public async static Task<CierraRutaResponse> CierraRuta(CierraRutaRequest _peticion)
        {
            string result = string.Empty;
            CierraRutaResponse _datos = new CierraRutaResponse();
            Configuracion_Class _config = new Configuracion_Class();

            try
            {
                try
                {
                    using (connDB conn = new connDB())
                    {
                        _config = conn.GetConfiguraciones().FirstOrDefault();
                    }

                    StringContent _stringContent = new StringContent(JsonConvert.SerializeObject(_peticion), System.Text.Encoding.UTF8, "text/json");

                    HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(_config.URLBase);
                    string requestMetodo = string.Format("/API/ServiceGeneral.svc/CierraRuta");
                    var response = await client.PostAsync(requestMetodo, _stringContent);
                    result = response.Content.ReadAsStringAsync().Result;
                }
                catch (Exception ex)
                {
                    string error = ex.Message;
                    _datos = null;
                }

                if (string.IsNullOrEmpty(result))
                {
                    _datos = null;
                }
                else
                {
                    _datos = JsonConvert.DeserializeObject<CierraRutaResponse>(result);
                }
            }
            catch (Exception)
            {
                // Exceptions from the empty check or from deserialization end here and produce
                // null.
                _datos = null;
            }
            finally
            {
                GC.Collect();
            }

            // The result is either a deserialized reply or null; no other outcome is possible.
            return _datos;
        }
    }
}
