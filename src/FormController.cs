/*
 * Exposes HTTP endpoints for form records: create, update and delete with audit logging, lookups,
 * tabular listings with per-field columns, CSV export and a zipped download of uploaded files. The
 * write actions resolve the caller from the request token, call the form service, then record the
 * outcome through the log service with prior and submitted values where available; every action
 * catches exceptions and returns a generic failure message. The list and export actions either
 * forward the request to a remote server when isPreprod is false, or build the result locally.
 * Locally they load forms, filter by type and date, page with ApplyPaging and load each form's
 * field rows from the form data service. Field names become upper-cased column headers, and values
 * under the identity headers in MaskedIdentityFields are decrypted and partly starred by
 * MaskIdentityValue before they leave the controller.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Response.Form;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using static Dashboard.Backend.DAL.Enums.Enums;
using Ionic.Zip;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Text;

namespace Dashboard.Backend.Controllers
{
    [Route("[controller]/")]
    [ApiController]
    public partial class FormController : ControllerBase
    {
        /// <summary>
        /// Form service used for form CRUD and for GetList, whose result the listing actions filter
        /// in memory.
        /// </summary>
        private readonly BLL.Interfaces.Services.IFormService _formService;
        /// <summary>
        /// Loads the field rows (name/value pairs) of one form, queried per form by FDT_FormID.
        /// </summary>
        private readonly IFormDataService _formDataService;
        /// <summary>
        /// Audit log writer used by the create, update and delete actions.
        /// </summary>
        private readonly ILogService _logService;
        private readonly IAuthManager _authManager;

        /// <summary>
        /// Read only to get the caller's remote IP for audit entries.
        /// </summary>
        private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Client for the remote server that List and Export forward to when isPreprod is false.
        /// </summary>
        private readonly IProdService _prodService;
        /// <summary>
        /// Supplies the base folder for DownloadAll and is passed to the decrypt helper used by
        /// masking.
        /// </summary>
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        private readonly ILogger<FormController> _logger;


        /// <summary>
        /// All collaborators come from dependency injection and are kept in readonly fields.
        /// </summary>
        public FormController(
            BLL.Interfaces.Services.IFormService formService,
            IFormDataService formDataService,
            ILogService logService,
            IAuthManager authManager,
            Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor,
            Microsoft.Extensions.Configuration.IConfiguration configuration,
            IProdService prodService,
            ILogger<FormController> logger
            )
        {
            _formService = formService;
            _formDataService = formDataService;
            _logService = logService;
            _authManager = authManager;
            _httpContextAccessor = httpContextAccessor;
            _configuration = configuration;
            _prodService = prodService;
            _logger = logger;
        }
        /// <summary>
        /// Deletes the form whose FRM_ID is in vm.Form; no other field of the view model is read.
        /// On failure the service message is both logged and returned to the client.
        /// </summary>
        [Authorize]
        [HttpPost("delete")]
        public async Task<BLL.DTO.Response.GenericResponse<bool>> Delete(FormViewModel vm)
        {
            BLL.DTO.Response.GenericResponse<bool> response = new BLL.DTO.Response.GenericResponse<bool>();
            try
            {
                // A failed token lookup returns early with success left unset and no audit entry
                // written.
                var currentUserRes = await _authManager.GetUserIdFromTokenAsync(Request);

                if (!currentUserRes.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                // Null when there is no current HttpContext or no remote address; the audit entry
                // then gets null.
                string? userIp = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();

                // Must run before Delete so the record's state can still be read and stored as the
                // old value in the audit entry.
                var oldValue = _formService.GetById(vm.Form.FRM_ID);
                var res = await _formService.Delete(vm.Form.FRM_ID);
                if (res.Success)
                {
                    // The success entry carries the pre-delete record as old value and null as new
                    // value, since nothing remains after a delete.
                    _logService.AddLog(currentUserRes.data.ToString(), "FRM_FORM", "DELETE", vm.Form.FRM_ID, true, LogType.FORM, userIp, oldValue.Data, null);
                    response.success = true;
                    response.data = true;
                }
                else
                {
                    // On failure the service message takes the place of the old value in the audit
                    // entry.
                    _logService.AddLog(currentUserRes.data.ToString(), "FRM_FORM", "DELETE", vm.Form.FRM_ID, false, LogType.FORM, userIp, new { res.Message }, null);
                    response.message = res.Message;
                }

            }
            catch (Exception ex)
            {
                // The exception goes to the logger with its stack, and the client only receives a
                // generic message with success left unset.
                _logger.LogError(ex, "Error in Form/Delete");
                response.message = "Bir hata oluştu";
            }

            return response;
        }
        /// <summary>
        /// Same flow as Delete but saves vm.Form; the audit entry pairs the stored record read
        /// before the update with the submitted form.
        /// </summary>
        [Authorize]
        [HttpPost("update")]
        public async Task<BLL.DTO.Response.GenericResponse<bool>> Update(FormViewModel vm)
        {
            BLL.DTO.Response.GenericResponse<bool> response = new BLL.DTO.Response.GenericResponse<bool>();
            try
            {
                var currentUserRes = await _authManager.GetUserIdFromTokenAsync(Request);

                if (!currentUserRes.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                string? userIp = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();

                // Read before Update so the audit entry holds the values being overwritten.
                var oldValue = _formService.GetById(vm.Form.FRM_ID);
                var res = await _formService.Update(vm.Form);
                if (res.Success)
                {
                    _logService.AddLog(currentUserRes.data.ToString(), "FRM_FORM", "EDIT", vm.Form.FRM_ID, true, LogType.FORM, userIp, oldValue.Data, vm.Form);
                    response.success = true;
                    response.data = true;
                }
                else
                {
                    _logService.AddLog(currentUserRes.data.ToString(), "FRM_FORM", "EDIT", vm.Form.FRM_ID, false, LogType.FORM, userIp, new { res.Message }, vm.Form);
                    response.message = res.Message;
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/Update");
                response.message = "Bir hata oluştu";
            }

            return response;
        }
        /// <summary>
        /// Adds vm.Form; no prior state exists, so the success entry logs null as old value and the
        /// submitted form as new value.
        /// </summary>
        [Authorize]
        [HttpPost("create")]
        public async Task<BLL.DTO.Response.GenericResponse<bool>> Create(FormViewModel vm)
        {
            BLL.DTO.Response.GenericResponse<bool> response = new BLL.DTO.Response.GenericResponse<bool>();
            try
            {
                var currentUserRes = await _authManager.GetUserIdFromTokenAsync(Request);

                if (!currentUserRes.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                string? userIp = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();

                var res = await _formService.Add(vm.Form);
                if (res.Success)
                {
                    // On success the logged id is taken from res.Data, the entity returned by Add;
                    // the failure entry below uses the submitted vm.Form.FRM_ID instead.
                    _logService.AddLog(currentUserRes.data.ToString(), "FRM_FORM", "ADD", res.Data.FRM_ID, true, LogType.FORM, userIp, null, vm.Form);
                    response.success = true;
                    response.data = true;
                }
                else
                {
                    _logService.AddLog(currentUserRes.data.ToString(), "FRM_FORM", "ADD", vm.Form.FRM_ID, false, LogType.FORM, userIp, new { res.Message }, vm.Form);
                    response.message = res.Message;
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/Create");
                response.message = "Bir hata oluştu";
            }

            return response;
        }
        /// <summary>
        /// Returns every form from the service unfiltered; a service failure is passed on as the
        /// response message.
        /// </summary>
        [Authorize(Policy = "Permissions:300")]
        [HttpGet("getall")]
        public BLL.DTO.Response.GenericResponse<List<Dashboard.Backend.DAL.Entity.Form>> GetList()
        {
            var response = new BLL.DTO.Response.GenericResponse<List<Dashboard.Backend.DAL.Entity.Form>>();

            try
            {

                var res = _formService.GetList();
                if (res.Success)
                {


                    response.success = true;
                    response.data = res.Data;
                }
                else
                {
                    response.message = res.Message;
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/GetList");
                response.message = "Bir hata oluştu";
            }

            return response;
        }
        /// <summary>
        /// Looks up one form by id and relays the service's success flag, data and message.
        /// </summary>
        [Authorize(Policy = "Permissions:300")]
        [HttpGet("getbyid")]
        public BLL.DTO.Response.GenericResponse<Dashboard.Backend.DAL.Entity.Form> GetById(int id)
        {
            var response = new BLL.DTO.Response.GenericResponse<Dashboard.Backend.DAL.Entity.Form>();

            try
            {


                var res = _formService.GetById(id);
                if (res.Success)
                {
                    response.success = true;
                    response.data = res.Data;
                }
                else
                {
                    response.message = res.Message;
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/GetById");
                response.message = "Bir hata oluştu";
            }

            return response;
        }
        /// <summary>
        /// Produces a table of forms of one type: rows are expanded from each form's field rows,
        /// columns are the upper-cased field names seen on the page. With isPreprod false the whole
        /// request is forwarded to the remote server and its answer returned; with isPreprod true
        /// it is built from local data, filtered by date, paged and optionally limited to rows that
        /// carry a file.
        /// </summary>
        [Authorize(Policy = "Permissions:300")]
        [HttpGet("list")]
        public BLL.DTO.Response.GenericResponse<FormResponseDto<FormDataDto>> List(int typeId, bool isPreprod = false, string startDate = "", string endDate = "", bool onlyContainsFile = false, int page = 0, int pageSize = 0)
        {
            var response = new BLL.DTO.Response.GenericResponse<FormResponseDto<FormDataDto>>();
            // Result container for the local branch; the remote branch replaces it with the
            // deserialized payload.
            var res1 = new BLL.DTO.Response.Form.FormResponseDto<FormDataDto>();
            try
            {
                if (!isPreprod)
                {
                    // The forwarded query sets isPreprod=true, which on this action selects the
                    // local branch, so a request reaching the same controller is answered there
                    // instead of being forwarded again. Dates are URL-escaped and a null date
                    // becomes an empty string.
                    string resJson1 = _prodService.HttpGetClient($"/form/list?typeId={typeId}&isPreprod=true&startDate={Uri.EscapeDataString(startDate ?? "")}&endDate={Uri.EscapeDataString(endDate ?? "")}&onlyContainsFile={onlyContainsFile}&page={page}&pageSize={pageSize}", "", "", "");
                    if (!string.IsNullOrEmpty(resJson1))
                    {
                        BLL.DTO.Response.GenericResponse<BLL.DTO.Response.Form.FormResponseDto<FormDataDto>>? genericResponse1 = null;
                        try
                        {
                            // Case-insensitive matching lets the remote JSON use different
                            // property casing than the DTO.
                            genericResponse1 = System.Text.Json.JsonSerializer.Deserialize<BLL.DTO.Response.GenericResponse<BLL.DTO.Response.Form.FormResponseDto<FormDataDto>>>(resJson1, new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                        }
                        catch (System.Text.Json.JsonException jex)
                        {
                            // Only the first 500 characters of the unreadable response are logged,
                            // keeping the entry bounded.
                            _logger.LogError(jex, "Form/List: diğer sunucunun yanıtı okunamadı. typeId={TypeId} Yanıt={Response}", typeId, resJson1.Length > 500 ? resJson1.Substring(0, 500) : resJson1);
                            response.message = "Prod serverden gelen yanıt okunamadı.";
                            return response;
                        }

                        // A null body, a false success flag or missing data all count as failure;
                        // the remote message is shown when it has text.
                        if (genericResponse1 == null || !genericResponse1.success || genericResponse1.data == null)
                        {
                            _logger.LogError("Form/List: diğer sunucu başarısız yanıt döndü. typeId={TypeId} Mesaj={Message}", typeId, genericResponse1?.message);
                            response.message = string.IsNullOrWhiteSpace(genericResponse1?.message) ? "Prod serverden veri alınamadı." : "Prod server: " + genericResponse1.message;
                            return response;
                        }

                        res1 = genericResponse1.data;
                        // Datas is set to an empty list when missing, so clients can iterate the
                        // rows without a null check.
                        if (res1.Datas == null)
                        {
                            res1.Datas = new List<FormDataDto>();
                        }

                        response.success = true;
                        response.data = res1;
                        return response;
                    }
                    // An empty or null body from the remote server is reported as a failure.
                    response.message = "Prod serverden veri alınamadı.";
                    return response;
                }

                res1.Datas = new List<FormDataDto>();

                // All forms are loaded and then filtered by type and date in memory.
                var res = _formService.GetList();
                List<Dashboard.Backend.DAL.Entity.Form> list = res.Data;

                DateTime todayDate = DateTime.Now;


                DateTime yesterday = DateTime.Now.AddDays(-1);

                // An empty or unparsable date is replaced by a fixed far-apart bound rendered with
                // ToString, so after these two lines both strings are non-empty and the window
                // below comes from them; a single given date leaves the other side effectively
                // open.
                if (!DateTime.TryParse(startDate, out DateTime parsedStart)) { startDate = new DateTime(2023, 1, 1, 23, 59, 59).ToString(); };
                if (!DateTime.TryParse(endDate, out DateTime parsedEnd)) { endDate = new DateTime(2053, 12, 31, 23, 59, 59).ToString(); };

                if (!string.IsNullOrEmpty(startDate) && !string.IsNullOrEmpty(endDate))
                {
                    // Parsing uses the current culture, the same culture the fallback bounds were
                    // formatted in, so they parse back.
                    try { todayDate = DateTime.Parse(endDate); } catch { }
                    try { yesterday = DateTime.Parse(startDate); } catch { }
                }

                // The end bound is stretched to 23:59:59 of its day so forms from anywhere on that
                // day are included; the start bound keeps its time, so a date-only start means
                // midnight.
                todayDate = new DateTime(todayDate.Year, todayDate.Month, todayDate.Day, 23, 59, 59);


                // Newest first; TotalCount is taken before paging so it reflects all matches, not
                // just the page.
                List<Dashboard.Backend.DAL.Entity.Form> list1 = list.Where(t => t.FRM_Type == typeId && t.FRM_Date >= yesterday && t.FRM_Date <= todayDate).OrderByDescending(t => t.FRM_Date).ToList();
                res1.TotalCount = list1.Count;
                // ApplyPaging may raise page to 1, and the adjusted value is echoed back in
                // res1.Page.
                list1 = ApplyPaging(list1, ref page, pageSize);
                res1.Page = page;

                // Headers are the distinct upper-cased field names in first-seen order across the
                // forms of this page; loading FormDatas here also fills each form for the row loop
                // below.
                List<string> headers = new List<string>();

                foreach (Dashboard.Backend.DAL.Entity.Form item in list1)
                {
                    // One data-service query per form on the page; the loop expects Data to be a
                    // list, while ObjectToCsvData substitutes an empty one.
                    var response1 = _formDataService.GetList(x => x.FDT_FormID == item.FRM_ID);
                    item.FormDatas = response1.Data;

                    foreach (FormData data in item.FormDatas)
                    {
                        if (!headers.Contains(data.FDT_Name.ToUpper()))
                        {
                            headers.Add(data.FDT_Name.ToUpper());
                        }
                    }
                }

                // Fields is filled only when some form has data, and lists ID, each header, then
                // the registration-date label, matching the order of the row cells.
                if (headers.Any())
                {
                    res1.Fields.Add("ID");
                    res1.Fields.AddRange(headers);
                    res1.Fields.Add("KAYIT TARİHİ");
                }

                res1.Status = true;
                res1.Message = "";
                foreach (Dashboard.Backend.DAL.Entity.Form item in list1)
                {
                    // Repeated field names turn one form into as many rows as its most repeated
                    // name. Example: two PHONE entries and one NAME entry give maxCount 2; row 0
                    // has the first phone and the name, row 1 the second phone and an empty name.
                    // A form without data still yields one row.
                    int maxCount = item.FormDatas.Any()
                        ? item.FormDatas.GroupBy(x => x.FDT_Name.ToUpper()).Max(g => g.Count())
                        : 1;

                    for (int i = 0; i < maxCount; i++)
                    {
                        FormDataDto dto = new FormDataDto();
                        dto.Data.Add(new FormDataItem { name = "ID", value = item.FRM_ID.ToString() });

                        bool fileExist = false;

                        foreach (string data in headers)
                        {
                            // Values for this header in stored order; row i takes the i-th one.
                            List<string> tvalue = item.FormDatas.Where(t => t.FDT_Name.ToUpper() == data).Select(x => x.FDT_Value).ToList();

                            // The header is tested against several spellings of the file column
                            // name; a non-empty value at index i marks the row as having a file
                            // and is collected in ContainsFileDatas.
                            if (string.Equals(data, "file", StringComparison.OrdinalIgnoreCase) || string.Equals(data, "fıle", StringComparison.OrdinalIgnoreCase) || string.Equals(data, "FILE", StringComparison.OrdinalIgnoreCase) || string.Equals(data, "FİLE", StringComparison.OrdinalIgnoreCase) || string.Equals(data.ToLower(), "file", StringComparison.OrdinalIgnoreCase))
                            {
                                if (i < tvalue.Count && !string.IsNullOrEmpty(tvalue[i]))
                                {
                                    fileExist = true;
                                    // Counts file values, not forms: a form whose rows hold two
                                    // files adds 2.
                                    res1.ContainsFileCount++;
                                    res1.ContainsFileDatas.Add(tvalue[i]);
                                }
                            }
                            // Recomputed on every header pass, so the final value is TotalCount
                            // minus all file values counted; TotalCount covers every filtered form
                            // while file values are counted only on the current page.
                            res1.NotContainsFileCount = res1.TotalCount - res1.ContainsFileCount;

                            // When ShouldSkipFile is true the FILE cell is left out of this row
                            // entirely rather than written empty.
                            if (!ShouldSkipFile(data, tvalue, onlyContainsFile))
                            {
                                // Rows past the number of values for this header get an empty
                                // cell.
                                string rawValue = i < tvalue.Count ? tvalue[i] : string.Empty;

                                // Identity values are decrypted and starred before output, so only
                                // the masked form reaches the client.
                                if (MaskedIdentityFields.Contains(data))
                                {
                                    rawValue = MaskIdentityValue(rawValue);
                                }

                                dto.Data.Add(new FormDataItem
                                {
                                    name = data,
                                    value = rawValue
                                });
                            }
                        }

                        // With onlyContainsFile set, a row is kept only if it had a non-empty file
                        // value at its own index; otherwise every row is kept. The date cell is
                        // added only to kept rows.
                        if (fileExist || !onlyContainsFile)
                        {
                            dto.Data.Add(new FormDataItem
                            {
                                name = "KAYIT TARİHİ",
                                value = item.FRM_Date.ToShortDateString()
                            });

                            res1.Datas.Add(dto);
                        }

                    }

                }


                res1.Status = true;
                response.success = true;
                response.data = res1;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/List");
                response.message = "Bir hata oluştu";
            }

            return response;
        }
        /// <summary>
        /// Builds the same table as List's local branch, but over all forms of the type: no remote
        /// forwarding, no date window, no paging and no file-only filter, so every expanded row is
        /// returned and the counts refer to the whole type.
        /// </summary>
        [Authorize(Policy = "Permissions:300")]
        [HttpGet("GetTotalCounts")]
        public BLL.DTO.Response.GenericResponse<FormResponseDto<FormDataDto>> GetTotalCounts(int typeId)
        {
            var response = new BLL.DTO.Response.GenericResponse<FormResponseDto<FormDataDto>>();
            var res1 = new BLL.DTO.Response.Form.FormResponseDto<FormDataDto>();
            res1.Datas = new List<FormDataDto>();
            try
            {
                var res = _formService.GetList();
                List<Dashboard.Backend.DAL.Entity.Form> list = res.Data.Where(t => t.FRM_Type == typeId).OrderByDescending(t => t.FRM_Date).ToList();
                List<string> headers = new List<string>();


                foreach (Dashboard.Backend.DAL.Entity.Form item in list)
                {
                    var response1 = _formDataService.GetList(x => x.FDT_FormID == item.FRM_ID);
                    item.FormDatas = response1.Data;

                    foreach (FormData data in item.FormDatas)
                    {
                        if (!headers.Contains(data.FDT_Name.ToUpper()))
                        {
                            headers.Add(data.FDT_Name.ToUpper());
                        }
                    }
                }

                if (headers.Any())
                {
                    res1.Fields.Add("ID");
                    res1.Fields.AddRange(headers);
                    res1.Fields.Add("KAYIT TARİHİ");

                }



                // Set before the row loop because NotContainsFileCount is derived from it inside
                // the loop.
                res1.TotalCount = list.Count;
                res1.Status = true;
                res1.Message = "";


                foreach (Dashboard.Backend.DAL.Entity.Form item in list)
                {


                    int maxCount = item.FormDatas.Any()
                        ? item.FormDatas.GroupBy(x => x.FDT_Name.ToUpper()).Max(g => g.Count())
                        : 1;

                    for (int i = 0; i < maxCount; i++)
                    {
                        FormDataDto dto = new FormDataDto();
                        dto.Data.Add(new FormDataItem { name = "ID", value = item.FRM_ID.ToString() });



                        foreach (string data in headers)
                        {
                            List<string> tvalue = item.FormDatas.Where(t => t.FDT_Name.ToUpper() == data).Select(x => x.FDT_Value).ToList();

                            if (string.Equals(data, "file", StringComparison.OrdinalIgnoreCase) || string.Equals(data, "fıle", StringComparison.OrdinalIgnoreCase) || string.Equals(data, "FILE", StringComparison.OrdinalIgnoreCase) || string.Equals(data, "FİLE", StringComparison.OrdinalIgnoreCase) || string.Equals(data.ToLower(), "file", StringComparison.OrdinalIgnoreCase))
                            {
                                if (i < tvalue.Count && !string.IsNullOrEmpty(tvalue[i]))
                                {
                                    res1.ContainsFileCount++;
                                    res1.ContainsFileDatas.Add(tvalue[i]);
                                }
                            }
                            res1.NotContainsFileCount = res1.TotalCount - res1.ContainsFileCount;
                            // Unlike List, the FILE cell is always written here, even when its
                            // value is empty.
                            string rawValue = i < tvalue.Count ? tvalue[i] : string.Empty;

                            if (MaskedIdentityFields.Contains(data))
                            {
                                rawValue = MaskIdentityValue(rawValue);
                            }

                            dto.Data.Add(new FormDataItem
                            {
                                name = data,
                                value = rawValue
                            });
                        }




                        dto.Data.Add(new FormDataItem
                        {
                            name = "KAYIT TARİHİ",
                            value = item.FRM_Date.ToShortDateString()
                        });

                        res1.Datas.Add(dto);
                    }

                }


                response.success = true;
                res1.Status = true;

                response.data = res1;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/GetTotalCounts");
                response.message = "Bir hata oluştu";
            }

            return response;
        }
        /// <summary>
        /// Returns form data of one type as a semicolon-separated CSV file. With isPreprod false
        /// the bytes come from the remote server's export; otherwise the CSV is built locally by
        /// ObjectToCsvData.
        /// </summary>
        [Authorize(Policy = "Permissions:300")]
        [HttpGet("export")]
        public ActionResult Export(int typeid, string startDate = "", string endDate = "", bool isPreprod = false, int page = 0, int pageSize = 0)
        {

            if (!isPreprod)
            {
                try
                {
                    // Same forwarding rule as List: isPreprod=true in the query makes the
                    // receiving action build the file itself.
                    var csvBytes = _prodService.HttpGetClientBytes($"/form/export?typeId={typeid}&startDate={Uri.EscapeDataString(startDate ?? "")}&endDate={Uri.EscapeDataString(endDate ?? "")}&isPreprod=true&page={page}&pageSize={pageSize}", "", "", "");
                    if (csvBytes != null && csvBytes.Length > 0)
                    {
                        // nosniff tells browsers to keep the declared text/csv type instead of
                        // guessing one from the content.
                        Response.Headers["X-Content-Type-Options"] = "nosniff";
                        return File(csvBytes, "text/csv", $"Form.csv");
                    }
                    _logger.LogWarning("Form/Export: diğer sunucudan veri boş döndü. typeid={TypeId} startDate={StartDate} endDate={EndDate}", typeid, startDate, endDate);
                    // An empty or null byte array is treated as failure and logged with the filter
                    // values.
                    return BadRequest("Prod serverden veri alınamadı.");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error in Form/Export (uzak sunucu). typeid={TypeId} startDate={StartDate} endDate={EndDate}", typeid, startDate, endDate);
                    return BadRequest("Prod serverden veri alınamadı.");
                }
            }
            else
            {
                try
                {
                    var res = _formService.GetList();
                    // Sorted by FRM_ID here; the date filter below re-sorts by FRM_Date when any
                    // date was given.
                    List<Dashboard.Backend.DAL.Entity.Form> list = res.Data.Where(t => t.FRM_Type == typeid).OrderByDescending(t => t.FRM_ID).ToList();

                    DateTime todayDate = DateTime.Now;

                    DateTime yesterday = DateTime.Now.AddDays(-1);

                    // Tek tarih verildiyse diğer uç, List'teki gibi açık bırakılır.
                    if (!string.IsNullOrEmpty(startDate) || !string.IsNullOrEmpty(endDate))
                    {
                        // The fallbacks apply only when at least one date was given; with both
                        // empty no date filter runs and every form of the type is exported.
                        if (!DateTime.TryParse(startDate, out DateTime parsedStart)) { startDate = new DateTime(2023, 1, 1, 23, 59, 59).ToString(); };
                        if (!DateTime.TryParse(endDate, out DateTime parsedEnd)) { endDate = new DateTime(2053, 12, 31, 23, 59, 59).ToString(); };
                    }

                    if (!string.IsNullOrEmpty(startDate) && !string.IsNullOrEmpty(endDate))
                    {
                        try { todayDate = DateTime.Parse(endDate); } catch { }
                        try { yesterday = DateTime.Parse(startDate); } catch { }
                    }

                    // End bound extended to the last second of its day, as in List; it matters
                    // only when the filter below runs.
                    todayDate = new DateTime(todayDate.Year, todayDate.Month, todayDate.Day, 23, 59, 59);

                    if (!string.IsNullOrEmpty(startDate) || !string.IsNullOrEmpty(endDate))
                    {
                        list = list.Where(t => t.FRM_Type == typeid && t.FRM_Date >= yesterday && t.FRM_Date <= todayDate).OrderByDescending(t => t.FRM_Date).ToList();
                    }

                    // Paging runs after filtering; a pageSize of 0 exports everything.
                    list = ApplyPaging(list, ref page, pageSize);

                    // Loads each form's field rows and renders them, masking identity columns on
                    // the way.
                    string formStr = ObjectToCsvData(list);
                    string fileName = "Form.csv";
                    var contentDisposition = new System.Net.Mime.ContentDisposition
                    {
                        FileName = fileName,
                        Inline = false
                    };
                    // Sets an attachment disposition with the file name, since File is called
                    // below without a download name.
                    Response.Headers.Add("Content-Disposition", contentDisposition.ToString());
                    Response.Headers["X-Content-Type-Options"] = "nosniff";
                    // Encoding.Default is the process default encoding, UTF-8 on .NET Core and
                    // later, and GetBytes writes no byte-order mark.
                    return File(Encoding.Default.GetBytes(formStr.ToString()), "text/csv");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error in Form/Export. typeid={TypeId} startDate={StartDate} endDate={EndDate}", typeid, startDate, endDate);
                    return BadRequest("Bir hata oluştu");
                }

            }
        }


        /// <summary>
        /// Packs the requested files from the configured contact-form folder into one zip. Names
        /// that fail the base-path check or point to no existing file are skipped, so the zip may
        /// hold fewer files than asked, or none.
        /// </summary>
        [Authorize(Policy = "Permissions:800")]
        [HttpPost("downloadAll")]
        public async Task<IActionResult> DownloadAll([FromBody] DownloadFileRequest request)
        {
            try
            {
                // Not disposed here: the FileStreamResult returned below owns the stream and
                // disposes it after writing the response.
                var stream = new MemoryStream();
                // The name carries a timestamp to the second with an abbreviated month name, which
                // follows the current culture.
                var zipFile = string.Format("ALL_{0}.zip", DateTime.Now.ToString("yyyy-MMM-dd-HHmmss"));

                using (ZipFile zip = new())
                {
                    // AsNecessary writes an entry name in the alternate encoding only when the
                    // default encoding can't represent it.
                    zip.AlternateEncodingUsage = ZipOption.AsNecessary;
                    string _basePath = _configuration.GetSection("BaseConfig:ContactFormFilesPath").Value;
                    string validPath;
                    // A null Files list is treated as empty, which yields an empty zip.
                    foreach (string file in request.Files ?? new List<string>())
                    {
                        // Path traversal guard: user-supplied file name may contain
                        // "../" etc. SafePathHelper.TryCombine rejects anything that
                        // escapes the configured ContactFormFilesPath root.
                        if (SafePathHelper.TryCombine(_basePath, file, out validPath) && System.IO.File.Exists(validPath))
                        {
                            // The entry goes into the folder of the file's path relative to the
                            // base: sub/a.pdf is stored as a.pdf inside folder sub, and a file
                            // directly in the base lands at the zip root.
                            zip.AddFile(validPath, Path.GetDirectoryName(Path.GetRelativePath(_basePath, validPath)));
                        }
                    }
                    // Saved inside the using block, before the ZipFile is disposed.
                    zip.Save(stream);
                }
                // Rewinds so the response is read from the first byte rather than from the end
                // position Save left.
                stream.Position = 0;
                return File(stream, "application/zip", zipFile);

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/DownloadAll");
                return BadRequest("Bir hata oluştu");
            }
        }

        /// <summary>
        /// Header names whose values are masked; the set is case-insensitive, though headers are
        /// already upper-cased before the lookup.
        /// </summary>
        private static readonly HashSet<string> MaskedIdentityFields = new(StringComparer.OrdinalIgnoreCase)
        {
            "TCKN",
            "YKN",
            "VKN"
        };

        /// <summary>
        /// Request body for DownloadAll: file names relative to the contact-form folder.
        /// </summary>
        public class DownloadFileRequest
        {
            public List<string> Files { get; set; }
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        public record FormTypeDto(int Value, string Description);

        /// <summary>
        /// Lists every FormType enum member as its numeric value and the text from GetDescription,
        /// in the order Enum.GetValues returns, which is sorted by underlying value.
        /// </summary>
        [HttpGet("form-types")]
        public BLL.DTO.Response.GenericResponse<List<FormTypeDto>> GetFormTypes()
        {
            var response = new BLL.DTO.Response.GenericResponse<List<FormTypeDto>>();

            try
            {
                response.data = Enum.GetValues<FormType>()
                    .Select(f => new FormTypeDto((int)f, f.GetDescription()))
                    .ToList();
                response.success = true;
                return response;
            }
            catch (Exception ex)
            {
                // The exception message itself serves as the log message template.
                _logger.LogError(ex, ex.Message);
                response.message = "Bir hata oluştu";
                response.success = false;

                return response;
            }
        }

        /// <summary>
        /// Returns one 1-based page. A pageSize of 0 or less disables paging and leaves page
        /// untouched; a page below 1 is raised to 1 and written back through ref. Example: 25
        /// items, pageSize 10, page 3 skips 20 and returns 5; page 4 returns an empty list.
        /// </summary>
        private static List<T> ApplyPaging<T>(List<T> source, ref int page, int pageSize)
        {
            if (pageSize <= 0) return source;
            if (page < 1) page = 1;
            return source.Skip((page - 1) * pageSize).Take(pageSize).ToList();
        }

        /// <summary>
        /// Decrypts a stored identity value and keeps only its first two and last characters.
        /// Example: an 11-character value ABCDEFGHIJK becomes AB********K, abcd becomes ab*d, and 3
        /// characters or fewer become all stars. Empty input, empty decrypted text and decryption
        /// failures all give an empty string, so a failure hides the value instead of returning
        /// ciphertext.
        /// </summary>
        [NonAction]
        private string MaskIdentityValue(string encryptedValue)
        {
            if (string.IsNullOrWhiteSpace(encryptedValue)) return string.Empty;

            string decrypted;
            try
            {
                decrypted = BLL.Helpers.GenericHelper.Decrypt(encryptedValue, _configuration);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Kimlik alanı çözülemedi, maskeleme atlandı.");
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(decrypted)) return string.Empty;

            // Trimmed before measuring, so surrounding spaces don't count toward the length or
            // show up in the output.
            decrypted = decrypted.Trim();
            if (decrypted.Length <= 3) return new string('*', decrypted.Length);

            return decrypted[..2] + new string('*', decrypted.Length - 3) + decrypted[^1..];
        }

        /// <summary>
        /// Builds the local CSV: one header line of ID, upper-cased field names and DATE, then one
        /// line per form, each cell followed by a semicolon and each line ending in \n. When a
        /// field name repeats, only its first value is written, unlike List, which expands repeats
        /// into extra rows.
        /// </summary>
        private string ObjectToCsvData(List<Dashboard.Backend.DAL.Entity.Form> list)
        {




            StringBuilder sb = new StringBuilder();
            List<string> headers = new List<string>();

            foreach (Dashboard.Backend.DAL.Entity.Form item in list)
            {
                var response1 = _formDataService.GetList(x => x.FDT_FormID == item.FRM_ID);
                // A null service result becomes an empty list, so such a form gives a line with
                // only its ID, empty cells and the date.
                item.FormDatas = response1.Data ?? new List<FormData>();

                foreach (FormData data in item.FormDatas)
                {
                    // Nameless fields add no header and never match a cell below.
                    if (!string.IsNullOrEmpty(data.FDT_Name) && !headers.Contains(data.FDT_Name.ToUpper()))
                    {
                        headers.Add(data.FDT_Name.ToUpper());
                    }
                }
            }

            // Without any header there is no header line; each form still gets an ID;DATE; line.
            if (headers.Any())
            {
                sb.Append("ID;");
                foreach (string data in headers)
                {
                    sb.Append(BLL.Helpers.CsvHelper.Cell(data) + ";");
                }
                sb.Append("DATE;");
                sb.Append("\n");
            }

            foreach (Dashboard.Backend.DAL.Entity.Form item in list)
            {
                // ID and date are written raw; only header names and field values pass through
                // CsvHelper.Cell.
                sb.Append(item.FRM_ID.ToString() + ";");
                foreach (string data in headers)
                {
                    string? value = item.FormDatas
                        .FirstOrDefault(t => !string.IsNullOrEmpty(t.FDT_Name) && t.FDT_Name.ToUpper() == data)
                        ?.FDT_Value;

                    if (MaskedIdentityFields.Contains(data))
                    {
                        // A missing field arrives as null here and MaskIdentityValue turns it into
                        // an empty string.
                        value = MaskIdentityValue(value);
                    }

                    sb.Append(BLL.Helpers.CsvHelper.Cell(value) + ";");
                }

                // ToShortDateString follows the current culture, the same as in List.
                sb.Append(item.FRM_Date.ToShortDateString() + ";");
                sb.Append("\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// True only when file-only mode is on, the header is FILE in any casing, and this form's
        /// first value for it is an empty string. With no values at all FirstOrDefault gives null,
        /// the comparison is false and the cell is kept; only the first value is checked, whatever
        /// row index is being built.
        /// </summary>
        private bool ShouldSkipFile(string item, List<string> values, bool onlyContainsFile)
        {
            return onlyContainsFile &&
                   string.Equals(item, "file", StringComparison.OrdinalIgnoreCase) &&
                   values.FirstOrDefault()?.Length == 0;
        }

    }
}
