/*
 * Returns form data rows that match a predicate through the repository base's Where, always marked
 * as success even when empty.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class FormDataService : EfEntityRepository<FormData>, IFormDataService
    {
        public ServiceResult<List<FormData>> GetList(Expression<Func<FormData, bool>> predicate) => new() { Success = true, Data = Where(predicate) };
    }
}
