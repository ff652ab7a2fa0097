using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Net.Http;
using System.Security;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc;
using Dashboard.Backend.BLL.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.DTO.Page;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.DTO.Response.Cache;
using Dashboard.Backend.BLL.DTO.Response.Transfer;
using Newtonsoft.Json.Linq;
using Dashboard.Backend.BLL.Interfaces.Managers;
using AutoMapper;

namespace Dashboard.Backend.Controllers
{
    /// <summary>
    /// The "[controller]/" template resolves to "Page/" from the class name, so every action path
    /// below is relative to it; the class-level Authorize means every action needs an authenticated
    /// user, and some actions add a numbered permission policy on top.
    /// </summary>
    [Route("[controller]/")]
    [ApiController]
    [Authorize]
    public class PageController : Controller
    {
        /// <summary>
        /// Filled only by Recursive, which appends one URL per visited page; nothing in the class
        /// clears it, so it grows for as long as this controller instance lives.
        /// </summary>
        private List<string> _pageList = new List<string>();
        /// <summary>
        /// Read by key at request time: BaseConfig:UploadPath, UiDomain, BaseConfig:UiDomain and
        /// the BaseConfig cache-clearing keys are the entries this controller looks up.
        /// </summary>
        public IConfiguration Configuration { get; }
        private IPageService _PageService;
        private IPageTypeService _PageTypeService;
        private IPageComponentService _pageComponentService;
        private IComponentService _componentService;
        private IComponentTypeService _componentTypeService;
        private IMapper _mapper;
        private ILogService _logService;
        private IUserService _userService;
        private IAuthManager _authManager;
        private IContainerService _containerService;
        private readonly ILogger<PageController> _logger;
        private readonly IVersionService _versionService;
        /// <summary>
        /// Dependency injection supplies every collaborator; the constructor only stores them and
        /// performs no checks or calls.
        /// </summary>
        public PageController(IComponentTypeService componentTypeService, IComponentService componentService, IPageComponentService pageComponentService, IPageTypeService PageTypeService, IMapper mapper, IPageService PageService, IConfiguration configuration, ILogService logService, IUserService userService, IAuthManager authManager, IContainerService containerService, ILogger<PageController> logger, IVersionService versionService)
        {
            // Exposed publicly so the static-free helpers and actions all read the same
            // configuration instance.
            Configuration = configuration;
            _PageService = PageService;
            _PageTypeService = PageTypeService;
            _pageComponentService = pageComponentService;
            _componentService = componentService;
            _componentTypeService = componentTypeService;
            _mapper = mapper;
            _logService = logService;
            _userService = userService;
            _authManager = authManager;
            _containerService = containerService;
            _logger = logger;
            _versionService = versionService;
        }

        /// <summary>
        /// Returns the pages directly under one parent, with a parentId of 0 selecting root pages
        /// (those whose PAG_ParentID is null) and any other value matching PAG_ParentID exactly.
        /// </summary>
        [HttpGet("list")]
        [Authorize(Policy = "Permissions:500")]
        public async Task<GenericResponse<List<PageDto>>> List(int? parentId, int publishstatus = 0)
        {
            var response = new GenericResponse<List<PageDto>>();
            List<Page> pages = new List<Page>();
            try
            {
                // Each "Pages" claim holds one page ID as text; when the user has no such claims
                // the list is empty and no page-level restriction applies.
                var allowedPage = HttpContext.User.Claims.Where(t => t.Type == "Pages").Select(s => s.Value).ToList();
                
                // With claims present, a page is kept only if its PAG_ID, turned into a string,
                // equals one of the claim values, so claim "12" admits page 12 and nothing beneath
                // it unless those IDs are also listed.
                if(allowedPage.Count > 0)
                {
                    // Kullanici icin izin verilen sayfalari getiriyoruz
                    pages = _PageService.GetPageListWithPredicateWithSelect<Page>(t => (parentId == 0 ? t.PAG_ParentID == null : t.PAG_ParentID == parentId) && allowedPage.Contains(t.PAG_ID.ToString()), t => new Page() { PAG_Title = t.PAG_Title, PAG_ID = t.PAG_ID, PAG_Status = t.PAG_Status, PAG_Slug = t.PAG_Slug, PAG_Order = t.PAG_Order, PAG_ParentID = t.PAG_ParentID, PAG_Lang = t.PAG_Lang, PAG_TypeName = _PageTypeService.GetById(t.PAG_TypeID.Value).PGT_Name, PAG_PublishStatus = t.PAG_PublishStatus }).OrderBy(t => t.PAG_Order).ThenByDescending(t => t.PAG_ID).ToList();
                }
                else
                {
                    // PAG_TypeName is looked up through the page type service for each selected
                    // page, and PAG_TypeID.Value throws when a page has no type, which the catch
                    // below turns into the generic error. Sorting is by PAG_Order ascending, then
                    // by newest ID: orders 1, 1, 2 with IDs 5, 9, 3 come out as 9, 5, 3.
                    pages = _PageService.GetPageListWithPredicateWithSelect<Page>(t => (parentId == 0 ? t.PAG_ParentID == null : t.PAG_ParentID == parentId), t => new Page() { PAG_Title = t.PAG_Title, PAG_ID = t.PAG_ID, PAG_Status = t.PAG_Status, PAG_Slug = t.PAG_Slug, PAG_Order = t.PAG_Order, PAG_ParentID = t.PAG_ParentID, PAG_Lang = t.PAG_Lang, PAG_TypeName = _PageTypeService.GetById(t.PAG_TypeID.Value).PGT_Name, PAG_PublishStatus = t.PAG_PublishStatus }).OrderBy(t => t.PAG_Order).ThenByDescending(t => t.PAG_ID).ToList();
                }

                // The upload path must be configured; a missing key leaves it null and the
                // EndsWith call below throws into the generic error branch.
                string uploadPath = Configuration["BaseConfig:UploadPath"];

                foreach (Page item in pages)
                {
                    // GetFullSlug gives the page's slug path, which is then turned into a preview
                    // address.
                    item.Preview = _PageService.GetFullSlug(item);
                    // One trailing slash is trimmed before joining so the result has a single
                    // separator: "files/" with slug path "about/team" gives "files/about/team",
                    // and "files" gives the same.
                    item.Preview = (uploadPath.EndsWith("/") ? uploadPath.Substring(0, uploadPath.Length - 1) : uploadPath) + "/" + item.Preview;
                }

                // Mapping happens after Preview is set so the DTO carries the built address.
                List<PageDto> pageDtoList = _mapper.Map<List<PageDto>>(pages);
                response.data = pageDtoList;
                response.success = true;
                // totalCount is simply the number of pages returned; the action does no paging.
                response.totalCount = pages.Count;
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Page/List");
                response.message = "Bir hata oluştu";
                response.success = false;
                return response;
            }
        }

        /// <summary>
        /// Returns "id|title" strings for pages with status 1 and publish status 0 that the current
        /// user may access, optionally limited to one page type.
        /// </summary>
        [HttpGet("multipages")]
        [Authorize]
        public async Task<GenericResponse<List<string>>> MultiPages(int typeid)
        {
            var response = new GenericResponse<List<string>>();
            try
            {
                var confirmedPagesList = new List<Dashboard.Backend.BLL.DTO.Response.Page.MultiModelDto>();
                List<string> confirmedPagesString = new List<string>();

                // Tum sayfalar
                var DbContent = _PageService.GetList(false).Data;
                // The service-level filter applies the user's "Pages" claims taken from the
                // current HttpContext before any status filtering.
                DbContent = _PageService.GetAllowedPages(DbContent, HttpContext);

                List<Page> DbContentFilter = new List<Page>();

                // Sadece acik sayfalar
                if (typeid == 0)
                {
                    // A typeid of 0 means any page type; only the status and publish-status
                    // conditions apply.
                    DbContentFilter = DbContent.Where(t => t.PAG_Status == 1 && t.PAG_PublishStatus == 0).ToList();
                }
                else
                {
                    // A non-zero typeid must equal PAG_TypeID exactly, so pages with no type never
                    // match.
                    DbContentFilter = DbContent.Where(t => t.PAG_Status == 1 && t.PAG_TypeID == typeid && t.PAG_PublishStatus == 0).ToList();
                }

                // Each entry joins ID and title with a pipe: page 12 titled "About" becomes
                // "12|About".
                confirmedPagesString = DbContentFilter.Select(t => $"{t.PAG_ID}|{t.PAG_Title}").ToList();

                response.data = confirmedPagesString;
                response.success = true;
                return response;
            }
            catch (Exception e)
            {
                // Only message is set here; success is left as the response object was created.
                _logger.LogError(e, "Error in Page/MultiPages");
                response.message = "Bir hata oluştu";
                return response;
            }
        }

        /// <summary>
        /// Builds a flat, depth-first list of the pages in one language, each titled with its full
        /// slug path, optionally headed by a synthetic root entry with Id 0.
        /// </summary>
        [HttpGet("listwithlang")]
        [Authorize]
        public async Task<GenericResponse<List<PageDto>>> ListWithLang(string lang = "tr", bool withRoot = false)
        {
            var response = new GenericResponse<List<PageDto>>();
            try
            {
                // Only the literal text "null" from the query string is mapped to "tr"; an actual
                // null lang stays null and then matches only pages whose PAG_Lang is null.
                if (lang != null)
                {
                    if (lang == "null")
                    {
                        lang = "tr";
                    }
                }

                // The view model only carries the ordered page list between the tree walk and the
                // mapping.
                PageViewModel vm = new PageViewModel();

                // One query loads every page with just the fields needed for the tree and slug
                // paths, so the tree is built without further database calls.
                var data = _PageService.GetListWithType<Page>(t => true, t => new Page()
                {
                    PAG_ID = t.PAG_ID,
                    PAG_ParentID = t.PAG_ParentID,
                    PAG_Title = t.PAG_Title,
                    PAG_Slug = t.PAG_Slug,
                    PAG_Lang = t.PAG_Lang,
                    Preview = t.Preview,
                    PAG_Order = t.PAG_Order
                }).Data;
                // Only pages in the requested language become tree nodes, while slug lookups below
                // still use the unfiltered list so a parent in another language can still
                // contribute its slug.
                var filteredData = data.Where(t => t.PAG_Lang == lang).ToList();

                // Bellekte indeks olustururuyoruz
                var idLookup = data.GroupBy(t => t.PAG_ID).ToDictionary(g => g.Key, g => g.First());
                // The ID dictionary keeps the first row per ID so duplicate IDs cannot make
                // ToDictionary throw; the children lookup groups pages by parent ID, and root
                // pages sit under the null key.
                var childrenLookup = filteredData.ToLookup(t => t.PAG_ParentID);

                // FullSlug hesaplaması için ortak bir cache
                var fullSlugCache = new Dictionary<int, string>();

                // Starting from the null key means only pages reachable from a root in the same
                // language are included; a page whose parent is in another language, or missing,
                // is left out of the result.
                vm.Pages = orderByParent(childrenLookup, idLookup, fullSlugCache);
                List<PageDto> pageDtoList = _mapper.Map<List<PageDto>>(vm.Pages);

                // The root entry is added only when withRoot is set and the language is "tr", so
                // the title chosen here is the Turkish root label.
                if (withRoot && lang == "tr")
                {
                    pageDtoList.Insert(0, new PageDto()
                    {
                        Id = 0,
                        Ids = "0",
                        Title = (lang == "tr") ? Messages.RootPageTR : Messages.RootPageEn
                    });
                }

                // Ids is rebuilt from Id for every entry, including the root entry, which stays
                // "0".
                foreach (var item in pageDtoList)
                {
                    item.Ids = item.Id.ToString();
                }

                response.data = pageDtoList;
                response.success = true;
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Page/ListWithLang");
                response.message = "Bir hata oluştu";
                response.success = false;
                return response;
            }
        }

