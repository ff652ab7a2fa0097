using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.Controllers
{
    public partial class PageComponentController
    {
        public partial class PageComponentModel
        {
            /// <summary>
            /// The empty model of a component definition, what a new page component of it starts as
            /// (Dummy): its fields come from SubComponents, the passive ones only when asked.
            /// </summary>
            public PageComponentModel(Component component, bool showpassives)
            {
                var detail = component.ComponentType == null ? _componentRepository.GetDetail(component.COM_ID) : component;
                componentID = component.COM_ID;
                name = component.COM_Name;
                componentName = component.COM_Name;
                slug = component.COM_Slug;
                parentID = component.COM_ParentID;
                order = porder = component.COM_Order ?? 0;
                status = "1";
                componentstatus = component.COM_Status?.ToString();
                showInList = component.COM_ShowInList ?? false;
                properties = new PropertyModelV2(component.COM_Properties);
                typeSlug = detail.ComponentType?.CMT_Slug;
                value = "";
                valuetag = "";
                childComponents = (component.SubComponents ?? new List<Component>())
                    .Where(c => showpassives || c.COM_Status == 1)
                    .Select(c => new PageComponentModel(c, showpassives))
                    .ToList();
            }
        }
    }
}
