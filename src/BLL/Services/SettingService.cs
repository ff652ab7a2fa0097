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
            return new ServiceResult<List<Setting>> { Success = true, Data = await _context.Settings.ToListAsync() };
        }
    }
}
