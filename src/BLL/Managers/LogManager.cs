/*
 * Reads the stored log rows without change tracking and maps them to LogDto through AutoMapper,
 * newest first by LOG_ID. The filtered read builds one query from the optional criteria and then
 * uses it twice: once for the requested page of rows and once for the total count across all
 * pages.
 */
using System.Globalization;
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.DTO.Log;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.BLL.Managers
{
    public class LogManager : ILogManager
    {
        private readonly DashboardContext _context;
        private readonly IMapper _mapper;

        public LogManager(DashboardContext context, IMapper mapper)
        {
            _context = context;
            _mapper = mapper;
        }

        public async Task<GenericResponse<object>> GetLogsAsync()
        {
            var logs = await _context.Logs.AsNoTracking().OrderByDescending(l => l.LOG_ID).ToListAsync();
            return new GenericResponse<object> { success = true, data = _mapper.Map<List<LogDto>>(logs), totalCount = logs.Count };
        }

        /// <summary>
        /// One page (1-based) of the newest rows; type 0 is any type, the dates (yyyy-MM-dd) bound
        /// the range by day, and pageid / pcomid keep the rows of that page or page component.
        /// </summary>
        public async Task<GenericResponse<object>> GetLogsWithFilter(int page, int type, string date, string dateEnd, int itemCount, int pageid, int pcomid)
        {
            var query = _context.Logs.AsNoTracking();
            if (type != 0)
            {
                query = query.Where(l => l.LOG_Type == type);
            }
            // A date that does not parse adds no lower bound. A parsed date is cut to midnight, so
            // the whole start day is included.
            if (DateTime.TryParse(date, CultureInfo.InvariantCulture, out var from))
            {
                query = query.Where(l => l.LOG_Date >= from.Date);
            }
            if (DateTime.TryParse(dateEnd, CultureInfo.InvariantCulture, out var to))
            {
                // The end bound is the midnight after the end day, so every row on that day is
                // kept, whatever its time.
                query = query.Where(l => l.LOG_Date < to.Date.AddDays(1));
            }
            if (pageid != 0)
            {
                // Keeps the rows whose parent is the page and the rows about the page record
                // itself.
                query = query.Where(l => l.LOG_ParentID == pageid || (l.LOG_TableName == "PAG_PAGE" && l.LOG_RecordID == pageid));
            }
            if (pcomid != 0)
            {
                query = query.Where(l => l.LOG_TableName == "PCOM_PAGE_COMPONENT" && l.LOG_RecordID == pcomid);
            }

            // A page below 1 is read as 1. For example, page 3 with itemCount 20 skips 40 rows and
            // takes the next 20.
            var logs = await query.OrderByDescending(l => l.LOG_ID).Skip((Math.Max(page, 1) - 1) * itemCount).Take(itemCount).ToListAsync();
            // The count runs on the filtered query without Skip and Take, so totalCount is the
            // number of matching rows, not the size of this page.
            return new GenericResponse<object> { success = true, data = _mapper.Map<List<LogDto>>(logs), totalCount = await query.CountAsync() };
        }

        public async Task<GenericResponse<object>> GetByIdAsync(int id)
        {
            var log = await _context.Logs.AsNoTracking().FirstOrDefaultAsync(l => l.LOG_ID == id);
            return log == null
                ? new GenericResponse<object> { message = "Kayıt bulunamadı" }
                : new GenericResponse<object> { success = true, data = _mapper.Map<LogDto>(log) };
        }
    }
}
