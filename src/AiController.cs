using AutoMapper;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ApiKeyPermission = Dashboard.Backend.DAL.Enums.Enums.ApiKeyPermission;
using static Dashboard.Backend.Controllers.PublishController;

namespace Dashboard.Backend.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller because of [Authorize]; the finer check per
    /// action is the ApiKeyPermission test at the top of each method. Routes are relative to ai/,
    /// so WhoAmI answers GET ai/whoami.
    /// </summary>
    [Route("ai/")]
    [ApiController]
    [Authorize]
    public class AiController : ControllerBase
    {
        /// <summary>
        /// The page, component, publish and user services are injected per request and used
        /// directly by the synchronous actions. The background jobs do not reuse them; they resolve
        /// fresh instances from a new scope.
        /// </summary>
        private readonly IPageService _pageService;
        private readonly IPageComponentService _pageComponentService;
        private readonly IPublishService _publishService;
        private readonly IUserService _userService;
        private readonly IAuthManager _authManager;
        private readonly IComponentService _componentService;
        private readonly IHttpClientFactory _clientFactory;
        /// <summary>
        /// Read by the NextServer helpers (server address, API key, upload credentials); it is
        /// captured by value into the approve-all background task.
        /// </summary>
        private readonly BaseConfig _baseConfig;
        private readonly Microsoft.Extensions.Logging.ILogger<AiController> _logger;
        /// <summary>
        /// Shared between the request that starts a background job, the task that finishes it, and
        /// later job-status requests. A job can only be found again if the later request is served
        /// by the same store instance.
        /// </summary>
        private readonly AiJobStore _jobStore;

        public AiController(
            IPageService pageService,
            IPageComponentService pageComponentService,
            IPublishService publishService,
            IUserService userService,
            IAuthManager authManager,
            IComponentService componentService,
            IHttpClientFactory clientFactory,
            IConfiguration configuration,
            Microsoft.Extensions.Logging.ILogger<AiController> logger,
            AiJobStore jobStore)
        {
            _pageService = pageService;
            _pageComponentService = pageComponentService;
            _publishService = publishService;
            _userService = userService;
            _authManager = authManager;
            _componentService = componentService;
            _clientFactory = clientFactory;
            // The section is bound once per controller instance. If the BaseConfig section is
            // absent, Get returns null, and the NextServer helpers cope with that through their
            // null-conditional reads of NextServer.
            _baseConfig = configuration.GetSection("BaseConfig").Get<BaseConfig>();
            _logger = logger;
            _jobStore = jobStore;
        }

        /// <summary>
        /// Collects every ApiKeyPermissions claim into a set of ints. A value that does not parse
        /// becomes -1, and duplicate claims collapse into one entry. An empty set lets the call
        /// through; otherwise the required enum value must be present. For example, claims "1" and
        /// "3" with a required value of 3 return true, and claims "1" and "x" give the set {1, -1}.
        /// </summary>
        private bool HasApiKeyPermission(ApiKeyPermission required)
        {
            var permissions = User.Claims
                .Where(c => c.Type == "ApiKeyPermissions")
                .Select(c => int.TryParse(c.Value, out var v) ? v : -1)
                .ToHashSet();

            if (permissions.Count == 0) return true; // JWT auth, no permission restriction
            return permissions.Contains((int)required);
        }

        /// <summary>
        /// Resolves the caller's user id from the request token, loads that user, and returns a
        /// small profile. isAdmin is true only for USR_Type 2, and canPublish mirrors
        /// USR_UsePublish.
        /// </summary>
        [HttpGet("whoami")]
        public async Task<GenericResponse<object>> WhoAmI()
        {
            var response = new GenericResponse<object>();
            // Same gate used by every action. When the permission is missing it returns at once
            // with only the message set, and no service is called.
            if (!HasApiKeyPermission(ApiKeyPermission.ContentRead)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentRead gerekli)."; return response; }
            try
            {
                var userIdResponse = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userIdResponse.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                // Both a null result and a result with null Data end in the same user-info failure
                // message.
                var userResult = _userService.GetById(userIdResponse.data);
                if (userResult?.Data == null)
                {
                    response.message = "Kullanıcı bilgileri alınamadı";
                    return response;
                }

                response.success = true;
                // The profile is an anonymous object, so the JSON field names come from these
                // property names. Renaming one changes the API contract.
                response.data = new
                {
                    id = userResult.Data.USR_ID,
                    email = userResult.Data.USR_Email,
                    role = userResult.Data.USR_Type,
                    isAdmin = userResult.Data.USR_Type == 2,
                    canPublish = userResult.Data.USR_UsePublish,
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/WhoAmI");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Looks up one page by its URL path and describes it. hasChildren is true only when
        /// GetSubPageList succeeds and returns at least one page, so a failed sub-page lookup is
        /// reported as no children rather than as an error. publishStatus is "live" only for
        /// PAG_PublishStatus 1; every other value shows as "draft".
        /// </summary>
        [HttpGet("page/resolve")]
        public GenericResponse<object> PageResolve([FromQuery] string path)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.ContentRead)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentRead gerekli)."; return response; }
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    response.message = "path parametresi gerekli";
                    return response;
                }

                // A null result from GetPageWithUrl produces a not-found message that echoes the
                // requested path.
                var page = _pageService.GetPageWithUrl(path);
                if (page == null)
                {
                    response.message = $"'{path}' yolunda sayfa bulunamadı";
                    return response;
                }

                var subPages = _pageService.GetSubPageList(page.PAG_ID);
                var hasChildren = subPages.Success && subPages.Data != null && subPages.Data.Any();

                var fullSlug = _pageService.GetFullSlug(page);

                response.success = true;
                response.data = new
                {
                    result = "found",
                    pageId = page.PAG_ID,
                    title = page.PAG_Title,
                    slug = page.PAG_Slug,
                    fullSlug = fullSlug,
                    parentId = page.PAG_ParentID,
                    hasChildren = hasChildren,
                    lang = page.PAG_Lang,
                    publishStatus = page.PAG_PublishStatus == 1 ? "live" : "draft",
                    typeId = page.PAG_TypeID,
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/PageResolve");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Finds non-deleted pages whose title or slug contains q. When lang is null every language
        /// matches; otherwise PAG_Lang must equal it exactly. The predicate is handed to
        /// GetPageListWithPredicate, so how Contains compares case depends on how that service
        /// evaluates it.
        /// </summary>
        [HttpGet("page/search")]
        public GenericResponse<object> PageSearch([FromQuery] string q, [FromQuery] string lang = null)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.ContentRead)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentRead gerekli)."; return response; }
            try
            {
                if (string.IsNullOrWhiteSpace(q))
                {
                    response.message = "q parametresi gerekli";
                    return response;
                }

                var pageList = _pageService.GetPageListWithPredicate(
                    p => p.PAG_Status != -1 &&
                         ((p.PAG_Title != null && p.PAG_Title.Contains(q)) ||
                          (p.PAG_Slug != null && p.PAG_Slug.Contains(q))) &&
                         (lang == null || p.PAG_Lang == lang));

                // Null Data is treated as no pages. GetFullSlug is called once per result page
                // inside the projection.
                var result = (pageList.Data ?? new List<Page>()).Select(p => new
                {
                    pageId = p.PAG_ID,
                    title = p.PAG_Title,
                    slug = p.PAG_Slug,
                    fullSlug = _pageService.GetFullSlug(p),
                    parentId = p.PAG_ParentID,
                    lang = p.PAG_Lang,
                    publishStatus = p.PAG_PublishStatus == 1 ? "live" : "draft",
                }).ToList();

                response.success = true;
                response.data = result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/PageSearch");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Finds component rows whose value, valueTag or name contains the query, optionally
        /// limited to a page subtree. It reports each matching field with a 30-character context
        /// window, and groups rows by component so the client can choose what to pass to
        /// content_replace. Matching goes through TextNormalizer.ContainsFlatten and Flatten, so
        /// the query and field text are compared in their flattened form rather than as raw
        /// strings.
        /// </summary>
        [HttpPost("content/search")]
        public async Task<GenericResponse<object>> ContentSearch([FromBody] ContentSearchInput req)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.ContentRead)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentRead gerekli)."; return response; }
            try
            {
                if (string.IsNullOrWhiteSpace(req.query))
                {
                    response.message = "Arama sorgusu boş olamaz";
                    return response;
                }

                // Only caseSensitive == true selects Ordinal. Both null and false fall back to
                // OrdinalIgnoreCase.
                var comparison = req.caseSensitive == true ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                var q = req.query;
                // The flattened query is used below with IndexOf on each flattened field, so the
                // reported offset is a position in flattened text.
                var qFlat = Backend.BLL.Helpers.TextNormalizer.Flatten(q);

                List<int> pageIds = null;
                // A scope is built only when a root id or path is given; recursive defaults to
                // true when it is null. When ResolveScopeAsync returns null, the root could not be
                // resolved and the search stops with a message.
                if (req.rootPageId.HasValue || !string.IsNullOrEmpty(req.rootPath))
                {
                    pageIds = await ResolveScopeAsync(req.rootPageId, req.rootPath, req.recursive ?? true);
                    if (pageIds == null)
                    {
                        response.message = "Kök sayfa bulunamadı";
                        return response;
                    }
                }

                List<PcomRow> pcoms;
                // Scoped branch: it loads every non-deleted row on the scoped pages without any
                // text filter, then keeps only the rows where ContainsFlatten matches one of the
                // three fields.
                if (pageIds != null)
                {
                    var pcomList = _pageComponentService.GetListWithType<PcomRow>(
                        p => p.PCOM_Status != -1 && pageIds.Contains(p.PCOM_PageID),
                        p => new PcomRow
                        {
                            PCOM_ID = p.PCOM_ID,
                            PCOM_PageID = p.PCOM_PageID,
                            PCOM_ComponentID = p.PCOM_ComponentID,
                            PCOM_Name = p.PCOM_Name,
                            PCOM_Value = p.PCOM_Value,
                            PCOM_ValueTag = p.PCOM_ValueTag,
                        });

                    pcoms = (pcomList?.Data ?? new List<PcomRow>())
                        .Where(p =>
                            (!string.IsNullOrEmpty(p.PCOM_Value) && Backend.BLL.Helpers.TextNormalizer.ContainsFlatten(p.PCOM_Value, q, comparison)) ||
                            (!string.IsNullOrEmpty(p.PCOM_ValueTag) && Backend.BLL.Helpers.TextNormalizer.ContainsFlatten(p.PCOM_ValueTag, q, comparison)) ||
                            (!string.IsNullOrEmpty(p.PCOM_Name) && Backend.BLL.Helpers.TextNormalizer.ContainsFlatten(p.PCOM_Name, q, comparison)))
                        .ToList();
                }
                else
                {
                    // Unscoped branch: the predicate first narrows rows with plain Contains on the
                    // raw fields, and the ContainsFlatten filter then runs on that narrowed set. A
                    // row reaches the flatten filter only if the predicate's plain Contains
                    // already matched it.
                    var pcomList = _pageComponentService.GetListWithType<PcomRow>(
                        p => p.PCOM_Status != -1 &&
                             ((p.PCOM_Value != null && p.PCOM_Value.Contains(q)) ||
                              (p.PCOM_ValueTag != null && p.PCOM_ValueTag.Contains(q)) ||
                              (p.PCOM_Name != null && p.PCOM_Name.Contains(q))),
                        p => new PcomRow
                        {
                            PCOM_ID = p.PCOM_ID,
                            PCOM_PageID = p.PCOM_PageID,
                            PCOM_ComponentID = p.PCOM_ComponentID,
                            PCOM_Name = p.PCOM_Name,
                            PCOM_Value = p.PCOM_Value,
                            PCOM_ValueTag = p.PCOM_ValueTag,
                        });

                    pcoms = (pcomList?.Data ?? new List<PcomRow>())
                        .Where(p =>
                            (!string.IsNullOrEmpty(p.PCOM_Value) && Backend.BLL.Helpers.TextNormalizer.ContainsFlatten(p.PCOM_Value, q, comparison)) ||
                            (!string.IsNullOrEmpty(p.PCOM_ValueTag) && Backend.BLL.Helpers.TextNormalizer.ContainsFlatten(p.PCOM_ValueTag, q, comparison)) ||
                            (!string.IsNullOrEmpty(p.PCOM_Name) && Backend.BLL.Helpers.TextNormalizer.ContainsFlatten(p.PCOM_Name, q, comparison)))
                        .ToList();
                }

                // Page titles and paths are looked up only when there are matches. All non-deleted
                // pages are loaded once into pageById, so BuildPagePath can walk parent chains
                // without further queries. A page id that is not in that dictionary gets no
                // pageDict entry.
                var pageIdList = pcoms.Select(p => p.PCOM_PageID).Distinct().ToList();
                var pageDict = new Dictionary<int, (string title, string path)>();
                if (pageIdList.Any())
                {
                    var pages = _pageService.GetPageListWithPredicate(p => p.PAG_Status != -1)?.Data ?? new List<Dashboard.Backend.DAL.Entity.Page>();
                    var pageById = pages.ToDictionary(p => p.PAG_ID);
                    foreach (var id in pageIdList)
                    {
                        if (pageById.TryGetValue(id, out var pg))
                            pageDict[id] = (pg.PAG_Title, BuildPagePath(id, pageById));
                    }
                }

                var matches = new List<object>();
                var components = new HashSet<int>();

                foreach (var pcom in pcoms)
                {
                    // When the page is unknown, TryGetValue leaves pageInfo as the default tuple,
                    // so pageTitle and pagePath are null in the match.
                    pageDict.TryGetValue(pcom.PCOM_PageID, out var pageInfo);

                    // The three fields are checked independently, so one row can produce up to
                    // three match entries, one per field that contains the query.
                    var fields = new[] {
                        (fieldName: "value", fieldValue: pcom.PCOM_Value),
                        (fieldName: "valueTag", fieldValue: pcom.PCOM_ValueTag),
                        (fieldName: "name", fieldValue: pcom.PCOM_Name)
                    };

                    foreach (var (fieldName, fieldValue) in fields)
                    {
                        if (string.IsNullOrEmpty(fieldValue)) continue;
                        var fieldFlat = Backend.BLL.Helpers.TextNormalizer.Flatten(fieldValue);
                        int idx = fieldFlat.IndexOf(qFlat, comparison);
                        if (idx < 0) continue;

                        // The context window is up to 30 characters on each side of the hit,
                        // clamped to the field. For example, idx 50, a query length of 5 and a
                        // field of 70 characters give start 20 and end min(70, 85) = 70, so the
                        // context is characters 20 to 69.
                        int start = Math.Max(0, idx - 30);
                        int end = Math.Min(fieldValue.Length, idx + qFlat.Length + 30);
                        string context = fieldValue.Substring(start, end - start);

                        // Despite its name, components stores page ids. Its count is the number of
                        // distinct pages with at least one reported match, which becomes
                        // totalPages.
                        components.Add(pcom.PCOM_PageID);
                        matches.Add(new
                        {
                            pageId = pcom.PCOM_PageID,
                            pageTitle = pageInfo.title,
                            pagePath = pageInfo.path,
                            componentId = pcom.PCOM_ComponentID,
                            componentName = pcom.PCOM_Name,
                            pcomId = pcom.PCOM_ID,
                            field = fieldName,
                            context = context,
                            offset = idx,
                            fullText = fieldValue,
                        });
                    }
                }

                var totalPages = components.Count;
                // Groups the filtered rows (not the individual field matches) by component id and
                // name, ordered by row count with the largest first. A row with three matching
                // fields still counts once here.
                var byComponent = pcoms
                    .GroupBy(p => new
                    {
                        p.PCOM_ComponentID,
                        p.PCOM_Name
                    })
                    .Select(g => new
                    {
                        componentId = g.Key.PCOM_ComponentID,
                        componentName = g.Key.PCOM_Name,
                        count = g.Count(),
                    })
                    .OrderByDescending(g => g.count)
                    .ToList();

                // When there is more than one group, the summary asks the client to choose a
                // componentId. The single-group branch can call First() because a match implies at
                // least one filtered row, so byComponent is never empty there.
                var needsSelection = byComponent.Count() > 1;

                object nextAction = null;
                if (matches.Count > 0)
                {
                    nextAction = new
                    {
                        tool = "content_replace",
                        byComponent = byComponent,
                        needsSelection = needsSelection,
                        summary = needsSelection
                            ? $"{matches.Count} eşleşme bulundu — {string.Join(", ", byComponent.Select(g => $"{g.componentName} ({g.count} eşleşme)"))} bileşenlerinde. Hangisindeki metni değiştirmek istiyorsunuz? (componentId ile belirtin)"
                            : $"{matches.Count} eşleşme bulundu ({totalPages} sayfa, {byComponent.First().componentName}). İçeriği değiştirmek ister misiniz?"
                    };
                }

                response.success = true;
                // totalCount is set both on the response envelope and inside data, and both equal
                // the number of field matches.
                response.totalCount = matches.Count;
                response.data = new
                {
                    totalCount = matches.Count,
                    totalPages = totalPages,
                    matches = matches,
                    nextAction = nextAction,
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/ContentSearch");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Request body for content/search. Both rootPageId and rootPath are optional; when both
        /// are given, ResolveScopeAsync uses rootPageId. query defaults to an empty string, which
        /// the action rejects as blank.
        /// </summary>
        public class ContentSearchInput
        {
            public int? rootPageId { get; set; }
            public string rootPath { get; set; }
            public string query { get; set; } = "";
            public bool? recursive { get; set; } = true;
            public bool? caseSensitive { get; set; } = false;
        }

        /// <summary>
        /// Returns the raw text of one component row plus a code-point dump of value and valueTag.
        /// A row with PCOM_Status -1 is reported as not found, just like a missing id.
        /// </summary>
        [HttpGet("content/pcom/{id}")]
        public GenericResponse<object> PcomGet(int id)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.ContentRead)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentRead gerekli)."; return response; }
            try
            {
                var pcomResult = _pageComponentService.GetById(id);
                var pcom = pcomResult?.Data;
                if (pcom == null || pcom.PCOM_Status == -1)
                {
                    response.message = $"pcomId {id} bulunamadı";
                    return response;
                }

                response.success = true;
                response.data = new
                {
                    pcomId = pcom.PCOM_ID,
                    pageId = pcom.PCOM_PageID,
                    componentId = pcom.PCOM_ComponentID,
                    name = pcom.PCOM_Name,
                    value = pcom.PCOM_Value,
                    valueTag = pcom.PCOM_ValueTag,
                    codepointDebug = new
                    {
                        value = YieldCodepointDebug(pcom.PCOM_Value),
                        valueTag = YieldCodepointDebug(pcom.PCOM_ValueTag),
                    }
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/PcomGet");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Changes component text in one of three modes: overwrite the whole value
        /// (replaceWholeValue), fill empty values (empty find), or find-and-replace inside value
        /// and valueTag. dryRun defaults to true, so nothing is written unless the client sends
        /// false. Applied changes are saved together with turning every affected page back to draft
        /// (PAG_PublishStatus 0) in one transaction.
        /// </summary>
        [HttpPost("content/replace")]
        public async Task<GenericResponse<object>> ContentReplace([FromBody] ContentReplaceInput req)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.ContentWrite)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentWrite gerekli)."; return response; }
            try
            {
                var findIsEmpty = string.IsNullOrEmpty(req.find);
                var wholeValue = req.replaceWholeValue;
                var hasPcomIds = req.pcomIds != null && req.pcomIds.Length > 0;

                // Whole-value overwrites and empty-find fills must name their rows explicitly. For
                // example, find "" with no pcomIds returns the pcomIds-required message, and
                // replaceWholeValue true without pcomIds returns the other message.
                if ((findIsEmpty || wholeValue) && !hasPcomIds)
                {
                    response.message = wholeValue
                        ? "replaceWholeValue=true iken pcomIds gereklidir"
                        : "find boş olduğunda pcomIds gereklidir";
                    return response;
                }

                // A null find becomes an empty string so later calls never receive null. The empty
                // case itself is routed to the fill-empty branch below.
                var q = req.find ?? "";
                var comparison = req.caseSensitive == true ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

                List<PageComponent> pcoms;

                // When pcomIds are given they define the whole target set. rootPageId, rootPath
                // and componentId are then ignored, and ids that are deleted or do not exist
                // simply drop out.
                if (hasPcomIds)
                {
                    var ids = new List<int>(req.pcomIds);
                    var pcomResult = _pageComponentService.GetList(p => p.PCOM_Status != -1 && ids.Contains(p.PCOM_ID));
                    pcoms = pcomResult?.Data ?? new List<PageComponent>();
                }
                else
                {
                    // Without pcomIds a scope is required. With neither rootPageId nor rootPath,
                    // ResolveScopeAsync returns null and the call ends with the root-not-found
                    // message.
                    var pageIds = await ResolveScopeAsync(req.rootPageId, req.rootPath, req.recursive ?? true);
                    if (pageIds == null)
                    {
                        response.message = "Kök sayfa bulunamadı";
                        return response;
                    }

                    // componentId narrows the rows only when it is given; when it is null, rows of
                    // every component on the scoped pages are included.
                    var pcomResult = _pageComponentService.GetList(p =>
                        p.PCOM_Status != -1 &&
                        pageIds.Contains(p.PCOM_PageID) &&
                        (req.componentId == null || p.PCOM_ComponentID == req.componentId));
                    pcoms = pcomResult?.Data ?? new List<PageComponent>();
                }

                // totalChanged counts changed fields, not rows. A row whose value and valueTag
                // both change adds 2, while affectedPages holds each page id once.
                var matchDetails = new List<object>();
                var totalChanged = 0;
                var affectedPages = new HashSet<int>();
                var modifiedComponents = new List<PageComponent>();

                foreach (var pcom in pcoms)
                {
                    var changed = false;

                    // Whole-value mode writes replaceWith into PCOM_Value of every selected row,
                    // even when the text is already equal, and counts each row as changed.
                    // PCOM_ValueTag is left untouched.
                    if (wholeValue)
                    {
                        matchDetails.Add(new
                        {
                            pcomId = pcom.PCOM_ID,
                            pageId = pcom.PCOM_PageID,
                            field = "value",
                            oldValue = pcom.PCOM_Value,
                            newValue = req.replaceWith,
                        });
                        if (!req.dryRun) pcom.PCOM_Value = req.replaceWith;
                        totalChanged++;
                        changed = true;
                    }
                    else if (findIsEmpty)
                    {
                        // Fill mode touches only rows whose value is null or empty, so rows that
                        // already have text are skipped and not listed.
                        if (string.IsNullOrEmpty(pcom.PCOM_Value))
                        {
                            matchDetails.Add(new
                            {
                                pcomId = pcom.PCOM_ID,
                                pageId = pcom.PCOM_PageID,
                                field = "value",
                                oldValue = (string)null,
                                newValue = req.replaceWith,
                            });
                            if (!req.dryRun) pcom.PCOM_Value = req.replaceWith;
                            totalChanged++;
                            changed = true;
                        }
                    }
                    else
                    {
                        // With wholeWord a match inside a longer word changes nothing, so it is not listed.
                        if (!string.IsNullOrEmpty(pcom.PCOM_Value) && Backend.BLL.Helpers.TextNormalizer.ContainsFlatten(pcom.PCOM_Value, q, comparison)
                            && Backend.BLL.Helpers.TextNormalizer.ReplaceAllFlatten(pcom.PCOM_Value, q, req.replaceWith, comparison, req.wholeWord) != pcom.PCOM_Value)
                        {
                            // The replacement is computed once more for the new value after the
                            // guard above has already computed it once to compare.
                            var newVal = Backend.BLL.Helpers.TextNormalizer.ReplaceAllFlatten(pcom.PCOM_Value, q, req.replaceWith, comparison, req.wholeWord);
                            matchDetails.Add(new
                            {
                                pcomId = pcom.PCOM_ID,
                                pageId = pcom.PCOM_PageID,
                                field = "value",
                                oldValue = pcom.PCOM_Value,
                                newValue = newVal,
                            });
                            if (!req.dryRun) pcom.PCOM_Value = newVal;
                            totalChanged++;
                            changed = true;
                        }
                        // valueTag is listed and counted whenever ContainsFlatten finds the query;
                        // unlike the value branch, there is no check that the replacement actually
                        // differs.
                        if (!string.IsNullOrEmpty(pcom.PCOM_ValueTag) && Backend.BLL.Helpers.TextNormalizer.ContainsFlatten(pcom.PCOM_ValueTag, q, comparison))
                        {
                            // valueTag is HTML — never use wholeWord on it
                            var newVal = Backend.BLL.Helpers.TextNormalizer.ReplaceAllFlatten(pcom.PCOM_ValueTag, q, req.replaceWith, comparison, false);
                            matchDetails.Add(new
                            {
                                pcomId = pcom.PCOM_ID,
                                pageId = pcom.PCOM_PageID,
                                field = "valueTag",
                                oldValue = pcom.PCOM_ValueTag,
                                newValue = newVal,
                            });
                            if (!req.dryRun) pcom.PCOM_ValueTag = newVal;
                            totalChanged++;
                            changed = true;
                        }
                    }

                    // Pages are added to affectedPages in dry runs too, so a preview reports which
                    // pages would change. Rows are queued for saving only when the run is not a
                    // dry run.
                    if (changed)
                    {
                        affectedPages.Add(pcom.PCOM_PageID);
                        if (!req.dryRun) modifiedComponents.Add(pcom);
                    }
                }

                // Component updates and the page status reset are done inside one
                // TransactionScope. If anything throws before Complete, the scope is disposed
                // without completing and the enlisted work is rolled back, so components are not
                // saved while their pages stay live.
                if (!req.dryRun && modifiedComponents.Count > 0)
                {
                    using (var scope = new System.Transactions.TransactionScope())
                    {
                        _pageComponentService.UpdateRange(modifiedComponents);

                        // Every affected page is set back to draft, whatever its current status,
                        // so it has to go through the package workflow again before it is live.
                        var pages = _pageService.GetPageListWithPredicate(
                            p => affectedPages.Contains(p.PAG_ID))?.Data ?? new List<Dashboard.Backend.DAL.Entity.Page>();
                        foreach (var pg in pages)
                            pg.PAG_PublishStatus = 0;
                        _pageService.UpdateRange(pages);

                        scope.Complete();
                    }
                }

                response.success = true;

                object nextAction = null;
                // After a dry run with at least one change, the next step offered is the same call
                // with dryRun false. After an applied run, the next step is package_submit for the
                // affected pages. After a dry run with no changes, there is no next step.
                if (req.dryRun)
                {
                    if (totalChanged > 0)
                    {
                        nextAction = new
                        {
                            tool = "content_replace",
                            args = new { dryRun = false },
                            summary = $"{totalChanged} alanda değişiklik uygulanacak ({affectedPages.Count} sayfa). Onaylıyor musun?"
                        };
                    }
                }
                else
                {
                    nextAction = affectedPages.Any()
                        ? (object)new
                        {
                            tool = "package_submit",
                            args = new { pageIds = affectedPages.ToArray() },
                            summary = $"{affectedPages.Count} sayfa draft'a düştü. Paketi onaya göndereyim mi?"
                        }
                        : null;
                }

                // newPublishStatus is "draft" only when changes were actually saved; a dry run or
                // a run with no affected pages reports null.
                response.data = new
                {
                    applied = !req.dryRun,
                    totalChanged = totalChanged,
                    affectedPageIds = affectedPages.ToArray(),
                    newPublishStatus = (!req.dryRun && affectedPages.Any()) ? "draft" : (string)null,
                    matchDetails = matchDetails,
                    nextAction = nextAction,
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/ContentReplace");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Creates a publish package for each requested page as the calling user. The user must
        /// exist and have USR_UsePublish set. Each page is handled separately, so one failure does
        /// not stop the others, and success is true when at least one page was submitted.
        /// </summary>
        [HttpPost("package/submit")]
        public async Task<GenericResponse<object>> PackageSubmit([FromBody] PageIdsInput req)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.PackageSubmit)) { response.message = "Bu işlem için API key yetkisi yetersiz (PackageSubmit gerekli)."; return response; }
            try
            {
                var userIdResponse = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userIdResponse.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var currentUser = _userService.GetById(userIdResponse.data);
                if (currentUser == null || !currentUser.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                var succeeded = new List<int>();
                var failed = new List<object>();
                var newStatuses = new Dictionary<int, string>();

                foreach (var pageId in req.pageIds)
                {
                    try
                    {
                        // type comes from the request (default 1) and the note is fixed.
                        // AddPackageAsync receives the token's user id as the submitter.
                        var input = new AddInput
                        {
                            type = req.type,
                            id = pageId,
                            note = "AI gönderim"
                        };
                        var result = await _publishService.AddPackageAsync(input, userIdResponse.data);
                        if (result.Success)
                        {
                            succeeded.Add(pageId);
                            newStatuses[pageId] = "pending";
                        }
                        else
                        {
                            failed.Add(new { pageId, error = result.Message ?? "Hata oluştu" });
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error submitting package for page {PageId}", pageId);
                        failed.Add(new { pageId, error = ex.Message });
                    }
                }

                // Partial results are returned in full: succeeded and failed lists side by side,
                // with newStatuses only for the pages that succeeded.
                response.success = succeeded.Any();
                response.data = new
                {
                    succeeded = succeeded,
                    failed = failed,
                    newStatuses = newStatuses,
                    nextAction = succeeded.Any() ? (object)new
                    {
                        tool = "package_approve",
                        description = "package/approve ile paketleri onaylayıp yayına alın",
                        summary = $"{succeeded.Count} sayfa onay kuyruğuna gönderildi. Şimdi onaylayıp canlıya almak ister misiniz? Bu işlem için onay yetkisi gereklidir."
                    } : null
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/PackageSubmit");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Approve and publish share one implementation and both need the PackageApprove
        /// permission; the difference is only the route.
        /// </summary>
        [HttpPost("package/approve")]
        public async Task<GenericResponse<object>> PackageApprove([FromBody] PageIdsInput req)
        {
            if (!HasApiKeyPermission(ApiKeyPermission.PackageApprove)) { var r = new GenericResponse<object>(); r.message = "Bu işlem için API key yetkisi yetersiz (PackageApprove gerekli)."; return r; }
            return await ApproveOrPublishAsync(req);
        }

        [HttpPost("package/publish")]
        public async Task<GenericResponse<object>> PackagePublish([FromBody] PageIdsInput req)
        {
            if (!HasApiKeyPermission(ApiKeyPermission.PackageApprove)) { var r = new GenericResponse<object>(); r.message = "Bu işlem için API key yetkisi yetersiz (PackageApprove gerekli)."; return r; }
            return await ApproveOrPublishAsync(req);
        }

        /// <summary>
        /// Rejects the pending packages of the given pages by setting their status to -1, and
        /// writes the optional reason into the note. The caller is blocked only when their user has
        /// a non-empty USR_Pages value, is not type 2, and cannot publish. A null user or empty
        /// USR_Pages passes this check.
        /// </summary>
        [HttpPost("package/reject")]
        public async Task<GenericResponse<object>> PackageReject([FromBody] PageRejectInput req)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.PackageApprove)) { response.message = "Bu işlem için API key yetkisi yetersiz (PackageApprove gerekli)."; return response; }
            try
            {
                var userIdResponse = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userIdResponse.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var user = _userService.GetById(userIdResponse.data);
                if (!string.IsNullOrEmpty(user?.Data?.USR_Pages) && user.Data.USR_Type != 2 && !user.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                // All pending (status 0) packages for the requested pages are fetched in one call
                // and then split per page in memory.
                var pendingPackResult = await _publishService.GetPackageListByStatusAndPageIdsAsync(0, req.pageIds);
                var pendingPacks = pendingPackResult.Data ?? new List<Dashboard.Backend.DAL.Entity.Package>();

                var succeeded = new List<int>();
                var failed = new List<object>();
                var newStatuses = new Dictionary<int, string>();
                var updated = new List<Dashboard.Backend.DAL.Entity.Package>();

                // Every pending package of a page is rejected, not just the newest. A page with no
                // pending package goes to failed and changes nothing.
                foreach (var pageId in req.pageIds)
                {
                    var packs = pendingPacks.Where(p => p.PACK_PageID == pageId).ToList();
                    if (!packs.Any())
                    {
                        failed.Add(new { pageId, error = "Bekleyen paket bulunamadı" });
                        continue;
                    }

                    // Without a reason the existing PACK_Note is kept. All changed packages are
                    // saved in one UpdatePackagesRangeAsync call after the loop.
                    foreach (var pack in packs)
                    {
                        pack.PACK_Status = -1;
                        if (!string.IsNullOrEmpty(req.reason))
                            pack.PACK_Note = req.reason;
                        updated.Add(pack);
                    }

                    succeeded.Add(pageId);
                    newStatuses[pageId] = "rejected";
                }

                if (updated.Any())
                    await _publishService.UpdatePackagesRangeAsync(updated);

                response.success = succeeded.Any();
                response.data = new { succeeded, failed, newStatuses };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/PackageReject");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Reports pending and approved packages for the given page ids. Both full lists are loaded
        /// and then filtered in memory. A package with no page id maps to -1, so it matches only if
        /// -1 is among the ids, and an empty ids array gives an empty result.
        /// </summary>
        [HttpGet("package/status")]
        public async Task<GenericResponse<object>> PackageStatus([FromQuery] int[] ids)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.PackageView)) { response.message = "Bu işlem için API key yetkisi yetersiz (PackageView gerekli)."; return response; }
            try
            {
                var pendingResult = await _publishService.GetPackageListByStatusAsync(0);
                var approvedResult = await _publishService.GetPackageListByStatusAsync(1);

                var allPacks = (pendingResult.Data ?? new List<Dashboard.Backend.DAL.Entity.Package>())
                    .Concat(approvedResult.Data ?? new List<Dashboard.Backend.DAL.Entity.Package>())
                    .Where(p => ids.Contains(p.PACK_PageID ?? -1))
                    .ToList();

                var result = new List<object>();
                foreach (var pack in allPacks)
                {
                    // Status 0 maps to "pending", 1 to "approved", and any other value to
                    // "rejected".
                    result.Add(new
                    {
                        packId = pack.PACK_ID,
                        pageId = pack.PACK_PageID,
                        status = pack.PACK_Status == 0 ? "pending" : (pack.PACK_Status == 1 ? "approved" : "rejected"),
                        createDate = pack.PACK_CreateDate,
                        message = pack.PACK_Note,
                        approvedAt = pack.PACK_ApproveDate,
                    });
                }

                response.success = true;
                response.data = result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/PackageStatus");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Lists packages by status: "pending" (the default), "approved", or "all" for both. Any
        /// other value loads neither list and returns totalCount 0. Pending entries come before
        /// approved ones, and each entry has the title of its page.
        /// </summary>
        [HttpGet("package/list")]
        public async Task<GenericResponse<object>> PackageList([FromQuery] string status = "pending")
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.PackageView)) { response.message = "Bu işlem için API key yetkisi yetersiz (PackageView gerekli)."; return response; }
            try
            {
                var pendingResult = status == "pending" || status == "all"
                    ? await _publishService.GetPackageListByStatusAsync(0)
                    : new ServiceResult<List<Dashboard.Backend.DAL.Entity.Package>> { Data = new List<Dashboard.Backend.DAL.Entity.Package>() };

                var approvedResult = status == "approved" || status == "all"
                    ? await _publishService.GetPackageListByStatusAsync(1)
                    : new ServiceResult<List<Dashboard.Backend.DAL.Entity.Package>> { Data = new List<Dashboard.Backend.DAL.Entity.Package>() };

                // Distinct page ids across both lists feed one page query, which builds the title
                // map. The query is skipped when no package has a page id.
                var allPackPageIds = (pendingResult.Data ?? new List<Dashboard.Backend.DAL.Entity.Package>())
                    .Concat(approvedResult.Data ?? new List<Dashboard.Backend.DAL.Entity.Package>())
                    .Where(p => p.PACK_PageID.HasValue)
                    .Select(p => p.PACK_PageID.Value)
                    .Distinct()
                    .ToList();

                Dictionary<int, string> pageTitleMap = allPackPageIds.Any()
                    ? (_pageService.GetPageListWithPredicate(p => allPackPageIds.Contains(p.PAG_ID))?.Data?.ToDictionary(p => p.PAG_ID, p => p.PAG_Title) ?? new Dictionary<int, string>())
                    : new Dictionary<int, string>();

                // Returns null for a package without a page id, or for a page that the title query
                // did not return.
                string GetPageTitle(int? id) => id.HasValue && pageTitleMap.TryGetValue(id.Value, out var title) ? title : null;

                var packList = new List<object>();
                foreach (var p in pendingResult.Data ?? new List<Dashboard.Backend.DAL.Entity.Package>())
                    packList.Add(new { packId = p.PACK_ID, pageId = p.PACK_PageID, pageTitle = GetPageTitle(p.PACK_PageID), status = "pending", createDate = p.PACK_CreateDate, message = p.PACK_Note });
                foreach (var p in approvedResult.Data ?? new List<Dashboard.Backend.DAL.Entity.Package>())
                    packList.Add(new { packId = p.PACK_ID, pageId = p.PACK_PageID, pageTitle = GetPageTitle(p.PACK_PageID), status = "approved", createDate = p.PACK_CreateDate, approvedAt = p.PACK_ApproveDate, message = p.PACK_Note });

                response.success = true;
                response.data = new { totalCount = packList.Count, packages = packList };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/PackageList");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Queues every non-deleted page whose publish status is not 1 for submission, in the
        /// background. When no page qualifies it answers success with a null jobId and count 0,
        /// without creating a job. Otherwise it returns at once with the job id and status
        /// "processing"; the client polls job-status for the result.
        /// </summary>
        [HttpPost("package/submit-all")]
        public async Task<GenericResponse<object>> PackageSubmitAll()
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.PackageSubmit)) { response.message = "Bu işlem için API key yetkisi yetersiz (PackageSubmit gerekli)."; return response; }
            try
            {
                var userIdResponse = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userIdResponse.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var currentUser = _userService.GetById(userIdResponse.data);
                if (currentUser == null || !currentUser.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                // The filter is PAG_PublishStatus != 1, so pages with any status other than live
                // are included, not only those at 0.
                var pageIds = _pageService.GetPageListWithPredicateWithSelect<int>(
                    p => p.PAG_Status != -1 && p.PAG_PublishStatus != 1,
                    p => p.PAG_ID).ToArray();

                if (pageIds.Length == 0)
                {
                    response.success = true;
                    response.data = new { jobId = (string)null, count = 0, message = "Gönderilecek draft sayfa yok" };
                    return response;
                }

                // The job is registered before the task starts, so job-status can find it as soon
                // as the id is returned.
                var jobId = _jobStore.Create("submit-all");
                var input = new PageIdsInput { pageIds = pageIds };

                // Start background task (fire-and-forget)
                var publishService = _publishService;
                // These locals are captured by the lambda so the background work does not read
                // controller fields after the request ends.
                var userId = userIdResponse.data;
                var logger = _logger;
                var jobStore = _jobStore;
                // The job outlives this request and its database context: it works in a scope of its own.
                var scopeFactory = HttpContext.RequestServices.GetRequiredService<IServiceScopeFactory>();
                // The task is not awaited. Its own try/catch is the only handler: success stores
                // the result with Complete, and any exception outside the per-page loop is logged
                // and stored with Fail.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        using var scope = scopeFactory.CreateScope();
                        // This replaces the captured request-scoped service with one from the new
                        // scope, so the background run does not use the request's disposed
                        // context.
                        publishService = scope.ServiceProvider.GetRequiredService<IPublishService>();
                        var result = await RunPackageSubmitAsync(input, publishService, userId, logger);
                        jobStore.Complete(jobId, result);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Background submit-all failed for job {JobId}", jobId);
                        jobStore.Fail(jobId, ex.Message);
                    }
                });

                response.success = true;
                response.data = new { jobId = jobId, status = "processing", count = pageIds.Length };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/PackageSubmitAll");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Approves every page that has a pending package, in the background. When nothing is
        /// pending it returns early, before the caller's identity is even checked. The user check
        /// uses the same USR_Pages, type and publish rule as ApproveOrPublishAsync, applied here
        /// once before the job starts.
        /// </summary>
        [HttpPost("package/approve-all")]
        public async Task<GenericResponse<object>> PackageApproveAll()
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.PackageApprove)) { response.message = "Bu işlem için API key yetkisi yetersiz (PackageApprove gerekli)."; return response; }
            try
            {
                var pendingResult = await _publishService.GetPackageListByStatusAsync(0);
                var pendingPackList = pendingResult.Data ?? new List<Dashboard.Backend.DAL.Entity.Package>();
                // Packages without a page id are skipped, and a page with several pending packages
                // appears once.
                var pendingPageIds = pendingPackList.Where(p => p.PACK_PageID.HasValue).Select(p => p.PACK_PageID.Value).Distinct().ToArray();

                if (pendingPageIds.Length == 0)
                {
                    response.success = true;
                    response.data = new { jobId = (string)null, count = 0, message = "Onay bekleyen paket yok" };
                    return response;
                }

                var userIdResponse = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userIdResponse.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var user = _userService.GetById(userIdResponse.data);
                if (!string.IsNullOrEmpty(user?.Data?.USR_Pages) && user.Data.USR_Type != 2 && !user.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                // The job is registered before the task starts so the returned id is valid
                // straight away.
                var jobId = _jobStore.Create("approve-all");
                var input = new PageIdsInput { pageIds = pendingPageIds };

                // Capture dependencies for background task
                var pageService = _pageService;
                var publishService = _publishService;
                var userService = _userService;
                var clientFactory = _clientFactory;
                var baseConfig = _baseConfig;
                var logger = _logger;
                var jobStore = _jobStore;
                var userId = userIdResponse.data;
                var scopeFactory = HttpContext.RequestServices.GetRequiredService<IServiceScopeFactory>();

                // Start background task (fire-and-forget)
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // Page, publish and user services are replaced with instances from the new
                        // scope. The client factory, config and logger are reused because they do
                        // not depend on the request.
                        using var scope = scopeFactory.CreateScope();
                        pageService = scope.ServiceProvider.GetRequiredService<IPageService>();
                        publishService = scope.ServiceProvider.GetRequiredService<IPublishService>();
                        userService = scope.ServiceProvider.GetRequiredService<IUserService>();
                        // The background path calls the static RunApproveOrPublishAsync, which
                        // logs in through GetServerTokenAsync. The synchronous approve route uses
                        // GetNextServerTokenAsync instead.
                        var result = await RunApproveOrPublishAsync(input, pageService, publishService, userService,
                            clientFactory, baseConfig, logger, userId);
                        jobStore.Complete(jobId, result);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Background approve-all failed for job {JobId}", jobId);
                        jobStore.Fail(jobId, ex.Message);
                    }
                });

                response.success = true;
                response.data = new { jobId = jobId, status = "processing", count = pendingPageIds.Length };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/PackageApproveAll");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Returns a stored job by id, including the object passed to Complete as data and the
        /// message passed to Fail as error. An unknown id produces a message with success left
        /// unset. This action has no try/catch of its own.
        /// </summary>
        [HttpGet("job-status/{jobId}")]
        public GenericResponse<object> JobStatus(string jobId)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.ContentRead)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentRead gerekli)."; return response; }

            var job = _jobStore.Get(jobId);
            if (job == null)
            {
                response.message = "Job bulunamadı: " + jobId;
                return response;
            }

            response.success = true;
            response.data = new
            {
                jobId = job.JobId,
                operation = job.Operation,
                status = job.Status,
                data = job.Data,
                error = job.Error,
                createdAt = job.CreatedAt,
                completedAt = job.CompletedAt,
            };
            return response;
        }

        // ------------------------------------------------------------------
        // SEO MCP tool'ları
        // ------------------------------------------------------------------

        // SEO denetimi: scope + (varsayılan) onaylanmış sayfalardaki sorunları listeler.
        [HttpPost("seo/audit")]
        public async Task<GenericResponse<object>> SeoAudit([FromBody] Backend.BLL.DTO.Mcp.SeoAuditInput req)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.ContentRead)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentRead gerekli)."; return response; }
            try
            {
                // scope
                List<int> scopeIds = null;
                // The scope is optional here; with neither root given, every non-deleted page is
                // audited.
                if (req.rootPageId.HasValue || !string.IsNullOrEmpty(req.rootPath))
                {
                    scopeIds = await ResolveScopeAsync(req.rootPageId, req.rootPath, req.recursive ?? true);
                    if (scopeIds == null)
                    {
                        response.message = "Kök sayfa bulunamadı";
                        return response;
                    }
                }

                // All non-deleted pages are loaded once, both to choose the audited set and to
                // resolve parent chains in BuildPagePath.
                var allPages = _pageService.GetPageListWithPredicate(p => p.PAG_Status != -1)?.Data
                               ?? new List<Dashboard.Backend.DAL.Entity.Page>();
                var pageById = allPages.ToDictionary(p => p.PAG_ID);

                IEnumerable<Dashboard.Backend.DAL.Entity.Page> pages = allPages;
                if (scopeIds != null) pages = pages.Where(p => scopeIds.Contains(p.PAG_ID));
                // By default only live pages (PAG_PublishStatus 1) are audited; includeDrafts adds
                // every other status.
                if (!req.includeDrafts) pages = pages.Where(p => p.PAG_PublishStatus == 1);
                pages = pages.ToList();

                // hangi denetimler
                var checks = (req.checks == null || req.checks.Length == 0)
                    ? SeoChecks.All
                    : new HashSet<string>(req.checks.Select(c => c.Trim().ToLowerInvariant()));

                var results = new List<object>();

                // Runs one check only if its key was requested. count always reflects every page
                // that failed the check, while sample is trimmed by sampleSize: a negative value
                // keeps all pages and 0 keeps none. For example, 12 failing pages with sampleSize
                // 5 give count 12 and 5 samples.
                void Add(string key, Func<Dashboard.Backend.DAL.Entity.Page, bool> predicate, string label)
                {
                    if (!checks.Contains(key)) return;
                    var all = pages.Where(predicate).ToList();
                    var items = req.sampleSize < 0 ? all : all.Take(Math.Max(0, req.sampleSize)).ToList();
                    results.Add(new
                    {
                        check = key,
                        label,
                        count = all.Count,
                        sample = items.Select(p => new { pageId = p.PAG_ID, title = p.PAG_Title, pagePath = BuildPagePath(p.PAG_ID, pageById) })
                    });
                }

                // The comparison with false means a page whose PAG_MetaIndex (or PAG_MetaFollow)
                // is null is not counted as noindex or nofollow.
                Add("noindex", p => p.PAG_MetaIndex == false, "Noindex sayfalar");
                Add("nofollow", p => p.PAG_MetaFollow == false, "Nofollow sayfalar");
                Add("missing_title", p => string.IsNullOrWhiteSpace(p.PAG_Metatitle), "Meta title eksik");
                Add("missing_description", p => string.IsNullOrWhiteSpace(p.PAG_Metadescription), "Meta description eksik");
                // These four checks are case-insensitive substring tests on PAG_ExtraMetaTag, so a
                // page with no extra meta tags is reported under all four.
                Add("missing_schema", p => !MetaContains(p.PAG_ExtraMetaTag, "application/ld+json", "schema.org"), "Schema (JSON-LD) yok");
                Add("missing_og", p => !MetaContains(p.PAG_ExtraMetaTag, "og:"), "OpenGraph etiketi yok");
                Add("missing_twitter", p => !MetaContains(p.PAG_ExtraMetaTag, "twitter:"), "Twitter card yok");
                Add("missing_canonical", p => !MetaContains(p.PAG_ExtraMetaTag, "rel=\"canonical\"", "rel='canonical'"), "Canonical yok");
                // Only status code 301 is counted; pages with other redirect codes are not listed.
                Add("redirects", p => p.PAG_RedirectStatusCode == 301, "301 yönlendirmeli sayfalar");

                response.success = true;
                response.data = new
                {
                    totalPages = pages.Count(),
                    includeDrafts = req.includeDrafts,
                    results
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/SeoAudit");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        // Toplu SEO metası güncelleme. dryRun=true iken sadece önizleme.
        [HttpPost("seo/set")]
        public GenericResponse<object> SeoSet([FromBody] Backend.BLL.DTO.Mcp.SeoSetInput req)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.ContentWrite)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentWrite gerekli)."; return response; }
            try
            {
                // The request must name at least one page and at least one field to set. A field
                // left null is not touched.
                if (req.pageIds == null || req.pageIds.Length == 0)
                {
                    response.message = "pageIds boş olamaz";
                    return response;
                }
                // Setting a string field to an empty string is allowed, because only null means
                // "leave unchanged".
                if (req.metaTitle == null && req.metaDescription == null && req.extraMetaTag == null
                    && req.metaIndex == null && req.metaFollow == null)
                {
                    response.message = "Güncellenecek en az bir alan verilmeli";
                    return response;
                }

                var details = new List<object>();
                var modified = new List<Dashboard.Backend.DAL.Entity.Page>();
                // Duplicate page ids are processed once, but requested in the response still
                // reports the original array length including duplicates.
                var ids = req.pageIds.Distinct().ToList();
                var pages = _pageService.GetPageListWithPredicate(p => p.PAG_Status != -1 && ids.Contains(p.PAG_ID))?.Data
                            ?? new List<Dashboard.Backend.DAL.Entity.Page>();
                var pageById = pages.ToDictionary(p => p.PAG_ID);

                int changedCount = 0;

                foreach (var id in ids)
                {
                    if (!pageById.TryGetValue(id, out var pg))
                    {
                        details.Add(new { pageId = id, result = "not_found" });
                        continue;
                    }

                    var changes = new Dictionary<string, object>();
                    // Diff records a string field only when its value really changes, but the
                    // entity is assigned anyway. Even on a dry run the loaded pages are changed in
                    // memory; only Update persists them.
                    if (req.metaTitle != null) { Diff("metaTitle", pg.PAG_Metatitle, req.metaTitle, changes); pg.PAG_Metatitle = req.metaTitle; }
                    if (req.metaDescription != null) { Diff("metaDescription", pg.PAG_Metadescription, req.metaDescription, changes); pg.PAG_Metadescription = req.metaDescription; }
                    if (req.extraMetaTag != null) { Diff("extraMetaTag", pg.PAG_ExtraMetaTag, req.extraMetaTag, changes); pg.PAG_ExtraMetaTag = req.extraMetaTag; }
                    // metaIndex and metaFollow are recorded as changes whenever they are supplied,
                    // even if equal to the stored value, so such a page is always reported as
                    // updated or would_update.
                    if (req.metaIndex != null) { changes["metaIndex"] = new { from = pg.PAG_MetaIndex, to = req.metaIndex }; pg.PAG_MetaIndex = req.metaIndex; }
                    if (req.metaFollow != null) { changes["metaFollow"] = new { from = pg.PAG_MetaFollow, to = req.metaFollow }; pg.PAG_MetaFollow = req.metaFollow; }

                    // For example, a request whose only field is a metaTitle equal to the stored
                    // one yields no changes and a no_change entry.
                    if (changes.Count == 0)
                    {
                        details.Add(new { pageId = id, result = "no_change" });
                        continue;
                    }

                    changedCount++;
                    details.Add(new
                    {
                        pageId = id,
                        title = pg.PAG_Title,
                        result = req.dryRun ? "would_update" : "updated",
                        changes
                    });
                    if (!req.dryRun) modified.Add(pg);
                }

                var failed = new List<int>();
                // Each page is saved with its own Update call, without a transaction. Failed ids
                // are listed, but success is still true.
                if (!req.dryRun)
                {
                    foreach (var pg in modified)
                    {
                        var res = _pageService.Update(pg);
                        if (!res.Success) failed.Add(pg.PAG_ID);
                    }
                }

                response.success = true;
                response.data = new
                {
                    dryRun = req.dryRun,
                    requested = req.pageIds.Length,
                    changed = changedCount,
                    failed,
                    details
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/SeoSet");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        // Bozuk / güvenilmeyen link tarama: href'leri çıkar, internal ise relative→absolute çöz, HEAD ile cevapla.
        [HttpPost("seo/linkcheck")]
        public async Task<GenericResponse<object>> LinkCheck([FromBody] Backend.BLL.DTO.Mcp.LinkCheckInput req)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.ContentRead)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentRead gerekli)."; return response; }
            try
            {
                // A root is mandatory here so a synchronous request never probes links across the
                // whole site.
                if (!req.rootPageId.HasValue && string.IsNullOrEmpty(req.rootPath))
                {
                    response.message = "rootPageId veya rootPath zorunludur (senkron tarama tüm siteyi kabul etmez).";
                    return response;
                }
                // siteBaseUrl is used to resolve relative hrefs and to decide which links are
                // internal. If it is not an absolute URI, new Uri inside NormalizeUrl throws and
                // the action ends in its catch with the generic message.
                if (string.IsNullOrWhiteSpace(req.siteBaseUrl))
                {
                    response.message = "siteBaseUrl zorunlu (relative linkleri çözmek için, ör. https://www.site.com).";
                    return response;
                }

                var pageIds = await ResolveScopeAsync(req.rootPageId, req.rootPath, req.recursive ?? true);
                if (pageIds == null)
                {
                    response.message = "Kök sayfa bulunamadı";
                    return response;
                }

                // Every non-deleted component on the scoped pages is scanned; rows are not
                // filtered by whether they contain links.
                var pcoms = _pageComponentService.GetList(p => p.PCOM_Status != -1 && pageIds.Contains(p.PCOM_PageID))?.Data
                            ?? new List<Dashboard.Backend.DAL.Entity.PageComponent>();

                // href'leri topla (hangi page'de hangi url geçiyor)
                var occurrences = new List<(int pageId, string url)>();
                // Each href found in value or valueTag is an occurrence, so the same URL on one
                // page counts once per appearance.
                foreach (var pcom in pcoms)
                {
                    foreach (var href in ExtractHrefs(pcom.PCOM_Value ).Concat(ExtractHrefs(pcom.PCOM_ValueTag)))
                    {
                        var normalized = NormalizeUrl(href, req.siteBaseUrl);
                        if (normalized == null) continue;
                        // Unless checkExternal is set, only links on the same host as siteBaseUrl
                        // are kept.
                        if (!req.checkExternal && !IsInternal(normalized, req.siteBaseUrl)) continue;
                        occurrences.Add((pcom.PCOM_PageID, normalized));
                    }
                }

                // Each distinct URL is probed once, however many times it appears.
                List<string> uniqueUrls = occurrences.Select(o => o.url).Distinct().ToList();

                var client = _clientFactory.CreateClient("LinkChecker");
                // At most this many probes run at once; a concurrency of zero or less falls back
                // to 8.
                var gate = new SemaphoreSlim(req.concurrency <= 0 ? 8 : req.concurrency);

                // A concurrent dictionary is needed because the probe tasks write their results in
                // parallel.
                var statusMap = new ConcurrentDictionary<string, (int? status, string state)>();

                // Every URL gets an entry before WhenAll completes, because ProbeUrlAsync catches
                // its own errors and always returns a result, so the later statusMap[u] lookup
                // finds each one.
                await Task.WhenAll(uniqueUrls.Select(async url =>
                {
                    await gate.WaitAsync();
                    try { statusMap[url] = await ProbeUrlAsync(client, url); }
                    finally { gate.Release(); }
                }));

                // Anything not "ok" is reported, including redirects and unreachable hosts. The
                // ordinal sort on state puts broken first, then redirect, then unreachable, and
                // usedBy lists each page id that links to the URL once.
                var broken = uniqueUrls
                    .Select(u => new { url = u, res = statusMap[u] })
                    .Where(x => x.res.state != "ok")
                    .Select(x => new
                    {
                        url = x.url,
                        statusCode = x.res.status,
                        state = x.res.state,
                        usedBy = occurrences.Where(o => o.url == x.url).Select(o => o.pageId).Distinct().ToList()
                    })
                    .OrderBy(x => x.state)
                    .ToList();

                response.success = true;
                response.data = new
                {
                    scannedPages = pageIds.Count,
                    totalOccurrences = occurrences.Count,
                    uniqueLinks = uniqueUrls.Count,
                    problemCount = broken.Count,
                    problems = broken
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/LinkCheck");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        // Alt metni denetimi: gerçek <img> tag'lerini bul, alt eksik/boş olanları raporla.
        [HttpPost("seo/alt-text-audit")]
        public async Task<GenericResponse<object>> AltTextAudit([FromBody] Backend.BLL.DTO.Mcp.AltTextAuditInput req)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.ContentRead)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentRead gerekli)."; return response; }
            try
            {
                // scope
                List<int> scopeIds = null;
                // Scope is optional; without a root, every non-deleted page is a candidate.
                if (req.rootPageId.HasValue || !string.IsNullOrEmpty(req.rootPath))
                {
                    scopeIds = await ResolveScopeAsync(req.rootPageId, req.rootPath, req.recursive ?? true);
                    if (scopeIds == null)
                    {
                        response.message = "Kök sayfa bulunamadı";
                        return response;
                    }
                }

                var pageList = _pageService.GetPageListWithPredicate(p => p.PAG_Status != -1)?.Data
                               ?? new List<Dashboard.Backend.DAL.Entity.Page>();
                var pageById = pageList.ToDictionary(p => p.PAG_ID);

                IEnumerable<Dashboard.Backend.DAL.Entity.Page> pages = pageList;
                if (scopeIds != null) pages = pages.Where(p => scopeIds.Contains(p.PAG_ID));
                if (!req.includeDrafts) pages = pages.Where(p => p.PAG_PublishStatus == 1);

                // The set holds the audited pages after the scope and draft filters, and it drives
                // the component query and scannedPages.
                var pageIdSet = pages.Select(p => p.PAG_ID).ToHashSet();

                var pcoms = _pageComponentService.GetList(p => p.PCOM_Status != -1 && pageIdSet.Contains(p.PCOM_PageID))?.Data
                            ?? new List<Dashboard.Backend.DAL.Entity.PageComponent>();

                var results = new List<object>();

                // Scans value and valueTag of each component for img tags. maxResults caps the
                // number of reported issues: a negative value means no cap, and 0 stops before the
                // first component.
                foreach (var pcom in pcoms)
                {
                    // The cap is checked both here and inside the img loop, so the scan ends as
                    // soon as the limit is reached, even partway through a component.
                    if (req.maxResults >= 0 && results.Count >= req.maxResults) break;

                    // sadece value + valueTag (html içerikleri) beklenen alandır
                    foreach (var (fieldName, fieldValue) in new[] { ("value", pcom.PCOM_Value), ("valueTag", pcom.PCOM_ValueTag) })
                    {
                        if (string.IsNullOrEmpty(fieldValue)) continue;

                        // _imgRx takes everything from <img up to the first >. The Singleline
                        // option lets a tag span lines.
                        foreach (System.Text.RegularExpressions.Match imgMatch in _imgRx.Matches(fieldValue))
                        {
                            if (req.maxResults >= 0 && results.Count >= req.maxResults) break;

                            var imgTag = imgMatch.Value;
                            // Group 1 holds a double-quoted value and group 2 a single-quoted one.
                            // An unquoted alt=foo is not matched, so that tag is reported as
                            // having no alt attribute.
                            var altMatch = _altAttrRx.Match(imgTag);
                            var hasAlt = altMatch.Success;
                            var altValue = hasAlt
                                ? (altMatch.Groups[1].Success ? altMatch.Groups[1].Value : altMatch.Groups[2].Value)
                                : null;

                            // sadece eksik (attribute yok) veya boş (alt="") olanlar
                            if (!hasAlt || string.IsNullOrWhiteSpace(altValue))
                            {
                                var srcMatch = _srcAttrRx.Match(imgTag);
                                var src = srcMatch.Success
                                    ? (srcMatch.Groups[1].Success ? srcMatch.Groups[1].Value : srcMatch.Groups[2].Value)
                                    : null;

                                // pageById holds all non-deleted pages, not just the audited ones,
                                // so titles and paths resolve for any page.
                                pageById.TryGetValue(pcom.PCOM_PageID, out var pg);

                                results.Add(new
                                {
                                    pcomId = pcom.PCOM_ID,
                                    pageId = pcom.PCOM_PageID,
                                    pageTitle = pg?.PAG_Title,
                                    pagePath = BuildPagePath(pcom.PCOM_PageID, pageById),
                                    field = fieldName,
                                    imgSrc = src,
                                    currentAlt = hasAlt ? "" : null,   // null = attribute yok, "" = boş
                                    imgTag = imgTag,
                                    suggestion = hasAlt ? "Alt boş — alt=\"\" yerine anlamlı metin ekle" : "Alt attribute yok — <img> tag'ine alt=\"...\" ekle"
                                });
                            }
                        }
                    }
                }

                var resultList = (List<object>)results;

                response.success = true;
                // maybeMore is true once the cap is reached, which means some issues may not have
                // been listed.
                response.data = new
                {
                    scannedPages = pageIdSet.Count,
                    scannedComponents = pcoms.Count,
                    issueCount = resultList.Count,
                    maybeMore = req.maxResults >= 0 && resultList.Count >= req.maxResults,
                    items = resultList,
                    nextAction = resultList.Count > 0 ? (object)new
                    {
                        // The example is read from the first issue through dynamic. This works
                        // because the anonymous type is defined in this same assembly.
                        tool = "content_replace",
                        summary = "Her issue için: pcomIds=[pcomId], search=imgTag, replace=<img ... alt=\"ÖNERI\">, dryRun=true ile önizle, sonra false ile uygula.",
                        example = new
                        {
                            pcomIds = new[] { (int)((dynamic)resultList[0]).pcomId },
                            search = (string)((dynamic)resultList[0]).imgTag,
                            replace = "<!-- src'ye göre alt önerisi oluştur -->",
                            dryRun = true,
                        }
                    } : null
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/AltTextAudit");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        // İçerik meta analizi — bir sayfanın metnini ve meta verilerini döndürür.
        [HttpPost("seo/content-analyze")]
        public async Task<GenericResponse<object>> ContentAnalyze([FromBody] Backend.BLL.DTO.Mcp.ContentAnalyzeInput req)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.ContentRead)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentRead gerekli)."; return response; }
            try
            {
                // The page can be chosen by id or by path; when both are given, pageId wins.
                if (!req.pageId.HasValue && string.IsNullOrWhiteSpace(req.pagePath))
                {
                    response.message = "pageId veya pagePath zorunludur.";
                    return response;
                }

                Dashboard.Backend.DAL.Entity.Page page = null;
                if (req.pageId.HasValue)
                {
                    var pr = _pageService.GetById(req.pageId.Value, false, false, false);
                    page = pr?.Data;
                }
                else
                {
                    page = _pageService.GetPageWithUrl(req.pagePath);
                }

                // A deleted page (status -1) is treated the same as a page that does not exist.
                if (page == null || page.PAG_Status == -1)
                {
                    response.message = "Sayfa bulunamadı.";
                    return response;
                }

                // All non-deleted pages are loaded only so BuildPagePath can walk the parent chain
                // for the path.
                var allPages = _pageService.GetPageListWithPredicate(p => p.PAG_Status != -1)?.Data
                               ?? new List<Dashboard.Backend.DAL.Entity.Page>();
                var pageById = allPages.ToDictionary(p => p.PAG_ID);

                var pcomList = _pageComponentService.GetList(p => p.PCOM_Status != -1 && p.PCOM_PageID == page.PAG_ID)?.Data
                               ?? new List<Dashboard.Backend.DAL.Entity.PageComponent>();

                // tüm metni birleştir (HTML tag'larını temizle)
                var sb = new System.Text.StringBuilder();
                var htmlTagRx = _htmlTagRx;
                foreach (var pcom in pcomList)
                {
                    // value and valueTag of every component are joined with spaces into one raw
                    // HTML string. Headings are read from this raw text, and word count and body
                    // text from the tag-stripped copy.
                    if (!string.IsNullOrEmpty(pcom.PCOM_Value)) sb.Append(pcom.PCOM_Value).Append(' ');
                    if (!string.IsNullOrEmpty(pcom.PCOM_ValueTag)) sb.Append(pcom.PCOM_ValueTag).Append(' ');
                }
                var rawText = sb.ToString();
                // Tags are replaced with a space rather than removed, so words on either side of a
                // tag do not run together.
                var plainText = htmlTagRx.Replace(rawText, " ");

                // h1/h2/h3 etiketlerini çıkar
                var h1s = ExtractText(rawText, _h1Rx);
                // Headings are extracted from the combined HTML, so h1 lists the h1 elements of
                // every component on the page.
                var h2s = ExtractText(rawText, _h2Rx);
                var h3s = ExtractText(rawText, _h3Rx);

                // A null separator array splits on any whitespace, and RemoveEmptyEntries drops
                // the gaps between repeated spaces.
                var wordCount = plainText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;

                // With includeFullText set, the whole text is returned. Otherwise text longer than
                // bodyTextMaxChars is cut at that length and given an ellipsis; for example, 1000
                // characters with a limit of 500 return the first 500 plus "…".
                var bodyPreview = req.includeFullText
                    ? plainText
                    : (plainText.Length > req.bodyTextMaxChars ? plainText.Substring(0, req.bodyTextMaxChars) + "…" : plainText);

                // The title length falls back to PAG_Title only when the meta title is null, not
                // when it is an empty string.
                var titleLen = (page.PAG_Metatitle ?? page.PAG_Title ?? "").Length;
                var descLen = (page.PAG_Metadescription ?? "").Length;

                response.success = true;
                // In metaQuality a title shorter than 30 characters or longer than 60 is flagged,
                // as is a description shorter than 70 or longer than 160, and fewer than 300 words
                // counts as thin content. A length of 0 is not "too short" because that case is
                // reported as missing instead.
                response.data = new
                {
                    pageId = page.PAG_ID,
                    title = page.PAG_Title,
                    metaTitle = page.PAG_Metatitle,
                    metaDescription = page.PAG_Metadescription,
                    slug = page.PAG_Slug,
                    pagePath = BuildPagePath(page.PAG_ID, pageById),
                    lang = page.PAG_Lang,
                    publishStatus = page.PAG_PublishStatus == 1 ? "live" : "draft",
                    hasSchema = MetaContains(page.PAG_ExtraMetaTag, "application/ld+json", "schema.org"),
                    hasOpenGraph = MetaContains(page.PAG_ExtraMetaTag, "og:"),
                    hasTwitterCard = MetaContains(page.PAG_ExtraMetaTag, "twitter:"),
                    hasCanonical = MetaContains(page.PAG_ExtraMetaTag, "rel=\"canonical\"", "rel='canonical'"),
                    isIndexable = page.PAG_MetaIndex,
                    isFollowable = page.PAG_MetaFollow,

                    h1 = h1s,
                    h2 = h2s,
                    h3 = h3s,
                    wordCount = wordCount,
                    componentCount = pcomList.Count,
                    bodyText = bodyPreview,

                    metaQuality = new
                    {
                        titleMissing = string.IsNullOrWhiteSpace(page.PAG_Metatitle),
                        descriptionMissing = string.IsNullOrWhiteSpace(page.PAG_Metadescription),
                        h1Missing = h1s.Count == 0,
                        h1Multiple = h1s.Count > 1,
                        titleTooShort = titleLen > 0 && titleLen < 30,
                        titleTooLong = titleLen > 60,
                        descTooShort = descLen > 0 && descLen < 70,
                        descTooLong = descLen > 160,
                        thinContent = wordCount < 300,
                        titleLength = titleLen,
                        descLength = descLen
                    }
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/ContentAnalyze");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        // Cannibalization denetimi — aynı keyword'ü hedefleyen birden fazla sayfa.
        [HttpPost("seo/keyword-cannibalization")]
        public async Task<GenericResponse<object>> KeywordCannibalization([FromBody] Backend.BLL.DTO.Mcp.KeywordCannibalizationInput req)
        {
            var response = new GenericResponse<object>();
            if (!HasApiKeyPermission(ApiKeyPermission.ContentRead)) { response.message = "Bu işlem için API key yetkisi yetersiz (ContentRead gerekli)."; return response; }
            try
            {
                // At least one keyword is required. Blank keywords are skipped later, but they
                // still count in keywordsAnalyzed.
                if (req.keywords == null || req.keywords.Length == 0)
                {
                    response.message = "keywords boş olamaz.";
                    return response;
                }

                // scope
                List<int> scopeIds = null;
                if (req.rootPageId.HasValue || !string.IsNullOrEmpty(req.rootPath))
                {
                    scopeIds = await ResolveScopeAsync(req.rootPageId, req.rootPath, req.recursive ?? true);
                    if (scopeIds == null)
                    {
                        response.message = "Kök sayfa bulunamadı.";
                        return response;
                    }
                }

                var allPages = _pageService.GetPageListWithPredicate(p => p.PAG_Status != -1)?.Data
                               ?? new List<Dashboard.Backend.DAL.Entity.Page>();
                var pageById = allPages.ToDictionary(p => p.PAG_ID);

                IEnumerable<Dashboard.Backend.DAL.Entity.Page> pages = allPages;
                if (scopeIds != null) pages = pages.Where(p => scopeIds.Contains(p.PAG_ID));
                if (!req.includeDrafts) pages = pages.Where(p => p.PAG_PublishStatus == 1);
                var pageList = pages.ToList();

                // body metni için page component'ları çek
                Dictionary<int, List<string>> pageBodies = null; // pageId -> body strings (sadece checkBody=true ise)
                // Component text is loaded only when body checking is on; otherwise pageBodies
                // stays null and bodyCount is always 0.
                if (req.checkBody)
                {
                    var pageIdSet = pageList.Select(p => p.PAG_ID).ToHashSet();
                    var pcoms = _pageComponentService.GetList(p => p.PCOM_Status != -1 && pageIdSet.Contains(p.PCOM_PageID))?.Data
                                ?? new List<Dashboard.Backend.DAL.Entity.PageComponent>();

                    // Each page maps to the non-empty value and valueTag strings of its
                    // components. Pages without components get no entry.
                    pageBodies = new Dictionary<int, List<string>>();
                    foreach (var pcom in pcoms)
                    {
                        if (!pageBodies.ContainsKey(pcom.PCOM_PageID))
                            pageBodies[pcom.PCOM_PageID] = new List<string>();
                        if (!string.IsNullOrEmpty(pcom.PCOM_Value)) pageBodies[pcom.PCOM_PageID].Add(pcom.PCOM_Value);
                        if (!string.IsNullOrEmpty(pcom.PCOM_ValueTag)) pageBodies[pcom.PCOM_PageID].Add(pcom.PCOM_ValueTag);
                    }
                }

                // her keyword için cannibalization analizi
                var keywordResults = new List<object>();
                var comparison = StringComparison.OrdinalIgnoreCase;

                // Each keyword is checked against every page in scope, case-insensitively, in
                // title, meta title, meta description and body, as the request flags enable.
                foreach (var keyword in req.keywords)
                {
                    if (string.IsNullOrWhiteSpace(keyword)) continue;

                    var competing = new List<object>();
                    foreach (var p in pageList)
                    {
                        // The per-keyword cap is applied in page list order before sorting by
                        // score, so the kept pages are the first matching ones rather than the
                        // highest scoring. A cap of 0 keeps none.
                        if (competing.Count >= req.maxPagesPerKeyword) break;
                        var titleMatch = req.checkTitle && (p.PAG_Title ?? "").IndexOf(keyword, comparison) >= 0;
                        var metaTitleMatch = req.checkMetaTitle && (p.PAG_Metatitle ?? "").IndexOf(keyword, comparison) >= 0;
                        var metaDescMatch = req.checkMetaDesc && (p.PAG_Metadescription ?? "").IndexOf(keyword, comparison) >= 0;

                        var bodyCount = 0;
                        if (req.checkBody && pageBodies != null && pageBodies.TryGetValue(p.PAG_ID, out var bodies))
                        {
                            var fullText = _htmlTagRx.Replace(string.Join(" ", bodies), " ");
                            int idx = 0;
                            // Counts occurrences that do not overlap, because the search restarts
                            // after each hit. For example, "aa" in "aaaa" counts 2.
                            while ((idx = fullText.IndexOf(keyword, idx, comparison)) >= 0)
                            {
                                bodyCount++;
                                idx += keyword.Length;
                            }
                        }

                        var hasMatch = bodyCount > 0;
                        if (!titleMatch && !metaTitleMatch && !metaDescMatch && !hasMatch) continue;

                        // Title and meta title add 3 each, meta description 2, and body hits add
                        // up to 5, so the maximum is 13. For example, a title match plus 7 body
                        // hits scores 3 + 5 = 8.
                        var score = (titleMatch ? 3 : 0) + (metaTitleMatch ? 3 : 0) + (metaDescMatch ? 2 : 0) + Math.Min(bodyCount, 5);
                        competing.Add(new
                        {
                            pageId = p.PAG_ID,
                            pagePath = BuildPagePath(p.PAG_ID, pageById),
                            title = p.PAG_Title,
                            metaTitle = p.PAG_Metatitle,
                            lang = p.PAG_Lang,
                            matches = new { title = titleMatch, metaTitle = metaTitleMatch, metaDesc = metaDescMatch, body = hasMatch, bodyCount },
                            score
                        });
                    }

                    // The anonymous entries are sorted through dynamic on score, highest first.
                    competing = competing.OrderByDescending(x => ((dynamic)x).score).ToList();

                    // A keyword is cannibalizing when more than one page matches it. Exactly one
                    // page, or none, get their own recommendation text.
                    var cannibalizing = competing.Count > 1;

                    keywordResults.Add(new
                    {
                        keyword,
                        cannibalizing,
                        pageCount = competing.Count,
                        pages = competing,
                        recommendation = cannibalizing
                            ? $"'{keyword}' için {competing.Count} sayfa yarışıyor — en güçlüsünü birincil hedef belirleyip diğerlerinde keyword yoğunluğunu azaltın veya canonical ekleyin."
                            : (competing.Count == 1 ? "Tek sayfa hedefliyor — cannibalization yok." : "Bu keyword hiçbir sayfada bulunamadı.")
                    });
                }

                response.success = true;
                response.data = new
                {
                    totalPages = pageList.Count,
                    keywordsAnalyzed = req.keywords.Length,
                    issueCount = keywordResults.Count(x => (bool)((dynamic)x).cannibalizing),
                    results = keywordResults
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/KeywordCannibalization");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        // ------------------------------------------------------------------
        // yardımcı metotlar
        // ------------------------------------------------------------------
        private static class SeoChecks
        {
            /// <summary>
            /// The default set of audit keys used when a request lists no checks. Its nine keys
            /// match the keys passed to Add in SeoAudit, and requested keys outside this set are
            /// ignored.
            /// </summary>
            public static readonly HashSet<string> All = new()
            {
                "noindex", "nofollow", "missing_title", "missing_description",
                "missing_schema", "missing_og", "missing_twitter", "missing_canonical", "redirects"
            };
        }

        /// <summary>
        /// A lazy iterator: it yields the trimmed href of each quoted href attribute, and nothing
        /// for null or empty HTML.
        /// </summary>
        private static IEnumerable<string> ExtractHrefs(string html)
        {
            if (string.IsNullOrEmpty(html)) yield break;
            foreach (System.Text.RegularExpressions.Match m in _hrefRx.Matches(html))
                yield return m.Groups[1].Value.Trim();
        }

        /// <summary>
        /// Drops hrefs that do not point to a page (blank, in-page anchors, mailto, tel and
        /// javascript) and resolves the rest against baseUrl. An already absolute href keeps its
        /// own host. For example, a relative href b against a base ending in /a/ resolves to the
        /// same host with /a/b.
        /// </summary>
        private static string NormalizeUrl(string href, string baseUrl)
        {
            if (string.IsNullOrWhiteSpace(href)) return null;
            if (href.StartsWith("#")) return null;                       // sayfa-içi anchor
            if (href.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) return null;
            if (href.StartsWith("tel:", StringComparison.OrdinalIgnoreCase)) return null;
            if (href.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase)) return null;

            if (!Uri.TryCreate(new Uri(baseUrl), href, out var abs)) return null;
            return abs.ToString();
        }

        /// <summary>
        /// Compares hosts only, ignoring case. Scheme and port are not compared, and a www host and
        /// the bare host count as different.
        /// </summary>
        private static bool IsInternal(string url, string baseUrl)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var u)) return false;
            if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out var b)) return false;
            return string.Equals(u.Host, b.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends HEAD first and retries once with GET only on 405. A 2xx response is "ok", 301,
        /// 302, 307 or 308 is "redirect", and every other code is "broken". Any exception, timeouts
        /// included, returns "unreachable" with a null status.
        /// </summary>
        private static async Task<(int? status, string state)> ProbeUrlAsync(HttpClient client, string url)
        {
            try
            {
                using var req = new HttpRequestMessage(HttpMethod.Head, url);
                var resp = await client.SendAsync(req);
                if (resp.StatusCode == System.Net.HttpStatusCode.MethodNotAllowed)
                {
                    // Bazı sitelerde HEAD yasak; GET ile tekrar
                    using var getReq = new HttpRequestMessage(HttpMethod.Get, url);
                    resp = await client.SendAsync(getReq);
                }
                var code = (int)resp.StatusCode;
                var state = code >= 200 && code < 300 ? "ok"
                          : (code == 301 || code == 302 || code == 307 || code == 308) ? "redirect"
                          : "broken";
                return (code, state);
            }
            catch
            {
                return (null, "unreachable");
            }
        }

        /// <summary>
        /// True when any of the needles occurs in the HTML, ignoring case. Null or empty HTML is
        /// never a match.
        /// </summary>
        private static bool MetaContains(string html, params string[] needles)
        {
            if (string.IsNullOrEmpty(html)) return false;
            foreach (var n in needles)
                if (html.IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }

        /// <summary>
        /// Walks from the page up through its parent ids, putting each non-empty slug in front. For
        /// example, page slug "c" under parent "b" under a root with an empty slug gives "/b/c". A
        /// page that is not in the dictionary gives "/".
        /// </summary>
        private static string BuildPagePath(int id, Dictionary<int, Dashboard.Backend.DAL.Entity.Page> pageById)
        {
            var parts = new List<string>();
            Dashboard.Backend.DAL.Entity.Page cur = pageById.TryGetValue(id, out var p) ? p : null;
            while (cur != null)
            {
                if (!string.IsNullOrEmpty(cur.PAG_Slug)) parts.Insert(0, cur.PAG_Slug);
                cur = cur.PAG_ParentID.HasValue && pageById.TryGetValue(cur.PAG_ParentID.Value, out var par) ? par : null;
            }
            return "/" + string.Join("/", parts);
        }

        // scope çözümleme
        private async Task<List<int>> ResolveScopeAsync(int? rootPageId, string rootPath, bool recursive)
        {
            // rootPageId takes precedence; rootPath is resolved only when no id was given, and an
            // unresolved path yields null.
            if (!rootPageId.HasValue && !string.IsNullOrEmpty(rootPath))
            {
                var resolved = _pageService.GetPageWithUrl(rootPath);
                if (resolved == null) return null;
                rootPageId = resolved.PAG_ID;
            }
            if (!rootPageId.HasValue) return null;
            // In non-recursive mode the root id is returned alone, without checking that the page
            // exists or is not deleted.
            if (!recursive) return await Task.FromResult(new List<int> { rootPageId.Value });

            // Recursive mode loads every non-deleted page once and walks children in memory
            // instead of querying level by level.
            var allPages = _pageService.GetPageListWithPredicate(p => p.PAG_Status != -1)?.Data
                           ?? new List<Dashboard.Backend.DAL.Entity.Page>();
            // Pages without a parent are grouped under key 0, so a root id of 0 would collect all
            // top-level pages.
            var childLookup = allPages.ToLookup(p => p.PAG_ParentID ?? 0);

            // The visited set stops the walk from adding a page twice if parent links loop back.
            var visited = new HashSet<int> { rootPageId.Value };
            var result = new List<int> { rootPageId.Value };
            CollectSubPageIds(rootPageId.Value, childLookup, visited, result);
            return await Task.FromResult(result);
        }

        private static void CollectSubPageIds(int parentId, ILookup<int, Dashboard.Backend.DAL.Entity.Page> childLookup,
            HashSet<int> visited, List<int> result)
        {
            // A depth-first, pre-order walk: each child is added before its own children, and the
            // recursion goes as deep as the page tree.
            foreach (var child in childLookup[parentId])
            {
                if (visited.Add(child.PAG_ID))
                {
                    result.Add(child.PAG_ID);
                    CollectSubPageIds(child.PAG_ID, childLookup, visited, result);
                }
            }
        }

        /// <summary>
        /// Approves pending packages for the given pages. Each package is pushed to NextServer; for
        /// each package that syncs, the page is marked live and the package is stamped approved by
        /// the caller. Pages and packages are saved in batches after the loop, and a page succeeds
        /// when at least one of its packages synced.
        /// </summary>
        private async Task<GenericResponse<object>> ApproveOrPublishAsync(PageIdsInput req)
        {
            var response = new GenericResponse<object>();
            try
            {
                var userIdResponse = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userIdResponse.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var user = _userService.GetById(userIdResponse.data);
                // Same rule as reject: only a user with non-empty USR_Pages who is neither type 2
                // nor allowed to publish is refused.
                if (!string.IsNullOrEmpty(user?.Data?.USR_Pages) && user.Data.USR_Type != 2 && !user.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                var pendingResult = await _publishService.GetPackageListByStatusAndPageIdsAsync(0, req.pageIds);
                var pendingPacks = pendingResult.Data ?? new List<Dashboard.Backend.DAL.Entity.Package>();

                var succeeded = new List<int>();
                var failed = new List<object>();
                var newStatuses = new Dictionary<int, string>();

                // Collect pages and packages to batch update at the end
                var pageIdList = new List<int>(req.pageIds);
                // Requested pages are loaded once into a dictionary so the live status can be set
                // in memory and saved in one batch.
                var approvePageDict = pageIdList.Count > 0
                    ? _pageService.GetPageListWithPredicate(p => pageIdList.Contains(p.PAG_ID))?.Data
                          ?.ToDictionary(p => p.PAG_ID) ?? new Dictionary<int, Dashboard.Backend.DAL.Entity.Page>()
                    : new Dictionary<int, Dashboard.Backend.DAL.Entity.Page>();

                // One login serves the whole batch. When it returns null (no NextServer
                // configured, or a failed login), each SyncPageToNextServerAsync call tries its
                // own login.
                string nextServerToken = await GetNextServerTokenAsync();

                var modifiedPages = new List<Dashboard.Backend.DAL.Entity.Page>();
                var syncedPacks = new List<Dashboard.Backend.DAL.Entity.Package>();

                foreach (var pageId in req.pageIds)
                {
                    var packs = pendingPacks.Where(p => p.PACK_PageID == pageId).ToList();
                    if (!packs.Any())
                    {
                        failed.Add(new { pageId, error = "Bekleyen paket bulunamadı" });
                        continue;
                    }

                    // pageUpdated makes sure a page with several pending packages is added to
                    // modifiedPages only once.
                    bool pageSucceeded = false;
                    bool pageUpdated = false;
                    foreach (var pack in packs)
                    {
                        try
                        {
                            // A package that fails to sync stays pending and is listed in failed.
                            // A page can appear in both succeeded and failed when only some of its
                            // packages synced.
                            if (await SyncPageToNextServerAsync(pack, nextServerToken))
                            {
                                if (!pageUpdated && approvePageDict.TryGetValue(pageId, out var page))
                                {
                                    page.PAG_PublishStatus = 1;
                                    modifiedPages.Add(page);
                                    pageUpdated = true;
                                }
                                // The approver is taken from the user loaded at the start, not
                                // from the package's submitter.
                                pack.PACK_ApproveUserID = user.Data.USR_ID;
                                pack.PACK_ApproveDate = DateTime.Now;
                                pack.PACK_Status = 1;
                                syncedPacks.Add(pack);
                                pageSucceeded = true;
                            }
                            else
                            {
                                failed.Add(new { pageId, packId = pack.PACK_ID, error = "Sunucu senkronizasyonu başarısız" });
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Error approving package {PackId} for page {PageId}", pack.PACK_ID, pageId);
                            failed.Add(new { pageId, packId = pack.PACK_ID, error = ex.Message });
                        }
                    }

                    if (pageSucceeded)
                    {
                        succeeded.Add(pageId);
                        newStatuses[pageId] = "live";
                    }
                }

                // Batch update all modified pages and packages
                if (modifiedPages.Any())
                    _pageService.UpdateRange(modifiedPages);
                // Pages are saved before packages in two separate calls after the loop, not inside
                // a transaction.
                if (syncedPacks.Any())
                    await _publishService.UpdatePackagesRangeAsync(syncedPacks);

                // success reflects only whether any page went live; per-package failures are
                // reported in failed.
                response.success = succeeded.Any();
                response.data = new { succeeded, failed, newStatuses };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Ai/ApproveOrPublish");
                response.message = "Bir hata oluştu";
            }

            return response;
        }

        /// <summary>
        /// Logs in to NextServer with the configured API key in an X-Api-Key header and an empty
        /// JSON body, and returns the token from the response. It returns null when NextServer is
        /// not configured or any exception occurs.
        /// </summary>
        private async Task<string> GetNextServerTokenAsync()
        {
            var nextServer = _baseConfig?.NextServer;
            if (string.IsNullOrEmpty(nextServer)) return null;
            try
            {
                var externalApiKey = _baseConfig.NextServerApiKey;
                var httpContent = new StringContent("{}", Encoding.UTF8, "application/json");
                using var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted");
                client.DefaultRequestHeaders.Add("X-Api-Key", externalApiKey);
                var resp = await client.PostAsync(nextServer + "/auth/mcp-login", httpContent);
                // The status code is not checked. The token is read from whatever body comes back,
                // and a body without Data gives null.
                return JsonConvert.DeserializeObject<LoginResponseDto>(await resp.Content.ReadAsStringAsync())?.Data?.Token;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "GetNextServerTokenAsync: NextServer login başarısız");
                return null;
            }
        }

        /// <summary>
        /// Pushes one package's stored JSON to the NextServer endpoint for its type, with a bearer
        /// token. When NextServer is not configured it returns true, so approval proceeds locally.
        /// A package whose JSON deserializes to null, or whose type is unknown, also returns true
        /// without any call.
        /// </summary>
        private async Task<bool> SyncPageToNextServerAsync(Dashboard.Backend.DAL.Entity.Package pack, string cachedToken = null)
        {
            var nextServer = _baseConfig?.NextServer;
            if (string.IsNullOrEmpty(nextServer)) return true;

            try
            {
                // The token comes from cachedToken if present, otherwise from a fresh login; an
                // empty string marks a failed login, which returns false.
                var token = cachedToken ?? await GetNextServerTokenAsync() ?? "";
                if (string.IsNullOrEmpty(token)) { _logger.LogWarning("SyncPageToNextServer: NextServer login başarısız"); return false; }

                string endpoint;
                string json;
                // Every type except setting gets isPublishPackage set to true before it is
                // re-serialized for the sync endpoint.
                switch (pack.PACK_Type)
                {
                    case 1: // Page
                        var page = JsonConvert.DeserializeObject<Entities.Dtos.PPage.PageModel>(pack.PACK_Object);
                        if (page == null) return true;
                        page.isPublishPackage = true;
                        endpoint = "/publish/syncpage";
                        json = JsonConvert.SerializeObject(page);
                        break;
                    case 2: // Menu
                        var menu = JsonConvert.DeserializeObject<Entities.Dtos.PMenu.MenuModel>(pack.PACK_Object);
                        if (menu == null) return true;
                        menu.isPublishPackage = true;
                        endpoint = "/publish/syncMenu";
                        json = JsonConvert.SerializeObject(menu);
                        break;
                    case 3: // File
                        var file = JsonConvert.DeserializeObject<Entities.Dtos.PFile.FileModel>(pack.PACK_Object);
                        if (file == null) return true;
                        file.isPublishPackage = true;
                        endpoint = "/publish/syncfile";
                        json = JsonConvert.SerializeObject(file);
                        break;
                    case 4: // Setting
                        var setting = JsonConvert.DeserializeObject<Entities.Dtos.PSetting.SettingModel>(pack.PACK_Object);
                        if (setting == null) return true;
                        endpoint = "/publish/syncsetting";
                        json = JsonConvert.SerializeObject(setting);
                        break;
                    case 5: // Pcom
                        var pcom = JsonConvert.DeserializeObject<Entities.Dtos.PPcom.PcomModel>(pack.PACK_Object);
                        if (pcom == null) return true;
                        pcom.isPublishPackage = true;
                        endpoint = "/publish/syncpcom";
                        json = JsonConvert.SerializeObject(pcom);
                        break;
                    default:
                        return true;
                }

                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                using var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted");
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                // The response body is read whatever the HTTP status. Only a parsed status of true
                // counts as synced; null or unparsable bodies give false, the latter through the
                // catch.
                var response = await client.PostAsync(nextServer + endpoint, httpContent);
                var body = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<SyncResult<object>>(body);
                return result?.status ?? false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error syncing pack {PackId} to next server", pack.PACK_ID);
                return false;
            }
        }

        // Static background job methods (no access to 'this' or controller-scoped fields)

        private static async Task<object> RunPackageSubmitAsync(PageIdsInput input, IPublishService publishService, int userId, ILogger logger)
        {
            // Same per-page submit loop as PackageSubmit but with explicit dependencies and its
            // own note text, so it can run in the background task. The returned anonymous object
            // becomes the job's data.
            var succeeded = new List<int>();
            var failed = new List<object>();
            var newStatuses = new Dictionary<int, string>();

            // Each page has its own try/catch, so the loop always finishes and the job completes
            // even when every page fails.
            foreach (var pageId in input.pageIds)
            {
                try
                {
                    var addInput = new AddInput { type = input.type, id = pageId, note = "AI toplu gönderim" };
                    var result = await publishService.AddPackageAsync(addInput, userId);
                    if (result.Success)
                    {
                        succeeded.Add(pageId);
                        newStatuses[pageId] = "pending";
                    }
                    else
                    {
                        failed.Add(new { pageId, error = result.Message ?? "Hata oluştu" });
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Background submit error for page {PageId}", pageId);
                    failed.Add(new { pageId, error = ex.Message });
                }
            }

            return new { succeeded, failed, newStatuses };
        }

        /// <summary>
        /// Background version of ApproveOrPublishAsync. It takes its services as parameters and
        /// throws when the user is missing, which the caller's task turns into a failed job. The
        /// USR_Pages access check is not repeated here; PackageApproveAll runs it before starting
        /// the job.
        /// </summary>
        private static async Task<object> RunApproveOrPublishAsync(PageIdsInput input,
            IPageService pageService, IPublishService publishService, IUserService userService,
            IHttpClientFactory clientFactory, BaseConfig baseConfig, ILogger logger, int userId)
        {
            var user = userService.GetById(userId);
            if (user?.Data == null)
                throw new InvalidOperationException("Kullanıcı bulunamadı");

            var pendingResult = await publishService.GetPackageListByStatusAndPageIdsAsync(0, input.pageIds);
            var pendingPacks = pendingResult.Data ?? new List<Dashboard.Backend.DAL.Entity.Package>();

            var succeeded = new List<int>();
            var failed = new List<object>();
            var newStatuses = new Dictionary<int, string>();

            var bgPageIdList = new List<int>(input.pageIds);
            var bgApprovePageDict = bgPageIdList.Count > 0
                ? pageService.GetPageListWithPredicate(p => bgPageIdList.Contains(p.PAG_ID))?.Data
                      ?.ToDictionary(p => p.PAG_ID) ?? new Dictionary<int, Dashboard.Backend.DAL.Entity.Page>()
                : new Dictionary<int, Dashboard.Backend.DAL.Entity.Page>();

            var bgModifiedPages = new List<Dashboard.Backend.DAL.Entity.Page>();
            var bgSyncedPacks = new List<Dashboard.Backend.DAL.Entity.Package>();

            // The token comes from GetServerTokenAsync (sync-login with the upload credentials),
            // not from the API-key login used by the synchronous path.
            string bgNextServerToken = await GetServerTokenAsync(clientFactory, baseConfig, logger);

            foreach (var pageId in input.pageIds)
            {
                var packs = pendingPacks.Where(p => p.PACK_PageID == pageId).ToList();
                if (!packs.Any())
                {
                    failed.Add(new { pageId, error = "Bekleyen paket bulunamadı" });
                    continue;
                }

                bool pageSucceeded = false;
                bool pageUpdated = false;
                foreach (var pack in packs)
                {
                    try
                    {
                        // A null bgNextServerToken makes SyncPageAsync log in again for each
                        // package.
                        bool synced = await SyncPageAsync(pack, clientFactory, baseConfig, logger, bgNextServerToken);
                        if (synced)
                        {
                            if (!pageUpdated && bgApprovePageDict.TryGetValue(pageId, out var page))
                            {
                                page.PAG_PublishStatus = 1;
                                bgModifiedPages.Add(page);
                                pageUpdated = true;
                            }
                            pack.PACK_ApproveUserID = user.Data.USR_ID;
                            pack.PACK_ApproveDate = DateTime.Now;
                            pack.PACK_Status = 1;
                            bgSyncedPacks.Add(pack);
                            pageSucceeded = true;
                        }
                        else
                        {
                            failed.Add(new { pageId, packId = pack.PACK_ID, error = "Sunucu senkronizasyonu başarısız" });
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Background approve error for package {PackId} page {PageId}", pack.PACK_ID, pageId);
                        failed.Add(new { pageId, packId = pack.PACK_ID, error = ex.Message });
                    }
                }

                if (pageSucceeded)
                {
                    succeeded.Add(pageId);
                    newStatuses[pageId] = "live";
                }
            }

            // Batch update all modified pages and packages
            if (bgModifiedPages.Any())
                pageService.UpdateRange(bgModifiedPages);
            if (bgSyncedPacks.Any())
                await publishService.UpdatePackagesRangeAsync(bgSyncedPacks);

            return new { succeeded, failed, newStatuses };
        }

        /// <summary>
        /// Logs in to NextServer's sync-login with the configured upload username and password and
        /// an empty deviceId, and returns the token. It returns null when NextServer is not set or
        /// any exception occurs; the HTTP status is not checked.
        /// </summary>
        private static async Task<string> GetServerTokenAsync(IHttpClientFactory clientFactory, BaseConfig baseConfig, ILogger logger)
        {
            var nextServer = baseConfig?.NextServer;
            if (string.IsNullOrEmpty(nextServer)) return null;
            try
            {
                var json = JsonConvert.SerializeObject(new { username = baseConfig.UploadPathUsername, password = baseConfig.UploadPathPassword, deviceId = "" });
                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                using var client = clientFactory.CreateClient("HttpClientWithSSLUntrusted");
                var resp = await client.PostAsync(nextServer + "/auth/sync-login", httpContent);
                return JsonConvert.DeserializeObject<LoginResponseDto>(await resp.Content.ReadAsStringAsync())?.Data?.Token;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "GetServerTokenAsync: NextServer login başarısız");
                return null;
            }
        }

        /// <summary>
        /// Static twin of SyncPageToNextServerAsync: same type switch, endpoints and result rule,
        /// but with the dependencies passed in. Tokens are refreshed through GetServerTokenAsync.
        /// </summary>
        private static async Task<bool> SyncPageAsync(Dashboard.Backend.DAL.Entity.Package pack, IHttpClientFactory clientFactory, BaseConfig baseConfig, ILogger logger, string cachedToken = null)
        {
            var nextServer = baseConfig?.NextServer;
            if (string.IsNullOrEmpty(nextServer)) return true;

            try
            {
                var token = cachedToken ?? await GetServerTokenAsync(clientFactory, baseConfig, logger) ?? "";
                if (string.IsNullOrEmpty(token)) { logger.LogWarning("SyncPageAsync: NextServer login başarısız"); return false; }

                string endpoint;
                string json;
                switch (pack.PACK_Type)
                {
                    case 1:
                        var page = JsonConvert.DeserializeObject<Entities.Dtos.PPage.PageModel>(pack.PACK_Object);
                        if (page == null) return true;
                        page.isPublishPackage = true;
                        endpoint = "/publish/syncpage";
                        json = JsonConvert.SerializeObject(page);
                        break;
                    case 2:
                        var menu = JsonConvert.DeserializeObject<Entities.Dtos.PMenu.MenuModel>(pack.PACK_Object);
                        if (menu == null) return true;
                        menu.isPublishPackage = true;
                        endpoint = "/publish/syncMenu";
                        json = JsonConvert.SerializeObject(menu);
                        break;
                    case 3:
                        var file = JsonConvert.DeserializeObject<Entities.Dtos.PFile.FileModel>(pack.PACK_Object);
                        if (file == null) return true;
                        file.isPublishPackage = true;
                        endpoint = "/publish/syncfile";
                        json = JsonConvert.SerializeObject(file);
                        break;
                    case 4:
                        var setting = JsonConvert.DeserializeObject<Entities.Dtos.PSetting.SettingModel>(pack.PACK_Object);
                        if (setting == null) return true;
                        endpoint = "/publish/syncsetting";
                        json = JsonConvert.SerializeObject(setting);
                        break;
                    case 5:
                        var pcom = JsonConvert.DeserializeObject<Entities.Dtos.PPcom.PcomModel>(pack.PACK_Object);
                        if (pcom == null) return true;
                        pcom.isPublishPackage = true;
                        endpoint = "/publish/syncpcom";
                        json = JsonConvert.SerializeObject(pcom);
                        break;
                    default:
                        return true;
                }

                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                using var client = clientFactory.CreateClient("HttpClientWithSSLUntrusted");
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                var response = await client.PostAsync(nextServer + endpoint, httpContent);
                var body = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<SyncResult<object>>(body);
                return result?.status ?? false;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "SyncPageAsync error for pack {PackId}", pack.PACK_ID);
                return false;
            }
        }

        /// <summary>
        /// The projection target for ContentSearch, so GetListWithType fills only these six
        /// component properties instead of whole entities.
        /// </summary>
        private sealed class PcomRow
        {
            public int PCOM_ID { get; set; }
            public int PCOM_PageID { get; set; }
            public int PCOM_ComponentID { get; set; }
            public string PCOM_Name { get; set; }
            public string PCOM_Value { get; set; }
            public string PCOM_ValueTag { get; set; }
        }

        /// <summary>
        /// Adds a match for one field using plain IndexOf with no flattening, and a 30-character
        /// context window like ContentSearch's. Null or empty fields and fields without the query
        /// add nothing.
        /// </summary>
        private static void TryAddMatch(Dashboard.Backend.DAL.Entity.PageComponent pcom,
            string fieldName, string fieldValue, string query,
            StringComparison comparison, List<object> matches)
        {
            if (string.IsNullOrEmpty(fieldValue)) return;
            int idx = fieldValue.IndexOf(query, comparison);
            if (idx < 0) return;

            int start = Math.Max(0, idx - 30);
            int end = Math.Min(fieldValue.Length, idx + query.Length + 30);
            string context = fieldValue.Substring(start, end - start);

            matches.Add(new
            {
                pageId = pcom.PCOM_PageID,
                pcomId = pcom.PCOM_ID,
                field = fieldName,
                context = context,
                offset = idx
            });
        }

        /// <summary>
        /// A hit is a whole word when the characters just before and just after it are absent or
        /// are neither letters nor digits. For example, "cat" in "cats" fails because 's' follows;
        /// underscores and punctuation count as boundaries.
        /// </summary>
        private static bool IsWordBoundary(string s, int start, int len)
        {
            int prevIdx = start - 1;
            int nextIdx = start + len;
            bool prevOk = prevIdx < 0 || !char.IsLetterOrDigit(s[prevIdx]);
            bool nextOk = nextIdx >= s.Length || !char.IsLetterOrDigit(s[nextIdx]);
            return prevOk && nextOk;
        }

        /// <summary>
        /// Scans left to right and copies text between hits. With wholeWord, a hit inside a longer
        /// word is copied unchanged and the search resumes after it. For example, "cat cats" with
        /// find "cat", replace "dog" and wholeWord true gives "dog cats".
        /// </summary>
        private static string ReplaceAll(string input, string find, string replaceWith, StringComparison comparison, bool wholeWord = false)
        {
            var sb = new System.Text.StringBuilder();
            int last = 0;
            while (true)
            {
                int idx = input.IndexOf(find, last, comparison);
                if (idx < 0)
                {
                    sb.Append(input, last, input.Length - last);
                    break;
                }
                if (wholeWord && !IsWordBoundary(input, idx, find.Length))
                {
                    sb.Append(input, last, idx - last + find.Length);
                    last = idx + find.Length;
                    continue;
                }
                sb.Append(input, last, idx - last);
                sb.Append(replaceWith);
                last = idx + find.Length;
            }
            return sb.ToString();
        }

        // -----------------------------------------------------------------
        // İçerik meta analizi için RegEx önbelleği (MCP tool'ları)
        // -----------------------------------------------------------------

        // <img> tag'lerini yakala — self-closing veya açık
        private static readonly System.Text.RegularExpressions.Regex _imgRx =
            new(@"<img\b[^>]*\/?>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline);

        // img tag içindeki alt="..." veya alt='...' attribute'unu yakala
        private static readonly System.Text.RegularExpressions.Regex _altAttrRx =
            new(@"\balt\s*=\s*(?:""([^""]*)""|'([^']*)')", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        // içindeki src=...
        private static readonly System.Text.RegularExpressions.Regex _srcAttrRx =
            new(@"\bsrc\s*=\s*(?:""([^""]*)""|'([^']*)')", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        // href attribute değerini eşleştir (link taraması)
        private static readonly System.Text.RegularExpressions.Regex _hrefRx =
            new(@"href\s*=\s*[""']([^""']+)[""']", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Each heading regex captures the inner HTML up to the first matching closing tag.
        /// Singleline lets a heading span lines, and IgnoreCase also accepts upper-case tags.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _h1Rx =
            new(@"<h1\b[^>]*>(.*?)</h1>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline);
        private static readonly System.Text.RegularExpressions.Regex _h2Rx =
            new(@"<h2\b[^>]*>(.*?)</h2>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline);
        private static readonly System.Text.RegularExpressions.Regex _h3Rx =
            new(@"<h3\b[^>]*>(.*?)</h3>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline);
        /// <summary>
        /// Matches anything from &lt; to the next &gt;. It strips tags in ContentAnalyze, in the
        /// keyword body text and inside ExtractText.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _htmlTagRx =
            new(@"<[^>]+>", System.Text.RegularExpressions.RegexOptions.Compiled);

        // -----------------------------------------------------------------
        // MCP / SEO tool'larında kullanılan bazı DTO'lar
        // -----------------------------------------------------------------

        public class ContentReplaceInput
        {
            /// <summary>
            /// Request body for content/replace. find and replaceWith default to empty strings, and
            /// replaceWholeValue and wholeWord default to false.
            /// </summary>
            public int? rootPageId { get; set; }
            public string rootPath { get; set; }
            public int[] pcomIds { get; set; }
            public int? componentId { get; set; }
            public string find { get; set; } = "";
            public string replaceWith { get; set; } = "";
            public bool replaceWholeValue { get; set; }
            public bool wholeWord { get; set; }
            public bool? recursive { get; set; } = true;
            public bool? caseSensitive { get; set; } = false;
            /// <summary>
            /// Defaults to a preview, so a client must send false explicitly before anything is
            /// saved.
            /// </summary>
            public bool dryRun { get; set; } = true;
        }

        public class PageIdsInput
        {
            /// <summary>
            /// The empty default makes the loops over pageIds run zero times instead of failing on
            /// null.
            /// </summary>
            public int[] pageIds { get; set; } = Array.Empty<int>();
            /// <summary>
            /// Passed through as AddInput.type in the submit paths.
            /// </summary>
            public int type { get; set; } = 1;
        }

        public class PageRejectInput
        {
            public int[] pageIds { get; set; } = Array.Empty<int>();
            /// <summary>
            /// Optional; when it is null or empty, the package keeps its existing note.
            /// </summary>
            public string reason { get; set; }
        }

        /// <summary>
        /// Returns the inner text of each regex match with nested tags removed and the ends
        /// trimmed. Matches that are blank after stripping are skipped.
        /// </summary>
        private static System.Collections.Generic.List<string> ExtractText(string html, System.Text.RegularExpressions.Regex rx)
        {
            var list = new System.Collections.Generic.List<string>();
            foreach (System.Text.RegularExpressions.Match m in rx.Matches(html))
            {
                var raw = m.Groups[1].Value;
                var text = _htmlTagRx.Replace(raw, "").Trim();
                if (!string.IsNullOrWhiteSpace(text)) list.Add(text);
            }
            return list;
        }

        /// <summary>
        /// Writes each UTF-16 code unit as U+XXXX followed by the character, separated by spaces; a
        /// character outside the BMP appears as its two surrogate units. For example, "Aé" gives
        /// "U+0041(A) U+00E9(é)". null stays null.
        /// </summary>
        internal static string YieldCodepointDebug(string s) => s == null ? null : string.Join(" ", s.Select(c => $"U+{(int)c:X4}({c})"));

        /// <summary>
        /// Records a from/to pair only when the new value is non-null and differs from the old one
        /// by ordinal string equality.
        /// </summary>
        private static void Diff(string field, string oldVal, string newVal, Dictionary<string, object> changes)
        {
            if (newVal == null || oldVal == newVal) return;
            changes[field] = new { from = oldVal, to = newVal };
        }

        /// <summary>
        /// Shape of the NextServer login reply. Only Data.Token is read; Success is deserialized
        /// but not checked.
        /// </summary>
        private class LoginResponseDto { public bool Success { get; set; } public LoginDataDto Data { get; set; } }
        private class LoginDataDto { public string Token { get; set; } }
    }
}
