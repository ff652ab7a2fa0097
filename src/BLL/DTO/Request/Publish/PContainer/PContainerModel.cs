/*
 * Copies a container entity into a transferable model and turns such a model into SQL scripts that
 * insert or delete the container row on a target database.
 */
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.DTO.Request.Publish.PContainer
{
    /// <summary>A container as it travels to the next server.</summary>
    public class PContainerModel
    {
        public PContainerModel()
        {
        }

        /// <summary>
        /// Maps each CON_ column to its property one to one, so the model carries every value
        /// InsertScriptFromContainerModel writes back.
        /// </summary>
        public PContainerModel(DAL.Entity.Container container)
        {
            Id = container.CON_ID;
            PageId = container.CON_PageID;
            ParentId = container.CON_ParentID;
            Name = container.CON_Name;
            Slug = container.CON_Slug;
            Status = container.CON_Status;
            Order = container.CON_Order;
            Css = container.CON_CSS;
        }

        public int Id { get; set; }
        public int PageId { get; set; }
        public int? ParentId { get; set; }
        public string? Name { get; set; }
        public string? Slug { get; set; }
        public int Status { get; set; }
        public int? Order { get; set; }
        public string? Css { get; set; }

        /// <summary>
        /// Keeps the source CON_ID instead of letting the target assign one, so the same id refers
        /// to the container on both servers; CON_CreateDate is the target's GETDATE() when the
        /// script runs.
        /// </summary>
        public static SqlScript InsertScriptFromContainerModel(PContainerModel m, BaseConfig baseConfig)
        {
            return SqlScript.From($"INSERT INTO [dbo].[CON_CONTAINER] ([CON_ID],[CON_PageID],[CON_ParentID],[CON_CreateDate],[CON_Status],[CON_Name],[CON_Slug],[CON_Order],[CON_CSS]) VALUES ({m.Id},{m.PageId},{m.ParentId},GETDATE(),{m.Status},{m.Name},{m.Slug},{m.Order},{m.Css});");
        }

        /// <summary>
        /// Deletes by CON_ID alone, matching the id the insert script keeps.
        /// </summary>
        public static SqlScript DeleteQueryCON_CONTAINER(int id)
        {
            return SqlScript.From($"DELETE FROM [dbo].[CON_CONTAINER] WHERE [CON_ID] = {id};");
        }
    }
}
