/*
 * Issues a signed access token for a user and a refresh token string.
 */
using System.Security.Claims;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Security.Jwt
{
    public interface ITokenHelper
    {
        AccessToken CreateToken(User user, IEnumerable<Claim> extraClaims);
        string CreateRefreshToken();
    }
}
