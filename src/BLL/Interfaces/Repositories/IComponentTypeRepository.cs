/*
 * Fetches a single component type that matches an expression predicate.
 */
using System.Linq.Expressions;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Repositories
{
    public interface IComponentTypeRepository
    {
        ComponentType Get(Expression<Func<ComponentType, bool>> predicate);
    }
}
