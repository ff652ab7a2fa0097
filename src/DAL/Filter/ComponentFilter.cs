using System.Linq.Expressions;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.DAL.Filter
{
    /// <summary>The components listed under one parent (0: the root definitions), optionally only the active ones.</summary>
    public class ComponentFilter
    {
        public int ParentId { get; set; }
        public bool OnlyActive { get; set; }

        public Expression<Func<Component, bool>> ToPredicate()
        {
            int? parentId = ParentId == 0 ? null : ParentId;
            var onlyActive = OnlyActive;
            return c => c.COM_ParentID == parentId && (!onlyActive || c.COM_Status == 1);
        }
    }
}
