/*
 * Looks up users through the shared no-tracking repository query, which opens a new context for
 * each call.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class UserService : EfEntityRepository<User>, IUserService
    {
        public ServiceResult<User> GetById(int id)
        {
            var user = Query.FirstOrDefault(u => u.USR_ID == id);
            // A missing id gives Success false with a not-found message.
            return user == null ? new ServiceResult<User> { Message = "Kullanıcı bulunamadı" } : new ServiceResult<User> { Success = true, Data = user };
        }

        /// <summary>
        /// Returns null when no user has exactly this email.
        /// </summary>
        public User GetByMail(string email) => Query.FirstOrDefault(u => u.USR_Email == email);

        /// <summary>
        /// A null predicate returns every user.
        /// </summary>
        public List<User> GetList(Expression<Func<User, bool>>? predicate) => Where(predicate);
    }
}
