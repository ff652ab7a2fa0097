/*
 * Writes one Log row per call. The optional data objects are serialized to JSON with reference
 * loops ignored, so entity graphs that point back at themselves do not throw.
 */
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Newtonsoft.Json;
using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.BLL.Services
{
    public class LogService : ILogService
    {
        private static readonly JsonSerializerSettings JsonSettings = new() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

        public void AddLog(string userId, string tableName, string action, int? recordId, bool isSuccess, LogType type, string? ip, object? data = null, object? dataAssosiated = null, int? parentId = null)
        {
            // A context of its own, so the row is written whatever the caller's context holds.
            using var context = new DashboardContext();
            // Null data stays null in the column rather than becoming the JSON text "null"; the
            // type is stored as its int value and the date as local server time.
            context.Logs.Add(new Log
            {
                LOG_UserID = userId,
                LOG_TableName = tableName,
                LOG_Action = action,
                LOG_RecordID = recordId,
                LOG_IsSuccess = isSuccess,
                LOG_Type = (int)type,
                LOG_IP = ip,
                LOG_Data = data == null ? null : JsonConvert.SerializeObject(data, JsonSettings),
                LOG_DataAssosiated = dataAssosiated == null ? null : JsonConvert.SerializeObject(dataAssosiated, JsonSettings),
                LOG_ParentID = parentId,
                LOG_Date = DateTime.Now
            });
            // Saved synchronously, so the row exists by the time AddLog returns.
            context.SaveChanges();
        }
    }
}
