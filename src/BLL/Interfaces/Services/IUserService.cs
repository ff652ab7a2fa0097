namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IUserService
    {
    }
}
