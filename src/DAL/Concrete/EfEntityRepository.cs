using System.Linq.Expressions;
using Dashboard.Backend.DAL.Data.Services;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.DAL.Concrete
{
    /// <summary>
    /// Data access that the services share. Reads are not tracked, and each write is saved at once
    /// and then forgotten, so a service call never trips over an entity that an earlier call of the
    /// same request left in the context.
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

        protected void Save(Action<DbSet<T>> change)
        {
            change(Context.Set<T>());
            Context.SaveChanges();
            Context.ChangeTracker.Clear();
        }

        protected void Insert(T entity) => Save(set => set.Add(entity));

        protected void Modify(T entity) => Save(set => set.Update(entity));

        protected void Remove(T entity) => Save(set => set.Remove(entity));
    }
}
