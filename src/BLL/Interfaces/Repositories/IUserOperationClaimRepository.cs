using System.Linq.Expressions;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Repositories
{
    /// <summary>The permissions users hold through their roles.</summary>
    public interface IUserOperationClaimRepository
    {
        List<UserOperationClaim> GetList(Expression<Func<UserOperationClaim, bool>> predicate);
    }
}
