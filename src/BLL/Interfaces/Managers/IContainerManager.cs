using Dashboard.Backend.BLL.DTO.Request.Container;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.DTO.Container;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IContainerManager
    {
        GenericResponse<ContainerDto> Add(CreateContainerDto request, int userId, HttpRequest httpRequest);
        /// <summary>The container tree of a page; passive (Status != 1) containers only when asked.</summary>
        GenericResponse<List<ContainerDto>> GetPageContainerList(int pageID, bool showpassives);
        GenericResponse<object> UpdateOrder(int containerId, int order, int userId, HttpRequest httpRequest);
        Task<GenericResponse<object>> Edit(UpdateContainerDto request, int userId, HttpRequest httpRequest);
        /// <summary>Deletes the container with its sub-containers and the components in them.</summary>
        GenericResponse<object> Delete(int containerId, int userId, HttpRequest httpRequest);
    }
}
