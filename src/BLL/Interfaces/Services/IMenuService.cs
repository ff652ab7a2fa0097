using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IMenuService
    {
        /// <summary>Every menu, each with its children in SubMenus.</summary>
        Task<ServiceResult<List<Menu>>> GetList();
        Task<ServiceResult<Menu>> GetByIdAsync(int id);
        ServiceResult<Menu> GetById(int id);
        Task<ServiceResult<bool>> Add(Menu menu);
        Task<ServiceResult<bool>> Update(Menu menu);
        /// <summary>A copy of the menu and its children under parentId.</summary>
        Task<ServiceResult<Menu>> Copy(Menu source, int? parentId);
        Task<ServiceResult<bool>> Delete(Menu menu);
    }
}
