using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface ILogService
    {
        /// <summary>
        /// Writes an audit row; data and dataAssosiated (before and after) are stored as JSON, and
        /// parentId is the page the record belongs to.
        /// </summary>
        void AddLog(string userId, string tableName, string action, int? recordId, bool isSuccess, LogType type, string? ip, object? data = null, object? dataAssosiated = null, int? parentId = null);
    }
}
