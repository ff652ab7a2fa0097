using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IComponentService
    {
        ServiceResult<List<Component>> GetList(Expression<Func<Component, bool>>? predicate = null);
    }
}
