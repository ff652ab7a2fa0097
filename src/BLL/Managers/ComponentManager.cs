/*
 * Creates, copies, edits, reads and deletes component definitions linked into trees through
 * COM_ParentID. Save checks the name, the slug and that the slug is unused among siblings, then
 * Insert writes the component and, recursively, its children. Tree loads every component and
 * component type once and builds the nested DTO in memory; GetById, Copy, ExportWithChildren and
 * DeleteAsync all start from it. Deletion is refused while any component of the subtree is placed
 * on a page, and children are removed before parents.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Filter;
using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.BLL.Managers
{
    /// <summary>Component definitions: a root component and its fields (child components), to any depth.</summary>
    public class ComponentManager : IComponentManager
    {
        private readonly IComponentService _componentService;
        private readonly IComponentTypeService _componentTypeService;
        private readonly IPageComponentService _pageComponentService;
        private readonly IPageService _pageService;
        private readonly ILogService _logService;
        private readonly IMapper _mapper;

        public ComponentManager(IComponentService componentService, IComponentTypeService componentTypeService, IPageComponentService pageComponentService, IPageService pageService, ILogService logService, IMapper mapper)
        {
            _componentService = componentService;
            _componentTypeService = componentTypeService;
            _pageComponentService = pageComponentService;
            _pageService = pageService;
            _logService = logService;
            _mapper = mapper;
        }

        public GenericResponse<object> Create(ComponentViewModel vm, int userId, HttpRequest request) => Save(vm.ComponentDto, false, userId, request);

        public GenericResponse<object> CreateWithChildren(ComponentViewModel vm, int userId, HttpRequest request) => Save(vm.ComponentDto, true, userId, request);

        public GenericResponse<List<object>> CreateBatch(List<ComponentDto> components, int userId, HttpRequest request)
        {
            // Each entry is saved on its own with its children, so a failed entry does not stop or
            // undo the others; an empty list gives success with no data.
            var results = components.Select(dto => Save(dto, true, userId, request)).ToList();
            return new GenericResponse<List<object>>
            {
                success = results.All(r => r.success),
                message = results.All(r => r.success) ? null : "Bazı bileşenler oluşturulamadı",
                data = results.Select(r => (object)new { r.success, r.message, id = r.data }).ToList()
            };
        }

        private GenericResponse<object> Save(ComponentDto dto, bool withChildren, int userId, HttpRequest request)
        {
            var res = new GenericResponse<object>();
            // A null dto also lands here, because dto?.Name is null.
            if (string.IsNullOrWhiteSpace(dto?.Name) || string.IsNullOrWhiteSpace(dto.Slug))
            {
                res.message = "Bileşen adı ve slug boş olamaz";
                return res;
            }
            // Only the root's slug is checked, against its siblings; child slugs are inserted
            // unchecked.
            if (SlugInUse(dto.Slug, dto.ParentId, 0))
            {
                res.message = "Bu slug ile bir bileşen zaten var";
                return res;
            }

            // ParentId 0 means a top-level component, stored as a null parent.
            var component = Insert(dto, dto.ParentId == 0 ? null : dto.ParentId, withChildren);
            _logService.AddLog(userId.ToString(), "COM_COMPONENT", "ADD", component.COM_ID, true, LogType.Insert, GenericHelper.GetIPAddress(request), null, dto);
            res.success = true;
            res.data = component.COM_ID;
            return res;
        }

        /// <summary>Fields without an order take their place in the list.</summary>
        private Component Insert(ComponentDto dto, int? parentId, bool withChildren, int position = 1)
        {
            var component = _mapper.Map<Component>(dto);
            // The id is reset so that a copied or exported DTO that still carries an id is
            // inserted as a new row.
            component.COM_ID = 0;
            component.COM_ParentID = parentId;
            // A missing order takes the position: children get 1, 2, 3 in list order, and the root
            // defaults to 1.
            component.COM_Order ??= position;
            component.COM_Status ??= 1;
            component.COM_CreateDate = DateTime.Now;
            // The children below use component.COM_ID as their parent, so this Add must come
            // first.
            _componentService.Add(component);
            // Children are walked only when withChildren is set; the recursive call passes true,
            // so every depth is inserted.
            var children = withChildren ? dto.Children ?? new List<ComponentDto>() : new List<ComponentDto>();
            for (var i = 0; i < children.Count; i++)
            {
                Insert(children[i], component.COM_ID, true, i + 1);
            }
            return component;
        }

        private bool SlugInUse(string slug, int? parentId, int exceptId)
        {
            // 0 is turned into null so top-level components compare against a null COM_ParentID;
            // exceptId lets Edit skip the component itself, and new components pass 0.
            int? parent = parentId == 0 ? null : parentId;
            return _componentService.GetList(c => c.COM_Slug == slug && c.COM_ParentID == parent && c.COM_ID != exceptId).Data.Any();
        }

        public GenericResponse<object> Copy(int componentId, int userId, HttpRequest request)
        {
            var source = Tree(componentId);
            if (source == null)
            {
                return new GenericResponse<object> { message = "Bileşen bulunamadı" };
            }

            source.Name += " - Kopya";
            // Tries "-kopya", then "-kopya-2", "-kopya-3" until no sibling uses it: with
            // "hero-kopya" taken, "hero" becomes "hero-kopya-2".
            var slug = source.Slug + "-kopya";
            for (var i = 2; SlugInUse(slug, source.ParentId, 0); i++)
            {
                slug = $"{source.Slug}-kopya-{i}";
            }
            source.Slug = slug;
            // The copy goes under the same parent; its children keep their own slugs and get new
            // ids from Insert.
            var copy = Insert(source, source.ParentId, true);
            _logService.AddLog(userId.ToString(), "COM_COMPONENT", "COPY", copy.COM_ID, true, LogType.Insert, GenericHelper.GetIPAddress(request), new { componentId }, source);
            return new GenericResponse<object> { success = true, data = copy.COM_ID };
        }

        public GenericResponse<object> Edit(ComponentViewModel vm, int userId, HttpRequest request)
        {
            var dto = vm.ComponentDto;
            var component = _componentService.GetById(dto.Id).Data;
            if (component == null)
            {
                return new GenericResponse<object> { message = "Bileşen bulunamadı" };
            }
            // The parent is not changed by Edit, so the slug is checked among the current
            // siblings, excluding the component itself.
            if (SlugInUse(dto.Slug, component.COM_ParentID, component.COM_ID))
            {
                return new GenericResponse<object> { message = "Bu slug ile bir bileşen zaten var" };
            }

            // Snapshot taken before the fields change, for the log.
            var old = _mapper.Map<ComponentDto>(component);
            component.COM_Name = dto.Name;
            component.COM_Slug = dto.Slug;
            component.COM_TypeID = dto.TypeId;
            // Order and Status are taken from the request as they are, without the defaults Insert
            // applies.
            component.COM_Order = dto.Order;
            component.COM_Properties = dto.Properties;
            component.COM_ShowInList = dto.ShowInList;
            component.COM_Status = dto.Status;
            _componentService.Update(component);
            _logService.AddLog(userId.ToString(), "COM_COMPONENT", "EDIT", component.COM_ID, true, LogType.Update, GenericHelper.GetIPAddress(request), old, dto);
            return new GenericResponse<object> { success = true, data = component.COM_ID };
        }

        public GenericResponse<ComponentDto> GetById(int id)
        {
            var dto = Tree(id);
            return dto == null
                ? new GenericResponse<ComponentDto> { message = "Bileşen bulunamadı" }
                : new GenericResponse<ComponentDto> { success = true, data = dto };
        }

        private ComponentDto? Tree(int id)
        {
            // Every component is loaded once per call and children are found in memory, so the
            // tree costs one list read however deep it is.
            var all = _componentService.GetList().Data;
            var types = _componentTypeService.GetList().Data.ToDictionary(t => t.CMT_ID, t => t.CMT_Slug);
            ComponentDto Map(Component c)
            {
                var dto = _mapper.Map<ComponentDto>(c);
                // A type id with no component type gives a null TypeSlug.
                dto.TypeSlug = types.GetValueOrDefault(c.COM_TypeID);
                // Children keep the order in which the service lists them.
                dto.Children = all.Where(child => child.COM_ParentID == c.COM_ID).Select(Map).ToList();
                return dto;
            }
            var root = all.FirstOrDefault(c => c.COM_ID == id);
            // An unknown id gives null, which callers turn into the not-found message.
            return root == null ? null : Map(root);
        }

        public GenericResponse<List<ComponentDto>> GetAll(int parentID, bool onlyActive)
        {
            var filter = new ComponentFilter { ParentId = parentID, OnlyActive = onlyActive };
            // A flat list from the filter; Children are not filled here, unlike Tree.
            return new GenericResponse<List<ComponentDto>> { success = true, data = _mapper.Map<List<ComponentDto>>(_componentService.GetList(filter.ToPredicate()).Data) };
        }

        /// <summary>
        /// Returns the full tree, or null when the id is unknown.
        /// </summary>
        public object ExportWithChildren(int id) => Tree(id);

        public GenericResponse<List<ComponentUsagePageDto>> GetUsagePages(int componentId)
        {
            var usage = _pageComponentService.GetListWithType(p => p.PCOM_ComponentID == componentId, p => p.PCOM_PageID).Data;
            // Placements are grouped by page id, so pages [4, 4, 7] give page 4 with count 2 and
            // page 7 with count 1; pages that no longer resolve are dropped.
            var pages = usage.GroupBy(id => id).Select(g => (Page: _pageService.GetPageById(g.Key), Count: g.Count())).Where(p => p.Page != null)
                .Select(p => new ComponentUsagePageDto
                {
                    PageId = p.Page.PAG_ID,
                    Title = p.Page.PAG_Title,
                    Url = "/" + _pageService.GetFullUrlForPage(p.Page),
                    Status = p.Page.PAG_Status,
                    UsageCount = p.Count
                }).ToList();
            return new GenericResponse<List<ComponentUsagePageDto>> { success = true, data = pages, totalCount = pages.Count };
        }

        public Task<GenericResponse<object>> DeleteAsync(int componentId, int userId, HttpRequest request)
        {
            var tree = Tree(componentId);
            if (tree == null)
            {
                return Task.FromResult(new GenericResponse<object> { message = "Bileşen bulunamadı" });
            }

            // Ids of the root and of every descendant, so a placement of any part of the subtree
            // blocks the delete.
            var ids = Flatten(tree).Select(c => c.Id).ToList();
            if (_pageComponentService.GetListWithType(p => ids.Contains(p.PCOM_ComponentID), p => p.PCOM_ID).Data.Any())
            {
                return Task.FromResult(new GenericResponse<object> { message = "Bileşen sayfalarda kullanıldığı için silinemez" });
            }

            // Flatten lists a parent before its children, so reversing it deletes every child
            // before its parent.
            foreach (var component in Flatten(tree).Reverse())
            {
                _componentService.Delete(_mapper.Map<Component>(component));
            }
            // The whole tree is logged as the "before" value.
            _logService.AddLog(userId.ToString(), "COM_COMPONENT", "DELETE", componentId, true, LogType.Delete, GenericHelper.GetIPAddress(request), tree);
            return Task.FromResult(new GenericResponse<object> { success = true, data = componentId });
        }

        /// <summary>
        /// Pre-order: the node itself, then each child's subtree in turn.
        /// </summary>
        private static IEnumerable<ComponentDto> Flatten(ComponentDto dto) => new[] { dto }.Concat((dto.Children ?? new List<ComponentDto>()).SelectMany(Flatten));
    }
}
