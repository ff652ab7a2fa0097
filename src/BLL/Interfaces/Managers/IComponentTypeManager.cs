/*
 * Answers the list of component types as DTOs wrapped in a GenericResponse.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.DTO;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IComponentTypeManager
    {
        GenericResponse<List<ComponentTypeDto>> GetAll();
    }
}
