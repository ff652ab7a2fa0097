using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class ComponentService : EfEntityRepository<Component>, IComponentService
    {
        public ComponentService(DashboardContext context) : base(context)
        {
        }

        public ServiceResult<List<Component>> GetList(Expression<Func<Component, bool>>? predicate = null)
        {
            return new ServiceResult<List<Component>> { Success = true, Data = Where(predicate) };
        }
    }
}
