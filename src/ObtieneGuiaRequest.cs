/*
 * Pairs a Guia value with the IDUsuario asking for it, with no logic.
 */
namespace RenraLix
{
    public class ObtieneGuiaRequest
    {
        public string Guia { get; set; }
        public string IDUsuario { get; set; }
    }
}
