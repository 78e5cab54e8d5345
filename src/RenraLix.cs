/*
 * Declares plain data classes with public properties and no behaviour. Three of them carry
 * SQLite-net primary key attributes so they can be mapped to local tables. The configuration class
 * has no key attribute, holding only two strings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Xamarin.Essentials;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using Plugin.Connectivity.Abstractions;

namespace RenraLix
{
    public class Configuracion_Class
    {
        public string IDUsuario { get; set; }
        public string URLBase { get; set; }
    }

    public class Evidencia_Class
    {
        /// <summary>
        /// With AutoIncrement, SQLite assigns IDEvidencia on insert and SQLite-net writes it back
        /// to the object, so a new record can leave it at zero.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int IDEvidencia { get; set; }
        public string Guia { get; set; }
        public string Evidencia { get; set; }
        public int Sync { get; set; }
    }

    public class Guia_Class
    {
        /// <summary>
        /// Without AutoIncrement, the caller must set IDRegistro, and inserting a value that
        /// already exists raises a constraint error.
        /// </summary>
        [PrimaryKey]
        public int IDRegistro { get; set; }
        public string Guia { get; set; }
        public string Domicilio { get; set; }
        public string Nombre { get; set; }
        public string FechaAlta { get; set; }
        public string Status { get; set; }
        public string Firma { get; set; }
        public string EDD { get; set; }
        public string RecibidoPor { get; set; }
        public int Piezas { get; set; }
        public string FechaEntregado { get; set; }
        public float Latitud { get; set; }
        public float Longitud { get; set; }
        public string UbicacionAlta { get; set; }
        public string UbicacionModificacion { get; set; }
        public int Sync { get; set; }
    }

    public class Usuario_Class
    {
        /// <summary>
        /// The key is a caller-supplied string, so it maps to a text primary key column.
        /// </summary>
        [PrimaryKey]
        public string IDUsuario { get; set; }
        public string Nombre { get; set; }
        public string Email { get; set; }
        public string IDPerfil { get; set; }
        public string IDCuenta { get; set; }
        public string Numero { get; set; }
        /// <summary>
        /// SQLite has no boolean type, so SQLite-net stores this as integer 0 or 1.
        /// </summary>
        public bool Activo { get; set; }
        public string PushID { get; set; }
        public string PushToken { get; set; }
        public string Device { get; set; }
    }
}
