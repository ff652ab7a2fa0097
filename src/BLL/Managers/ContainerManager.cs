/*
 * Adds, lists, reorders, edits and deletes the containers of a page, which nest through
 * CON_ParentID. Every write ends in Changed, which drops the page's cached list and writes the log
 * entry, so the next listing reads from the service again. Listing builds the nested tree in
 * memory from one flat cached list. Deleting removes the container, its descendants and the page
 * components placed in any of them.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Request.Container;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.DAL.Entity;
using Microsoft.Extensions.Caching.Memory;
using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.BLL.Managers
{
    /// <summary>
    /// The containers of a page. The list of a page is kept in the memory cache under
    /// "containerlist_{pageId}", which every change to the page's containers or components removes.
    /// </summary>
    public class ContainerManager : IContainerManager
    {
        private readonly IContainerService _containerService;
        private readonly IPageService _pageService;
        private readonly IPageComponentService _pageComponentService;
        private readonly ILogService _logService;
        private readonly IMemoryCache _memoryCache;
        private readonly IMapper _mapper;

        public ContainerManager(IContainerService containerService, IPageService pageService, IPageComponentService pageComponentService, ILogService logService, IMemoryCache memoryCache, IMapper mapper)
        {
            _containerService = containerService;
            _pageService = pageService;
            _pageComponentService = pageComponentService;
            _logService = logService;
            _memoryCache = memoryCache;
            _mapper = mapper;
        }

        private void Changed(int pageId, string action, int containerId, int userId, HttpRequest request, object? before, object? after)
        {
            // The cache entry and the log entry are both keyed by the page, and every change is
            // logged as LogType.Update, with action naming what happened.
            _memoryCache.Remove($"containerlist_{pageId}");
            _logService.AddLog(userId.ToString(), "CON_CONTAINER", action, containerId, true, LogType.Update, GenericHelper.GetIPAddress(request), before, after, pageId);
        }

        public GenericResponse<ContainerDto> Add(CreateContainerDto request, int userId, HttpRequest httpRequest)
        {
            var res = new GenericResponse<ContainerDto>();
            // The page must exist before a container can be attached to it.
            if (_pageService.GetPageById(request.PageId) == null)
            {
                res.message = "Sayfa bulunamadı";
                return res;
            }
            // ParentId 0 means a top-level container, stored as null.
            int? parentId = request.ParentId == 0 ? null : request.ParentId;
            // A parent that is missing, or belongs to another page, is refused: a missing parent
            // gives a null page id, which never equals request.PageId.
            if (parentId != null && _containerService.GetById(parentId.Value).Data?.CON_PageID != request.PageId)
            {
                res.message = "Üst container bu sayfada bulunamadı";
                return res;
            }

            var container = new Container
            {
                CON_PageID = request.PageId,
                CON_ParentID = parentId,
                CON_CreateDate = DateTime.Now,
                CON_Status = request.Status,
                CON_Name = request.Name,
                CON_Slug = string.IsNullOrWhiteSpace(request.Slug) ? GenericHelper.GenerateSeoLink(request.Name) : request.Slug,
                CON_Order = request.Order ?? _containerService.GetList(c => c.CON_PageID == request.PageId && c.CON_ParentID == parentId).Count() + 1,
                CON_CSS = request.Css
            };
            // Add runs before Changed so the new CON_ID is available for the log.
            _containerService.Add(container);
            Changed(container.CON_PageID, "ADD", container.CON_ID, userId, httpRequest, null, container);
            res.success = true;
            res.data = _mapper.Map<ContainerDto>(container);
            return res;
        }

        public GenericResponse<List<ContainerDto>> GetPageContainerList(int pageID, bool showpassives)
        {
            // The cache holds every container of the page, passive ones included, so both values
            // of showpassives share one entry.
            var containers = _memoryCache.GetOrCreate($"containerlist_{pageID}", _ => _containerService.GetList(c => c.CON_PageID == pageID).ToList());
            var visible = containers.Where(c => showpassives || c.CON_Status == 1).ToList();
            // Built from the null parent down, ordered by CON_Order with CON_ID breaking ties;
            // children of a hidden container are not reached.
            List<ContainerDto> Children(int? parentId) => visible.Where(c => c.CON_ParentID == parentId).OrderBy(c => c.CON_Order).ThenBy(c => c.CON_ID)
                .Select(c => { var dto = _mapper.Map<ContainerDto>(c); dto.SubContainers = Children(c.CON_ID); return dto; }).ToList();
            // totalCount counts every visible row, not only those that made it into the tree.
            return new GenericResponse<List<ContainerDto>> { success = true, data = Children(null), totalCount = visible.Count };
        }

        public GenericResponse<object> UpdateOrder(int containerId, int order, int userId, HttpRequest httpRequest)
        {
            var container = _containerService.GetById(containerId).Data;
            if (container == null)
            {
                return new GenericResponse<object> { message = "Container bulunamadı" };
            }

            var before = container.CON_Order;
            // Only this container's order changes; siblings are not renumbered.
            container.CON_Order = order;
            _containerService.Update(container);
            Changed(container.CON_PageID, "ORDER", containerId, userId, httpRequest, new { CON_Order = before }, new { CON_Order = order });
            return new GenericResponse<object> { success = true, data = containerId };
        }

        public Task<GenericResponse<object>> Edit(UpdateContainerDto request, int userId, HttpRequest httpRequest)
        {
            var container = _containerService.GetById(request.Id).Data;
            if (container == null)
            {
                return Task.FromResult(new GenericResponse<object> { message = "Container bulunamadı" });
            }
            int? parentId = request.ParentId == 0 ? null : request.ParentId;
            // Only direct self-parenting is refused.
            if (parentId == container.CON_ID)
            {
                return Task.FromResult(new GenericResponse<object> { message = "Container kendi içine taşınamaz" });
            }

            var before = _mapper.Map<ContainerDto>(container);
            container.CON_ParentID = parentId;
            container.CON_Name = request.Name;
            container.CON_Slug = string.IsNullOrWhiteSpace(request.Slug) ? GenericHelper.GenerateSeoLink(request.Name) : request.Slug;
            // Order is overwritten directly, and the page does not change.
            container.CON_Order = request.Order;
            container.CON_Status = request.Status;
            container.CON_CSS = request.Css;
            _containerService.Update(container);
            Changed(container.CON_PageID, "EDIT", container.CON_ID, userId, httpRequest, before, request);
            return Task.FromResult(new GenericResponse<object> { success = true, data = container.CON_ID });
        }

        public GenericResponse<object> Delete(int containerId, int userId, HttpRequest httpRequest)
        {
            var container = _containerService.GetById(containerId).Data;
            if (container == null)
            {
                return new GenericResponse<object> { message = "Container bulunamadı" };
            }

            // One read of the page's containers; the subtree is then collected from memory.
            var pageContainers = _containerService.GetList(c => c.CON_PageID == container.CON_PageID).ToList();
            var removed = new List<Container>();
            // Depth first, each container before its descendants.
            void Collect(Container c)
            {
                removed.Add(c);
                pageContainers.Where(child => child.CON_ParentID == c.CON_ID).ToList().ForEach(Collect);
            }
            Collect(container);

            // Cast to int? so the list can be matched against PCOM_ContainerID.
            var ids = removed.Select(c => (int?)c.CON_ID).ToList();
            // Page components in the subtree are deleted before the containers that hold them.
            foreach (var pcom in _pageComponentService.GetList(p => ids.Contains(p.PCOM_ContainerID)).Data)
            {
                _pageComponentService.Delete(pcom);
            }
            // Reversing the collected order deletes every child before its parent.
            removed.AsEnumerable().Reverse().ToList().ForEach(_containerService.Delete);
            // The log keeps the deleted root as the "before" value.
            Changed(container.CON_PageID, "DELETE", containerId, userId, httpRequest, _mapper.Map<ContainerDto>(container), null);
            return new GenericResponse<object> { success = true, data = containerId };
        }
    }
}
