/*
 * Builds the review-list row for a package from its Package entity, choosing which id column names
 * the published object.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    /// <summary>A package as the review list shows it.</summary>
    public class PackModel
    {
        public PackModel()
        {
        }

        public PackModel(Package package)
        {
            id = package.PACK_ID;
            type = package.PACK_Type;
            status = package.PACK_Status;
            note = package.PACK_Note;
            date = package.PACK_CreateDate;
            pageid = package.PACK_PageID;
            // PACK_Type picks the id column: for example, type 3 (File) reads PACK_FileID and type
            // 6 (Container) reads PACK_ContainerID, while any other value, including 7
            // (ComponentOrder), falls back to PACK_PageID.
            objectid = package.PACK_Type switch
            {
                PackTypes.Page => package.PACK_PageID,
                PackTypes.Menu => package.PACK_MenuID,
                PackTypes.File => package.PACK_FileID,
                PackTypes.Setting => package.PACK_SettingID,
                PackTypes.Component => package.PACK_PcomID,
                PackTypes.Container => package.PACK_ContainerID,
                _ => package.PACK_PageID
            };
        }

        public int id { get; set; }
        public int type { get; set; }
        public int status { get; set; }
        public string? note { get; set; }
        public DateTime date { get; set; }
        /// <summary>
        /// Copied from PACK_PageID for every type, so it is filled even when objectid points at
        /// another kind of content.
        /// </summary>
        public int? pageid { get; set; }
        /// <summary>The id of the published content.</summary>
        public int? objectid { get; set; }
        /// <summary>
        /// The constructor leaves username and the page and menu fields below at their defaults.
        /// </summary>
        public string? username { get; set; }
        public string? page_title { get; set; }
        public string? page_path { get; set; }
        public string? menu_path { get; set; }
        public bool page_approved { get; set; }
    }
}
