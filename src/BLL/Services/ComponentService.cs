/*
 * Reads and writes Component rows through the shared EF repository base and wraps each result in a
 * ServiceResult. List reads include each component's ComponentType and sort by COM_Order, then by
 * COM_ID, so components with equal order still come back in a fixed order.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.BLL.Services
{
    public class ComponentService : EfEntityRepository<Component>, IComponentService
    {
        public ServiceResult<List<Component>> GetList(Expression<Func<Component, bool>>? predicate = null)
        {
            var query = Query.Include(c => c.ComponentType);
            // The optional predicate is applied before sorting, and a null predicate returns every
            // component.
            return new ServiceResult<List<Component>> { Success = true, Data = (predicate == null ? query : query.Where(predicate)).OrderBy(c => c.COM_Order).ThenBy(c => c.COM_ID).ToList() };
        }

        public ServiceResult<Component> GetById(int id) => GetByPredicate(c => c.COM_ID == id);

        public ServiceResult<bool> IsExist(int id)
        {
            var exists = Query.Any(c => c.COM_ID == id);
            // Success mirrors the answer, so a missing id reports failure with Data false and no
            // message.
            return new ServiceResult<bool> { Success = exists, Data = exists };
        }

        public ServiceResult<Component> GetByPredicate(Expression<Func<Component, bool>> predicate)
        {
            // Unlike GetList, this read does not include ComponentType, so that navigation is not
            // filled.
            var component = Query.FirstOrDefault(predicate);
            return component == null
                ? new ServiceResult<Component> { Message = "Bileşen bulunamadı" }
                : new ServiceResult<Component> { Success = true, Data = component };
        }

        public ServiceResult<Component> Add(Component component)
        {
            Insert(component);
            return new ServiceResult<Component> { Success = true, Data = component };
        }

        public void Update(Component component) => Modify(component);

        public void Delete(Component component) => Remove(component);
    }
}
