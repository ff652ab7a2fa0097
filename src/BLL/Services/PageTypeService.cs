/*
 * Looks up, lists, adds, updates and deletes page types through the repository base. GetById gives
 * null for an unknown id, and Delete starts from an id by looking the row up first.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    /// <summary>Its writes finish before they return, so a caller that does not await them is safe.</summary>
    public class PageTypeService : EfEntityRepository<PageType>, IPageTypeService
    {
        public PageType GetById(int id) => Query.FirstOrDefault(t => t.PGT_ID == id);

        public Task<ServiceResult<List<PageType>>> GetList()
        {
            return Task.FromResult(new ServiceResult<List<PageType>> { Success = true, Data = Query.ToList() });
        }

        public Task Add(PageType pageType)
        {
            Insert(pageType);
            return Task.CompletedTask;
        }

        public Task<ServiceResult<PageType>> Update(PageType pageType)
        {
            Modify(pageType);
            // Update returns the row with a message, which the other writes do not.
            return Task.FromResult(new ServiceResult<PageType> { Success = true, Data = pageType, Message = "Sayfa tipi güncellendi" });
        }

        public Task Delete(int id)
        {
            // Whatever GetById finds, null included, is passed straight to Remove.
            Remove(GetById(id));
            return Task.CompletedTask;
        }
    }
}
