using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>A snapshot of an entity (VRS_EntityType 1: a page with its containers and components) as JSON.</summary>
    [Table("VRS_VERSION")]
    public class VRSVersion
    {
        [Key]
        public int VRS_ID { get; set; }
        public int VRS_EntityType { get; set; }
        public int VRS_EntityID { get; set; }
        public int VRS_Version { get; set; }
        /// <summary>What made the snapshot (VersionAction).</summary>
        public int VRS_Source { get; set; }
        public string? VRS_Label { get; set; }
        public string? VRS_Note { get; set; }
        public int VRS_UserID { get; set; }
        public DateTime VRS_CreateDate { get; set; }
        public string VRS_Object { get; set; }
    }
}
