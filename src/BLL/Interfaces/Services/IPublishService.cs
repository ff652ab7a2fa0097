using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    /// <summary>Publish packages, the reads the publishing flow makes, and its scripts.</summary>
    public interface IPublishService
    {
        /// <summary>A package (status 0) for the content that the input names, as it stands now.</summary>
        Task<ServiceResult<object>> AddPackageAsync(AddInput input, int userId);
        /// <summary>Stores a package as it came from another server.</summary>
        Task AddPackageObjAsync(Package package);
        Task<ServiceResult<List<Package>>> GetPackageListByStatusAsync(int status);
        Task<ServiceResult<List<Package>>> GetPackageListByStatusAndPageIdsAsync(int status, IEnumerable<int> pageIds);
        Task<ServiceResult<Package>> GetPackageByIdAsync(int id);
        Task<ServiceResult<bool>> UpdatePackageAsync(Package package);
        Task UpdatePackagesRangeAsync(List<Package> packages);
        /// <summary>The newest approved package of a page, menu, file, setting or page component.</summary>
        Task<ServiceResult<Package>> GetLastApprovedPackageByPageIdAsync(int pageId, int exceptPackageId);
        Task<ServiceResult<Package>> GetLastApprovedPackageByMenuIdAsync(int menuId, int exceptPackageId);
        Task<ServiceResult<Package>> GetLastApprovedPackageByFileIdAsync(int fileId, int exceptPackageId);
        Task<ServiceResult<Package>> GetLastApprovedPackageBySettingIdAsync(int settingId, int exceptPackageId);
        Task<ServiceResult<Package>> GetLastApprovedPackageByPcomIdAsync(int pcomId, int exceptPackageId);

        ServiceResult<List<Menu>> GetMenuList();
        ServiceResult<Page> GetPageByID(int id);
        Task<ServiceResult<Page>> GetPageByIdAsync(int id);
        ServiceResult<PageType> GetPageType(int? id);
        ServiceResult<Container> GetPageContainerByID(int id);
        /// <summary>The page component with its whole subtree and components.</summary>
        Task<ServiceResult<PageComponent>> GetPageComponentByIdAsync(int id);

        /// <summary>Runs a script that the publishing flow built on this server's database.</summary>
        Task<ServiceResult<bool>> CommandAsync(SqlScript script);
        ServiceResult<bool> Command(SqlScript script);
    }
}
