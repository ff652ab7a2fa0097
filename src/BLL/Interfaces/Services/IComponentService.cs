/*
 * Component data access: the reads and Add wrap their results in ServiceResult, while Update and
 * Delete return nothing. The predicate of GetList is optional and defaults to null.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IComponentService
    {
        ServiceResult<List<Component>> GetList(Expression<Func<Component, bool>>? predicate = null);
        ServiceResult<Component> GetById(int id);
        /// <summary>Succeeds when the component is here.</summary>
        ServiceResult<bool> IsExist(int id);
        ServiceResult<Component> GetByPredicate(Expression<Func<Component, bool>> predicate);
        ServiceResult<Component> Add(Component component);
        void Update(Component component);
        void Delete(Component component);
    }
}
