using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IPageComponentService
    {
        void Add(PageComponent pageComponent);
        ServiceResult<List<PageComponent>> GetList(Expression<Func<PageComponent, bool>>? predicate = null);
        ServiceResult<List<T>> GetListWithType<T>(Expression<Func<PageComponent, bool>> predicate, Func<PageComponent, T> selector);
        ServiceResult<PageComponent> GetById(int id);
        void Delete(PageComponent pageComponent);
    }
}
