/*
 * Signed access token with its UTC expiry and refresh token.
 */
namespace Dashboard.Backend.BLL.Security.Jwt
{
    public class AccessToken
    {
        public string Token { get; set; }
        public DateTime Expiration { get; set; }
        public string? RefreshYoken { get; set; }
    }
}
