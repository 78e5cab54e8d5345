/*
 * Plain carrier of a Guia lookup result: status and respuesta, then registration, address, name
 * and position fields.
 */
namespace RenraLix
{
    public class ObtieneGuiaResponse
    {
        public int status { get; set; }
        public string respuesta { get; set; }
        public string FechaRegistro { get; set; }
        public int Piezas { get; set; }
        public string Domicilio { get; set; }
        public string Nombre { get; set; }
        public string EDD { get; set; }
        /// <summary>
        /// Coordinates are float here, while RegistraUbicacionRequest and Ubicacion_Class use
        /// double.
        /// </summary>
        public float Latitud { get; set; }
        public float Longitud { get; set; }
        public int IDRegistro { get; set; }
    }
}
