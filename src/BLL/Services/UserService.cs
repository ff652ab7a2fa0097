using Dashboard.Backend.BLL.Interfaces.Services;

namespace Dashboard.Backend.BLL.Services
{
    public class UserService : IUserService
    {
    }
}
