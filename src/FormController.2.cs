using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Form;
using Dashboard.Backend.BLL.DTO.Response.Site;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using static Dashboard.Backend.DAL.Enums.Enums;
using Ionic.Zip;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Mime;
using System.Text;
using System.Text.Json;

namespace Dashboard.Backend.Controllers
{
    [Route("[controller]/")]
    [ApiController]
    public class FormController : ControllerBase
    {
        #region Prop
        private readonly IFormService _formService;
        private readonly IFormDataService _formDataService;
        private readonly ILogService _logService;
        private readonly IAuthManager _authManager;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IProdService _prodService;
        private readonly IConfiguration _configuration;
        private readonly ILogger<FormController> _logger;
        private static readonly HashSet<string> MaskedIdentityFields = new(StringComparer.OrdinalIgnoreCase)
        {
            "TCKN",
            "YKN"
        };
        #region Concstructor Injectible
        public FormController(IFormService formService, IFormDataService formDataService, ILogService logService, IAuthManager authManager, IHttpContextAccessor httpContextAccessor, IConfiguration configuration, IProdService prodService, ILogger<FormController> logger)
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
        #endregion
        #endregion
        #region Methods
        [Authorize]
        [HttpPost("delete")]
        public async Task<GenericResponse<bool>> Delete(FormViewModel vm)
        {
            GenericResponse<bool> response = new GenericResponse<bool>();
            try
            {
                var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }
                string? userIp = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();

                // Eski değeri al
                var oldValue = _formService.GetById(vm.Form.FRM_ID);

                var d = await _formService.Delete(vm.Form.FRM_ID);
                if (d.Success)
                {
                    _logService.AddLog(
                        currentUser.data.ToString(),
                        "FRM_FORM",
                        "DELETE",
                        vm.Form.FRM_ID,
                        true,
                        LogType.Form,
                        userIp,
                        oldValue.Data, // Eski değer
                        null       // Yeni değer
                    );
                    response.success = true;
                    response.data = true;
                }
                else
                {
                    _logService.AddLog(
                        currentUser.data.ToString(),
                        "FRM_FORM",
                        "DELETE",
                        vm.Form.FRM_ID,
                        false,
                        LogType.Form,
                        userIp,
                        new { Error = d.Message },
                        null
                    );
                    response.message = d.Message;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/Delete");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        [Authorize]
        [HttpPost("update")]
        public async Task<GenericResponse<bool>> Update(FormViewModel vm)
        {
            GenericResponse<bool> response = new GenericResponse<bool>();
            try
            {
                var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }
                string? userIp = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();

                // Eski değeri al
                var oldValue = _formService.GetById(vm.Form.FRM_ID);

                var d = await _formService.Update(vm.Form);
                if (d.Success)
                {
                    _logService.AddLog(
                        currentUser.data.ToString(),
                        "FRM_FORM",
                        "EDIT",
                        vm.Form.FRM_ID,
                        true,
                        LogType.Form,
                        userIp,
                        oldValue.Data, // Eski değer
                        vm.Form        // Yeni değer
                    );
                    response.success = true;
                    response.data = true;
                }
                else
                {
                    _logService.AddLog(
                        currentUser.data.ToString(),
                        "FRM_FORM",
                        "EDIT",
                        vm.Form.FRM_ID,
                        false,
                        LogType.Form,
                        userIp,
                        new { Error = d.Message },
                        vm.Form
                    );
                    response.message = d.Message;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/Update");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        [Authorize]
        [HttpPost("create")]
        public async Task<GenericResponse<bool>> Create(FormViewModel vm)
        {
            GenericResponse<bool> response = new GenericResponse<bool>();
            try
            {
                var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }
                string? userIp = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();

                var d = await _formService.Add(vm.Form);
                if (d.Success)
                {
                    _logService.AddLog(
                        currentUser.data.ToString(),
                        "FRM_FORM",
                        "ADD",
                        d.Data.FRM_ID,
                        true,
                        LogType.Form,
                        userIp,
                        null,      // Eski değer
                        vm.Form    // Yeni değer
                    );
                    response.success = true;
                    response.data = true;
                }
                else
                {
                    _logService.AddLog(
                        currentUser.data.ToString(),
                        "FRM_FORM",
                        "ADD",
                        vm.Form.FRM_ID,
                        false,
                        LogType.Form,
                        userIp,
                        new { Error = d.Message },
                        vm.Form
                    );
                    response.message = d.Message;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/Create");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        [Authorize(Policy = "Permissions:300")]
        [HttpGet("getall")]
        public GenericResponse<List<Form>> GetList()
        {
            GenericResponse<List<Form>> response = new GenericResponse<List<Form>>();
            try
            {
                var d = _formService.GetList();
                if (d.Success)
                {
                    response.success = true;
                    response.data = d.Data;
                   
                }
                else
                {
                    response.message = d.Message;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/GetList");
                response.message = "Bir hata oluştu";
            }
            return response;
        }
        
        [Authorize(Policy = "Permissions:300")]
        [HttpGet("data")]
        public GenericResponse<FormResponseDto<FormData>> Data(SearchOptions so)
        {
            GenericResponse<FormResponseDto<FormData>> response = new GenericResponse<FormResponseDto<FormData>>();
            try
            {
                var builder = new ConfigurationBuilder().AddJsonFile("appsettings.json");
                IConfiguration ic = builder.Build();
                var url = ic.GetSection("AppSettings")["AppSettings"];
                SearchObjectDto objSearch = new SearchObjectDto();
                if (so.SearchValue != null && so.SearchValue.Length>2)
                {
                    objSearch = System.Text.Json.JsonSerializer.Deserialize<SearchObjectDto>(so.SearchValue);
                }
                var fro = new FormResponseDto<FormData>();
            
                using (var wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    string data = wc.DownloadString($"{url}" + "/api/form/list?typeid=" + so.TypeId.ToString() + "&search="+objSearch);
                    if (!string.IsNullOrEmpty(data))
                    {
                        fro =System.Text.Json.JsonSerializer.Deserialize<FormResponseDto<FormData>>(data);
                    }


                    fro.Message += $"{url}" + "/api/form/list?typeid=" + so.TypeId.ToString() + "&search="+objSearch;
                    response.success = true;
                    response.data = fro;
                }



            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/Data");
                response.message = "Bir hata oluştu";
            }
            return response;
        }
        
        [Authorize(Policy = "Permissions:300")]
        [HttpGet("getbyid")]
        public GenericResponse<Form> GetById(int id)
        {
            GenericResponse<Form> response = new GenericResponse<Form>();
            try
            {
                var d = _formService.GetById(id);
                if (d.Success)
                {
                    response.success = true;
                    response.data = d.Data;
                }
                else
                {
                    response.message = d.Message;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/GetById");
                response.message = "Bir hata oluştu";
            }
            return response;
        }
        
        [Authorize(Policy = "Permissions:300")]
        [HttpGet("list")]
        public GenericResponse<FormResponseDto<FormDataDto>> List(int typeId, bool isPreprod = false,
            string startDate = "", string endDate = "", bool onlyContainsFile = false)
        {
            GenericResponse<FormResponseDto<FormDataDto>> response =
                new GenericResponse<FormResponseDto<FormDataDto>>();
            FormResponseDto<FormDataDto> returnStatus = new FormResponseDto<FormDataDto>();

            try
            {
                if (!isPreprod)
                {
                    string result =
                        _prodService.HttpGetClient(
                            $"/form/list?typeId={typeId}&isPreprod=true&startDate={startDate}&endDate={endDate}");

                    if (!string.IsNullOrEmpty(result))
                    {
                        returnStatus = JsonSerializer.Deserialize<FormResponseDto<FormDataDto>>(result);
                        response.success = true;
                        response.data = returnStatus;
                    }
                    else
                    {
                        response.message = "Prod serverden veri alınamadı.";
                    }

                    return response; // RETURN BURADA
                }

                returnStatus.Datas = new List<FormDataDto>();
                var forms = _formService.GetList().Data;

                DateTime todayDateMax = DateTime.Now;
                DateTime yesterday = DateTime.Now.AddDays(-1);

                DateTime startTemp;
                if (!DateTime.TryParse(startDate, out startTemp))
                {
                    startDate = new DateTime(2023, 1, 1, 23, 59, 59).ToString();
                }

                DateTime endTemp;
                if (!DateTime.TryParse(endDate, out endTemp))
                {
                    endDate = new DateTime(2053, 12, 31, 23, 59, 59).ToString();
                }

                if (!string.IsNullOrEmpty(startDate) && !string.IsNullOrEmpty(endDate))
                {
                    try
                    {
                        todayDateMax = DateTime.Parse(endDate);
                    }
                    catch
                    {
                    }

                    try
                    {
                        yesterday = DateTime.Parse(startDate);
                    }
                    catch
                    {
                    }
                }

                DateTime todayDate = new DateTime(todayDateMax.Year, todayDateMax.Month, todayDateMax.Day, 23, 59, 59);

                List<Form> lst = forms.Where(t => t.FRM_Type == typeId && t.FRM_Date >= yesterday && t.FRM_Date <= todayDate)
                    .OrderByDescending(t => t.FRM_Date).ToList();
                List<string> fields = new List<string>();
                foreach (var item in lst)
                {
                    item.FormDatas = _formDataService.GetList(x => x.FDT_FormID == item.FRM_ID).Data;
                    foreach (var x in item.FormDatas)
                    {
                        if (!fields.Contains(x.FDT_Name.ToUpper()))
                            fields.Add(x.FDT_Name.ToUpper());
                    }
                }

                if (fields.Any())
                {
                    returnStatus.Fields.Add("ID");
                    returnStatus.Fields.AddRange(fields);
                    returnStatus.Fields.Add("KAYIT TARİHİ");
                }

                returnStatus.TotalCount = lst.Count;
                returnStatus.Status = true;
                returnStatus.Message = "";
                foreach (var item in lst)
                {
                    for (int rowCount = item.FormDatas.Any()
                             ? item.FormDatas
                                 .GroupBy(x => x.FDT_Name.ToUpper())
                                 .Max(g => g.Count())
                             : 1, i = 0;
                         i < rowCount;
                         i++)

                    {
                        FormDataDto fd = new FormDataDto();
                        fd.Data.Add(new FormDataItem() { name = "ID", value = item.FRM_ID.ToString() });

                        bool containsFile = false;
                        foreach (var data in fields)
                        {
                            var values = item.FormDatas.Where(t => t.FDT_Name.ToUpper() == data).Select(x => x.FDT_Value).ToList();
                            if (string.Equals(data, "file", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(data, "fıle", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(data, "FILE", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(data, "FİLE", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(data.ToLower(), "file", StringComparison.OrdinalIgnoreCase))
                            {
                                var existingValue = values.Count > i ? values[i] : string.Empty;
                                if (!string.IsNullOrEmpty(existingValue))
                                {
                                    containsFile = true;
                                    returnStatus.ContainsFileCount++;
                                    returnStatus.ContainsFileDatas.Add(existingValue);
                                }
                            }

                            returnStatus.NotContainsFileCount = returnStatus.TotalCount - returnStatus.ContainsFileCount;

                            if (ShouldSkipFile(data, values, onlyContainsFile))
                            {
                                continue;
                            }

                            var value = values.Count > i ? values[i] : string.Empty;
                            if (MaskedIdentityFields.Contains(data))
                            {
                                value = MaskIdentityValue(value);
                            }

                            fd.Data.Add(new FormDataItem() { name = data, value = value });
                        }

                        if (containsFile || !onlyContainsFile)
                        {
                            fd.Data.Add(new FormDataItem()
                                { name = "KAYIT TARİHİ", value = item.FRM_Date.ToShortDateString() });
                            returnStatus.Datas.Add(fd);
                        }
                    }
                }

                returnStatus.Status = true;
                response.success = true;
                response.data = returnStatus;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/List");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        [Authorize(Policy = "Permissions:300")]
        [HttpGet("GetTotalCounts")]
        public GenericResponse<FormResponseDto<FormDataDto>> GetTotalCounts(int typeId)
        {
            GenericResponse<FormResponseDto<FormDataDto>> response =
                new GenericResponse<FormResponseDto<FormDataDto>>();
            FormResponseDto<FormDataDto> dto = new FormResponseDto<FormDataDto>();
            dto.Datas = new List<FormDataDto>();
            try
            {
                var forms = _formService.GetList().Data;
                var lst = forms.Where(t => t.FRM_Type == typeId)
                    .OrderByDescending(t => t.FRM_Date).ToList();


                List<string> fields = new List<string>();
                foreach (var item in lst)
                {
                    item.FormDatas = _formDataService.GetList(x => x.FDT_FormID == item.FRM_ID).Data;
                    foreach (var x in item.FormDatas)
                    {
                        if (!fields.Contains(x.FDT_Name.ToUpper()))
                            fields.Add(x.FDT_Name.ToUpper());
                    }
                }

                if (fields.Any())
                {
                    dto.Fields.Add("ID");
                    dto.Fields.AddRange(fields);
                    dto.Fields.Add("KAYIT TARİHİ");
                }

                dto.TotalCount = lst.Count;
                dto.Status = true;
                dto.Message = "";
                foreach (var item in lst)
                {
                    for (int rowCount = item.FormDatas.Any()
                             ? item.FormDatas
                                 .GroupBy(x => x.FDT_Name.ToUpper())
                                 .Max(g => g.Count())
                             : 1, i = 0;
                         i < rowCount;
                         i++)

                    {
                        FormDataDto fd = new FormDataDto();
                        fd.Data.Add(new FormDataItem() { name = "ID", value = item.FRM_ID.ToString() });

                        foreach (var data in fields)
                        {
                            var values = item.FormDatas.Where(t => t.FDT_Name.ToUpper() == data).Select(x => x.FDT_Value).ToList();
                            if (string.Equals(data, "file", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(data, "fıle", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(data, "FILE", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(data, "FİLE", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(data.ToLower(), "file", StringComparison.OrdinalIgnoreCase))
                            {
                                if (values.Count > i && !string.IsNullOrEmpty(values[i]))
                                {
                                    dto.ContainsFileCount++;
                                    dto.ContainsFileDatas.Add(values[i]);
                                }
                            }

                            dto.NotContainsFileCount = dto.TotalCount - dto.ContainsFileCount;

                            var value = values.Count > i ? values[i] : string.Empty;
                            if (MaskedIdentityFields.Contains(data))
                            {
                                value = MaskIdentityValue(value);
                            }

                            fd.Data.Add(new FormDataItem() { name = data, value = value });
                        }

                        fd.Data.Add(new FormDataItem()
                            { name = "KAYIT TARİHİ", value = item.FRM_Date.ToShortDateString() });
                        dto.Datas.Add(fd);
                    }
                }

                dto.Status = true;
                response.success = true;
                response.data = dto;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/GetTotalCounts");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        [Authorize(Policy = "Permissions:300")]
        [HttpGet("export")]
        public ActionResult Export(int typeid, string startDate = "", string endDate = "", bool isPreprod = false)
        {
            if (!isPreprod)
            {
                try
                {
                    byte[] result =
                        _prodService.HttpGetClientBytes(
                            $"/form/export?typeId={typeid}&startDate={startDate}&endDate={endDate}&isPreprod=true");
                    if (result != null && result.Length > 0)
                    {
                        return File(result, "text/csv", "Form.csv");
                    }

                    _logger.LogWarning("Form/Export: diğer sunucudan veri boş döndü. typeid={TypeId} startDate={StartDate} endDate={EndDate}", typeid, startDate, endDate);
                    return BadRequest("Prod serverden veri alınamadı.");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error in Form/Export (uzak sunucu). typeid={TypeId} startDate={StartDate} endDate={EndDate}", typeid, startDate, endDate);
                    return BadRequest("Prod serverden veri alınamadı.");
                }
            }

            try
            {
                var forms = _formService.GetList().Data;
                var lst = forms.Where(t => t.FRM_Type == typeid)
                    .OrderByDescending(t => t.FRM_ID).ToList();

                DateTime todayDateMax = DateTime.Now;
                DateTime yesterday = DateTime.Now.AddDays(-1);
                if (!string.IsNullOrEmpty(startDate) && !string.IsNullOrEmpty(endDate))
                {
                    try
                    {
                        todayDateMax = DateTime.Parse(endDate);
                    }
                    catch
                    {
                    }

                    try
                    {
                        yesterday = DateTime.Parse(startDate);
                    }
                    catch
                    {
                    }
                }

                DateTime todayDate = new DateTime(todayDateMax.Year, todayDateMax.Month, todayDateMax.Day, 23, 59, 59);

                if (!string.IsNullOrEmpty(startDate) || !string.IsNullOrEmpty(endDate))
                {
                    lst = lst.Where(t => t.FRM_Type == typeid && t.FRM_Date >= yesterday && t.FRM_Date <= todayDate)
                        .OrderByDescending(t => t.FRM_Date).ToList();
                }

                String csv = ObjectToCsvData(lst);
                var tableName = $"Form.csv";
                var cd = new ContentDisposition
                {
                    FileName = tableName,
                    Inline = false
                };

                Response.Headers.Add("Content-Disposition", cd.ToString());
                return File(Encoding.Default.GetBytes(csv.ToString()), "text/csv");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/Export. typeid={TypeId} startDate={StartDate} endDate={EndDate}", typeid, startDate, endDate);
                return BadRequest("Bir hata oluştu");
            }
        }

        public class DownloadFileRequest
        {
            public List<string> Files { get; set; }
        }

        [Authorize(Policy = "Permissions:800")]
        [HttpPost("downloadAll")]
        public async Task<IActionResult> DownloadAll([FromBody] DownloadFileRequest request)
        {
            try
            {
                var outputStream = new MemoryStream();
                string zipFileName = String.Format("ALL_{0}.zip", DateTime.Now.ToString("yyyy-MMM-dd-HHmmss"));
                using (ZipFile zip = new ZipFile())
                {
                    zip.AlternateEncodingUsage = Ionic.Zip.ZipOption.AsNecessary;
                    var basePath = _configuration.GetSection("BaseConfig:ContactFormFilesPath").Value;
                    foreach (var file in request.Files)
                    {
                        var filePath = basePath + file;
                        if (IsInsideFolder(filePath, basePath) && System.IO.File.Exists(filePath))
                        {
                            zip.AddFile(filePath, zipFileName);
                        }
                    }

                    zip.Save(outputStream);
                }

                outputStream.Position = 0;



                return File(outputStream, "application/zip", zipFileName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/DownloadAll");
                return BadRequest("Bir hata oluştu");
            }
        }

        [NonAction]
        private string MaskIdentityValue(string encryptedValue)
        {
            if (string.IsNullOrWhiteSpace(encryptedValue))
            {
                return string.Empty;
            }

            string decryptedValue;
            try
            {
                decryptedValue = GenericHelper.Decrypt(encryptedValue, _configuration);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Kimlik alanı çözülemedi, maskeleme atlandı.");
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(decryptedValue))
            {
                return string.Empty;
            }

            decryptedValue = decryptedValue.Trim();
            if (decryptedValue.Length <= 3)
            {
                return new string('*', decryptedValue.Length);
            }

            return decryptedValue.Substring(0, 2)
                + new string('*', decryptedValue.Length - 3)
                + decryptedValue.Substring(decryptedValue.Length - 1);
        }

        private string ObjectToCsvData(List<Form> list)
        {
            StringBuilder csv = new StringBuilder();
            List<string> headers = new List<string>();
            foreach (var item in list)
            {
                item.FormDatas = _formDataService.GetList(x => x.FDT_FormID == item.FRM_ID).Data ?? new List<FormData>();
                foreach (var x in item.FormDatas)
                {
                    if (!string.IsNullOrEmpty(x.FDT_Name) && !headers.Contains(x.FDT_Name.ToUpper()))
                        headers.Add(x.FDT_Name.ToUpper());
                }
            }

            //headerdan sonra yapılacaklar
            if (headers.Any())
            {
                csv.Append("ID;");
// headerdan aktar
                foreach (var x in headers)
                {
                    csv.Append(String.Format("{0};", x));
                }

                csv.Append("DATE;");
                csv.Append("\n");
            }

// bodyden aktar
            foreach (var item in list)
            {
                // id headerı
                csv.Append(item.FRM_ID.ToString() + ";");

                foreach (var data in headers)
                {
                    var value = item.FormDatas?.FirstOrDefault(t => !string.IsNullOrEmpty(t.FDT_Name) && t.FDT_Name.ToUpper() == data)?.FDT_Value;
                    if (MaskedIdentityFields.Contains(data))
                    {
                        value = MaskIdentityValue(value);
                    }

                    csv.Append(value + ";");
                }

                csv.Append(item.FRM_Date.ToShortDateString() + ";");
                csv.Append("\n");
            }

            return csv.ToString();
        }
        private static bool IsInsideFolder(string path, string? folder)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!Path.EndsInDirectorySeparator(root))
            {
                root += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(path).StartsWith(root,
                OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        private bool ShouldSkipFile(string? fieldName, List<string> values, bool onlyContainsFile)
        {
            return onlyContainsFile &&
                string.Equals(fieldName, "file", StringComparison.OrdinalIgnoreCase) &&
                values.FirstOrDefault()?.Length == 0;
        }
        #endregion
    }
}
