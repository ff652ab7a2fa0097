/*
 * Lists operation claims from an injected context, read without tracking and ordered by OC_ID so
 * the order is the same on every call.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.BLL.Services
{
    public class OperationClaimService : IOperationClaimService
    {
        private readonly DashboardContext _context;

        public OperationClaimService(DashboardContext context)
        {
            _context = context;
        }

        public ServiceResult<List<OperationClaim>> GetList()
        {
            return new ServiceResult<List<OperationClaim>> { Success = true, Data = _context.OperationClaims.AsNoTracking().OrderBy(c => c.OC_ID).ToList() };
        }
    }
}
