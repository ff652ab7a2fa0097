namespace Dashboard.Backend.BLL.DTO.Dashboard.ViewModel
{
    /// <summary>
    /// Files uploaded into a folder (TypeId). SaveName keeps the original file name, NumberName
    /// gives the next free number; otherwise the stored name is a new GUID.
    /// </summary>
    public class FileViewModel
    {
        public int TypeId { get; set; }
        public List<IFormFile>? Files { get; set; }
        public bool SaveName { get; set; }
        public bool NumberName { get; set; }
    }
}
