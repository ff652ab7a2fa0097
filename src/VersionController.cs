/*
 * Exposes authenticated HTTP endpoints that list the stored versions of an entity, read one
 * version's details, roll a version back to preprod or prod, and update a version's label. Every
 * action first resolves the caller's user id from the request through the auth manager. When that
 * fails, it returns an "Unauthorized" message in the response body rather than an HTTP status.
 * Reads and label updates go through the version service, rollbacks go through the rollback
 * manager, and each rollback attempt is written to the log service. For page versions, the detail
 * action deserializes the stored JSON snapshot, and the private helpers turn it into display
 * fields with recursive container and component counts.
 */
using Dashboard.Backend.BLL.DTO.Request.Version;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Version;
using Dashboard.Backend.BLL.DTO.Version;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using Entities.Dtos.PPcom;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Dashboard.Backend.Controllers
{
    /// <summary>
    /// The "[controller]/" template puts every action under "Version/", so the list action answers
    /// at "Version/list".
    /// </summary>
    [Route("[controller]/")]
    [ApiController]
    [Authorize]
    public class VersionController : ControllerBase
    {
        /// <summary>
        /// All dependencies are injected once through the constructor and never reassigned, so the
        /// controller keeps no per-request state in fields.
        /// </summary>
        private readonly IVersionService _versionService;
        private readonly IRollbackManager _rollbackManager;
        private readonly ILogService _logService;
        private readonly IAuthManager _authManager;
        private readonly IAuthorizationService _authorizationService;
        private readonly ILogger<VersionController> _logger;

        /// <summary>
        /// This policy name is evaluated at runtime inside Rollback, and only when the mode is
        /// prod. It applies on top of the Permissions:554 policy on that action.
        /// </summary>
        private const string ProdRollbackPermission = "Permissions:555";

        public VersionController(
            IVersionService versionService,
            IRollbackManager rollbackManager,
            ILogService logService,
            IAuthManager authManager,
            IAuthorizationService authorizationService,
            ILogger<VersionController> logger)
        {
            _versionService = versionService;
            _rollbackManager = rollbackManager;
            _logService = logService;
            _authManager = authManager;
            _authorizationService = authorizationService;
            _logger = logger;
        }

        /// <summary>
        /// Belirli bir entity'e ait versiyon listesini döndürür
        /// </summary>
        [Authorize(Policy = "Permissions:553")]
        [HttpGet("list")]
        public async Task<GenericResponse<List<VersionSummaryDto>>> List(int entityType, int entityId)
        {
            GenericResponse<List<VersionSummaryDto>> response = new();

            // Failure is reported in the body with success=false, not through the HTTP status, so
            // clients must check the flag. The same check opens every action.
            GenericResponse<int> currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
            if (currentUser == null || !currentUser.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            // A null Data list from the service is replaced by an empty list, so the projection
            // below never throws and data is never null, even when success is false.
            ServiceResult<List<VRSVersion>> versionResult = _versionService.GetVersionList(entityType, entityId);

            response.success = versionResult.Success;
            response.message = versionResult.Message;
            // The summary projection copies the identifying and audit columns but leaves out
            // VRS_Note and VRS_Object, which only Detail returns.
            response.data = (versionResult.Data ?? new List<VRSVersion>()).Select(x => new VersionSummaryDto
            {
                VrsId = x.VRS_ID,
                EntityType = x.VRS_EntityType,
                EntityId = x.VRS_EntityID,
                Version = x.VRS_Version,
                Source = x.VRS_Source,
                Label = x.VRS_Label,
                UserId = x.VRS_UserID,
                CreateDate = x.VRS_CreateDate
            }).ToList();

            return response;
        }

        /// <summary>
        /// Versiyon detayını döndürür.
        /// EntityType=1 (Page) ise PageSnapshotModel'den alanları çıkarıp Fields listesine koyar.
        /// </summary>
        [Authorize(Policy = "Permissions:553")]
        [HttpGet("detail")]
        public async Task<GenericResponse<VersionDetailDto>> Detail(int id)
        {
            GenericResponse<VersionDetailDto> response = new();

            GenericResponse<int> currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
            if (currentUser == null || !currentUser.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            // Unlike List, a failed lookup or a missing record ends the action here, returning the
            // service's message and no data.
            ServiceResult<VRSVersion> versionResult = _versionService.GetVersionById(id);

            if (!versionResult.Success || versionResult.Data == null)
            {
                response.success = false;
                response.message = versionResult.Message;
                return response;
            }

            VRSVersion version = versionResult.Data;

            // RawObject carries the stored snapshot string unchanged, so the client still sees the
            // whole snapshot when field extraction below fails or the entity is not a page.
            VersionDetailDto dto = new()
            {
                VrsId = version.VRS_ID,
                EntityType = version.VRS_EntityType,
                EntityId = version.VRS_EntityID,
                Version = version.VRS_Version,
                Source = version.VRS_Source,
                Label = version.VRS_Label,
                Note = version.VRS_Note,
                UserId = version.VRS_UserID,
                CreateDate = version.VRS_CreateDate,
                RawObject = version.VRS_Object
            };

            // EntityType=1 (Page) ise snapshot'tan alanları çıkar
            if (version.VRS_EntityType == (int)VersionObjectType.Page)
            {
                // Malformed snapshot JSON throws inside this block. The error is logged and
                // swallowed, so the detail still succeeds, just without the extracted fields.
                try
                {
                    PageSnapshotModel page = JsonConvert.DeserializeObject<PageSnapshotModel>(version.VRS_Object);
                    dto.Fields = BuildPageFields(page);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Versiyon detay alanları oluşturulurken hata oluştu. VrsId: {VrsId}", id);
                }
            }

            // Every version that reaches this point returns success, including non-page types,
            // which get no extracted fields.
            response.success = true;
            response.data = dto;
            return response;
        }

        /// <summary>
        /// Versiyon rollback işlemi gerçekleştirir
        /// mode=preprod: direkt rollback, mode=prod: ayrı yetki gerektirir
        /// </summary>
        [Authorize(Policy = "Permissions:554")]
        [HttpPost("rollback")]
        public async Task<GenericResponse<object>> Rollback([FromBody] VersionRollbackDto request)
        {
            GenericResponse<object> response = new();

            GenericResponse<int> currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
            if (currentUser == null || !currentUser.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            // The version is loaded before the mode is checked, so an unknown VrsId reports the
            // lookup message even when the mode is also invalid. The loaded record also supplies
            // the entity id written to the audit log.
            ServiceResult<VRSVersion> versionResult = _versionService.GetVersionById(request.VrsId);
            if (!versionResult.Success || versionResult.Data == null)
            {
                response.success = false;
                response.message = versionResult.Message;
                return response;
            }

            // The match ignores case, so "PROD" or "Prod" both select prod. A null mode or any
            // other value falls through to the invalid-mode branch below.
            bool isProd = string.Equals(request.Mode, "prod", StringComparison.OrdinalIgnoreCase);

            if (isProd)
            {
                // This evaluates the named policy against the current principal at runtime, so a
                // prod rollback needs a permission beyond the one on the action attribute.
                AuthorizationResult authResult = await _authorizationService.AuthorizeAsync(User, ProdRollbackPermission);
                if (!authResult.Succeeded)
                {
                    response.success = false;
                    response.message = "Prod rollback için yetkiniz yok.";
                    return response;
                }
            }
            else if (!string.Equals(request.Mode, "preprod", StringComparison.OrdinalIgnoreCase))
            {
                response.success = false;
                response.message = "Geçersiz mode. \"preprod\" veya \"prod\" olmalı.";
                return response;
            }

            // The IP and record type are computed before the try block so that the catch block can
            // log the same values.
            string ipAddress = GenericHelper.GetIPAddress(Request);
            string recordType = isProd ? "ROLLBACK-PROD" : "ROLLBACK-PREPROD";

            try
            {
                if (isProd)
                {
                    // Prod rollback returns a bool result, which is copied into the object-typed
                    // data field.
                    ServiceResult<bool> prodResult = await _rollbackManager.RollbackToProdAsync(request.VrsId, currentUser.data);

                    response.success = prodResult.Success;
                    response.message = prodResult.Message;
                    response.data = prodResult.Data;

                    // The audit entry is written after the response is filled. It uses the whole
                    // result object as its payload and the version's entity id so the entry can be
                    // matched to the entity.
                    _logService.AddLog(
                        currentUser.data.ToString(),
                        "VRS_VERSION",
                        recordType,
                        request.VrsId,
                        prodResult.Success,
                        Enums.LogType.VRSVersionRollback,
                        ipAddress,
                        null,
                        prodResult,
                        versionResult.Data.VRS_EntityID);
                }
                else
                {
                    // Preprod rollback returns a version record, which is placed into data as it
                    // is.
                    ServiceResult<VRSVersion> preprodResult = await _rollbackManager.RollbackToPreprodAsync(request.VrsId, currentUser.data);

                    response.success = preprodResult.Success;
                    response.message = preprodResult.Message;
                    response.data = preprodResult.Data;

                    _logService.AddLog(
                        currentUser.data.ToString(),
                        "VRS_VERSION",
                        recordType,
                        request.VrsId,
                        preprodResult.Success,
                        Enums.LogType.VRSVersionRollback,
                        ipAddress,
                        null,
                        preprodResult,
                        versionResult.Data.VRS_EntityID);
                }
            }
            catch (Exception ex)
            {
                // Any exception from a rollback call or from the audit write inside the try block
                // lands here. It is logged to the application logger and to the audit log, with
                // only the exception message as payload, and the client gets a generic failure
                // message.
                _logger.LogError(ex, "Error in Version/Rollback");

                _logService.AddLog(
                    currentUser.data.ToString(),
                    "VRS_VERSION",
                    recordType,
                    request.VrsId,
                    false,
                    Enums.LogType.VRSVersionRollback,
                    ipAddress,
                    null,
                    new { ex.Message },
                    versionResult.Data.VRS_EntityID);

                response.success = false;
                response.message = "Rollback sırasında bir hata oluştu.";
            }

            return response;
        }

        /// <summary>
        /// Versiyon etiketini günceller
        /// </summary>
        [Authorize(Policy = "Permissions:502")]
        [HttpPost("label")]
        public async Task<GenericResponse<bool>> Label([FromBody] VersionLabelDto request)
        {
            GenericResponse<bool> response = new();

            GenericResponse<int> currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
            if (currentUser == null || !currentUser.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            // The controller does not load the version first. Whatever UpdateLabelAsync reports,
            // including success, message and data, is returned unchanged.
            ServiceResult<bool> result = await _versionService.UpdateLabelAsync(request.VrsId, request.Label);

            response.success = result.Success;
            response.message = result.Message;
            response.data = result.Data;

            return response;
        }

        // -------------------------------------------------------------------------
        // Private Helpers
        // -------------------------------------------------------------------------

        private static List<VersionDetailField> BuildPageFields(PageSnapshotModel snapshot)
        {
            // A null snapshot, for example from the JSON text "null", yields an empty list rather
            // than an error.
            List<VersionDetailField> fields = new();

            if (snapshot == null) return fields;

            // Null-conditional access keeps a missing Page section from throwing. The field is
            // still added with a null value, so a non-null snapshot always produces exactly four
            // entries.
            fields.Add(new VersionDetailField { Name = "Sayfa Başlığı", Value = snapshot.Page?.title });
            fields.Add(new VersionDetailField { Name = "Slug", Value = snapshot.Page?.slug });

            // Each count walks the same container tree separately; the helpers below show how
            // nesting adds up.
            int containerCount = CountContainers(snapshot.Containers);
            int pcomCount = CountPcoms(snapshot.Containers);

            fields.Add(new VersionDetailField { Name = "Container Sayısı", Value = containerCount.ToString() });
            fields.Add(new VersionDetailField { Name = "Bileşen Sayısı", Value = pcomCount.ToString() });

            return fields;
        }

        /// <summary>
        /// Counts containers at every depth by adding one per container plus the count of its
        /// subcontainers, and a null list at any level contributes 0. Example: two top-level
        /// containers, where the first has one subcontainer, give 1 + 1 + 1 = 3.
        /// </summary>
        private static int CountContainers(IEnumerable<PageSnapshotContainer> containers)
        {
            if (containers == null) return 0;
            int count = 0;
            foreach (PageSnapshotContainer c in containers)
            {
                count++;
                count += CountContainers(c.SubContainers);
            }
            return count;
        }

        /// <summary>
        /// Walks the container tree the same way as CountContainers but adds components instead.
        /// For each container, it counts the components in its Pcoms list, including nested ones,
        /// plus those in all of its subcontainers.
        /// </summary>
        private static int CountPcoms(IEnumerable<PageSnapshotContainer> containers)
        {
            if (containers == null) return 0;
            int count = 0;
            foreach (PageSnapshotContainer c in containers)
            {
                count += CountPcomsRecursive(c.Pcoms);
                count += CountPcoms(c.SubContainers);
            }
            return count;
        }

        /// <summary>
        /// Counts components and their subPcomModels at every depth, and a null list contributes 0.
        /// Example: one component with two subcomponents, one of which has a subcomponent of its
        /// own, gives 1 + 1 + 1 + 1 = 4.
        /// </summary>
        private static int CountPcomsRecursive(IEnumerable<PcomModel> pcoms)
        {
            if (pcoms == null) return 0;
            int count = 0;
            foreach (PcomModel p in pcoms)
            {
                count++;
                count += CountPcomsRecursive(p.subPcomModels);
            }
            return count;
        }
    }
}
