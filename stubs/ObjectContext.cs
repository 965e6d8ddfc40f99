// Stand-in for System.Data.Objects, Entity Framework 4's ObjectContext API. It exists only in the
// .NET Framework, and no provider of it reaches a database that runs here, so this gives the
// members that HRORM calls over EF Core's DbContext with Npgsql. SaveChanges is DbContext's own.
using Microsoft.EntityFrameworkCore;
using System.Data.Common;

namespace System.Data.Objects
{
    public class ObjectContext : DbContext
    {
        private readonly string _connectionString;

        protected ObjectContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseNpgsql(_connectionString);
        }

        /// <summary>The connection that EF Core uses for this context.</summary>
        public DbConnection Connection
        {
            get { return Database.GetDbConnection(); }
        }

        public void DeleteObject(object entity)
        {
            Remove(entity);
        }
    }

    public static class ObjectSetExtensions
    {
        public static void AddObject<TEntity>(this DbSet<TEntity> set, TEntity entity) where TEntity : class
        {
            set.Add(entity);
        }
    }
}
