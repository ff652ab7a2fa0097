/*
 * Reads and writes Container rows through the repository base. Its task-returning methods do their
 * work synchronously and return completed tasks, which is why GetById can read .Result directly.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class ContainerService : EfEntityRepository<Container>, IContainerService
    {
        public Task<ServiceResult<List<Container>>> GetListByPageIdAsync(int pageId)
        {
            // Only the page's top-level containers (no parent), ordered by CON_Order with CON_ID
            // breaking ties.
            var containers = Query.Where(c => c.CON_PageID == pageId && c.CON_ParentID == null).OrderBy(c => c.CON_Order).ThenBy(c => c.CON_ID).ToList();
            return Task.FromResult(new ServiceResult<List<Container>> { Success = true, Data = containers });
        }

        public ServiceResult<Container> Add(Container container)
        {
            Insert(container);
            return new ServiceResult<Container> { Success = true, Data = container };
        }

        /// <summary>
        /// Returns the repository base's Where result as is, with no ServiceResult wrapper.
        /// </summary>
        public IEnumerable<Container> GetList(Expression<Func<Container, bool>> predicate) => Where(predicate);

        /// <summary>
        /// Get hands back an already completed task, so .Result here does not wait.
        /// </summary>
        public ServiceResult<Container> GetById(int id) => Get(c => c.CON_ID == id).Result;

        public Task<ServiceResult<Container>> Get(Expression<Func<Container, bool>> predicate)
        {
            var container = Query.FirstOrDefault(predicate);
            // A missing container gives a failed result carrying a message rather than a null Data
            // with success.
            return Task.FromResult(container == null
                ? new ServiceResult<Container> { Message = "Container bulunamadı" }
                : new ServiceResult<Container> { Success = true, Data = container });
        }

        public void Update(Container container) => Modify(container);

        public void Delete(Container container) => Remove(container);
    }
}
