using Dashboard.Backend.BLL.Interfaces.Managers;

namespace Dashboard.Backend.BLL.Managers
{
    public class LogManager : ILogManager
    {
    }
}
