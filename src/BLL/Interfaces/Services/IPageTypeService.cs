/*
 * Page type data access: GetById is synchronous and unwrapped; listing, adding, updating and
 * deleting by id are asynchronous.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IPageTypeService
    {
        PageType GetById(int id);
        Task<ServiceResult<List<PageType>>> GetList();
        Task Add(PageType pageType);
        Task<ServiceResult<PageType>> Update(PageType pageType);
        Task Delete(int id);
    }
}
