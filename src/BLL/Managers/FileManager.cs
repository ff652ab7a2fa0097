/*
 * Stores uploaded files on disk and as records grouped into folders, and handles deleting,
 * ordering, renaming, listing and searching them. SoftUpload and UploadFile share one upload loop.
 * The only difference is whether a stored name already in the folder is refused or overwritten.
 * Each posted file is written once per configured upload root. Its record is then added or updated
 * and a log entry is written. Reorder and SetOrder both go through Move, which renumbers the whole
 * folder after each move. Folders are read through the file-type service and files through the
 * file service.
 */
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Request.File;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Utilities;
using Dashboard.Backend.DAL.Entity;
using static Dashboard.Backend.DAL.Enums.Enums;
using File = Dashboard.Backend.DAL.Entity.File;

namespace Dashboard.Backend.BLL.Managers
{
    /// <summary>
    /// Files are written under every upload root (BaseConfig:UploadPath) at their folder's path,
    /// and linked as "uploads/{folder path}/{stored name}".
    /// </summary>
    public class FileManager : IFileManager
    {
        private readonly IFileService _fileService;
        private readonly IFileTypeService _fileTypeService;
        private readonly IPageService _pageService;
        private readonly ILogService _logService;
        /// <summary>
        /// Read once at construction. UploadPath holds a comma-separated list of upload roots used
        /// by Upload, and the whole config is passed to PhysicalPaths by Delete.
        /// </summary>
        private readonly BaseConfig _baseConfig;

        public FileManager(IFileService fileService, IFileTypeService fileTypeService, IPageService pageService, ILogService logService, IConfiguration configuration)
        {
            _fileService = fileService;
            _fileTypeService = fileTypeService;
            _pageService = pageService;
            _logService = logService;
            _baseConfig = configuration.GetSection("BaseConfig").Get<BaseConfig>();
        }

        /// <summary>
        /// Refuses any posted file whose stored name already belongs to a record in the folder,
        /// reports it in the per-file results and goes on with the rest.
        /// </summary>
        public Task<GenericResponse<object>> SoftUpload(int userId, FileViewModel vm, HttpRequest request) => Upload(userId, vm, request, replace: false);

        /// <summary>
        /// Overwrites the disk copies of a clashing name and updates that record instead of adding
        /// a second one.
        /// </summary>
        public Task<GenericResponse<object>> UploadFile(int userId, FileViewModel vm, HttpRequest request) => Upload(userId, vm, request, replace: true);

