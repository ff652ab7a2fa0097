namespace Dashboard.Backend.BLL.Security.Jwt
{
    public class TokenOptions
    {
        public string Audience { get; set; }
        public string Issuer { get; set; }
        /// <summary>Lifetime of an access token, in minutes.</summary>
        public int AccessTokenExpiration { get; set; }
        public string SecurityKey { get; set; }
    }
}
