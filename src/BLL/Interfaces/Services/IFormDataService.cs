/*
 * Returns the form data rows that match an expression predicate, wrapped in a ServiceResult.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IFormDataService
    {
        ServiceResult<List<FormData>> GetList(Expression<Func<FormData, bool>> predicate);
    }
}
