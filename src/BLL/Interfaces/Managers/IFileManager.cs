using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Request.File;
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    /// <summary>The files of the file manager.</summary>
    public interface IFileManager
    {
        /// <summary>Uploads into a folder, refusing a file whose stored name the folder already has.</summary>
        Task<GenericResponse<object>> SoftUpload(int userId, FileViewModel vm, HttpRequest request);
        /// <summary>Uploads into a folder, replacing a file of the same stored name.</summary>
        Task<GenericResponse<object>> UploadFile(int userId, FileViewModel vm, HttpRequest request);
        GenericResponse<object> Delete(int userId, FileDeleteInput input, HttpRequest request);
        GenericResponse<object> Reorder(int userId, int id, string direction, HttpRequest request);
        GenericResponse<object> SetOrder(int userId, int id, int order, HttpRequest request);
        GenericResponse<object> Rename(int userId, FileRenameInput input, HttpRequest request);
        /// <summary>A folder (0: the top) with its sub-folders and files.</summary>
        GenericResponse<object> List(int userId, int id);
        /// <summary>The files kept for a page, in its folders.</summary>
        GenericResponse<object> ListForPage(int userId, int id);
        GenericResponse<object> Search(int userId, string key);
    }
}
