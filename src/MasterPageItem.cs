/*
 * Plain data types with get/set properties and no validation. MasterPageItem describes a drawer
 * entry for MainPage. The rest are request/response pairs grouped by region: Actualiza Guia,
 * Actualiza Estatus Guia, Aparta Guia and Cierra Ruta. Each response type carries an integer
 * status and a text respuesta.
 */
using System;
using System.Collections.Generic;

namespace RenraLix
{
    /// <summary>
    /// Title is also the key MainPage compares to detect the exit entry. TargetType must be a Page
    /// type that Activator can construct without arguments.
    /// </summary>
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public Type TargetType { get; set; }
    }

    #region Actualiza Guia
    /// <summary>
    /// Every field is a string, including Ubicacion and Firma, so callers must format each value
    /// before filling it in.
    /// </summary>
    public class ActualizaGuiaRequest
    {
        public string Guia { get; set; }
        public string Status { get; set; }
        public string Firma { get; set; }
        public string RecibidoPor { get; set; }
        public string IDUsuarioMobile { get; set; }
        public string Ubicacion { get; set; }
    }

    /// <summary>
    /// This has the same shape as the other response types, but they are separate classes, so one
    /// cannot be assigned to another.
    /// </summary>
    public class ActualizaGuiaResponse
    {
        public int status { get; set; }
        public string respuesta { get; set; }
    }
    #endregion

    #region Actualiza Estatus Guia
    public class ActualizaStatusRequest
    {
        public string Guia { get; set; }
        public string Status { get; set; }
    }

    public class ActualizaStatusResponse
    {
        public int status { get; set; }
        public string respuesta { get; set; }
    }
    #endregion

    #region Aparta Guia
    public class ApartaGuiaRequest
    {
        public string Guia { get; set; }
        public string Ubicacion { get; set; }
        public string IDUsuarioMobile { get; set; }
    }

    public class ApartaGuiaResponse
    {
        public int status { get; set; }
        public string respuesta { get; set; }
    }
    #endregion

    #region Cierra Ruta
    /// <summary>
    /// One request carries a single user ID and a list of GuiaCierre entries, closing many guides
    /// at once.
    /// </summary>
    public class CierraRutaRequest
    {
        public string IDUsuario { get; set; }
        public List<GuiaCierre> Guias { get; set; }
    }

    /// <summary>
    /// The date fields are strings, so the filler decides their format. Evidencias holds one string
    /// per evidence item, and IDRegistro is the only integer field.
    /// </summary>
    public class GuiaCierre
    {
        public int IDRegistro { get; set; }
        public string Guia { get; set; }
        public string Firma { get; set; }
        public string Status { get; set; }
        public string FechaEntregado { get; set; }
        public string RecibidoPor { get; set; }
        public string FechaAlta { get; set; }
        public List<string> Evidencias { get; set; }
    }

    public class CierraRutaResponse
    {
        public int status { get; set; }
        public string respuesta { get; set; }
    }
    #endregion

}
