/*
 * Plain carrier of login input: user ID, password, push ID, OS type and device.
 */
namespace RenraLix
{
    public class LoginRequest
    {
        public string IDUsuario { get; set; }
        public string Password { get; set; }
        public string PushID { get; set; }
        public string TipoOS { get; set; }
        public string Device { get; set; }
    }
}
