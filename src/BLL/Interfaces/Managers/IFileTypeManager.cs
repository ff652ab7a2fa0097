using Dashboard.Backend.BLL.DTO.Request.Web.Index;
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    /// <summary>The folders of the file manager.</summary>
    public interface IFileTypeManager
    {
        GenericResponse<object> CreateFolder(FileTypeDto dto, int userId, HttpRequest request);
        GenericResponse<object> EditFolder(FileTypeDto dto, int userId, HttpRequest request);
        /// <summary>Deletes a folder with its sub-folders, unless files lie in them.</summary>
        GenericResponse<object> DeleteFolder(int id, int userId, HttpRequest request);
    }
}
