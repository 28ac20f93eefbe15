/*
 * Registers the SQLite ADO.NET and EF6 provider factories and the EF provider services with Entity
 * Framework's code-based configuration, and installs a resolver that picks a provider factory from
 * the connection type.
 */
namespace SolneTra.Data
{
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.EntityClient;
    using System.Data.Entity.Infrastructure;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    internal class SqliteConfiguration : DbConfiguration
    {
        public SqliteConfiguration()
        {
            this.SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            this.SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            // The EF provider services come from the EF6 factory but are registered under the
            // plain System.Data.SQLite invariant name.
            this.SetProviderServices("System.Data.SQLite", SQLiteProviderFactory.Instance.GetService(typeof(System.Data.Entity.Core.Common.DbProviderServices)) as System.Data.Entity.Core.Common.DbProviderServices);
            // The netstandard SQLite build names no factory for its connections, nor does Mono for
            // EF's EntityConnection, so both are answered here.
            this.SetProviderFactoryResolver(new FactoryResolver());
        }

        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                // An EntityConnection gets EF's EntityProviderFactory; every other connection is
                // given the SQLite factory, whatever its actual type.
                return connection is EntityConnection ? (DbProviderFactory)EntityProviderFactory.Instance : SQLiteFactory.Instance;
            }
        }
    }
}
