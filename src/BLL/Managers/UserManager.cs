using System.Security.Claims;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Security;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Managers
{
    public class UserManager : IUserManager
    {
        private static readonly TimeSpan RefreshTokenLifetime = TimeSpan.FromDays(7);

        private readonly DashboardContext _context;
        private readonly ITokenHelper _tokenHelper;

        public UserManager(DashboardContext context, ITokenHelper tokenHelper)
        {
            _context = context;
            _tokenHelper = tokenHelper;
        }

        public GenericResponse<string> RefreshToken(string refreshToken, out string? newRefreshToken)
        {
            var res = new GenericResponse<string>();
            newRefreshToken = null;

            var user = _context.Users.FirstOrDefault(u => u.USR_RefreshToken == refreshToken);
            if (user == null || !user.USR_Status || user.USR_RefreshTokenEndDate < DateTime.UtcNow)
            {
                res.message = "Unauthorized";
                return res;
            }

            var token = CreateAccessToken(user);
            newRefreshToken = token.RefreshYoken;
            res.data = token.Token;
            res.success = true;
            return res;
        }

        public AccessToken CreateAccessToken(User user)
        {
            var roleIds = _context.UserRoles.Where(r => r.UR_UserID == user.USR_ID).Select(r => r.UR_RoleID);
            var claims = _context.Roles.Where(r => roleIds.Contains(r.ROL_ID)).Select(r => r.ROL_Name).ToList()
                .Select(role => new Claim(ClaimTypes.Role, role)).ToList();
            claims.AddRange(_context.RoleOperationClaims.Where(c => roleIds.Contains(c.ROC_RoleID)).Select(c => c.ROC_OperationClaimID).Distinct().ToList()
                .Select(id => new Claim(PermissionPolicyProvider.ClaimType, id.ToString())));

            var token = _tokenHelper.CreateToken(user, claims);
            token.RefreshYoken = _tokenHelper.CreateRefreshToken();
            user.USR_RefreshToken = token.RefreshYoken;
            user.USR_RefreshTokenEndDate = DateTime.UtcNow.Add(RefreshTokenLifetime);
            _context.SaveChanges();
            return token;
        }
    }
}
