using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

namespace Dashboard.Backend.BLL.Security
{
    /// <summary>
    /// Builds the "Permissions:NNN" policies: the caller holds a "Permissions" claim NNN, written
    /// into the token from the operation claims of the user's roles.
    /// </summary>
    public class PermissionPolicyProvider : DefaultAuthorizationPolicyProvider
    {
        public const string PolicyPrefix = "Permissions:";
        public const string ClaimType = "Permissions";

        public PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : base(options)
        {
        }

        public override async Task<AuthorizationPolicy?> GetPolicyAsync(string policyName)
        {
            if (!policyName.StartsWith(PolicyPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return await base.GetPolicyAsync(policyName);
            }

            return new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .RequireClaim(ClaimType, policyName.Substring(PolicyPrefix.Length))
                .Build();
        }
    }
}
