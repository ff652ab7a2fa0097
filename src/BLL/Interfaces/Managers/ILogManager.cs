namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface ILogManager
    {
    }
}
