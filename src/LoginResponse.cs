/*
 * Plain carrier of a login result: int status, respuesta text and profile fields, with Activo held
 * as an int.
 */
namespace RenraLix
{
    public class LoginResponse
    {
        public int status { get; set; }
        public string respuesta { get; set; }
        public string Nombre { get; set; }
        public string IDPerfil { get; set; }
        public string IDCuenta { get; set; }
        public string Email { get; set; }
        public int Activo { get; set; }
    }
}
