/*
 * Gathers dashboard information asynchronously into an untyped GenericResponse payload.
 */
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IDashboardManager
    {
        Task<GenericResponse<object>> GetDashboardInfos();
    }
}
