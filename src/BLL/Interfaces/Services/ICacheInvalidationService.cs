namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface ICacheInvalidationService
    {
        /// <summary>Clears the whole cache of the public site: its cache servers and front ends.</summary>
        Task ClearAllAsync();
    }
}
