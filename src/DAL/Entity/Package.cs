/*
 * Maps PACK_PACKAGE, the publish requests. A row holds its content as JSON, nullable ids of the
 * page, menu, file, setting, page component or container it concerns, and who asked. Once it is
 * decided, it also holds who approved it and when.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>
    /// A request to publish one piece of content to the next server: PACK_Type (BLL.Constant.PackTypes)
    /// tells which, PACK_Object holds it as JSON; PACK_Status 0 waits, 1 is approved, -1 rejected.
    /// </summary>
    [Table("PACK_PACKAGE")]
    public class Package
    {
        public Package()
        {
        }

        /// <summary>
        /// Copies the content, target ids, status, owner, note and creation date, but not PACK_ID,
        /// PACK_ApproveUserID or PACK_ApproveDate. The copy therefore gets a new key when added and
        /// carries no approval record, while PACK_Status is copied as it stands.
        /// </summary>
        public Package(Package other)
        {
            PACK_Type = other.PACK_Type;
            PACK_Object = other.PACK_Object;
            PACK_PageID = other.PACK_PageID;
            PACK_MenuID = other.PACK_MenuID;
            PACK_FileID = other.PACK_FileID;
            PACK_SettingID = other.PACK_SettingID;
            PACK_PcomID = other.PACK_PcomID;
            PACK_ContainerID = other.PACK_ContainerID;
            PACK_Status = other.PACK_Status;
            PACK_UserID = other.PACK_UserID;
            PACK_Note = other.PACK_Note;
            PACK_CreateDate = other.PACK_CreateDate;
        }

        [Key]
        public int PACK_ID { get; set; }
        public int PACK_Type { get; set; }
        public string PACK_Object { get; set; }
        public int? PACK_PageID { get; set; }
        public int? PACK_MenuID { get; set; }
        public int? PACK_FileID { get; set; }
        public int? PACK_SettingID { get; set; }
        public int? PACK_PcomID { get; set; }
        public int? PACK_ContainerID { get; set; }
        public int PACK_Status { get; set; }
        public int PACK_UserID { get; set; }
        public int? PACK_ApproveUserID { get; set; }
        public DateTime? PACK_ApproveDate { get; set; }
        public string? PACK_Note { get; set; }
        public DateTime PACK_CreateDate { get; set; }
    }
}
