/*
 * Carries user ID, Guia and Evidencia, all as strings, with no logic.
 */
namespace RenraLix
{
    public class ReportaEvidenciasRequest
    {
        public string IDUsuario { get; set; }
        public string Guia { get; set; }
        public string Evidencia { get; set; }
    }
}
