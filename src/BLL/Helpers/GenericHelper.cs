namespace Dashboard.Backend.BLL.Helpers
{
    public static class GenericHelper
    {
        public static string? GetIPAddress(HttpRequest request) => request.HttpContext.Connection.RemoteIpAddress?.ToString();
    }
}
