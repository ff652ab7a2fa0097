/*
 * Manages File rows and writes uploaded files to disk. ReserveNextNumberName hands out increasing
 * numeric names. It combines the numbers already used as slugs with a counter shared by every
 * instance in the process.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using File = Dashboard.Backend.DAL.Entity.File;

namespace Dashboard.Backend.BLL.Services
{
    public class FileService : EfEntityRepository<File>, IFileService
    {
        private static readonly object NumberLock = new();
        /// <summary>
        /// Static and guarded by NumberLock, so two calls in the same process get different numbers
        /// even before either file row is saved.
        /// </summary>
        private static int _lastNumber;

        public ServiceResult<File> GetById(int id)
        {
            var file = Query.FirstOrDefault(f => f.FL_ID == id);
            return file == null ? new ServiceResult<File> { Message = "Dosya bulunamadı" } : new ServiceResult<File> { Success = true, Data = file };
        }

        public ServiceResult<List<File>> GetListByTypeId(int typeId)
        {
            return new ServiceResult<List<File>> { Success = true, Data = Query.Where(f => f.FL_TypeID == typeId).OrderBy(f => f.FL_Order).ThenBy(f => f.FL_ID).ToList() };
        }

        public List<File> GetList(Expression<Func<File, bool>> predicate) => Where(predicate);

        public async Task<ServiceResult<string>> UploadFile(IFormFile file, string directory, string fileName)
        {
            // Creates the folder and any missing parents; a folder that already exists is left as
            // is.
            Directory.CreateDirectory(directory);
            // File.Create overwrites a file of the same name in that folder.
            await using var stream = System.IO.File.Create(Path.Combine(directory, fileName));
            await file.CopyToAsync(stream);
            return new ServiceResult<string> { Success = true, Data = fileName };
        }

        public ServiceResult<File> Add(File file)
        {
            Insert(file);
            return new ServiceResult<File> { Success = true, Data = file };
        }

        public void Update(File file) => Modify(file);

        public void Delete(File file) => Remove(file);

        public int ReserveNextNumberName()
        {
            // A slug whose name without extension is not an integer counts as 0; e.g. "12.jpg",
            // "7.png" and "logo.png" give 12, 7 and 0. This Select is lazy, so it runs at Max
            // inside the lock.
            var used = Query.Select(f => f.FL_Slug).ToList().Select(s => int.TryParse(Path.GetFileNameWithoutExtension(s), out var n) ? n : 0);
            lock (NumberLock)
            {
                // Takes the higher of the counter and the largest used number, then adds one;
                // counter 5 with max 12 gives 13, and no files with counter 0 gives 1.
                _lastNumber = Math.Max(_lastNumber, used.DefaultIfEmpty(0).Max()) + 1;
                return _lastNumber;
            }
        }
    }
}
