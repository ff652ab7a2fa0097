using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Microsoft.EntityFrameworkCore;
using Stubs.SqlServer;

namespace Dashboard.Backend.BLL.Services
{
    public class PublishService : IPublishService
    {
        private readonly DashboardContext _context;

        public PublishService(DashboardContext context)
        {
            _context = context;
        }

        /// <summary>The script goes through a plain command: its JSON values may hold braces that EF's raw SQL would read as holes.</summary>
        public async Task<ServiceResult<bool>> CommandAsync(SqlScript script)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    await connection.OpenAsync();
                }
                await using var command = connection.CreateCommand();
                command.CommandText = SqlServerToSqliteInterceptor.Rewrite(script.ToString());
                await command.ExecuteNonQueryAsync();
                return new ServiceResult<bool> { Success = true, Data = true };
            }
            catch (Exception ex)
            {
                return new ServiceResult<bool> { Message = ex.Message };
            }
        }
    }
}
