using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IPublishService
    {
        /// <summary>Runs a script that the publishing flow built on this server's database.</summary>
        Task<ServiceResult<bool>> CommandAsync(SqlScript script);
    }
}
