/*
 * Holds a latitude and longitude pair as double, with lower-case property names.
 */
namespace RenraLix
{
    public class Ubicacion_Class
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
    }
}
