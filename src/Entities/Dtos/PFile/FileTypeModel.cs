using Dashboard.Backend.DAL.Entity;

namespace Entities.Dtos.PFile
{
    /// <summary>A folder of a published file's folder chain.</summary>
    public class FileTypeModel
    {
        public FileTypeModel()
        {
        }

        public FileTypeModel(FileType type)
        {
            id = type.FLT_ID;
            name = type.FLT_Name;
            parentid = type.FLT_ParentID;
            useSlugPath = type.FLT_UseSlugPath;
        }

        public int id { get; set; }
        public string? name { get; set; }
        public int? parentid { get; set; }
        public bool? useSlugPath { get; set; }
    }
}
