using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class PageComponentService : EfEntityRepository<PageComponent>, IPageComponentService
    {
        public PageComponentService(DashboardContext context) : base(context)
        {
        }

        public void Add(PageComponent pageComponent) => Insert(pageComponent);

        public ServiceResult<List<PageComponent>> GetList(Expression<Func<PageComponent, bool>>? predicate = null)
        {
            return new ServiceResult<List<PageComponent>> { Success = true, Data = Where(predicate) };
        }

        public ServiceResult<List<T>> GetListWithType<T>(Expression<Func<PageComponent, bool>> predicate, Func<PageComponent, T> selector)
        {
            return new ServiceResult<List<T>> { Success = true, Data = Where(predicate).Select(selector).ToList() };
        }

        public ServiceResult<PageComponent> GetById(int id)
        {
            var pcom = Query.FirstOrDefault(p => p.PCOM_ID == id);
            return pcom == null
                ? new ServiceResult<PageComponent> { Message = "Bileşen bulunamadı" }
                : new ServiceResult<PageComponent> { Success = true, Data = pcom };
        }

        public void Delete(PageComponent pageComponent) => Remove(pageComponent);
    }
}
