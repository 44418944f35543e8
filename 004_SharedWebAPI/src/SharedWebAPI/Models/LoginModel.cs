/*
 * Carries the username, password and remember-me choice of a login request.
 */
namespace SharedWebAPI.Models {
    public class LoginModel {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
    }
}
