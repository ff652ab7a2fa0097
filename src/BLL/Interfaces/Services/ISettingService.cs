/*
 * Async reads and writes of Setting records, each wrapped in a ServiceResult; lists are either
 * every setting or those under one parent id.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface ISettingService
    {
        Task<ServiceResult<List<Setting>>> GetList();
        Task<ServiceResult<List<Setting>>> GetListByParentId(int parentId);
        Task<ServiceResult<Setting>> GetById(int id);
        Task<ServiceResult<bool>> Add(Setting setting);
        Task<ServiceResult<bool>> Update(Setting setting);
        Task<ServiceResult<bool>> Delete(Setting setting);
    }
}
