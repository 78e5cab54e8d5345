/*
 * Holds only an int status and a respuesta text, with no logic.
 */
namespace RenraLix
{
    public class RegistraUbicacionResponse
    {
        public int status { get; set; }
        public string respuesta { get; set; }
    }
}
