/*
 * Container data access: listing by page and lookup by predicate are asynchronous, GetList returns
 * a plain enumerable, Add and GetById wrap their results in ServiceResult, and Update and Delete
 * return nothing.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IContainerService
    {
        /// <summary>The top-level containers of a page, in order.</summary>
        Task<ServiceResult<List<Container>>> GetListByPageIdAsync(int pageId);
        ServiceResult<Container> Add(Container container);
        IEnumerable<Container> GetList(Expression<Func<Container, bool>> predicate);
        ServiceResult<Container> GetById(int id);
        Task<ServiceResult<Container>> Get(Expression<Func<Container, bool>> predicate);
        void Update(Container container);
        void Delete(Container container);
    }
}
