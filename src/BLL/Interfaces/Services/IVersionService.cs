using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IVersionService
    {
        /// <summary>
        /// Stores the next version of a page: a snapshot of it with its containers and components.
        /// operation is the entity type (VersionObjectType), pcomId the source (VersionAction),
        /// reason the note and tag the label.
        /// </summary>
        Task<ServiceResult<VRSVersion>> CreateVersionAsync(int operation, int pageId, int pcomId, int userId, string? reason, string? tag);
        Task<ServiceResult<VRSVersion>> CreateVersionAsync(VersionObjectType objectType, int objectId, VersionAction actionType, int createdById, string? note);
        ServiceResult<List<VRSVersion>> GetVersionList(int entityType, int entityId);
        ServiceResult<VRSVersion> GetVersionById(int id);
        Task<ServiceResult<bool>> UpdateLabelAsync(int vrsId, string label);
    }
}
