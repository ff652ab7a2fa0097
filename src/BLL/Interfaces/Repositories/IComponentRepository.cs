using System.Linq.Expressions;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Repositories
{
    /// <summary>Components with their ComponentType.</summary>
    public interface IComponentRepository
    {
        Component GetDetail(int componentId);
        Component Get(Expression<Func<Component, bool>> predicate);
        /// <summary>The first field of a component.</summary>
        Component GetComponentByParentId(int parentId);
    }
}
