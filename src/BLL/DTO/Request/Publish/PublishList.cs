/*
 * Result wrapper: a status flag with the review-list PackModel rows.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    public class PublishList
    {
        public bool status { get; set; }
        public List<PackModel> objects { get; set; }
    }
}
