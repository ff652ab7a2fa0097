/*
 * Returns the first component type matching a predicate, or null, read without tracking; with no
 * ordering, which match comes first is left to the database.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.DAL.Concrete
{
    public class ComponentTypeRepository : EfEntityRepository<ComponentType>, IComponentTypeRepository
    {
        public ComponentType Get(Expression<Func<ComponentType, bool>> predicate) => Query.FirstOrDefault(predicate);
    }
}
