namespace Dashboard.Backend.BLL.Interfaces.Services
{
    /// <summary>Page cache clears on the public site, made in the background.</summary>
    public interface ICacheInvalidationQueue
    {
        void EnqueuePageClear(string pageSlug, string fullUrl);
    }
}
