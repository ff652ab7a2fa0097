namespace Dashboard.Backend.BLL.DTO.Request.File
{
    /// <summary>A new shown name; the stored file and its link stay as they are.</summary>
    public class FileRenameInput
    {
        public int Id { get; set; }
        public string? Name { get; set; }
    }
}
