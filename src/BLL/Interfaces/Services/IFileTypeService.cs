using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IFileTypeService
    {
        ServiceResult<FileType> GetById(int id);
        /// <summary>The folder under parentFolderId that holds the files of dataId (a page).</summary>
        ServiceResult<FileType> GetByDataId(int parentFolderId, int dataId);
        List<FileType> GetList(Expression<Func<FileType, bool>> predicate);
        ServiceResult<FileType> Add(FileType fileType);
        void Update(FileType fileType);
        void Delete(FileType fileType);
    }
}
