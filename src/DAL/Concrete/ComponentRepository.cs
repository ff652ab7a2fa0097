/*
 * Fetches single components with their type and fills the properties, Status and usecount members.
 * The first two are copied from the stored columns; usecount counts the page components that
 * reference the component.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.DAL.Concrete
{
    public class ComponentRepository : EfEntityRepository<Component>, IComponentRepository
    {
        public Component GetDetail(int componentId) => Get(c => c.COM_ID == componentId);

        public Component Get(Expression<Func<Component, bool>> predicate)
        {
            // When several rows match, the lowest COM_Order wins, then the lowest COM_ID.
            // GetComponentByParentId therefore returns the first child in that order, or null.
            var component = Query.Include(c => c.ComponentType).OrderBy(c => c.COM_Order).ThenBy(c => c.COM_ID).FirstOrDefault(predicate);
            if (component != null)
            {
                component.properties = component.COM_Properties;
                component.Status = component.COM_Status;
                // The count runs on a separate new context after the component is read.
                component.usecount = Context.PageComponents.Count(p => p.PCOM_ComponentID == component.COM_ID);
            }
            return component;
        }

        public Component GetComponentByParentId(int parentId) => Get(c => c.COM_ParentID == parentId);
    }
}
