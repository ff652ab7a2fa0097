/*
 * Lists component types and looks one up by CMT_ID through the repository base.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class ComponentTypeService : EfEntityRepository<ComponentType>, IComponentTypeService
    {
        public ServiceResult<List<ComponentType>> GetList()
        {
            return new ServiceResult<List<ComponentType>> { Success = true, Data = Query.ToList() };
        }

        /// <summary>
        /// Returns null, not a failed ServiceResult, when no type has that id.
        /// </summary>
        public ComponentType GetComponentType(int typeId) => Query.FirstOrDefault(t => t.CMT_ID == typeId);
    }
}
