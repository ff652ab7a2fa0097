using Dashboard.Backend.BLL.Helpers;

namespace Entities.Dtos.PPageOrder
{
    /// <summary>The order of the pages under one parent (null: the root pages).</summary>
    public class PageOrderModel
    {
        public int? parentId { get; set; }
        public List<PageOrderItem> items { get; set; } = new();
        public bool isPublishPackage { get; set; }

        public SqlScript UpdateOrderQuery()
        {
            var script = new SqlScript();
            items.ForEach(item => script.Add($"UPDATE [dbo].[PAG_PAGE] SET [PAG_Order] = {item.order} WHERE [PAG_ID] = {item.id};"));
            return script;
        }
    }
}
