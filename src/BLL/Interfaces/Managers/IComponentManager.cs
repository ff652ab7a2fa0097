/*
 * Component management for the dashboard: creating one component, one with its children, or a
 * batch, and copying, editing, reading, exporting, usage lookups and deletion. Each change takes
 * the acting user's id and the HTTP request; the reads take neither.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.DTO;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IComponentManager
    {
        GenericResponse<object> Create(ComponentViewModel vm, int userId, HttpRequest request);
        GenericResponse<object> CreateWithChildren(ComponentViewModel vm, int userId, HttpRequest request);
        GenericResponse<List<object>> CreateBatch(List<ComponentDto> components, int userId, HttpRequest request);
        GenericResponse<object> Copy(int componentId, int userId, HttpRequest request);
        GenericResponse<object> Edit(ComponentViewModel vm, int userId, HttpRequest request);
        GenericResponse<ComponentDto> GetById(int id);
        /// <summary>
        /// Lists components under parentID, narrowed by onlyActive.
        /// </summary>
        GenericResponse<List<ComponentDto>> GetAll(int parentID, bool onlyActive);
        /// <summary>The component with all its fields, in the shape CreateWithChildren takes back.</summary>
        object ExportWithChildren(int id);
        /// <summary>
        /// The pages on which the component is used.
        /// </summary>
        GenericResponse<List<ComponentUsagePageDto>> GetUsagePages(int componentId);
        /// <summary>
        /// Deletion is the only asynchronous operation here.
        /// </summary>
        Task<GenericResponse<object>> DeleteAsync(int componentId, int userId, HttpRequest request);
    }
}
