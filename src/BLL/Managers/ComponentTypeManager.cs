/*
 * Returns every component type from the service mapped to DTOs, always with success set and with
 * no filtering or ordering.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO;

namespace Dashboard.Backend.BLL.Managers
{
    public class ComponentTypeManager : IComponentTypeManager
    {
        private readonly IComponentTypeService _componentTypeService;
        private readonly IMapper _mapper;

        public ComponentTypeManager(IComponentTypeService componentTypeService, IMapper mapper)
        {
            _componentTypeService = componentTypeService;
            _mapper = mapper;
        }

        public GenericResponse<List<ComponentTypeDto>> GetAll()
        {
            return new GenericResponse<List<ComponentTypeDto>> { success = true, data = _mapper.Map<List<ComponentTypeDto>>(_componentTypeService.GetList().Data) };
        }
    }
}
