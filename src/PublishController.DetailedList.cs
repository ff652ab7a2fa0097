/*
 * Lists publish packages of one status for the dashboard, along with details about each package.
 * For each package it may resolve and store a page id, and it attaches the uploader's email. It
 * then loads the pages' ancestor chains in batches to build breadcrumb paths, and marks pages that
 * already have an approved page package. For menu packages it builds a breadcrumb from the full
 * menu list. Any exception returns a generic error message with no data.
 */
using System.IO.Compression;
using AutoMapper;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO;
using Dashboard.Backend.BLL.DTO.Request;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.Controllers;

public partial class PublishController : ControllerBase
{
    /// <summary>
    /// What an admin notification mail (SendAdminNotificationForPublish) is about.
    /// </summary>
    private enum PublishType
    {
        Page = 0,
        Menu = 1,
        File = 2,
        PageComponent = 3,
        Setting = 4,
        SubPages = 5,
        PageBackup = 6
    }

    [HttpPost("List")]
    public async Task<GenericResponse<PublishList>> List(int status)
    {
        // Early returns give back this response with only a message set; success is set to true
        // only after every step below has finished.
        GenericResponse<PublishList> response = new GenericResponse<PublishList>();
        // Starting with an empty list means that a status with no packages still returns an empty
        // list rather than null.
        PublishList responseData = new PublishList
        {
            objects = new List<PackModel>()
        };
        try
        {
            // The user only gates access here; the resolved user is not used afterwards.
            var user = await _authManager.GetUserIdFromTokenAsync(Request);
            if (!user.success)
            {
                response.message = "Kullanıcı bulunamadı";
                return response;
            }
            var packages = await _publishService.GetPackageListByStatusAsync(status);
            if (!packages.Success)
            {
                response.message = packages.Message;
                return response;
            }

            foreach (var package in packages.Data)
            {
                var vm = new PackModel(package);

                if (IsPageBoundPackage(package.PACK_Type))
                {
                    // The resolved id may be null, and it is put on the view model either way.
                    var pageId = ResolvePackagePageId(package);
                    vm.pageid = pageId;

                    // Only a resolved id that differs from the stored one is written back. A
                    // failed update is only logged, and the listing still shows the resolved id.
                    if (pageId.HasValue && pageId != package.PACK_PageID)
                    {
                        package.PACK_PageID = pageId;
                        var packageUpdateResult = await _publishService.UpdatePackageAsync(package);
                        if (!packageUpdateResult.Success)
                        {
                            _logger.LogWarning("Publish/List: PACK_PageID güncellenemedi. PackageId: {PackageId}, Hata: {Error}",
                                package.PACK_ID, packageUpdateResult.Message);
                        }
                    }
                    else if (!pageId.HasValue)
                    {
                        _logger.LogWarning("Publish/List: paketin sayfası çözülemedi. PackageId: {PackageId}, Tip: {Type}",
                            package.PACK_ID, package.PACK_Type);
                    }
                }

                // This lookup runs once per package; when no user is found, username is left
                // unset.
                var user2 = _userService.GetById(package.PACK_UserID);
                if (user2.Data is not null)
                {
                    vm.username = user2.Data.USR_Email;
                }

                responseData.objects.Add(vm);
            }

            var pageIds = responseData.objects
                .Where(x => x.pageid.HasValue)
                .Select(x => x.pageid!.Value)
                .Distinct()
                .ToList();

            if (pageIds.Count > 0)
            {
                var pageInfos = new Dictionary<int, (string PAG_Title, int? PAG_ParentID)>();
                var idsToFetch = pageIds.ToList();

                // Ancestors are fetched one level per round. Each round loads the current ids,
                // records their titles and parents, and then queues only parents not yet seen. For
                // example, page 7 with parent 3, where page 3 has parent 0: round 0 fetches [7]
                // and queues [3], and round 1 fetches [3] and queues nothing, since 0 is not above
                // zero. After 20 rounds, deeper ancestors are never loaded.
                for (var depth = 0; depth < 20 && idsToFetch.Count > 0; depth++)
                {
                    // Each round's ids are captured in a fresh local, so the predicate is not tied
                    // to idsToFetch, which gets reassigned below.
                    var batchIds = idsToFetch;
                    var pages = _pageService.GetPageListWithPredicateWithSelect(
                        p => batchIds.Contains(p.PAG_ID),
                        p => new { p.PAG_ID, p.PAG_Title, p.PAG_ParentID });

                    foreach (var page in pages)
                    {
                        pageInfos[page.PAG_ID] = (page.PAG_Title, page.PAG_ParentID);
                    }

                    idsToFetch = pages
                        .Where(p => p.PAG_ParentID is > 0 && !pageInfos.ContainsKey(p.PAG_ParentID.Value))
                        .Select(p => p.PAG_ParentID!.Value)
                        .Distinct()
                        .ToList();
                }

                // page_approved is true only when a page package with status 1 exists for the
                // page. If this lookup fails, every page reads false.
                var approvedPackages = await _publishService.GetPackageListByStatusAndPageIdsAsync(1, pageIds);
                // Only packages of Page type with a page id count as approval.
                var approvedPageIds = approvedPackages.Success
                    ? approvedPackages.Data.Where(x => x.PACK_Type == PackTypes.Page && x.PACK_PageID.HasValue).Select(x => x.PACK_PageID!.Value).ToHashSet()
                    : new HashSet<int>();

                // The path runs from the root down to the page, and blank titles are skipped. With
                // titles Home for page 3 and About for page 7, page 7 gives "/ Home / About". The
                // visited set stops a parent cycle, and the walk ends at any page that was never
                // loaded.
                var pagePathById = pageIds.ToDictionary(id => id, id =>
                {
                    var crumbs = new List<string>();
                    var visited = new HashSet<int>();
                    int? cur = id;

                    while (cur is not null && visited.Add(cur.Value) && pageInfos.TryGetValue(cur.Value, out var info))
                    {
                        if (!string.IsNullOrWhiteSpace(info.PAG_Title))
                            crumbs.Insert(0, info.PAG_Title.Trim());
                        cur = info.PAG_ParentID is > 0 ? info.PAG_ParentID : null;
                    }

                    return crumbs.Count > 0 ? $"/ {string.Join(" / ", crumbs)}" : null;
                });

                foreach (var vm in responseData.objects.Where(x => x.pageid.HasValue))
                {
                    // The title is the raw, untrimmed value, and it is null if the page itself was
                    // not returned.
                    vm.page_title = pageInfos.TryGetValue(vm.pageid!.Value, out var pageInfo) ? pageInfo.PAG_Title : null;
                    vm.page_path = pagePathById[vm.pageid!.Value];
                    vm.page_approved = approvedPageIds.Contains(vm.pageid!.Value);
                }
            }

            // Alt sayfa paketleri için üst menü (MNU_ParentID zinciri) yolu
            var subPages = responseData.objects
                .Where(x => x.type == PackTypes.Menu && x.objectid > 0)
                .ToList();

            // For menu packages, objectid is used as the menu id, and the whole menu list is
            // loaded once.
            if (subPages.Count > 0)
            {
                var allMenus = await _menuService.GetList();
                // If the menu list fails to load, menu_path stays unset and no error is reported.
                if (allMenus.Success && allMenus.Data is not null)
                {
                    // ToDictionary throws on a repeated MNU_ID, and the outer catch then fails the
                    // whole request.
                    var menuInfos = allMenus.Data.ToDictionary(m => m.MNU_ID, m => (m.MNU_Title, m.MNU_ParentID));

                    foreach (var vm in subPages)
                    {
                        var crumbs = new List<string>();
                        var visited = new HashSet<int>();
                        int? cur = vm.objectid;

                        // This walk has no depth cap; only the visited set and missing menus end
                        // it.
                        while (cur is not null && visited.Add(cur.Value) && menuInfos.TryGetValue(cur.Value, out var info))
                        {
                            if (!string.IsNullOrWhiteSpace(info.MNU_Title))
                                crumbs.Insert(0, info.MNU_Title.Trim());
                            cur = info.MNU_ParentID is > 0 ? info.MNU_ParentID : null;
                        }

                        vm.menu_path = crumbs.Count > 0 ? $"/ {string.Join(" / ", crumbs)}" : null;
                    }
                }
            }

            responseData.status = true;
            response.success = true;
            response.data = responseData;
        }
        catch (Exception ex)
        {
            // The exception detail goes only to the log; the caller sees the generic message with
            // success not set.
            _logger.LogError(ex, "Error in Publish/List");
            response.message = "Bir hata oluştu";
        }

        return response;
    }
}
