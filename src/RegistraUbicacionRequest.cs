/*
 * Carries a user ID with a latitude and longitude as double values.
 */
namespace RenraLix
{
    public class RegistraUbicacionRequest
    {
        public string IDUsuario { get; set; }
        public double Latitud { get; set; }
        public double Longitud { get; set; }
    }
}