        /// <summary>
        /// Searches all pages by title, case-insensitively by upper-casing both sides, then narrows
        /// the hits to pages the user may access and returns them with full slug paths.
        /// </summary>
        [HttpGet("pagesearch")]
        [Authorize]
        public async Task<GenericResponse<List<PageDto>>> PageSearch(string? title)
        {
            var response = new GenericResponse<List<PageDto>>();
            List<Page> confirmedPage = new List<Page>();
            try
            {
                // The service result carries its own success flag and message, which are passed
                // straight through on failure.
                var DbContent = _PageService.GetList(false);

                if (!DbContent.Success)
                {
                    response.message = DbContent.Message;
                    response.success = false;
                    return response;
                }
                else
                {
                    // A null, empty or whitespace title leaves the result list empty, so such a
                    // search always ends with the not-found message.
                    if(!string.IsNullOrWhiteSpace(title))
                    {
                        // Kullanicinin arama yaparken girdigi kelimenin alanda gectigi sayfalar
                        confirmedPage = DbContent.Data.Where(t => !string.IsNullOrWhiteSpace(t.PAG_Title) && t.PAG_Title.ToUpper().Contains(title.ToUpper())).OrderBy(t => t.PAG_Order).ThenByDescending(t => t.PAG_ID).ToList();
                    }

                    // This not-found check runs before the permission filter; if every hit is
                    // filtered out afterwards, the action still succeeds with an empty list.
                    if (!confirmedPage.Any())
                    {
                        response.success = false;
                        response.message = "Aradığınız kriterlere uygun sayfa bulunamadı.";
                        return response;
                    }

                    // Permission filtering uses the "Pages" claims of the current request; with no
                    // such claims every hit is kept.
                    confirmedPage = _PageService.GetAllowedPages(confirmedPage, HttpContext);

                    // Url seçimi için
                    foreach (Page item in confirmedPage)
                    {
                        // The full slug path replaces PAG_Slug so the DTO's slug field carries the
                        // whole path, and Preview becomes that path prefixed by the UiDomain value
                        // and a slash: "about/team" gives UiDomain plus "/about/team".
                        item.Preview = _PageService.GetFullSlug(item);
                        item.PAG_Slug = item.Preview;
                        item.Preview = Configuration["UiDomain"] + "/" + item.Preview;
                    }

                    List<PageDto> confirmedPageDto = new List<PageDto>();
                    // Mapping is skipped when nothing is left, so the response then holds an empty
                    // list rather than a mapped one.
                    if (confirmedPage.Any())
                    {
                        confirmedPageDto = _mapper.Map<List<PageDto>>(confirmedPage);
                    }

                    response.data = confirmedPageDto;
                    response.success = true;
                    return response;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Page/PageSearch");
                response.message = "Bir hata oluştu";
                response.success = false;
                return response;
            }
        }

        // Multi-language extra column helper
        [NonAction]
        [Authorize(Policy = "Permissions:500")]
        private static List<Language> ParseLanguages(string? raw)
        {
            // Accepts either a bare JSON array of Language objects or an object whose "languages"
            // key holds that array; blank input, JSON null, unparsable text or an object without
            // that exact key all yield an empty list, so callers never receive null and nothing is
            // thrown.
            if (string.IsNullOrWhiteSpace(raw)) return new List<Language>();
            try
            {
                var arr = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Language>>(raw);
                // Deserializing the text "null" returns null, which is replaced with an empty list
                // here.
                return arr ?? new List<Language>();
            }
            catch
            {
                // Maybe wrapped { "languages": [...] }
                try
                {
                    // The fallback is reached only when the array form fails; the key must be
                    // exactly "languages", and any other keys in the object are ignored.
                    var wrapper = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, List<Language>>>(raw);
                    if (wrapper != null && wrapper.TryGetValue("languages", out var arr)) return arr ?? new List<Language>();
                } catch { }
            }
            
            return new List<Language>();
        }


        /// <summary>
        /// Loads one page and, when the user has "Pages" claims, returns it only if the page
        /// service permits that page for those claims; otherwise the flow falls through to the
        /// not-found response at the end.
        /// </summary>
        [HttpGet("detail")]//api/Page/detail
        public async Task<GenericResponse<PageDto>> Detail(int pageID)
        {
            GenericResponse<PageDto> response = new GenericResponse<PageDto>();

            try
            {
                // An empty claim list means no page-level restriction, so the loaded page is used
                // directly.
                var permittedPages = HttpContext.User.Claims.Where(t => t.Type == "Pages").Select(s => s.Value).ToList();

                // A failed lookup returns the not-found message immediately, before any permission
                // work.
                var DbContent = _PageService.GetById(pageID);
                if (!DbContent.Success)
                {
                    response.message = Messages.ContentNotFound;
                    response.success = false;
                    return response;
                }

                Page result = DbContent.Data;
                // With claims present, result becomes null for a page outside the permitted set,
                // which skips the mapping block.
                if (permittedPages.Count > 0)
                {
                    result = _PageService.UserLevelAllowedPageDetail(DbContent.Data.PAG_ID, permittedPages);
                }

                if (result != null)
                {
                    // The mapped data always comes from the loaded page; result only decides
                    // whether the page may be shown.
                    var mappedPage = _mapper.Map<PageDto>(DbContent.Data);
                    if (DbContent.Success)
                    {
                        // These fields are copied by hand after mapping, so they are set even when
                        // the mapper configuration does not cover them.
                        mappedPage.SitemapParentId = DbContent.Data.PAG_SitemapParentID;
                        mappedPage.ExtraMetaTag = DbContent.Data.PAG_ExtraMetaTag;
                        // The current-language entry pairs the page's language and ID with an
                        // address built from the UiDomain setting, a slash and the stored Preview.
                        mappedPage.Language = new Language(DbContent.Data.PAG_Lang, DbContent.Data.PAG_ID, Configuration["UiDomain"] + "/" + DbContent.Data.Preview);
                        // The stored PAG_Language JSON is parsed leniently, so a malformed value
                        // yields an empty list instead of an error.
                        mappedPage.Languages = ParseLanguages(DbContent.Data.PAG_Language);
                    }

                    // This uses the BaseConfig:UiDomain key, not UiDomain, trimming one trailing
                    // slash before joining: "site/" and "site" both give "site/" followed by the
                    // mapped preview.
                    mappedPage.Preview = (Configuration["BaseConfig:UiDomain"].EndsWith("/") ? Configuration["BaseConfig:UiDomain"].Substring(0, Configuration["BaseConfig:UiDomain"].Length - 1) : Configuration["BaseConfig:UiDomain"]) +
                        "/" +
                        mappedPage.Preview;

                    response.success = true;
                    response.data = mappedPage;
                    return response;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Page/Detail");
                response.message = "Bir hata oluştu";
                response.success = false;
                return response;
            }
            // Reached when the permission lookup returned null, so a forbidden page looks the same
            // to the caller as a missing one.
            response.message = Messages.ContentNotFound;
            response.success = false;
            return response;
        }

        /// <summary>
        /// Creates a page from the DTO: checks the caller, the parent permission and sibling slug
        /// uniqueness, adds the page, logs it, writes its language list, ensures a default
        /// container, and finally instantiates the page type's component template up to three
        /// levels deep.
        /// </summary>
        [HttpPost("Add")]//api/Page/Add
        [Authorize(Policy = "Permissions:501")]
        public async Task<GenericResponse<Page>> Add([FromBody]PageDto page)
        {
            var response = new GenericResponse<Page>();
            // Kullanıcı ID'sini token'dan al
            var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
            // The token check runs outside the try block, so an exception thrown while reading the
            // token is not turned into a GenericResponse here.
            if (currentUser == null || !currentUser.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            try
            {
                var permittedPages = HttpContext.User.Claims.Where(t => t.Type == "Pages").Select(s => s.Value).ToList();

                // Ust sayfaya yetki yok ise kullanici yeni sayfa olusturmasina izin verilmiyor.
                if (permittedPages.Count > 0)
                {
                    // A user limited by "Pages" claims may not create root pages; a ParentId of
                    // null or 0 is refused before any lookup.
                    if (page.ParentId == null || page.ParentId == 0)
                    {
                        response.success = false;
                        response.message = "Sadece yetkiniz olan sayfalarda yeni sayfa ekleyebilirsiniz";
                        return response;
                    }

                    // The parent, not the new page, must be within the permitted set for a
                    // restricted user.
                    Page permittedParentPage = _PageService.UserLevelAllowedPageDetail(page.ParentId.Value, permittedPages);
                    if (permittedParentPage == null)
                    {
                        response.success = false;
                        response.message = "Sadece yetkiniz olan sayfalarda yeni sayfa ekleyebilirsiniz";
                        return response;
                    }
                }

                var DbContent = _PageService.GetList(false);
                // Slugs must be unique among siblings, with a ParentId of 0 compared as null;
                // language is not part of this check, so an existing "about" under parent 4 blocks
                // a new "about" under 4 in any language.
                if (DbContent.Data != null && DbContent.Data.Any() && DbContent.Data.FirstOrDefault(t => t.PAG_ParentID == (page.ParentId == 0 ? null : page.ParentId) && t.PAG_Slug == page.Slug) != null)
                {
                    response.success = false;
                    response.message = "Sayfa slug'ı aynı yerde kullanılmaktadır.";
                    return response;
                }

                // TypeId goes through ToString and int.Parse, so a missing type gives an empty
                // string, a FormatException and the generic error.
                PageType pageType = _PageTypeService.GetById(int.Parse(page.TypeId.ToString()));

                // The 0-to-null normalization happens after the duplicate check, which already
                // compared 0 as null.
                if (page.ParentId == 0)
                {
                    page.ParentId = null;
                }

                Page Page = new Page();
                // The creator comes from the "id" claim; a missing or non-numeric claim leaves
                // PAG_CreatorID unset rather than failing.
                Claim claim = HttpContext.User.Claims.Where(t => t.Type == "id").Select(s => s).FirstOrDefault();
                if (int.TryParse(claim?.Value, out int parsedClaim))
                {
                    Page.PAG_CreatorID = parsedClaim; 
                }

                Page.PAG_OnlineDate = null;
                // Dates arrive as day.month.year text, optionally followed by a space and a time
                // that is discarded. For "d.m.y hh:mm", splitting on '.' gives d, m and "y hh:mm",
                // and the part before the first space of each becomes day, month and year; fewer
                // than three parts or non-numeric parts throw into the generic error.
                if (!string.IsNullOrEmpty(page.OnlineDate))
                {
                    var dateSplit = page.OnlineDate.Split('.').ToList();
                    Page.PAG_OnlineDate = new DateTime(int.Parse(dateSplit[2].Split(' ').FirstOrDefault()), int.Parse(dateSplit[1].Split(' ').FirstOrDefault()), int.Parse(dateSplit[0].Split(' ').FirstOrDefault()));
                }

                // An empty offline date leaves the page without one, as for the online date above.
                Page.PAG_OfflineDate = null;
                if (!string.IsNullOrEmpty(page.OfflineDate))
                {
                    var dateSplit = page.OfflineDate.Split('.').ToList();
                    Page.PAG_OfflineDate = new DateTime(int.Parse(dateSplit[2].Split(' ').FirstOrDefault()), int.Parse(dateSplit[1].Split(' ').FirstOrDefault()), int.Parse(dateSplit[0].Split(' ').FirstOrDefault()));
                }

                Page.PAG_Title = page.Title;
                Page.PAG_Slug = page.Slug;
                Page.PAG_Status = page.Status;
                Page.PAG_TypeID = page.TypeId;
                Page.PAG_CreateDate = DateTime.Now;
                Page.PAG_ParentID = page.ParentId;
                // Without an explicit sitemap parent, the sitemap parent follows the real parent,
                // which is already null for root pages.
                Page.PAG_SitemapParentID = page.SitemapParentId != null ? page.SitemapParentId : page.ParentId;
                // New pages always start with publish status 0.
                Page.PAG_PublishStatus = 0;
                Page.PAG_Lang = page.Lang;
                // An empty language from the DTO falls back to "tr".
                if (string.IsNullOrEmpty(Page.PAG_Lang))
                {
                    Page.PAG_Lang = "tr";
                }
                Page.PAG_Metadescription = page.Description;
                Page.PAG_Metatag = page.MetaTag;
                Page.PAG_Metatitle = page.MetaTitle;
                Page.PAG_ExtraMetaTag = page.ExtraMetaTag;
                // The CSS class is taken from the page type, not from the DTO.
                Page.PAG_CssClass = pageType.PGT_CssClass;
                Page.PAG_ShowInSearch = page.ShowInSearch;
                Page.PAG_Order = page.Order;
                // The following steps read Page.PAG_ID, so they depend on this Add having filled
                // in the new ID.
                _PageService.Add(Page);

                // Page create de bir log düşerir
                var ipAddress = GenericHelper.GetIPAddress(Request);
                // The log stores the new page as the new value with no old value.
                _logService.AddLog(currentUser.data.ToString(), "PAG_PAGE", "ADD", Page.PAG_ID, true, Dashboard.Backend.DAL.Enums.Enums.LogType.Page, ipAddress, null, Page, Page.PAG_ID);

                // The language list is constructed from the new ID, which is why it can only be
                // written after the first Add and needs the Update that follows; the Update result
                // becomes the response data.
                Page.PAG_Language = Newtonsoft.Json.JsonConvert.SerializeObject(new LanguageList(Page.PAG_ID).languages);
                var last = _PageService.Update(Page);

                // _container stays a fresh object unless a default container is created, and the
                // CON_ID check below uses that to tell whether one was added.
                Container _container = new Container();
                var containers = await _containerService.GetListByPageIdAsync(Page.PAG_ID);
                // A default container is created only when the page has none, so its component
                // template has somewhere to go.
                if (containers.Data == null || !containers.Data.Any())
                {
                    _container = _containerService.Add(new Container() { CON_PageID = Page.PAG_ID, CON_CreateDate = DateTime.Now, CON_Status = 1, CON_Name = "Default Container", CON_ParentID = null, CON_Slug = "default-container", CON_Order = 1 }).Data;
                }
                // Only a container returned by the service with a non-zero ID is appended, so the
                // component rows below can use the first container in the list.
                if (_container.CON_ID != 0)
                {
                    containers.Data ??= new List<Container>();
                    containers.Data.Add(_container);
                }

                // All component definitions are loaded once and searched in memory for every
                // template entry.
                var components = _componentService.GetList(null).Data;

                // PGT_Components is a comma-separated list of component IDs or slugs, for example
                // "3,hero,7"; componentIndex numbers them so they are stored with orders 1, 2 and
                // 3.
                if (!string.IsNullOrEmpty(pageType.PGT_Components))
                {
                    int componentIndex = 0;
                    foreach (string ComponentID in pageType.PGT_Components.Split(','))
                    {
                        componentIndex++;
                        var parsedComponentID = 0;
                        // An entry that is neither numeric nor a known slug stops the loop with a
                        // success response and a partial-creation message; the page and any
                        // components added so far stay in place.
                        if (!int.TryParse(ComponentID, out parsedComponentID) && !components.Any(t => t.COM_Slug == ComponentID))
                        {
                            response.success = true;
                            response.message = "Sayfa oluşturuldu. Fakat sayfa tipi bileşenleri eklenemedi";
                            _logger.LogError("ComponentID parse edilemedi. PageController/Add");
                            return response;
                        }

                        PageComponent PageComp = new PageComponent();

                        // ParentID 0 olan componentleri ekliyoruz. Aynı zamanda tüm componentleri veritabanına kayıt ediyoruz.
                        var component = components.FirstOrDefault(t => t.COM_ID == parsedComponentID || t.COM_Slug == ComponentID);
                        // Definitions match by ID or by slug, so a numeric entry with no matching
                        // ID ends the loop the same way, again keeping the page.
                        if(component == null)
                        {
                            response.success = true;
                            response.message = "Sayfa oluşturuldu. Fakat sayfa tipi bileşenleri eklenemedi";
                            _logger.LogError("Component bulunamadı. PageController/Add");
                            return response;
                        }

                        PageComp.PCOM_PageID = Page.PAG_ID;
                        PageComp.PCOM_ComponentID = component.COM_ID;
                        PageComp.PCOM_CreateDate = DateTime.Now;
                        PageComp.PCOM_Status = 1;
                        PageComp.PCOM_Order = componentIndex;
                        // Every component row of the template goes into the first container in the
                        // list.
                        PageComp.PCOM_ContainerID = containers.Data.FirstOrDefault().CON_ID;
                        PageComp.PCOM_Name = component.COM_Name;
                        _pageComponentService.Add(PageComp);

                        // Component types are reloaded for each template entry and used to skip
                        // definitions whose type slug is "custom_data".
                        var types = _componentTypeService.GetList().Data;
                        // Second level: definitions whose parent is the component just added,
                        // excluding "custom_data" types, each becoming a row under the new
                        // top-level row.
                        foreach (Component p in components.Where(t => t.COM_ParentID == PageComp.PCOM_ComponentID).Where(t => types.FirstOrDefault(type => type.CMT_ID == t.COM_TypeID).CMT_Slug != "custom_data").ToList())
                        {
                            var subComp = new PageComponent();
                            subComp.PCOM_PageID = Page.PAG_ID;
                            subComp.PCOM_ComponentID = p.COM_ID;
                            subComp.PCOM_CreateDate = DateTime.Now;
                            subComp.PCOM_Status = 1;
                            subComp.PCOM_Order = 1;
                            subComp.PCOM_ContainerID = containers.Data.FirstOrDefault().CON_ID;
                            // PCOM_ParentID and PCOM_MainPcomID both read PageComp.PCOM_ID, so the
                            // top-level Add must have filled the new ID first.
                            subComp.PCOM_ParentID = PageComp.PCOM_ID;
                            subComp.PCOM_Name = p.COM_Name;
                            subComp.PCOM_MainPcomID = PageComp.PCOM_ID;
                            _pageComponentService.Add(subComp);

                            // Third level: children of each second-level definition, again
                            // excluding "custom_data" types; definitions nested deeper than this
                            // are not instantiated.
                            var childs = components.Where(t => t.COM_ParentID != null && t.COM_ParentID == p.COM_ID).Where(t => types.FirstOrDefault(type => type.CMT_ID == t.COM_TypeID).CMT_Slug != "custom_data").ToList();
                            foreach (Component child in childs)
                            {
                                var subchild = new PageComponent();
                                subchild.PCOM_PageID = Page.PAG_ID;
                                subchild.PCOM_ComponentID = child.COM_ID;
                                subchild.PCOM_CreateDate = DateTime.Now;
                                subchild.PCOM_Status = 1;
                                subchild.PCOM_Order = 1;
                                // The third-level row hangs under the second-level row, while
                                // PCOM_MainPcomID still points to the top-level row of the group.
                                subchild.PCOM_ParentID = subComp.PCOM_ID;
                                subchild.PCOM_Name = child.COM_Name;
                                subchild.PCOM_ContainerID = containers.Data.FirstOrDefault().CON_ID;
                                subchild.PCOM_MainPcomID = PageComp.PCOM_ID;
                                _pageComponentService.Add(subchild);
                            }
                        }
                    }
                }

                // The data returned is the result of the Update that stored the language list.
                response.data = last.Data;
                response.success = true;
            }
            catch (Exception e)
            {

                _logger.LogError(e, "Error in Page/Add");
                response.message = "Bir hata oluştu";
                response.success = false;
                return response;
            }

            return response;
        }

        /// <summary>
        /// Updates an existing page from the DTO after permission and sibling slug checks, then
        /// takes a version snapshot and writes an audit log with the old and new values.
        /// </summary>
        [HttpPost("edit")]//api/Page/edit
        [Authorize(Policy = "Permissions:502")]
        public async Task<GenericResponse<Page>> Edit([FromBody] PageDto page)
        {
            var response = new GenericResponse<Page>();

            // As in Add, the caller check sits outside the try block.
            var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
            if (currentUser == null || !currentUser.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            try
            {
                // Güncellenen sayfa ile gelen ID'ye göre DB den bilgileri çekip formdan gelen verilerle güncelliyor
                var permittedPages = HttpContext.User.Claims.Where(t => t.Type == "Pages").Select(s => s.Value).ToList();

                // Kullanıcının üst sayfa erişimi yok ise hata mesajı dönüyoruz
                if (permittedPages.Count > 0)
                {
                    // Unlike Add, the permission check is on the edited page itself.
                    Page permittedParentPage = _PageService.UserLevelAllowedPageDetail(page.Id, permittedPages);
                    if(permittedParentPage == null)
                    {
                        response.success = false;
                        response.message = "Sadece yetkiniz olan sayfalarda güncelleme yapabilirsiniz.";
                        return response;
                    }
                }

                PageViewModel vm = new PageViewModel();
                // A ParentId of 0 is normalized to null before the duplicate query so root
                // siblings are compared with null.
                if (page.ParentId == 0) page.ParentId = null;
                // The page is loaded by the DTO's Id; a missing page gives null data and the first
                // property access below throws into the generic error.
                vm.Page = _PageService.GetById(page.Id).Data;
                var oldValue = vm.Page;

                // Sistemdeki sayfalar arasında aynı slug ve üst sayfa ID'sine erişim var mı kontrol et
                var readCurrentPage = _PageService.GetListWithType<Page>(
                    x => x.PAG_ParentID == page.ParentId && x.PAG_Slug == page.Slug && x.PAG_ID != page.Id,
                    _page => new Page() { PAG_ID = _page.PAG_ID });
                // Another page with the same parent and slug, excluding this one, blocks the edit;
                // the response is built fresh here rather than through the shared response object.
                if (readCurrentPage.Success && readCurrentPage.Data.Any())
                {
                    return new GenericResponse<Page> { success = false, message = "Sayfa slug'ı aynı yerde kullanılmaktadır." };
                }

                vm.Page.PAG_Title = page.Title;
                // PAG_OldSlug records only the first slug change and keeps it afterwards: "a" to
                // "b" stores "a", and a later "b" to "c" still leaves "a".
                if (vm.Page.PAG_Slug != page.Slug && vm.Page.PAG_OldSlug == null)
                {
                    vm.Page.PAG_OldSlug = vm.Page.PAG_Slug;
                }
                vm.Page.PAG_Slug = page.Slug;

                // Dates are cleared first, so an empty value in the DTO removes a stored date; the
                // parsing rules match Add.
                vm.Page.PAG_OnlineDate = null;
                if (!string.IsNullOrEmpty(page.OnlineDate))
                {
                    var dateSplit = page.OnlineDate.Split('.').ToList();
                    vm.Page.PAG_OnlineDate = new DateTime(int.Parse(dateSplit[2].Split(' ').FirstOrDefault()), int.Parse(dateSplit[1].Split(' ').FirstOrDefault()), int.Parse(dateSplit[0].Split(' ').FirstOrDefault()));
                }

                vm.Page.PAG_OfflineDate = null;
                if (!string.IsNullOrEmpty(page.OfflineDate))
                {
                    var dateSplit = page.OfflineDate.Split('.').ToList();
                    vm.Page.PAG_OfflineDate = new DateTime(int.Parse(dateSplit[2].Split(' ').FirstOrDefault()), int.Parse(dateSplit[1].Split(' ').FirstOrDefault()), int.Parse(dateSplit[0].Split(' ').FirstOrDefault()));
                }

                vm.Page.PAG_Status = page.Status;
                vm.Page.PAG_TypeID = page.TypeId;
                // The new parent is applied only when the ancestor walk does not reach the edited
                // page; otherwise the old parent is kept and the rest of the edit still goes
                // through.
                if (!IsUnderPage(page.ParentId, page.Id))
                {
                    vm.Page.PAG_ParentID = page.ParentId;
                }

                // The sitemap parent changes only when the DTO provides one.
                if (page.SitemapParentId != null)
                {
                    vm.Page.PAG_SitemapParentID = page.SitemapParentId;
                }
                vm.Page.PAG_Metadescription = page.Description;
                vm.Page.PAG_Metatag = page.MetaTag;
                vm.Page.PAG_RedirectUrl = page.RedirectUrl;
                vm.Page.PAG_Metatitle = page.MetaTitle;
                vm.Page.PAG_Order = page.Order;
                // The language list is replaced by the DTO's list serialized as JSON; a null list
                // is stored as the text "null", which ParseLanguages later reads as empty.
                vm.Page.PAG_Language = Newtonsoft.Json.JsonConvert.SerializeObject(page.Languages);
                vm.Page.PAG_Lang = page.Lang;
                vm.Page.PAG_ExtraMetaTag = page.ExtraMetaTag;
                vm.Page.PAG_ShowInSearch = page.ShowInSearch;
                vm.Page.PAG_ShowInSitemap = page.ShowInSitemap;
                vm.Page.PAG_CssClass = page.CssClass;
                // The version counter only advances once it has a value: 3 becomes 4, and null
                // stays null.
                vm.Page.PAG_Version = vm.Page.PAG_Version == null ? null : vm.Page.PAG_Version + 1;
                vm.Page.PAG_ModifyDate = DateTime.Now;
                vm.Page.PAG_MetaIndex = page.MetaIndex;
                vm.Page.PAG_MetaFollow = page.MetaFollow;
                // A redirect status code of 0 is treated the same as none and stored as null.
                vm.Page.PAG_RedirectStatusCode = page.RedirectStatusCode == null || page.RedirectStatusCode == 0 ? null : page.RedirectStatusCode.Value;
                // The update result decides the reported success further down.
                var state = _PageService.Update(vm.Page);
                
                // Sayfa güncellemesi sonrası versiyon snapshot'ı al
                try
                {
                    // The snapshot is taken after the update so it captures the edited state; a
                    // failure here is logged and does not change the edit's result.
                    await _versionService.CreateVersionAsync(
                        1,
                        vm.Page.PAG_ID,
                        0,
                        currentUser.data,
                        null,
                        null
                    );
                }
                catch (Exception vex)
                {
                    _logger.LogError(vex, "Sayfa versiyon snapshot alınırken hata oluştu. PageId: {PageId}", vm.Page.PAG_ID);
                }
                
                var ipAddress = GenericHelper.GetIPAddress(Request);
                // Both the loaded page object and the edited page object are passed to the audit
                // log.
                _logService.AddLog(currentUser.data.ToString(), "PAG_PAGE", "EDIT", vm.Page.PAG_ID, true, Dashboard.Backend.DAL.Enums.Enums.LogType.Page, ipAddress, oldValue, vm.Page, vm.Page.PAG_ID);

                response.data = state.Data;
                // Success and message follow the update result, even when the snapshot failed.
                response.success = state.Success;
                response.message = state.Success ? "Sayfa başarıyla güncellendi." : "Sayfa güncellenirken bir hata oluştu.";
            }
            catch (Exception e)
            {

                _logger.LogError(e, "Error in Page/Edit");
                response.message = "Bir hata oluştu";
                response.success = false;
                return response;
            }

            return response;
        }

        /// <summary>
        /// Sets only PAG_Order on one page; a missing page or a failed update returns the default
        /// response with no message.
        /// </summary>
        [HttpGet("updateorder")]//api/Page/updateorder
        [Authorize(Policy = "Permissions:502")]
        public async Task<GenericResponse<bool>> UpdateOrder(int pageId, int order)
        {
            var response = new GenericResponse<bool>();

            try
            {
                var result = _PageService.GetById(pageId);
                if (result.Success)
                {
                    var page = result.Data;
                    page.PAG_Order = order;
                    var updated = _PageService.Update(page);
                    if (updated.Success)
                    {
                        response.success = true;
                        response.data = true;
                    }
                }
                return response;
            }
            catch (Exception e)
            {

                _logger.LogError(e, "Error in Page/UpdateOrder");
                response.message = "Bir hata oluştu";
                response.success = false;
                return response;
            }
        }

        /// <summary>
        /// Re-parents a page: a parentID of null or 0 makes it a root page, otherwise the target
        /// parent must exist, differ from the page and not lie beneath it.
        /// </summary>
        [HttpGet("move")]//api/Page/move
        [Authorize(Policy = "Permissions:502")]
        public async Task<GenericResponse<bool>> Move(int? pageID, int? parentID)
        {
            var response = new GenericResponse<bool>();

            // The token result is not checked here; it is read only inside the log step, whose
            // failures are ignored.
            var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);

            try
            {
                // A null pageID makes .Value throw, which the outer catch turns into the generic
                // error.
                var pageResult = _PageService.GetById(pageID.Value);
                if (pageResult == null || !pageResult.Success)
                {
                    response.success = false;
                    response.message = "Taşınması istenen sayfa bulunamadı!";
                    return response;
                }
                var page = pageResult.Data;

                if (parentID != null && parentID.Value != 0)
                {
                    var newParentPage = _PageService.GetById(parentID.Value);
                    if (newParentPage == null || !newParentPage.Success)
                    {
                        response.success = false;
                        response.message = "Üst sayfası bulunamadı!";
                        return response;
                    }

                    // Making a page its own parent is refused with its own message before the
                    // ancestor walk.
                    if (parentID.Value == pageID.Value)
                    {
                        response.success = false;
                        response.message = "Kendi, kendinin üst sayfası olamaz!";
                        return response;
                    }

                    // Walking up from the proposed parent and reaching this page means the target
                    // is one of its descendants, so the move would create a loop.
                    if (IsUnderPage(parentID, pageID.Value))
                    {
                        response.success = false;
                        response.message = "Sayfa kendi alt sayfasının altına taşınamaz!";
                        return response;
                    }

                    page.PAG_ParentID = parentID.Value;
                }
                else
                {
                    page.PAG_ParentID = null;
                }

                // The update result is not checked; the action reports success once no exception
                // occurred.
                _PageService.Update(page);

                try
                {
                    // Logging failures are swallowed so they cannot turn a completed move into an
                    // error.
                    _logService.AddLog(currentUser.data.ToString(), "PAG_PAGE", "MOVE", page.PAG_ID, true, Dashboard.Backend.DAL.Enums.Enums.LogType.Page, GenericHelper.GetIPAddress(Request), null, page, page.PAG_ID);
                }
                catch
                {

                }


                response.success = true;
            }
            catch (Exception e)
            {
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(e, "Error in Page/Move");
                return response;
            }

            return response;
        }

        // Üst sayfa zinciri sayfanın kendisine ulaşıyorsa (kendisi ya da alt sayfalarından biri) true döner.
        [NonAction]
        private bool IsUnderPage(int? parentId, int pageId)
        {
            // Walks up from parentId one GetById call per step and reports whether pageId is
            // reached. With 3 under 2 under 1, moving 1 under 3 visits 3, 2, 1 and returns true.
            // The seen set stops a looping chain, and a missing page or a null parent ends the
            // walk with false.
            var seen = new HashSet<int>();
            for (var id = parentId; id != null && seen.Add(id.Value); id = _PageService.GetById(id.Value).Data?.PAG_ParentID)
            {
                if (id == pageId) return true;
            }
            return false;
        }

        /// <summary>
        /// Copies one page's fields into a new page, optionally under a chosen parent, then copies
        /// its containers and page components recursively into the new page.
        /// </summary>
        [HttpGet("copy")]//api/Page/copy
        [Authorize(Policy = "Permissions:502")]
        public async Task<GenericResponse<string>> Copy(int pageID, int? parentID, string newTitle = "")
        {
            var response = new GenericResponse<string>();
            PageViewModel vm = new PageViewModel();
            try
            {
                // Only the listed fields are loaded from the source page, and the new page later
                // copies a subset of them.
                var DbContent = _PageService.GetListWithType<Page>(t => t.PAG_ID == pageID, _page => new Page()
                {
                    // Sadece Id ile aranıyor.
                    PAG_ID = _page.PAG_ID,
                    PAG_Slug = _page.PAG_Slug,
                    PAG_Status = _page.PAG_Status,
                    PAG_Title = _page.PAG_Title,
                    PAG_TypeID = _page.PAG_TypeID,
                    PAG_Metadescription = _page.PAG_Metadescription,
                    PAG_Metatag = _page.PAG_Metatag,
                    PAG_Metatitle = _page.PAG_Metatitle,
                    PAG_Order = _page.PAG_Order,
                    PAG_OnlineDate = _page.PAG_OnlineDate,
                    PAG_OfflineDate = _page.PAG_OfflineDate,
                    PAG_ExtraMetaTag = _page.PAG_ExtraMetaTag,
                    PAG_CssClass = _page.PAG_CssClass,
                    PAG_Lang = _page.PAG_Lang,
                    PAG_Link = _page.PAG_Link,
                    PAG_PublishStatus = _page.PAG_PublishStatus,
                    PAG_ParentID = _page.PAG_ParentID,
                    PAG_MetaFollow = _page.PAG_MetaFollow,
                    PAG_MetaIndex = _page.PAG_MetaIndex,
                    PAG_RedirectStatusCode = _page.PAG_RedirectStatusCode,
                    PAG_RedirectUrl = _page.PAG_RedirectUrl,
                    PAG_Language = _page.PAG_Language,
                    PAG_ShowInSearch = _page.PAG_ShowInSearch,
                    PAG_ShowInSitemap = _page.PAG_ShowInSitemap
                });
                if (!DbContent.Success || !DbContent.Data.Any())
                {
                    response.success = false;
                    response.message = "Kopyalanacak Sayfa Bulunamadı!";
                    return response;
                }

                #region Sayfa Aktarımı

                Page om = null;
                // A chosen parent must exist; its data is used only to pick the new page's
                // language.
                if (parentID != null && parentID.Value != 0)
                {
                    // Yeni olusturulacak altsayfanin parentid 'sini kullancı secmis
                    var DbcontentParentPage = _PageService.GetListWithType<Page>(t => t.PAG_ID == parentID, _page => new Page()
                    {
                        // Sadece Id ile aranıyor.
                        PAG_Slug = _page.PAG_Slug,
                        PAG_Status = _page.PAG_Status,
                        PAG_Title = _page.PAG_Title,
                        PAG_TypeID = _page.PAG_TypeID,
                        PAG_Metadescription = _page.PAG_Metadescription,
                        PAG_Metatag = _page.PAG_Metatag,
                        PAG_Metatitle = _page.PAG_Metatitle,
                        PAG_Order = _page.PAG_Order,
                        PAG_OnlineDate = _page.PAG_OnlineDate,
                        PAG_OfflineDate = _page.PAG_OfflineDate,
                        PAG_ExtraMetaTag = _page.PAG_ExtraMetaTag,
                        PAG_CssClass = _page.PAG_CssClass,
                        PAG_Lang = _page.PAG_Lang,
                        PAG_Link = _page.PAG_Link,
                        PAG_PublishStatus = _page.PAG_PublishStatus,
                        PAG_ID = _page.PAG_ID,
                        PAG_CreateDate = _page.PAG_CreateDate,
                        PAG_Language = _page.PAG_Language,
                        PAG_OldSlug = _page.PAG_OldSlug,
                        PAG_ParentID = _page.PAG_ParentID,
                        PAG_ShowInSearch = _page.PAG_ShowInSearch,
                        PAG_Version = _page.PAG_Version,
                        PAG_TypeName = _page.PAG_TypeName
                    });

                    if (!DbcontentParentPage.Success || !DbcontentParentPage.Data.Any())
                    {
                        response.success = false;
                        response.message = "Kopyalanacak Üst Sayfa Bulunamadı!";
                        return response;
                    }

                    om = DbcontentParentPage.Data.FirstOrDefault();
                }

                // PAGE 

                var page = DbContent.Data.FirstOrDefault();
                // An empty title becomes the source title followed by "-Kopya".
                if (string.IsNullOrEmpty(newTitle))
                {
                    newTitle = page.PAG_Title + "-Kopya";
                }

                Page newPage = new Page();
                newPage.PAG_CreateDate = DateTime.Now;
                // The copy keeps the source parent unless a non-zero parentID was given.
                newPage.PAG_ParentID = page.PAG_ParentID;
                if (parentID != null && parentID.Value != 0)
                {
                    newPage.PAG_ParentID = parentID;
                }
                newPage.PAG_Title = newTitle;
                // When the title is unchanged and the parent is the same, the slug is generated
                // from the title plus "-Kopya"; otherwise from the new title. With the default
                // title the two differ, so the slug comes from "About-Kopya" for a page titled
                // "About".
                newPage.PAG_Slug = page.PAG_Title == newTitle && newPage.PAG_ParentID == page.PAG_ParentID ? GenericHelper.GenerateSeoLink(newTitle + "-Kopya") : GenericHelper.GenerateSeoLink(newTitle);
                newPage.PAG_Status = page.PAG_Status;
                newPage.PAG_TypeID = page.PAG_TypeID;
                newPage.PAG_Metadescription = page.PAG_Metadescription;
                newPage.PAG_Metatag = page.PAG_Metatag;
                newPage.PAG_Metatitle = page.PAG_Metatitle;
                // The copy is ordered one after the source: order 4 becomes 5, and no order stays
                // none.
                newPage.PAG_Order = (page.PAG_Order != null) ? page.PAG_Order + 1 : null;
                newPage.PAG_OnlineDate = page.PAG_OnlineDate;
                newPage.PAG_OfflineDate = page.PAG_OfflineDate;
                newPage.PAG_ExtraMetaTag = page.PAG_ExtraMetaTag;
                newPage.PAG_CssClass = page.PAG_CssClass;
                // The language comes from the chosen parent when there is one, otherwise from the
                // source page, and falls back to "tr" when that is null.
                newPage.PAG_Lang = om == null ? page.PAG_Lang ?? "tr" : om.PAG_Lang ?? "tr";
                newPage.PAG_Link = page.PAG_Link;
                newPage.PAG_PublishStatus = page.PAG_PublishStatus;
                // Add must fill the new PAG_ID, which the language list and every copied container
                // below depend on.
                _PageService.Add(newPage);

                newPage.PAG_Language = Newtonsoft.Json.JsonConvert.SerializeObject(new LanguageList(newPage.PAG_ID).languages);
                _PageService.Update(newPage);

                #endregion

                #region Component Aktarımı
                bool state = false;

                // The source page's containers are read by the source ID and recreated under the
                // new page ID.
                var containers = await _containerService.GetListByPageIdAsync(page.PAG_ID);
                if (containers.Data.Count() > 0)
                {
                    // Birinci Seviye Container ları geziyoruz
                    foreach (Container container in containers.Data)
                    {
                        // state keeps only the result of the last container processed, and stays
                        // false when the source page has no containers, which makes the response
                        // report failure even though the page itself was created.
                        state = await ContainerRecursive(container, container.CON_ParentID, newPage.PAG_ID);
                    }
                }
                #endregion

                string message = state ? Messages.Success : Messages.Error;
                response.success = state;
                response.message = message;
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Page/Copy");
                response.success = false;
                response.message = "Bir hata oluştu";
                return response;
            }
        }

        /// <summary>
        /// Soft-deletes a page by default by setting its status to -1; a hard delete removes its
        /// subpages, its component rows and the page itself, then writes an audit log.
        /// </summary>
        [HttpGet("delete")]//api/Page/delete
        [Authorize(Policy = "Permissions:503")]
        public async Task<GenericResponse<bool>> Delete(int pageID, bool isHardDelete = false)
        {
            var response = new GenericResponse<bool>();

            var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);

            try
            {
                // Kullanıcının sayfa erişimi yok ise hata mesajı dönüyoruz
                var permittedPages = HttpContext.User.Claims.Where(t => t.Type == "Pages").Select(s => s.Value).ToList();
                // A restricted user may delete only a permitted page, checked before the page is
                // even loaded.
                if (permittedPages.Count > 0 && _PageService.UserLevelAllowedPageDetail(pageID, permittedPages) == null)
                {
                    response.success = false;
                    response.message = "Sadece yetkiniz olan sayfalarda silme yapabilirsiniz.";
                    return response;
                }

                var cont = _PageService.GetById(pageID);
                if (!cont.Success)
                {
                    response.success = false;
                    response.message = "Sayfa bulunamadı.";
                    return response;
                }

                var Page = cont.Data;

                // isHardDelete false ise sayfa soft deleted olacak
                if (!isHardDelete)
                {
                    // The soft delete touches only this page; subpages and components stay as they
                    // are.
                    Page.PAG_Status = -1;
                    _PageService.Update(Page);

                    response.success = true;
                    response.data = true;
                    return response;
                }

                // Eğer isHardDelete true ise kayıt veritabanından siliniyor.
                #region Alt Kayıt kontrolü

                if(Page.PageSubList != null && Page.PageSubList.Count() > 0)
                {
                    // Subpages go in descending ID order, each through a recursive hard delete of
                    // this same action, so a whole subtree is removed before its parent; the
                    // recursive results are not inspected.
                    List<Page> subpagelist = Page.PageSubList.OrderByDescending(x => x.PAG_ID).ToList();

                    while (subpagelist.Count() > 0)
                    {
                        await Delete(subpagelist.First().PAG_ID, true);

                        subpagelist.Remove(subpagelist.First());
                    }
                }
                #endregion

                // Sayfanın kullandığı componentleri sil
                var pageComponents = _pageComponentService.GetList(x => x.PCOM_PageID == Page.PAG_ID && x.PCOM_ParentID == null).Data;

                // Only top-level rows are selected here, because componentSil removes each row's
                // descendants itself.
                if (pageComponents != null)
                {
                    foreach (PageComponent item in pageComponents.OrderByDescending(x => x.PCOM_ID).ToList())
                    {
                        componentSil(item.PCOM_ID);
                    }
                }

                // The page row is deleted only after its subpages and component rows.
                _PageService.Delete(Page);

                // Sayfa silme işleminde de log tutuyoruz.
                _logService.AddLog(currentUser.data.ToString(), "PAG_PAGE", "HARD-DELETE", Page.PAG_ID, true, Dashboard.Backend.DAL.Enums.Enums.LogType.Page, GenericHelper.GetIPAddress(Request), Page, null, Page.PAG_ID);

                response.success = true;
                response.data = true;
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Page/Delete");
                response.success = false;
                response.message = "Bir hata oluştu";
                return response;
            }
        }

        /// <summary>
        /// Restores a page by mapping it to a DTO with status 1 and sending it through Edit, so
        /// Edit's permission check, slug check, version snapshot and audit log all apply.
        /// </summary>
        [HttpGet("recoverpage")]//api/Page/recoverpage
        [Authorize(Policy = "Permissions:502")]
        public async Task<GenericResponse<bool>> RecoverPage(int pageID)
        {
            var response = new GenericResponse<bool>();
            var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
            if (currentUser == null || !currentUser.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }
            try
            {

                var page = _PageService.GetById(pageID);
                if(!page.Success)
                {
                    response.success = false;
                    response.message = "Sayfa bulunamadı.";
                    return response;
                }

                var Page = page.Data;
                var newPageDto = _mapper.Map<PageDto>(Page);
                newPageDto.Status = 1;
                // Edit is called directly as a method, so its own token check runs again on the
                // same request.
                var edited = await Edit(newPageDto);
                if (!edited.success)
                {
                    response.message = edited.message;
                    return response;
                }

                response.success = true;
                response.data = true;
                return response;
            }
            catch(Exception e)
            {
                // Hata loglama
                var ipAddress = GenericHelper.GetIPAddress(Request);
                // On failure, the audit log records the client IP in the user field together with
                // the exception message.
                _logService.AddLog(ipAddress, "PAG_PAGE", "RECOVER PAGE", pageID, false, Dashboard.Backend.DAL.Enums.Enums.LogType.Page, ipAddress, null, new
                {
                    ErrorMessage = e.Message
                });
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(e, "Error in Page/RecoverPage");
                return response;
            }
        }

        /// <summary>
        /// Maps before checking success, then returns 200 with the DTO or 400 with the service
        /// message.
        /// </summary>
        [Authorize(Policy = "Permissions:500")]
        [HttpGet("getbyid")] //api/Page/getbyid
        public IActionResult GetById(int id)
        {
            var result = _PageService.GetById(id);
            var resultDto = _mapper.Map<PageDto>(result.Data);

            if (result.Success)
            {
                return Ok(resultDto);
            }
            return BadRequest(result.Message);
        }

        /// <summary>
        /// Creates a page from a raw JSON body holding "page_info" and "data", with the page type
        /// given in the query; the parent is resolved from the URL path in page_info, then
        /// containers and component rows are built recursively from "data".
        /// </summary>
        [HttpPost("import")]
        [Authorize(Policy = "Permissions:501")]
        public async Task<GenericResponse<Page>> Import(int pageTypeId)
        {
            var response = new GenericResponse<Page>();
            var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
            if (currentUser == null || !currentUser.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            try
            {
                // Sayfa bilgisi ve içerik gövdeden JSON olarak okunuyor.
                string rawBody;
                // The body is read as text because the action binds no body parameter.
                using (var reader = new StreamReader(Request.Body))
                {
                    rawBody = await reader.ReadToEndAsync();
                }

                // Invalid JSON or a non-object root throws here and ends in the catch, whose
                // message includes the exception text.
                var root = JObject.Parse(rawBody);
                var pageInfo = root["page_info"] as JObject;
                if (pageInfo == null)
                {
                    response.success = false;
                    response.message = "page_info bulunamadı.";
                    return response;
                }

                // An unknown type ID stops the import before anything is written.
                var pageType = _PageTypeService.GetById(pageTypeId);
                if (pageType == null)
                {
                    response.success = false;
                    response.message = "Geçersiz sayfa tipi.";
                    return response;
                }

                // A missing "lang" falls back to "tr"; missing "slug" or "title" come back as null
                // and fail the check below.
                string lang = (string)pageInfo["lang"] ?? "tr";
                string slug = (string)pageInfo["slug"];
                string title = (string)pageInfo["title"];

                if (string.IsNullOrWhiteSpace(slug) || string.IsNullOrWhiteSpace(title))
                {
                    response.success = false;
                    response.message = "title/slug zorunludur.";
                    return response;
                }

                // Tam URL'i parçalayıp üst sayfa zincirini çözüyoruz.
                // "a/b/c" -> a (kök), a/b (üst), a/b/c (yaprak).
                // Üst sayfa bulunamazsa import duruyor.
                var urlSegments = ((string)pageInfo["url"] ?? string.Empty)
                    .Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
                // Only the segments before the last are resolved as the parent path: "a/b/c" looks
                // up "a/b", while a one-segment or missing URL leaves the page at the root. The
                // last segment is not used; the slug comes from page_info.
                int? parentId = null;
                if (urlSegments.Count > 1)
                {
                    var parentFull = string.Join("/", urlSegments.Take(urlSegments.Count - 1));
                    // The parent path is matched case-insensitively among pages in the import
                    // language.
                    parentId = FindPageIdByFullSlug(parentFull, lang);
                    if (!parentId.HasValue)
                    {
                        response.success = false;
                        response.message = "Üst sayfa bulunamadı: " + parentFull;
                        return response;
                    }
                }

                // Aynı yerde aynı slug varsa (kardes ayni parent ayni dil) dur.
                var existing = _PageService.GetList(false).Data ?? new List<Page>();
                // Unlike Add, this uniqueness check also compares language, so the same slug may
                // exist under the same parent in another language.
                if (existing.FirstOrDefault(x => x.PAG_ParentID == parentId && x.PAG_Slug == slug && x.PAG_Lang == lang) != null)
                {
                    response.success = false;
                    response.message = "Sayfa slug'ı aynı yerde kullanılmaktadır.";
                    return response;
                }

                // Yeni sayfa, aynı üst sayfadaki kardeşlerin en büyük sırasından sonra ekleniyor.
                var nextOrder = existing
                    .Where(x => x.PAG_ParentID == parentId)
                    .Select(x => x.PAG_Order ?? 0).DefaultIfEmpty(0).Max() + 1;

                // nextOrder puts the page after its siblings: orders 2, none and 5 count as 2, 0
                // and 5, giving 6, and no siblings gives 1. The page starts with status 1 and
                // publish status 0, shows in the sitemap unless "showInSitemap" is false, and
                // takes its CSS class from the page type.
                var page = new Page
                {
                    PAG_Title = title,
                    PAG_Slug = slug,
                    PAG_TypeID = pageTypeId,
                    PAG_SitemapParentID = parentId,
                    PAG_ParentID = parentId,
                    PAG_Lang = lang,
                    PAG_Status = 1,
                    PAG_PublishStatus = 0,
                    PAG_Order = nextOrder,
                    PAG_CreateDate = DateTime.Now,
                    PAG_Metatitle = (string)pageInfo["metaTitle"],
                    PAG_Metatag = (string)pageInfo["metaTag"],
                    PAG_Metadescription = (string)pageInfo["description"],
                    PAG_ShowInSitemap = (bool?)pageInfo["showInSitemap"] ?? true,
                    PAG_RedirectUrl = (string)pageInfo["redirectUrl"],
                    PAG_CssClass = pageType.PGT_CssClass
                };

                int createId;
                var claim = HttpContext.User.Claims.Where(t => t.Type == "id").Select(s => s.Value).FirstOrDefault();
                // The creator is set only when the "id" claim parses as an integer.
                if (int.TryParse(claim, out createId))
                {
                    page.PAG_CreatorID = createId;
                }

                // The page must be added first so its new ID can build the language list and own
                // the containers.
                _PageService.Add(page);

                page.PAG_Language = Newtonsoft.Json.JsonConvert.SerializeObject(new LanguageList(page.PAG_ID).languages);
                _PageService.Update(page);

                // Definitions and types are loaded once and passed down the whole recursive build.
                var allComponents = _componentService.GetList(null).Data ?? new List<Component>();
                var allComponentTypes = _componentTypeService.GetList().Data ?? new List<ComponentType>();

                // data'nın her elemanı bir Container (kendi subContainers'ı iç içe).
                var containerArray = (root["data"] as JArray) ?? new JArray();
                // Each array element is a top-level container; elements that are not objects
                // arrive as null and are skipped by the recursive method.
                foreach (var item in containerArray)
                {
                    ImportContainerRecursive(item as JObject, page.PAG_ID, null, allComponents, allComponentTypes);
                }

                var ip = GenericHelper.GetIPAddress(Request);
                _logService.AddLog(currentUser.data.ToString(), "PAG_PAGE", "IMPORT", page.PAG_ID, true, Dashboard.Backend.DAL.Enums.Enums.LogType.Page, ip, null, page, page.PAG_ID);

                response.success = true;
                response.data = page;
                response.message = "Sayfa ve bileşenler başarıyla oluşturuldu.";
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Page/Import");
                response.success = false;
                // Unlike the other actions, the error message returned here includes the exception
                // text.
                response.message = "Bir hata oluştu: " + e.Message;
                return response;
            }
        }

        // Verilen dildeki sayfalar arasında tam slug yolu eşleşen sayfanın id'sini bulur.
        [NonAction]
        private int? FindPageIdByFullSlug(string fullSlugPath, string lang)
        {
            // Loads every page once, computes full slug paths in memory for pages in the given
            // language, and returns the first page whose path equals fullSlugPath ignoring case,
            // or null when none does.
            var data = _PageService.GetListWithType<Page>(t => true, t => new Page()
            {
                PAG_ID = t.PAG_ID,
                PAG_ParentID = t.PAG_ParentID,
                PAG_Slug = t.PAG_Slug,
                PAG_Lang = t.PAG_Lang
            }).Data ?? new List<Page>();

            // The ID dictionary spans all languages, so a path may be built through parents in
            // another language.
            var idLookup = data.GroupBy(t => t.PAG_ID).ToDictionary(g => g.Key, g => g.First());
            var cache = new Dictionary<int, string>();

            // A fresh cache per call means repeated calls do not reuse earlier paths.
            foreach (var item in data.Where(t => t.PAG_Lang == lang))
            {
                var actual = GetFullSlugInMemory(item, idLookup, cache);
                if (string.Equals(actual, fullSlugPath, StringComparison.OrdinalIgnoreCase))
                {
                    return item.PAG_ID;
                }
            }

            return null;
        }

        [NonAction]
        private void ImportContainerRecursive(JObject containerJson, int pageId, int? parentContainerId, List<Component> allComponents, List<ComponentType> allComponentTypes)
        {
            // Null arrives for non-object array elements, which are skipped without creating
            // anything.
            if (containerJson == null) return;

            // A missing name becomes "Container", and a missing slug is generated from the name.
            var name = (string)containerJson["name"] ?? "Container";

            // A missing or null "status" or "order" becomes 1.
            var container = new Container
            {
                CON_PageID = pageId,
                CON_ParentID = parentContainerId,
                CON_CreateDate = DateTime.Now,
                CON_Status = containerJson["status"] != null ? containerJson["status"].Value<int?>() ?? 1 : 1,
                CON_Name = name,
                CON_Slug = (string)containerJson["slug"] ?? GenericHelper.GenerateSeoLink(name),
                CON_Order = containerJson["order"] != null ? containerJson["order"].Value<int?>() ?? 1 : 1,
                CON_CSS = (string)containerJson["css"]
            };
            // The service result replaces the local object so the stored CON_ID is used by the
            // rows and subcontainers below.
            container = _containerService.Add(container).Data;

            // PageComponent form şablonları pageComponents altında.
            var pageComponents = containerJson["pageComponents"] as JArray ?? new JArray();
            // pcomOrder advances only for matched entries, so slugs hero, unknown and text are
            // stored with orders 1 and 2.
            var pcomOrder = 1;
            foreach (var pc in pageComponents)
            {
                var pcomJson = pc as JObject;
                if (pcomJson == null) continue;

                var slug = (string)pcomJson["slug"];
                // Only root definitions, those with no parent, are accepted as component
                // templates; unknown slugs are logged and skipped.
                var componentDef = allComponents.FirstOrDefault(c => c.COM_Slug == slug && c.COM_ParentID == null);
                if (componentDef == null)
                {
                    _logger.LogWarning("Import: bileşen şablonu bulunamadı. slug={Slug}", slug);
                    continue;
                }

                var data = pcomJson["data"] as JObject ?? new JObject();
                var anchorId = (string)pcomJson["anchorId"];

                // The top-level row has no parent row and is added before its fields so its
                // PCOM_ID can be their parent.
                var parentPcom = NewChildPcom(pageId, container.CON_ID, null, componentDef, pcomOrder++);
                // An empty anchor is stored as null.
                parentPcom.PCOM_AnchorId = string.IsNullOrEmpty(anchorId) ? null : anchorId;
                _pageComponentService.Add(parentPcom);

                // Değerler alan bazında alt PCOM satırlarına yazılıyor.
                BuildPcomFieldsRecursive(data, componentDef, pageId, container.CON_ID, parentPcom.PCOM_ID, allComponents, allComponentTypes);
            }

            // İç içe Container'lar
            foreach (var sub in (containerJson["subContainers"] as JArray) ?? new JArray())
            {
                // Subcontainers are built after this container's components, each with this
                // container's new ID as parent.
                ImportContainerRecursive(sub as JObject, pageId, container.CON_ID, allComponents, allComponentTypes);
            }
        }

        // ref_comp tipindeki bileşenlerde alan şablonu, aynı slug'lı kök bileşenin
        // custom_data çocuğundan (yoksa kökün kendisinden) alınıyor.
        [NonAction]
        private Component ResolveFieldTemplate(Component comp, List<Component> allComponents, List<ComponentType> allComponentTypes)
        {
            // Definitions whose type slug is not "ref_comp", or whose type is unknown, are their
            // own field template.
            var type = allComponentTypes.FirstOrDefault(t => t.CMT_ID == comp.COM_TypeID);
            if (type?.CMT_Slug != "ref_comp") return comp;

            // For "ref_comp", the root definition with the same slug is looked up; without one the
            // definition itself is used.
            var root = allComponents.FirstOrDefault(c => c.COM_Slug == comp.COM_Slug && c.COM_ParentID == null);
            if (root == null) return comp;

            // The root's first child typed "custom_data" supplies the fields, falling back to the
            // root when there is none.
            var customDataChild = allComponents
                .Where(c => c.COM_ParentID == root.COM_ID && allComponentTypes.FirstOrDefault(t => t.CMT_ID == c.COM_TypeID)?.CMT_Slug == "custom_data")
                .FirstOrDefault();
            return customDataChild ?? root;
        }

        [NonAction]
        private static PageComponent NewChildPcom(int pageId, int containerId, int? parentPcomId, Component componentDef, int order)
        {
            // Only builds the row in memory; callers decide when to add it and set its value.
            return new PageComponent
            {
                PCOM_PageID = pageId,
                PCOM_ComponentID = componentDef.COM_ID,
                PCOM_ParentID = parentPcomId,
                PCOM_ContainerID = containerId,
                PCOM_Name = componentDef.COM_Name,
                PCOM_Status = 1,
                PCOM_Order = order,
                PCOM_CreateDate = DateTime.Now
            };
        }

        /// <summary>
        /// Any object with a "src" key counts as an image value, whatever other keys it has; its
        /// other keys are then not turned into field rows.
        /// </summary>
        [NonAction]
        private static bool IsImageShaped(JObject obj)
        {
            // Görsel alanı: {src, alt, title, ...}
            return obj.ContainsKey("src");
        }

        [NonAction]
        private static void ApplyImageValue(PageComponent pcom, JObject obj)
        {
            // The image address goes into PCOM_Value; alt text is read from "alt" when that key
            // exists, even as JSON null, and otherwise from "alttag".
            pcom.PCOM_Value = (string)obj["src"];
            pcom.PCOM_ValueTag = (string)(obj["alt"] ?? obj["alttag"]);
        }

        [NonAction]
        private static void ApplyLeafValue(PageComponent pcom, Component componentDef, JToken value, List<ComponentType> allComponentTypes)
        {
            // Null or JSON-null values leave the row without a value, but the caller still stores
            // the row.
            if (value == null || value.Type == JTokenType.Null) return;

            var def = allComponentTypes.FirstOrDefault(t => t.CMT_ID == componentDef.COM_TypeID);
            // For "number" definitions an integer is stored in PCOM_ValueInt; text that does not
            // parse, such as "3.5", falls through and is stored as text.
            if (def?.CMT_Slug == "number" && int.TryParse(value.ToString(), out var n))
            {
                pcom.PCOM_ValueInt = n;
                return;
            }

            // Boolean değerler küçük harfle ('true'/'false') yazılıyor.
            pcom.PCOM_Value = value.Type == JTokenType.Boolean ? value.ToString().ToLowerInvariant() : value.ToString();
        }

        // JSON verisindeki her alan, şablondaki eşleşen alt bileşen için ayrı bir PageComponent satırı olarak kaydediliyor.
        [NonAction]
        private void BuildPcomFieldsRecursive(JObject dataObj, Component parentComponentDef, int pageId, int containerId, int parentPcomId, List<Component> allComponents, List<ComponentType> allComponentTypes)
        {
            // The ref_comp resolution picks which definitions the JSON keys are matched against.
            var template = ResolveFieldTemplate(parentComponentDef, allComponents, allComponentTypes);

            // One counter numbers every row created at this level, array items included: {"title":
            // ..., "items": [a, b]} gives title order 1 and the two items 2 and 3.
            int order = 1;
            foreach (var prop in dataObj.Properties())
            {
                // Keys are matched to child definitions of the template by exact slug; unmatched
                // keys are logged, skipped and take no order number.
                var fieldDef = allComponents.FirstOrDefault(c => c.COM_ParentID == template.COM_ID && c.COM_Slug == prop.Name);
                if (fieldDef == null)
                {
                    _logger.LogWarning("Import: alan eşleşmedi. parent={Parent} field={Field}", template.COM_Slug, prop.Name);
                    continue;
                }

                var value = prop.Value;
                // Each array item becomes its own row directly under parentPcomId, all using the
                // same field definition, rather than under a row for the array.
                if (value.Type == JTokenType.Array)
                {
                    // repeater: her satır ayrı bir PCOM.
                    foreach (var item in (JArray)value)
                    {
                        var itemPcom = NewChildPcom(pageId, containerId, parentPcomId, fieldDef, order++);
                        var itemObj = item as JObject;
                        if (itemObj != null)
                        {
                            if (IsImageShaped(itemObj))
                            {
                                ApplyImageValue(itemPcom, itemObj);
                                _pageComponentService.Add(itemPcom);
                            }
                            else
                            {
                                // The row is added before recursing so its new PCOM_ID can be the
                                // parent of the nested fields.
                                _pageComponentService.Add(itemPcom);
                                BuildPcomFieldsRecursive(itemObj, fieldDef, pageId, containerId, itemPcom.PCOM_ID, allComponents, allComponentTypes);
                            }
                        }
                        else
                        {
                            // Scalar array items are stored as leaf values, so a list of strings
                            // gives one row per string.
                            ApplyLeafValue(itemPcom, fieldDef, item, allComponentTypes);
                            _pageComponentService.Add(itemPcom);
                        }
                    }
                }
                else if (value.Type == JTokenType.Object)
                {
                    var valObj = (JObject)value;
                    // A nested object becomes one row, holding either an image value or the parent
                    // of its own fields.
                    var fieldPcom = NewChildPcom(pageId, containerId, parentPcomId, fieldDef, order++);
                    if (IsImageShaped(valObj))
                    {
                        ApplyImageValue(fieldPcom, valObj);
                        _pageComponentService.Add(fieldPcom);
                    }
                    else
                    {
                        _pageComponentService.Add(fieldPcom);
                        BuildPcomFieldsRecursive(valObj, fieldDef, pageId, containerId, fieldPcom.PCOM_ID, allComponents, allComponentTypes);
                    }
                }
                else
                {
                    // string/bool/number leaf
                    var fieldPcom = NewChildPcom(pageId, containerId, parentPcomId, fieldDef, order++);
                    // Strings, booleans and numbers become a single leaf row.
                    ApplyLeafValue(fieldPcom, fieldDef, value, allComponentTypes);
                    _pageComponentService.Add(fieldPcom);
                }
            }
        }

        /// <summary>
        /// Asks each configured backend cache server, then each front-end cache URL, to drop one
        /// page, and reports success only if every request succeeded.
        /// </summary>
        [Authorize]
        [HttpGet("clear-cache")]
        public async Task<CacheResponseModel> ClearPageCache(int pageId)
        {
            StringBuilder result = new StringBuilder();
            string cacheUrl = Configuration["BaseConfig:CacheClearUrl"];
            string fe_cacheUrl = Configuration["BaseConfig:CacheClearFEUrl"];
            string feCacheClearKey = Configuration["BaseConfig:feCacheClearKey"];
            List<CacheResponseModel> responseList = new List<CacheResponseModel>();

            // The backend list is split on commas without trimming, and the key must be configured
            // for Split to run.
            List<string> cacheUrlList = cacheUrl.Split(',').ToList();
            CacheResponseModel response = new CacheResponseModel();

            string token = Configuration["BaseConfig:CacheToken"];

            // A missing page returns early with a not-found message.
            var page = _PageService.GetPageById(pageId);
            if (page == null)
            {
                response.Success = false;
                response.Message = "Sayfa bulunamadı";
                return response;
            };

            // Sayfanın tam adresini (iç içe slug'lar dahil) alıp cache temizleme isteğini buna göre atıyoruz.
            var pageUrl = "/" + _PageService.GetFullUrlForPage(page);

            // The backend requests send the page's own slug, while the front-end requests send the
            // full slash-prefixed path built just above; one HttpClient serves every request and
            // is disposed at the end.
            using (var client = new HttpClient())
            {
                foreach (var item in cacheUrlList)
                {
                    try
                    {
                        var requestUrl = $"{item}/cache/clear-page-cache?token={token}&url={page.PAG_Slug}";
                        var _res = await client.GetAsync(requestUrl);
                        // A 401 answer is retried once through the basic-auth helper, and the
                        // first response is disposed before the retry.
                        if (_res.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            _res.Dispose();
                            _res = await BasicAuthHelper.SendWithBasicAuthAsync(Configuration, client, requestUrl);
                        }
                        string _resBody = await _res.Content.ReadAsStringAsync();
                        // The server's JSON body becomes the current response, and its success
                        // flag is then overwritten from the HTTP status.
                        var responseModel = JsonConvert.DeserializeObject<CacheResponseModel>(_resBody);
                        response = responseModel;
                        response.Success = _res.IsSuccessStatusCode;
                        responseList.Add(response);
                    }
                    catch (Exception ex)
                    {
                        // A failed server contributes a model with an error message and Success
                        // left at its default.
                        result.Append($"[{item}:{ex.Message}]");
                        response = new CacheResponseModel { Message = $"{item} Cache Clear Error: {ex.Message}" };
                        responseList.Add(response);
                    }
                }

                if (!string.IsNullOrEmpty(fe_cacheUrl))
                {
                    // Front-end URLs are trimmed and empty entries dropped, unlike the backend
                    // list.
                    var feCacheUrls = (fe_cacheUrl ?? "")
                        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .ToList();

                    if (feCacheUrls.Any())
                    {
                        foreach (var item in feCacheUrls)
                        {
                            try
                            {
                                // Only an HTTP 200 counts as success for a front-end server; its
                                // parsed body does not affect the result.
                                var _response = await client.PostAsync($"{item}/api/clear-cache?type={pageUrl}&secret={feCacheClearKey}", null);
                                string _responseBody = await _response.Content.ReadAsStringAsync();
                                var feResponse = JsonConvert.DeserializeObject<FeCacheClearResponse>(_responseBody);
                                responseList.Add(new CacheResponseModel { Success = _response.StatusCode == System.Net.HttpStatusCode.OK });
                            }
                            catch (Exception e)
                            {
                                result.Append($"[FE Cache Clear Error ({item}): {e.Message}]");
                                response = new CacheResponseModel { Message = "FE Cache Clear Error (" + item + "): " + e.Message };
                                responseList.Add(response);
                            }
                        }
                    };
                }
            }

            // Her sunucunun sonucu listede: biri başarısızsa sonuç da başarısızdır.
            response.Success = responseList.All(t => t.Success);
            // The returned model is whichever one was assigned last, with Success replaced by the
            // combined result over all servers.
            return response;
        }

        // Inmemory slug hesaplama //
        // Sayfa listesi DB'den tek seferde çekilir; tam slug'lar bellekte hesaplanır. //
        // Çocuklar ebeveynden sonra geldiği için üst zincir fullSlugCache'te hazır olur. //
        [NonAction]
        private List<Page> orderByParent(System.Linq.ILookup<int?, Page> childrenLookup, Dictionary<int, Page> slugLookup, Dictionary<int, string> fullSlugCache, int? parentid = null)
        {
            // Produces a depth-first list in which each page is followed by all its descendants:
            // roots A and B with C under A give A, C, B. Siblings keep the lookup's order, and
            // each page's title is replaced by its full slug path.
            List<Page> list = new List<Page>();

            // Indexing a lookup with a missing key yields an empty sequence, so a leaf ends the
            // recursion.
            foreach (Page page in childrenLookup[parentid])
            {
                page.Preview = GetFullSlugInMemory(page, slugLookup, fullSlugCache);
                page.PAG_Title = page.Preview;
                list.Add(page);
                // Pages caught in a parent loop have no root ancestor and are never reached from
                // the null key.
                if (childrenLookup.Contains(page.PAG_ID))
                {
                    list.AddRange(orderByParent(childrenLookup, slugLookup, fullSlugCache, page.PAG_ID));
                }
            }

            return list;
        }

        // Verilen sayfanin slug'larını üst sayfaları takip ederek birleştiren metot. (Ornek: parent/child/sub) //
        private static string GetFullSlugInMemory(Page page, Dictionary<int, Page> slugLookup, Dictionary<int, string> fullSlugCache)
        {
            // Sonuc cache'te varsa direkt don.
            if (fullSlugCache.TryGetValue(page.PAG_ID, out var cached))
            {
                // The cache only short-circuits a repeated request for the same page; a miss still
                // walks the whole ancestor chain.
                return cached;
            }

            // 1) Mevcut üst zincirini toplarken döngüye girmemek için visited set kullanıyoruz.
            var slugs = new List<string> { page.PAG_Slug };
            var visited = new HashSet<int> { page.PAG_ID };

            int? nextParentId = page.PAG_ParentID;
            // The walk stops when a parent ID is absent from the dictionary, truncating the path
            // to what was found, or when a page repeats: A under B under A, started from A, gives
            // "b/a".
            while (nextParentId.HasValue &&
                   slugLookup.TryGetValue(nextParentId.Value, out var parent) &&
                   visited.Add(parent.PAG_ID)) // döngü yoksa ekle; döngüyse false olup dur
            {
                slugs.Add(parent.PAG_Slug);
                nextParentId = parent.PAG_ParentID;
            }

            // 2) Parent -> ... -> child sırasına çevir, birleştir ve cache'le.
            slugs.Reverse();
            var fullSlug = string.Join("/", slugs);
            fullSlugCache[page.PAG_ID] = fullSlug;
            return fullSlug;
        }

        // Parametre olarak verilen sayfa ve yayındaki alt sayfalarının adreslerini topluyor. //
        [NonAction]
        public void Recursive(int id)
        {
            // Adds a fixed "baseurl" prefix and the full slug of the page, then recurses into
            // subpages with publish status 1, so a page's descendants are visited only through
            // published children.
            var baseurl = "baseurl";
            ServiceResult<Page> serviceResult = _PageService.GetById(id);

            // GetById must return data here; a missing page makes the slug lookup and the subpage
            // loop fail.
            _pageList.Add(baseurl + _PageService.GetFullSlug(serviceResult.Data));

            foreach (Page page in serviceResult.Data.PageSubList.Where(t => t.PAG_PublishStatus == 1))
            {
                Recursive(page.PAG_ID);
            }
        }

        [NonAction]
        public async Task<bool> ContainerRecursive(Container container, int? parentId, int containerPageId)
        {
            // Recreates one container under the given parent container and page, copies its
            // top-level component rows with their subtrees, then recurses into its child
            // containers; any exception makes it return false.
            try
            {
                // Container Kopyalama //
                Container _container = new Container();
                _container.CON_ParentID = parentId;
                _container.CON_PageID = containerPageId;
                _container.CON_CreateDate = DateTime.Now;
                _container.CON_Order = container.CON_Order;
                _container.CON_Status = container.CON_Status;
                _container.CON_Slug = container.CON_Slug;
                _container.CON_Name = container.CON_Name;
                _container.CON_CSS = container.CON_CSS;
                // The component and subcontainer steps below read _container.CON_ID, so they
                // depend on this Add having filled in the new ID.
                _containerService.Add(_container);
                // Container Kopyalama //

                // Component Aktarımı //
                List<PageComponent> components = _pageComponentService.GetListWithType<PageComponent>(t => t.PCOM_PageID == container.CON_PageID && t.PCOM_ContainerID == container.CON_ID && t.PCOM_ParentID == null, pcom => new PageComponent()
                {
                    PCOM_ID = pcom.PCOM_ID,
                    PCOM_ParentID = pcom.PCOM_ParentID,
                    PCOM_PageID = pcom.PCOM_PageID,
                    PCOM_Status = pcom.PCOM_Status,
                    PCOM_ComponentID = pcom.PCOM_ComponentID,
                    PCOM_Name = pcom.PCOM_Name,
                    PCOM_Order = pcom.PCOM_Order,
                    PCOM_Properties = pcom.PCOM_Properties,
                    PCOM_ValueTag = pcom.PCOM_ValueTag,
                    PCOM_ValueInt = pcom.PCOM_ValueInt,
                    PCOM_ValueDate = pcom.PCOM_ValueDate,
                    PCOM_Value = pcom.PCOM_Value,
                    PCOM_AnchorId = pcom.PCOM_AnchorId
                }).Data;
                // Only rows with no parent row are selected, because ComponentRecursive copies
                // each row's children itself.
                if (components.Count() > 0)
                {
                    // PCOM_ParentID --> Parent Component ID'sini ifade ediyor
                    foreach (PageComponent component in components)
                    {
                        // The passed parent ID is the source row's parent, which the selection
                        // above made null, so each copy becomes a top-level row of the new
                        // container.
                        this.ComponentRecursive(component, component.PCOM_ParentID, containerPageId, _container.CON_ID);
                    }
                }

                // İçerdeki Container ları geziyoruz
                var containers = _containerService.GetList(x => x.CON_ParentID == container.CON_ID).Select(_cont => new Container()
                {
                    CON_ID = _cont.CON_ID,
                    CON_ParentID = _cont.CON_ParentID == null ? null : _cont.CON_ParentID.Value,
                    CON_PageID = _cont.CON_PageID,
                    CON_Status = _cont.CON_Status,
                    CON_Name = _cont.CON_Name,
                    CON_Order = _cont.CON_Order,
                    CON_Slug = _cont.CON_Slug,
                    CON_CSS = _cont.CON_CSS
                });
                // Child containers are found by the source container's ID and re-parented to the
                // new copy.
                if (containers.Any())
                {
                    foreach (Container _containerObj in containers)
                    {
                        this.ContainerRecursive(_containerObj, _container.CON_ID, containerPageId);
                    }
                }

                return true;
            }
            catch(Exception e)
            {
                return false;
            }
        }

        [NonAction]
        public bool ComponentRecursive(PageComponent component, int? parentId, int pcomPageId, int containerID)
        {
            try
            {
                // Copies one row's values into the new page and container under the given parent
                // row, then recurses into the source row's children with the new row's ID as
                // parent, to any depth.
                PageComponent temp = new PageComponent();
                temp.PCOM_ParentID = parentId;
                temp.PCOM_PageID = pcomPageId;
                temp.PCOM_CreateDate = DateTime.Now;
                temp.PCOM_ComponentID = component.PCOM_ComponentID;
                temp.PCOM_Order = component.PCOM_Order == null ? null : component.PCOM_Order.Value;
                temp.PCOM_Status = component.PCOM_Status == null ? null : component.PCOM_Status.Value;
                temp.PCOM_Value = component.PCOM_Value;
                temp.PCOM_ValueDate = component.PCOM_ValueDate == null ? null : component.PCOM_ValueDate.Value;
                temp.PCOM_ValueInt = component.PCOM_ValueInt == null ? null : component.PCOM_ValueInt.Value;
                temp.PCOM_ValueTag = component.PCOM_ValueTag;
                temp.PCOM_Properties = component.PCOM_Properties;
                temp.PCOM_Name = component.PCOM_Name;
                temp.PCOM_ContainerID = containerID;
                temp.PCOM_AnchorId = component.PCOM_AnchorId;
                // Add must fill temp.PCOM_ID before the children below can point to it.
                _pageComponentService.Add(temp);

                var child = _pageComponentService.GetListWithType<PageComponent>(x => x.PCOM_ParentID == component.PCOM_ID, _pcom => new PageComponent()
                {
                    PCOM_ID = _pcom.PCOM_ID,
                    PCOM_ComponentID = _pcom.PCOM_ComponentID,
                    PCOM_Name = _pcom.PCOM_Name,
                    PCOM_ParentID = _pcom.PCOM_ParentID,
                    PCOM_Status = _pcom.PCOM_Status,
                    PCOM_Properties = _pcom.PCOM_Properties,
                    PCOM_ValueTag = _pcom.PCOM_ValueTag,
                    PCOM_ValueInt = _pcom.PCOM_ValueInt,
                    PCOM_ValueDate = _pcom.PCOM_ValueDate,
                    PCOM_Value = _pcom.PCOM_Value,
                    PCOM_Order = _pcom.PCOM_Order,
                    PCOM_AnchorId = _pcom.PCOM_AnchorId
                });
                if (child.Success && child.Data.Any())
                {
                    foreach (PageComponent _child in child.Data)
                    {
                        this.ComponentRecursive(_child, temp.PCOM_ID, pcomPageId, containerID);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        [NonAction]
        public void componentSil(int componentID)
        {
            // Deletes a row after all its descendants, depth-first: for A with children B and C,
            // and D under B, the order is D, B, C, A.
            PageComponent component = _pageComponentService.GetById(componentID).Data;
            // Only ID and parent ID are loaded for children, since each recursive call reloads its
            // own row.
            component.subPcoms = _pageComponentService.GetListWithType<PageComponent>(t => t.PCOM_ParentID == component.PCOM_ID, t => new PageComponent()
            {
                PCOM_ID = t.PCOM_ID,
                PCOM_ParentID = t.PCOM_ParentID
            }).Data;

            if (component.subPcoms != null)
            {
                foreach (PageComponent item in component.subPcoms)
                {
                    componentSil(item.PCOM_ID);
                }
            }
            _pageComponentService.Delete(component);
        }

        [NonAction]
        public void CreatePage(int pageid, int publishStatus, int? parentID = 0, bool createPage = true, int newPageID = 0)
        {
           
            // Copies page pageid either into a new page or onto the existing page newPageID with
            // the given publish status, then copies its component rows up to four levels deep; all
            // pages and all rows are loaded once and searched in memory.
            var DbContent = _PageService.GetList(false).Data;
            var DBcomponents = _pageComponentService.GetList().Data;
            var oldPage = DbContent.FirstOrDefault(x => x.PAG_ID == pageid);

            #region Page

            Page p = new Page();
            // When createPage is true a new page is created and newPageID is replaced by its ID;
            // otherwise the existing page with that ID is overwritten.
            if (createPage)
            {
                p.PAG_CreateDate = DateTime.Now;
                p.PAG_ParentID = parentID;
                p.PAG_Slug = oldPage.PAG_Slug;
                p.PAG_OldSlug = oldPage.PAG_OldSlug;
                p.PAG_Status = oldPage.PAG_Status;
                p.PAG_Title = oldPage.PAG_Title;
                p.PAG_TypeID = oldPage.PAG_TypeID;
                p.PAG_PublishStatus = publishStatus;
                p.PAG_Version = oldPage.PAG_Version;
                p.PAG_Metadescription = oldPage.PAG_Metadescription;
                p.PAG_Metatag = oldPage.PAG_Metatag;
                p.PAG_Metatitle = oldPage.PAG_Metatitle;
                p.PAG_Language = oldPage.PAG_Language;
                p.PAG_Lang = oldPage.PAG_Lang;
                p.PAG_CssClass = oldPage.PAG_CssClass;
                p.PAG_Order = oldPage.PAG_Order;
                _PageService.Add(p);
                newPageID = p.PAG_ID;

                // Page create de bir log düşerir
                var ipAddress = GenericHelper.GetIPAddress(Request);
                // The audit log stores the client IP in the user field and the new page as the new
                // value.
                _logService.AddLog(ipAddress, "PAG_PAGE", "PUBLISH EDIT", newPageID, true, Dashboard.Backend.DAL.Enums.Enums.LogType.Page, ipAddress, null, p, null);
            }
            else
            {
                var old = DbContent.FirstOrDefault(x => x.PAG_ID == newPageID);
                // When the two slugs differ, the old-slug value moves between the records by
                // publish status: if the source's publish status is higher than the target one,
                // the source takes the target's old slug and the target's is cleared; otherwise
                // the target takes the source's and the source's is cleared.
                if (old.PAG_Slug != oldPage.PAG_Slug)
                {
                    // Slug değiştiyse eski slug bilgisini yayın durumuna göre iki kayıt arasında taşıyoruz.
                    if (oldPage.PAG_PublishStatus > publishStatus)
                    {
                        // Bu durumda taslagin eski slugını alıp oldPage e set ederek swap işlemi yapıyoruz.
                        oldPage.PAG_OldSlug = old.PAG_OldSlug;
                        old.PAG_OldSlug = null;
                    }
                    else
                    {
                        old.PAG_OldSlug = oldPage.PAG_OldSlug;
                        oldPage.PAG_OldSlug = null;
                    }
                }
                old.PAG_Slug = oldPage.PAG_Slug;
                old.PAG_Status = oldPage.PAG_Status;
                old.PAG_Title = oldPage.PAG_Title;
                old.PAG_TypeID = oldPage.PAG_TypeID;
                old.PAG_PublishStatus = publishStatus;
                old.PAG_Version = oldPage.PAG_Version;
                old.PAG_Metadescription = oldPage.PAG_Metadescription;
                old.PAG_Metatag = oldPage.PAG_Metatag;
                old.PAG_Metatitle = oldPage.PAG_Metatitle;
                old.PAG_Language = oldPage.PAG_Language;
                old.PAG_CssClass = oldPage.PAG_CssClass;
                old.PAG_Lang = oldPage.PAG_Lang;
                old.PAG_Order = oldPage.PAG_Order;
                _PageService.Update(old);
            }

            #endregion

            #region Components

            // Top-level rows of the source page are copied first so each copy's new ID can parent
            // the next level.
            foreach (PageComponent component in DBcomponents.Where(x => x.PCOM_PageID == oldPage.PAG_ID && x.PCOM_ParentID == null))
            {
                PageComponent parent = new PageComponent();
                parent.PCOM_ParentID = null;
                parent.PCOM_PageID = newPageID;
                parent.PCOM_CreateDate = DateTime.Now;
                parent.PCOM_ComponentID = component.PCOM_ComponentID;
                parent.PCOM_Order = component.PCOM_Order;
                parent.PCOM_Status = component.PCOM_Status;
                parent.PCOM_Value = component.PCOM_Value;
                parent.PCOM_ValueDate = component.PCOM_ValueDate;
                parent.PCOM_ValueInt = component.PCOM_ValueInt;
                parent.PCOM_ValueTag = component.PCOM_ValueTag;
                parent.PCOM_Name = component.PCOM_Name;
                _pageComponentService.Add(parent);

                // Lower levels are found by the source row's ID in the preloaded list; rows deeper
                // than the fourth level are not copied.
                var subComps = DBcomponents.Where(x => x.PCOM_ParentID == component.PCOM_ID);

                if (subComps.Count() > 0)
                {
                    foreach (PageComponent comp in subComps)
                    {
                        PageComponent sub = new PageComponent();
                        sub.PCOM_PageID = newPageID;
                        sub.PCOM_ParentID = parent.PCOM_ID;
                        sub.PCOM_CreateDate = DateTime.Now;
                        sub.PCOM_ComponentID = comp.PCOM_ComponentID;
                        sub.PCOM_Order = comp.PCOM_Order;
                        sub.PCOM_Status = comp.PCOM_Status;
                        sub.PCOM_Value = comp.PCOM_Value;
                        sub.PCOM_ValueDate = comp.PCOM_ValueDate;
                        sub.PCOM_ValueInt = comp.PCOM_ValueInt;
                        sub.PCOM_ValueTag = comp.PCOM_ValueTag;
                        sub.PCOM_Name = comp.PCOM_Name;
                        _pageComponentService.Add(sub);

                        var subchilds = DBcomponents.Where(x => x.PCOM_ParentID == comp.PCOM_ID);
                        if (subchilds.Count() > 0)
                        {
                            foreach (PageComponent subchild in subchilds)
                            {
                                PageComponent child = new PageComponent();
                                child.PCOM_PageID = newPageID;
                                child.PCOM_ParentID = sub.PCOM_ID;
                                child.PCOM_CreateDate = DateTime.Now;
                                child.PCOM_ComponentID = subchild.PCOM_ComponentID;
                                child.PCOM_Order = subchild.PCOM_Order;
                                child.PCOM_Status = subchild.PCOM_Status;
                                child.PCOM_Value = subchild.PCOM_Value;
                                child.PCOM_ValueDate = subchild.PCOM_ValueDate;
                                child.PCOM_ValueInt = subchild.PCOM_ValueInt;
                                child.PCOM_ValueTag = subchild.PCOM_ValueTag;
                                child.PCOM_Name = subchild.PCOM_Name;
                                _pageComponentService.Add(child);

                                var childs = DBcomponents.Where(x => x.PCOM_ParentID == subchild.PCOM_ID);

                                // The fourth level is the last one visited, so its rows are copied
                                // without looking for further children.
                                foreach (PageComponent _child in childs)
                                {
                                    PageComponent childco = new PageComponent();
                                    childco.PCOM_PageID = newPageID;
                                    childco.PCOM_ParentID = child.PCOM_ID;
                                    childco.PCOM_CreateDate = DateTime.Now;
                                    childco.PCOM_ComponentID = _child.PCOM_ComponentID;
                                    childco.PCOM_Order = _child.PCOM_Order;
                                    childco.PCOM_Status = _child.PCOM_Status;
                                    childco.PCOM_Value = _child.PCOM_Value;
                                    childco.PCOM_ValueDate = _child.PCOM_ValueDate;
                                    childco.PCOM_ValueInt = _child.PCOM_ValueInt;
                                    childco.PCOM_ValueTag = _child.PCOM_ValueTag;
                                    _pageComponentService.Add(childco);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

        }

        [NonAction]
        public List<Page> GetAllowedPages(List<Page> list)
        {
            // Returns the list unchanged when the user has no "Pages" claims; otherwise keeps, in
            // their original order, only the pages the page service permits, asking the service
            // once per page.
            var allowedPage = HttpContext.User.Claims.Where(t => t.Type == "Pages").Select(s => s.Value).ToList();

            // Sadece Yetki Verilen id ye sahip sayfaları liste ekliyor.
            if(allowedPage.Count > 0)
            {
                List<Page> innerList = new List<Page>();

                foreach (Page item in list)
                {
                    var res = _PageService.UserLevelAllowedPageDetail(item.PAG_ID, allowedPage);
                    if (res != null)
                    {
                        innerList.Add(item);
                    }
                }

                list = innerList;
            }

            return list;
        }

    }
}
