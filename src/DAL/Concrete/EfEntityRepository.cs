using System.Linq.Expressions;
using Dashboard.Backend.DAL.Data.Services;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.DAL.Concrete
{
    /// <summary>
    /// Data access that the services share. Reads are not tracked, and each write touches only the
    /// entity given (not what its navigations hold), is saved at once and then forgotten, so a
    /// service call never trips over an entity that an earlier call of the same request left in the
    /// context.
    /// </summary>
    public abstract class EfEntityRepository<T> where T : class
    {
        protected readonly DashboardContext Context;

        protected EfEntityRepository(DashboardContext context)
        {
            Context = context;
        }

        protected IQueryable<T> Query => Context.Set<T>().AsNoTracking();

        protected List<T> Where(Expression<Func<T, bool>>? predicate) => (predicate == null ? Query : Query.Where(predicate)).ToList();

        protected void Save(T entity, EntityState state)
        {
            Context.Entry(entity).State = state;
            Context.SaveChanges();
            Context.ChangeTracker.Clear();
        }

        protected void Insert(T entity) => Save(entity, EntityState.Added);

        protected void Modify(T entity) => Save(entity, EntityState.Modified);

        protected void Remove(T entity) => Save(entity, EntityState.Deleted);

        protected void ModifyRange(List<T> entities)
        {
            Context.UpdateRange(entities);
            Context.SaveChanges();
            Context.ChangeTracker.Clear();
        }
    }
}
