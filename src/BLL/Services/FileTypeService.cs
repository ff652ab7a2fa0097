/*
 * Reads and writes FileType rows, which act as folders, through the repository base. One turns a
 * row or null into a ServiceResult for the single-row reads and for Add.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class FileTypeService : EfEntityRepository<FileType>, IFileTypeService
    {
        /// <summary>
        /// Null becomes a failed result with a not-found message, and anything else becomes a
        /// success carrying the row.
        /// </summary>
        private static ServiceResult<FileType> One(FileType folder)
        {
            return folder == null
                ? new ServiceResult<FileType> { Message = "Klasör bulunamadı" }
                : new ServiceResult<FileType> { Success = true, Data = folder };
        }

        public ServiceResult<FileType> GetById(int id) => One(Query.FirstOrDefault(f => f.FLT_ID == id));

        /// <summary>
        /// Matches a folder by parent and data id together; if several share the pair, the first
        /// one found is returned.
        /// </summary>
        public ServiceResult<FileType> GetByDataId(int parentFolderId, int dataId) => One(Query.FirstOrDefault(f => f.FLT_ParentID == parentFolderId && f.FLT_DataID == dataId));

        public List<FileType> GetList(Expression<Func<FileType, bool>> predicate) => Where(predicate);

        public ServiceResult<FileType> Add(FileType fileType)
        {
            Insert(fileType);
            // The inserted object is not null here, so Add reports success.
            return One(fileType);
        }

        public void Update(FileType fileType) => Modify(fileType);

        public void Delete(FileType fileType) => Remove(fileType);
    }
}
