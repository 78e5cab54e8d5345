/*
 * Same shape as RegistraUbicacionResponse: an int status and respuesta text.
 */
namespace RenraLix
{
    public class ReportaEvidenciasResponse
    {
        public int status { get; set; }
        public string respuesta { get; set; }
    }
}
