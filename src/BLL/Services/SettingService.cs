/*
 * Reads and writes Setting rows through the injected DashboardContext. Reads use AsNoTracking, so
 * returned entities are detached and changes to them persist only when passed to Update. Add,
 * Update and Delete stage one change on the shared context and then call Save. Save commits every
 * pending change on that context and reports success whenever SaveChangesAsync does not throw.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.BLL.Services
{
    public class SettingService : ISettingService
    {
        private readonly DashboardContext _context;

        public SettingService(DashboardContext context)
        {
            _context = context;
        }

        public async Task<ServiceResult<List<Setting>>> GetList()
        {
            return new ServiceResult<List<Setting>> { Success = true, Data = await _context.Settings.AsNoTracking().ToListAsync() };
        }

        public async Task<ServiceResult<List<Setting>>> GetListByParentId(int parentId)
        {
            // Returns only the direct children of parentId, not deeper descendants.
            return new ServiceResult<List<Setting>> { Success = true, Data = await _context.Settings.AsNoTracking().Where(s => s.SET_ParentID == parentId).ToListAsync() };
        }

        public async Task<ServiceResult<Setting>> GetById(int id)
        {
            // No matching id gives Success false with a not-found message and no data.
            var setting = await _context.Settings.AsNoTracking().FirstOrDefaultAsync(s => s.SET_ID == id);
            return setting == null
                ? new ServiceResult<Setting> { Message = "Ayar bulunamadı" }
                : new ServiceResult<Setting> { Success = true, Data = setting };
        }

        public async Task<ServiceResult<bool>> Add(Setting setting)
        {
            _context.Settings.Add(setting);
            return await Save();
        }

        public async Task<ServiceResult<bool>> Update(Setting setting)
        {
            // Update marks every property of the given entity modified, so values left unset on it
            // overwrite the stored columns.
            _context.Settings.Update(setting);
            return await Save();
        }

        public async Task<ServiceResult<bool>> Delete(Setting setting)
        {
            // Remove attaches a detached entity and deletes its row by key when saved.
            _context.Settings.Remove(setting);
            return await Save();
        }

        private async Task<ServiceResult<bool>> Save()
        {
            await _context.SaveChangesAsync();
            return new ServiceResult<bool> { Success = true, Data = true };
        }
    }
}
