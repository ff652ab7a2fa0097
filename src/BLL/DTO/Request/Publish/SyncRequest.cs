/*
 * Body naming the package to sync by its packID.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    public class SyncRequest
    {
        public int packID { get; set; }
    }
}
