namespace Dashboard.Backend.BLL.Interfaces.Services
{
    /// <summary>
    /// GET requests to the prod instance (the setting nextCmsUrl), signed in with the given token,
    /// or else with the given or the nextCms user.
    /// </summary>
    public interface IProdService
    {
        string HttpGetClient(string relativeUrl, string userToken = "", string username = "", string password = "");
        byte[] HttpGetClientBytes(string relativeUrl, string userToken = "", string username = "", string password = "");
    }
}
