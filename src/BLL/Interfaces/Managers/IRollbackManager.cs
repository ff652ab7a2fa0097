using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IRollbackManager
    {
        /// <summary>Puts the version's snapshot back on this server; answers the version that records it.</summary>
        Task<ServiceResult<VRSVersion>> RollbackToPreprodAsync(int vrsId, int userId);
        /// <summary>Sends the version's snapshot to the next server (prod) through its publish endpoints.</summary>
        Task<ServiceResult<bool>> RollbackToProdAsync(int vrsId, int userId);
    }
}
