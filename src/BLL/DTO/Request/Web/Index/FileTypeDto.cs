namespace Dashboard.Backend.BLL.DTO.Request.Web.Index
{
    /// <summary>A folder of the file manager, as it is created and edited.</summary>
    public class FileTypeDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public int? ParentID { get; set; }
        public bool? UseSlugPath { get; set; }
    }
}
