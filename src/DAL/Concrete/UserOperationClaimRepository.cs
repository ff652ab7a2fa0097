/*
 * Derives user operation claims from roles rather than reading them stored: each user role is
 * joined with that role's operation claims.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.DAL.Concrete
{
    public class UserOperationClaimRepository : IUserOperationClaimRepository
    {
        private readonly DashboardContext _context;

        public UserOperationClaimRepository(DashboardContext context)
        {
            _context = context;
        }

        public List<UserOperationClaim> GetList(Expression<Func<UserOperationClaim, bool>> predicate)
        {
            // Distinct merges a claim a user holds through two roles into one row. The predicate
            // is composed after it into the same query, so filtering on UOC_UserID returns that
            // user's claims across all roles.
            return (from ur in _context.UserRoles
                    join rc in _context.RoleOperationClaims on ur.UR_RoleID equals rc.ROC_RoleID
                    select new UserOperationClaim { UOC_UserID = ur.UR_UserID, UOC_OperationClaimID = rc.ROC_OperationClaimID })
                .Distinct().Where(predicate).ToList();
        }
    }
}
