using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Helpers
{
    public static class FolderPathHelper
    {
        /// <summary>
        /// The folder's path under the upload roots, from the top folder down: each folder's name as
        /// a slug, or its id when FLT_UseSlugPath is false. For example "sayfa-dosyalari/hakkimizda".
        /// </summary>
        public static string BuildSlugPath(IFileTypeService fileTypeService, FileType folder)
        {
            var parts = new List<string>();
            var visited = new HashSet<int>();
            for (var current = folder; current != null && visited.Add(current.FLT_ID);
                 current = current.FLT_ParentID.HasValue ? fileTypeService.GetById(current.FLT_ParentID.Value).Data : null)
            {
                parts.Insert(0, current.FLT_UseSlugPath == false ? current.FLT_ID.ToString() : GenericHelper.GenerateSeoLink(current.FLT_Name));
            }
            return string.Join("/", parts);
        }
    }
}
