/*
 * Records page versions. CreateVersionAsync loads a page with all its containers and page
 * components and nests them into a snapshot tree. It serializes the tree to JSON and inserts it as
 * the next version number for that entity type and id. The other members list, fetch and relabel
 * stored versions. Each call runs synchronously on fresh repository contexts and wraps its result
 * in a completed task.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Version;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;
using Entities.Dtos.PPage;
using Entities.Dtos.PPcom;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.Services
{
    public class VersionService : EfEntityRepository<VRSVersion>, IVersionService
    {
        public Task<ServiceResult<VRSVersion>> CreateVersionAsync(VersionObjectType objectType, int objectId, VersionAction actionType, int createdById, string? note)
        {
            // objectType becomes the operation and objectId the page id. actionType lands in the
            // pcomId parameter and is stored as VRS_Source, with no tag.
            return CreateVersionAsync((int)objectType, objectId, (int)actionType, createdById, note, null);
        }

        public Task<ServiceResult<VRSVersion>> CreateVersionAsync(int operation, int pageId, int pcomId, int userId, string? reason, string? tag)
        {
            var page = Context.Pages.AsNoTracking().FirstOrDefault(p => p.PAG_ID == pageId);
            // A missing page gives a not-found result and nothing is inserted.
            if (page == null)
            {
                return Task.FromResult(new ServiceResult<VRSVersion> { Message = "Sayfa bulunamadı" });
            }

            // All containers and components of the page are loaded once, so the recursive builders
            // below only filter in memory.
            var containers = Context.Containers.AsNoTracking().Where(c => c.CON_PageID == pageId).ToList();
            var pcoms = Context.PageComponents.AsNoTracking().Where(p => p.PCOM_PageID == pageId).ToList();
            // Building starts from top-level containers, those whose parent is null.
            var snapshot = new PageSnapshotModel { Page = new PageModel(page), Containers = Snapshot(containers, pcoms, null) };

            // Numbering is per entity type and id. With versions 1 and 2 stored the new one is 3;
            // with none, the nullable Max yields null and the first is 1.
            var last = Query.Where(v => v.VRS_EntityType == operation && v.VRS_EntityID == pageId).Max(v => (int?)v.VRS_Version) ?? 0;
            var version = new VRSVersion
            {
                VRS_EntityType = operation,
                VRS_EntityID = pageId,
                VRS_Version = last + 1,
                VRS_Source = pcomId,
                VRS_Label = tag,
                VRS_Note = reason,
                VRS_UserID = userId,
                VRS_CreateDate = DateTime.Now,
                VRS_Object = JsonConvert.SerializeObject(snapshot)
            };
            // Insert saves at once on its own context, before the result is returned.
            Insert(version);
            return Task.FromResult(new ServiceResult<VRSVersion> { Success = true, Data = version });
        }

        /// <summary>
        /// Builds one level of containers whose parent equals parentId, ordered by CON_Order with
        /// CON_ID breaking ties. It recurses with each container's id for its children and hands
        /// Tree only the components placed directly in that container. A container whose parent id
        /// matches no loaded container is never reached.
        /// </summary>
        private static List<PageSnapshotContainer> Snapshot(List<Container> containers, List<PageComponent> pcoms, int? parentId)
        {
            return containers.Where(c => c.CON_ParentID == parentId).OrderBy(c => c.CON_Order).ThenBy(c => c.CON_ID).Select(c => new PageSnapshotContainer
            {
                Id = c.CON_ID,
                Name = c.CON_Name,
                Slug = c.CON_Slug,
                Status = c.CON_Status,
                Order = c.CON_Order,
                Css = c.CON_CSS,
                SubContainers = Snapshot(containers, pcoms, c.CON_ID),
                Pcoms = Tree(pcoms.Where(p => p.PCOM_ContainerID == c.CON_ID).ToList(), null)
            }).ToList();
        }

        /// <summary>
        /// Same recursion for components: roots have a null PCOM_ParentID, and each component's
        /// children are those whose parent is its id, ordered by PCOM_Order then PCOM_ID.
        /// </summary>
        private static List<PcomModel> Tree(List<PageComponent> pcoms, int? parentId)
        {
            return pcoms.Where(p => p.PCOM_ParentID == parentId).OrderBy(p => p.PCOM_Order).ThenBy(p => p.PCOM_ID)
                .Select(p => new PcomModel(p) { subPcomModels = Tree(pcoms, p.PCOM_ID) }).ToList();
        }

        public ServiceResult<List<VRSVersion>> GetVersionList(int entityType, int entityId)
        {
            // Newest first: the highest version number leads.
            var versions = Query.Where(v => v.VRS_EntityType == entityType && v.VRS_EntityID == entityId).OrderByDescending(v => v.VRS_Version).ToList();
            return new ServiceResult<List<VRSVersion>> { Success = true, Data = versions };
        }

        public ServiceResult<VRSVersion> GetVersionById(int id)
        {
            var version = Query.FirstOrDefault(v => v.VRS_ID == id);
            return version == null
                ? new ServiceResult<VRSVersion> { Message = "Versiyon bulunamadı" }
                : new ServiceResult<VRSVersion> { Success = true, Data = version };
        }

        /// <summary>
        /// The row is read detached, and Modify then writes every column of it back, not just the
        /// label.
        /// </summary>
        public Task<ServiceResult<bool>> UpdateLabelAsync(int vrsId, string label)
        {
            var version = Query.FirstOrDefault(v => v.VRS_ID == vrsId);
            if (version == null)
            {
                // A missing version gives a not-found result and nothing is written.
                return Task.FromResult(new ServiceResult<bool> { Message = "Versiyon bulunamadı" });
            }

            version.VRS_Label = label;
            Modify(version);
            return Task.FromResult(new ServiceResult<bool> { Success = true, Data = true });
        }
    }
}
