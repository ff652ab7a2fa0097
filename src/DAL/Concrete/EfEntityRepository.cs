using System.Linq.Expressions;
using Dashboard.Backend.DAL.Data.Services;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.DAL.Concrete
{
    /// <summary>
    /// Data access that the services share. The services hold no request state (some controllers keep
    /// them in static fields across requests), so each operation works on a context of its own: reads
    /// are not tracked, and each write touches only the entities given (not what their navigations
    /// hold) and is saved at once.
    /// </summary>
    public abstract class EfEntityRepository<T> where T : class
    {
        /// <summary>A new context each time it is read, for one operation; a write disposes its own.</summary>
        protected static DashboardContext Context => new DashboardContext();

        protected static IQueryable<T> Query => Context.Set<T>().AsNoTracking();

        protected List<T> Where(Expression<Func<T, bool>>? predicate) => (predicate == null ? Query : Query.Where(predicate)).ToList();

        protected void Insert(T entity) => Save(EntityState.Added, entity);

        protected void Modify(T entity) => Save(EntityState.Modified, entity);

        protected void Remove(T entity) => Save(EntityState.Deleted, entity);

        protected void ModifyRange(List<T> entities) => Save(EntityState.Modified, entities.ToArray());

        private static void Save(EntityState state, params T[] entities)
        {
            using var context = Context;
            foreach (var entity in entities)
            {
                context.Entry(entity).State = state;
            }
            context.SaveChanges();
        }
    }
}
