/*
 * Maps the entity classes to database tables through Entity Framework Core, one DbSet per table. A
 * context built with options uses those options. A context built with the parameterless
 * constructor reaches OnConfiguring with an unconfigured builder and falls back to SQLite, the
 * static connection string and two interceptors from Stubs.SqlServer.
 */
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;
using Stubs.SqlServer;

namespace Dashboard.Backend.DAL.Data.Services
{
    /// <summary>
    /// The database. Controllers also create it with <c>new DashboardContext()</c>, so it reads the
    /// connection string that Program sets once at start.
    /// </summary>
    public class DashboardContext : DbContext
    {
        /// <summary>
        /// Static, so every context made with new shares one value; only OnConfiguring reads it,
        /// and only when no options came in.
        /// </summary>
        public static string ConnectionString { get; set; }

        public DashboardContext()
        {
        }

        public DashboardContext(DbContextOptions<DashboardContext> options) : base(options)
        {
        }

        /// <summary>
        /// Each set is named after its property, while the table name comes from the entity's
        /// [Table] attribute.
        /// </summary>
        public DbSet<User> Users { get; set; }
        public DbSet<Role> Roles { get; set; }
        public DbSet<UserRole> UserRoles { get; set; }
        public DbSet<OperationClaim> OperationClaims { get; set; }
        public DbSet<RoleOperationClaim> RoleOperationClaims { get; set; }
        public DbSet<Setting> Settings { get; set; }
        public DbSet<Log> Logs { get; set; }
        public DbSet<Page> Pages { get; set; }
        public DbSet<PageType> PageTypes { get; set; }
        public DbSet<Container> Containers { get; set; }
        public DbSet<PageComponent> PageComponents { get; set; }
        public DbSet<Component> Components { get; set; }
        public DbSet<ComponentType> ComponentTypes { get; set; }
        public DbSet<VRSVersion> Versions { get; set; }
        public DbSet<Entity.File> Files { get; set; }
        public DbSet<FileType> FileTypes { get; set; }
        public DbSet<Form> Forms { get; set; }
        public DbSet<FormData> FormDatas { get; set; }
        public DbSet<Menu> Menus { get; set; }
        public DbSet<Package> Packages { get; set; }
        public DbSet<ApiKey> ApiKeys { get; set; }
        public DbSet<ApiKeyClaim> ApiKeyClaims { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // True when the options constructor already chose a provider, so the fallback never
            // overrides options passed in.
            if (!optionsBuilder.IsConfigured)
            {
                // SQLite takes no part in a TransactionScope (SQL Server would): the writes inside one run as they come.
                optionsBuilder.UseSqlite(ConnectionString).AddInterceptors(new SqlServerToSqliteInterceptor(), new CaseInsensitiveInstrInterceptor())
                    .ConfigureWarnings(w => w.Ignore(Microsoft.EntityFrameworkCore.Diagnostics.RelationalEventId.AmbientTransactionWarning));
            }
        }
    }
}
