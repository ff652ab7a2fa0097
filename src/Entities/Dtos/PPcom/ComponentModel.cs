using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.DAL.Entity;

namespace Entities.Dtos.PPcom
{
    /// <summary>The component of a published page component, created on the next server when it lacks it.</summary>
    public class ComponentModel
    {
        public ComponentModel()
        {
        }

        public ComponentModel(Component component)
        {
            id = component.COM_ID;
            name = component.COM_Name;
            slug = component.COM_Slug;
            parentId = component.COM_ParentID;
            typeId = component.COM_TypeID;
            order = component.COM_Order;
            properties = component.COM_Properties;
            showInList = component.COM_ShowInList;
            status = component.COM_Status;
        }

        public int id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        public int? parentId { get; set; }
        public int typeId { get; set; }
        public int? order { get; set; }
        public string? properties { get; set; }
        public bool? showInList { get; set; }
        public int? status { get; set; }

        public static SqlScript AddComponentQuery(ComponentModel m)
        {
            return m == null
                ? new SqlScript()
                : SqlScript.From($"INSERT INTO [dbo].[COM_COMPONENT] ([COM_ID],[COM_Name],[COM_Slug],[COM_ParentID],[COM_TypeID],[COM_Order],[COM_Properties],[COM_ShowInList],[COM_Status],[COM_CreateDate]) VALUES ({m.id},{m.name},{m.slug},{m.parentId},{m.typeId},{m.order},{m.properties},{m.showInList},{m.status},GETDATE());");
        }
    }
}
