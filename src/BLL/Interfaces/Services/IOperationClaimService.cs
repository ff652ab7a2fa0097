/*
 * Lists operation claims in a ServiceResult, taking no filter.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IOperationClaimService
    {
        ServiceResult<List<OperationClaim>> GetList();
    }
}
