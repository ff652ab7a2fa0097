/*
 * Signs JWTs with HMAC-SHA256 over the UTF-8 bytes of the configured key. Each token holds id and
 * email, one Pages claim per USR_Pages entry, then the caller's claims, and is valid from now
 * until AccessTokenExpiration minutes later in UTC; that same expiry is returned beside it.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Dashboard.Backend.DAL.Entity;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace Dashboard.Backend.BLL.Security.Jwt
{
    /// <summary>
    /// Writes the claims the controllers read: "id", "email", one "Pages" per permitted page, and
    /// the caller's roles and permissions (see <see cref="PermissionPolicyProvider"/>).
    /// </summary>
    public class JwtHelper : ITokenHelper
    {
        private readonly TokenOptions _tokenOptions;

        public JwtHelper(IOptions<TokenOptions> tokenOptions)
        {
            _tokenOptions = tokenOptions.Value;
        }

        public static SymmetricSecurityKey CreateSecurityKey(string securityKey) => new(Encoding.UTF8.GetBytes(securityKey));

        public AccessToken CreateToken(User user, IEnumerable<Claim> extraClaims)
        {
            var expiration = DateTime.UtcNow.AddMinutes(_tokenOptions.AccessTokenExpiration);
            var claims = new List<Claim>
            {
                new("id", user.USR_ID.ToString()),
                new("email", user.USR_Email)
            };
            // Entries are trimmed and blanks dropped: " 3, 7,,12 " gives Pages 3, 7 and 12, and
            // null gives none.
            claims.AddRange((user.USR_Pages ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(page => new Claim("Pages", page)));
            claims.AddRange(extraClaims);

            var jwt = new JwtSecurityToken(
                issuer: _tokenOptions.Issuer,
                audience: _tokenOptions.Audience,
                claims: claims,
                notBefore: DateTime.UtcNow,
                expires: expiration,
                signingCredentials: new SigningCredentials(CreateSecurityKey(_tokenOptions.SecurityKey), SecurityAlgorithms.HmacSha256));

            return new AccessToken { Token = new JwtSecurityTokenHandler().WriteToken(jwt), Expiration = expiration };
        }

        /// <summary>
        /// 32 random bytes as base64, a 44-character string.
        /// </summary>
        public string CreateRefreshToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    }
}
