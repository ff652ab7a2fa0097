/*
 * Reads the audit log: all entries, a filtered page of them, or one entry by id.
 */
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    /// <summary>Reads the audit log that <see cref="Services.ILogService"/> writes.</summary>
    public interface ILogManager
    {
        Task<GenericResponse<object>> GetLogsAsync();
        /// <summary>
        /// date and dateEnd arrive as strings; page and itemCount select which slice comes back.
        /// </summary>
        Task<GenericResponse<object>> GetLogsWithFilter(int page, int type, string date, string dateEnd, int itemCount, int pageid, int pcomid);
        Task<GenericResponse<object>> GetByIdAsync(int id);
    }
}
