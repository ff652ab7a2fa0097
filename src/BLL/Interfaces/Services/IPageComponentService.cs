using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    /// <summary>Page components come with their component (and its type) and their direct children in subPcoms.</summary>
    public interface IPageComponentService
    {
        ServiceResult<PageComponent> Add(PageComponent pageComponent);
        ServiceResult<List<PageComponent>> GetList(Expression<Func<PageComponent, bool>>? predicate = null);
        /// <summary>The selector runs in the database, so it may read the Page navigation.</summary>
        ServiceResult<List<T>> GetListWithType<T>(Expression<Func<PageComponent, bool>> predicate, Expression<Func<PageComponent, T>> selector);
        ServiceResult<PageComponent> GetById(int id);
        /// <summary>The top-level components of the page.</summary>
        ServiceResult<List<PageComponent>> GetPageParentPcoms(int pageId);
        ServiceResult<PageComponent> GetByPredicate(Expression<Func<PageComponent, bool>> predicate);
        /// <summary>A page component that uses the component.</summary>
        ServiceResult<PageComponent> GetByPcomComponentId(int componentId);
        ServiceResult<PageComponent> Update(PageComponent pageComponent);
        void UpdateRange(List<PageComponent> pageComponents);
        void Delete(PageComponent pageComponent);
    }
}
