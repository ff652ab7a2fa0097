using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>
    /// A folder of the file manager. FLT_DataID ties a folder to what it holds files for (a page);
    /// a folder with FLT_UseSlugPath false takes its id, not its name's slug, in the file paths.
    /// </summary>
    [Table("FLT_FILETYPE")]
    public class FileType
    {
        [Key]
        public int FLT_ID { get; set; }
        public string FLT_Name { get; set; }
        public int? FLT_ParentID { get; set; }
        public int? FLT_DataID { get; set; }
        public bool? FLT_UseSlugPath { get; set; }
    }
}
