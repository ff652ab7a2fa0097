/*
 * Creates, edits and deletes the folder records that files are grouped into, and logs each change.
 * Create and edit share one validation step that returns a refusal message or null. On edit the
 * folder's own id is passed so the folder does not clash with itself. Deleting removes a folder
 * together with all its subfolders, but only when none of them holds a file.
 */
using Dashboard.Backend.BLL.DTO.Request.Web.Index;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.BLL.Managers
{
    public class FileTypeManager : IFileTypeManager
    {
        private readonly IFileTypeService _fileTypeService;
        private readonly IFileService _fileService;
        private readonly ILogService _logService;

        public FileTypeManager(IFileTypeService fileTypeService, IFileService fileService, ILogService logService)
        {
            _fileTypeService = fileTypeService;
            _fileService = fileService;
            _logService = logService;
        }

        /// <summary>
        /// Returns the first rule broken, in this order: a blank name (a null dto counts as one),
        /// then a parent that is the folder itself or does not exist, then a sibling under the same
        /// parent with exactly the same name. ParentID 0 means the root and is compared as null.
        /// </summary>
        private string? Refusal(FileTypeDto dto, int exceptId)
        {
            if (string.IsNullOrWhiteSpace(dto?.Name))
            {
                return "Klasör adı boş olamaz";
            }
            int? parentId = dto.ParentID == 0 ? null : dto.ParentID;
            if (parentId != null && (parentId == exceptId || !_fileTypeService.GetById(parentId.Value).Success))
            {
                return "Üst klasör bulunamadı";
            }
            return _fileTypeService.GetList(f => f.FLT_ParentID == parentId && f.FLT_Name == dto.Name && f.FLT_ID != exceptId).Any()
                ? "Bu isimde bir klasör zaten var"
                : null;
        }

        public GenericResponse<object> CreateFolder(FileTypeDto dto, int userId, HttpRequest request)
        {
            // Creating passes 0 as the id to exclude.
            var refusal = Refusal(dto, 0);
            if (refusal != null)
            {
                return new GenericResponse<object> { message = refusal };
            }

            var folder = new FileType { FLT_Name = dto.Name, FLT_ParentID = dto.ParentID == 0 ? null : dto.ParentID, FLT_UseSlugPath = dto.UseSlugPath };
            _fileTypeService.Add(folder);
            _logService.AddLog(userId.ToString(), "FLT_FILETYPE", "ADD", folder.FLT_ID, true, LogType.File, GenericHelper.GetIPAddress(request), null, folder);
            return new GenericResponse<object> { success = true, data = folder.FLT_ID };
        }

        public GenericResponse<object> EditFolder(FileTypeDto dto, int userId, HttpRequest request)
        {
            var folder = _fileTypeService.GetById(dto.Id).Data;
            // A missing folder is reported before the dto is checked.
            var refusal = folder == null ? "Klasör bulunamadı" : Refusal(dto, dto.Id);
            if (refusal != null)
            {
                return new GenericResponse<object> { message = refusal };
            }

            // Snapshot of the old values, used as the log's old-value argument.
            var before = new { folder.FLT_Name, folder.FLT_ParentID, folder.FLT_UseSlugPath };
            folder.FLT_Name = dto.Name;
            folder.FLT_ParentID = dto.ParentID == 0 ? null : dto.ParentID;
            folder.FLT_UseSlugPath = dto.UseSlugPath;
            // Only the folder record changes. Files already in it keep their links, so their disk
            // paths stay where they were.
            _fileTypeService.Update(folder);
            _logService.AddLog(userId.ToString(), "FLT_FILETYPE", "EDIT", folder.FLT_ID, true, LogType.File, GenericHelper.GetIPAddress(request), before, folder);
            return new GenericResponse<object> { success = true, data = folder.FLT_ID };
        }

        public GenericResponse<object> DeleteFolder(int id, int userId, HttpRequest request)
        {
            var folder = _fileTypeService.GetById(id).Data;
            if (folder == null)
            {
                return new GenericResponse<object> { message = "Klasör bulunamadı" };
            }

            var folders = new List<FileType>();
            // Collects parents before children, so A > B > C gives [A, B, C].
            void Collect(FileType f)
            {
                folders.Add(f);
                _fileTypeService.GetList(child => child.FLT_ParentID == f.FLT_ID).ForEach(Collect);
            }
            Collect(folder);
            var ids = folders.Select(f => f.FLT_ID).ToList();
            // One file anywhere in the subtree blocks the whole delete, and nothing is removed in
            // that case.
            if (_fileService.GetList(f => ids.Contains(f.FL_TypeID)).Any())
            {
                return new GenericResponse<object> { message = "Klasörde dosya bulunduğu için silinemez" };
            }

            // Reversed so that children are deleted before their parents: C, then B, then A.
            folders.AsEnumerable().Reverse().ToList().ForEach(_fileTypeService.Delete);
            // Only the requested folder is logged, with its record as the old value.
            _logService.AddLog(userId.ToString(), "FLT_FILETYPE", "DELETE", id, true, LogType.File, GenericHelper.GetIPAddress(request), folder);
            return new GenericResponse<object> { success = true, data = id };
        }
    }
}