        private async Task<GenericResponse<object>> Upload(int userId, FileViewModel vm, HttpRequest request, bool replace)
        {
            // The type id names the target folder. It is checked before the file list, so a
            // missing folder is reported even when no files were sent.
            var folder = _fileTypeService.GetById(vm.TypeId).Data;
            if (folder == null)
            {
                return new GenericResponse<object> { message = "Klasör bulunamadı" };
            }
            if (vm.Files == null || vm.Files.Count == 0)
            {
                return new GenericResponse<object> { message = "Dosya seçilmedi" };
            }

            // Computed once per request and used for every new file's disk location and link.
            var slugPath = FolderPathHelper.BuildSlugPath(_fileTypeService, folder);
            // Loaded once. New records are appended to it below, so name clashes and order numbers
            // also take into account files added earlier in the same request.
            var inFolder = _fileService.GetListByTypeId(folder.FLT_ID).Data;
            var results = new List<object>();
            var uploaded = 0;
            foreach (var posted in vm.Files)
            {
                var ext = Path.GetExtension(posted.FileName);
                // SaveName keeps the posted name with any directory part dropped. Otherwise
                // NumberName reserves the next number from the service, or else a 32-hex-digit
                // Guid is used; both of these keep the posted extension, e.g. "photo.JPG" becomes
                // the number or Guid followed by ".JPG".
                var storedName = vm.SaveName ? Path.GetFileName(posted.FileName) : vm.NumberName ? _fileService.ReserveNextNumberName() + ext : Guid.NewGuid().ToString("N") + ext;
                // Clashes are found by stored name (FL_Slug) within this folder only, not by
                // display name.
                var existing = inFolder.FirstOrDefault(f => f.FL_Slug == storedName);
                if (existing != null && !replace)
                {
                    results.Add(new { fileName = posted.FileName, success = false, message = "Bu isimde bir dosya bu klasörde zaten mevcut." });
                    continue;
                }

                // A replacement is written where the record's link points, which a folder rename leaves as it was.
                var target = existing?.FL_Link.Substring("uploads/".Length) ?? slugPath + "/" + storedName;
                // For a replacement the "uploads/" prefix is cut from the link to give a path
                // relative to each root. A copy is written under every non-blank, trimmed root, so
                // with "a, b" the file lands under both a and b.
                foreach (var root in _baseConfig.UploadPath.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    await _fileService.UploadFile(posted, SafePathHelper.Combine(root, Path.GetDirectoryName(target)), Path.GetFileName(target));
                }
                // A replaced file keeps its record, display name, link and order. Only a new
                // record gets the next order number: existing orders 1, 3 and null give 4, and an
                // empty folder gives 1.
                var file = existing ?? new File
                {
                    FL_Name = Path.GetFileName(posted.FileName),
                    FL_Slug = storedName,
                    FL_Link = "uploads/" + slugPath + "/" + storedName,
                    FL_Status = 1,
                    FL_TypeID = folder.FLT_ID,
                    FL_Order = inFolder.Select(f => f.FL_Order ?? 0).DefaultIfEmpty(0).Max() + 1
                };
                // Set on both paths, so Search lists a replaced file among the newest.
                file.FL_Date = DateTime.Now;
                if (existing == null)
                {
                    _fileService.Add(file);
                    inFolder.Add(file);
                }
                else
                {
                    _fileService.Update(file);
                }
                // The action is UPLOAD for a new record and REPLACE for an overwritten one,
                // decided by the same clash check, and the record is passed as the new value.
                _logService.AddLog(userId.ToString(), "FL_FILE", existing == null ? "UPLOAD" : "REPLACE", file.FL_ID, true, LogType.File, GenericHelper.GetIPAddress(request), null, file);
                results.Add(new { fileName = posted.FileName, success = true, id = file.FL_ID, link = file.FL_Link });
                uploaded++;
            }

            // success is true when at least one file went through. For example, three posted files
            // with one refused give success true and "2/3 dosya yüklendi".
            return new GenericResponse<object>
            {
                success = uploaded > 0,
                message = uploaded == results.Count ? "Tüm dosyalar yüklendi" : $"{uploaded}/{results.Count} dosya yüklendi",
                data = results
            };
        }

        public GenericResponse<object> Delete(int userId, FileDeleteInput input, HttpRequest request)
        {
            var file = _fileService.GetById(input.Id).Data;
            if (file == null)
            {
                return new GenericResponse<object> { message = "Dosya bulunamadı" };
            }

            // The record is removed before the disk copies. The paths are derived from the link
            // and the configured roots, and the removed record is logged as the old value.
            _fileService.Delete(file);
            PublishFileTransfer.PhysicalPaths(file.FL_Link, _baseConfig).ForEach(System.IO.File.Delete);
            _logService.AddLog(userId.ToString(), "FL_FILE", "DELETE", file.FL_ID, true, LogType.File, GenericHelper.GetIPAddress(request), file);
            return new GenericResponse<object> { success = true, data = file.FL_ID };
        }

        public GenericResponse<object> Reorder(int userId, int id, string direction, HttpRequest request)
        {
            // "up" moves the file one place toward the front and "down" one place toward the back.
            // Any other word yields -1, which Move refuses, as it also refuses "up" on the first
            // file and "down" on the last.
            return Move(userId, id, request, (index, count) => direction == "up" ? index - 1 : direction == "down" ? index + 1 : -1);
        }

        public GenericResponse<object> SetOrder(int userId, int id, int order, HttpRequest request)
        {
            // The order is 1-based and clamped to the folder. In a folder of 5 files, order 0 puts
            // the file first and order 9 puts it last instead of being refused.
            return Move(userId, id, request, (index, count) => Math.Clamp(order - 1, 0, count - 1));
        }

