using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IUserService
    {
        ServiceResult<User> GetById(int id);
        /// <summary>The user with that e-mail address, or null.</summary>
        User GetByMail(string email);
        List<User> GetList(Expression<Func<User, bool>>? predicate);
    }
}
