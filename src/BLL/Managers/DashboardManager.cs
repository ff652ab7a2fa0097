/*
 * Builds the dashboard's summary counts of users, roles, settings, logs and pages and returns them
 * in a successful response.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Resource;
using Dashboard.Backend.DAL.Data.Services;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.BLL.Managers
{
    public class DashboardManager : IDashboardManager
    {
        private readonly DashboardContext _context;

        public DashboardManager(DashboardContext context)
        {
            _context = context;
        }

        public async Task<GenericResponse<object>> GetDashboardInfos()
        {
            // Each count is awaited before the next one starts, because one DbContext runs one
            // query at a time. Pages with status -1 are left out of both page counts, and the
            // published count also requires PAG_PublishStatus 1.
            var info = new DashboardInfo
            {
                UserCount = await _context.Users.CountAsync(),
                RoleCount = await _context.Roles.CountAsync(),
                SettingCount = await _context.Settings.CountAsync(),
                LogCount = await _context.Logs.CountAsync(),
                PageCount = await _context.Pages.CountAsync(p => p.PAG_Status != -1),
                PublishedPageCount = await _context.Pages.CountAsync(p => p.PAG_Status != -1 && p.PAG_PublishStatus == 1)
            };
            return new GenericResponse<object> { success = true, data = info };
        }
    }
}