        /// <summary>Moves a file to another place in its folder and numbers the folder's files 1..n.</summary>
        private GenericResponse<object> Move(int userId, int id, HttpRequest request, Func<int, int, int> target)
        {
            var file = _fileService.GetById(id).Data;
            if (file == null)
            {
                return new GenericResponse<object> { message = "Dosya bulunamadı" };
            }

            // Positions follow the order in which the sibling list is returned, and the
            // renumbering below writes that order back as FL_Order.
            var siblings = _fileService.GetListByTypeId(file.FL_TypeID).Data;
            var index = siblings.FindIndex(f => f.FL_ID == id);
            // The callback receives the file's current index and the folder size, and returns the
            // 0-based index to move to.
            var to = target(index, siblings.Count);
            if (to < 0 || to >= siblings.Count)
            {
                return new GenericResponse<object> { message = "Geçersiz sıra" };
            }

            // Remove-then-insert shifts the files between the old and new place by one. For
            // example, moving index 3 to 1 in [A, B, C, D] gives [A, D, B, C].
            var moved = siblings[index];
            siblings.RemoveAt(index);
            siblings.Insert(to, moved);
            // Only rows whose number changes are saved. In the example above, if the files held 1
            // to 4, then D, B and C are updated and A is not.
            for (var i = 0; i < siblings.Count; i++)
            {
                if (siblings[i].FL_Order != i + 1)
                {
                    siblings[i].FL_Order = i + 1;
                    _fileService.Update(siblings[i]);
                }
            }
            // The log records only the new 1-based position, not the old one.
            _logService.AddLog(userId.ToString(), "FL_FILE", "ORDER", id, true, LogType.File, GenericHelper.GetIPAddress(request), null, new { FL_Order = to + 1 });
            return new GenericResponse<object> { success = true, data = to + 1 };
        }

        public GenericResponse<object> Rename(int userId, FileRenameInput input, HttpRequest request)
        {
            var file = _fileService.GetById(input.Id).Data;
            // A missing file is reported before a blank name.
            if (file == null || string.IsNullOrWhiteSpace(input.Name))
            {
                return new GenericResponse<object> { message = file == null ? "Dosya bulunamadı" : "Dosya adı boş olamaz" };
            }

            var before = file.FL_Name;
            // Only the display name changes. FL_Slug, FL_Link and the disk copies keep the stored
            // name.
            file.FL_Name = input.Name;
            _fileService.Update(file);
            _logService.AddLog(userId.ToString(), "FL_FILE", "RENAME", file.FL_ID, true, LogType.File, GenericHelper.GetIPAddress(request), new { FL_Name = before }, new { file.FL_Name });
            return new GenericResponse<object> { success = true, data = file };
        }

        public GenericResponse<object> List(int userId, int id)
        {
            // Id 0 stands for the root. It has no folder record and no files, and lists the
            // folders whose parent is null.
            int? parentId = id == 0 ? null : id;
            var folder = parentId == null ? null : _fileTypeService.GetById(id).Data;
            if (parentId != null && folder == null)
            {
                return new GenericResponse<object> { message = "Klasör bulunamadı" };
            }

            var files = parentId == null ? new List<File>() : _fileService.GetListByTypeId(id).Data;
            // Subfolders are sorted by name. totalCount counts only the files, not the folders.
            return new GenericResponse<object>
            {
                success = true,
                data = new { folder, folders = _fileTypeService.GetList(f => f.FLT_ParentID == parentId).OrderBy(f => f.FLT_Name).ToList(), files },
                totalCount = files.Count
            };
        }

        public GenericResponse<object> ListForPage(int userId, int id)
        {
            var folderIds = new List<int>();
            // A depth-first walk: each folder is added before its subfolders, with one query per
            // folder.
            void Collect(int folderId)
            {
                folderIds.Add(folderId);
                _fileTypeService.GetList(f => f.FLT_ParentID == folderId).ForEach(f => Collect(f.FLT_ID));
            }
            // Starts from every folder tied to the page through FLT_DataID, so files in their
            // nested subfolders are included too.
            _fileTypeService.GetList(f => f.FLT_DataID == id).ForEach(f => Collect(f.FLT_ID));

            // Files are grouped by folder id and ordered by FL_Order within each folder.
            var files = _fileService.GetList(f => folderIds.Contains(f.FL_TypeID)).OrderBy(f => f.FL_TypeID).ThenBy(f => f.FL_Order).ToList();
            // The title is null when the page lookup returns null, and the files are returned
            // either way.
            return new GenericResponse<object> { success = true, data = new { page = _pageService.GetPageById(id)?.PAG_Title, files }, totalCount = files.Count };
        }

        public GenericResponse<object> Search(int userId, string key)
        {
            // A null key is treated as empty. Name, stored name and key are all lower-cased, so
            // the match ignores case.
            var text = (key ?? "").ToLower();
            // Newest first by the date of upload or replacement.
            var files = _fileService.GetList(f => f.FL_Name.ToLower().Contains(text) || f.FL_Slug.ToLower().Contains(text)).OrderByDescending(f => f.FL_Date).ToList();
            return new GenericResponse<object> { success = true, data = files, totalCount = files.Count };
        }
    }
}
