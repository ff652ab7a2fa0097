using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using File = Dashboard.Backend.DAL.Entity.File;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IFileService
    {
        ServiceResult<File> GetById(int id);
        ServiceResult<List<File>> GetListByTypeId(int typeId);
        List<File> GetList(Expression<Func<File, bool>> predicate);
        /// <summary>Writes the upload as directory/fileName; Data is the stored name.</summary>
        Task<ServiceResult<string>> UploadFile(IFormFile file, string directory, string fileName);
        ServiceResult<File> Add(File file);
        void Update(File file);
        void Delete(File file);
        /// <summary>The next number that no stored file name uses yet.</summary>
        int ReserveNextNumberName();
    }
}
