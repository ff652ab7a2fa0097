/*
 * Result wrapper: a status flag with one Package entity.
 */
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    public class PackageDetail
    {
        public bool status { get; set; }
        public Package package { get; set; }
    }
}
