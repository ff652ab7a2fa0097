/*
 * Request body naming the file to delete by its id.
 */
namespace Dashboard.Backend.BLL.DTO.Request.File
{
    public class FileDeleteInput
    {
        public int Id { get; set; }
    }
}
