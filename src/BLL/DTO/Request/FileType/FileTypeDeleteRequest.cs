/*
 * Body naming the file type to delete; its id property is lower-case.
 */
namespace Dashboard.Backend.BLL.DTO.Request.FileType
{
    public class FileTypeDeleteRequest
    {
        public int id { get; set; }
    }
}
