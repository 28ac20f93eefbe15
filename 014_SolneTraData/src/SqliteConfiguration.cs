namespace SolneTra.Data
{
    using System.Data.Entity;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    internal class SqliteConfiguration : DbConfiguration
    {
        public SqliteConfiguration()
        {
            // Registers SQLite under both invariant names so that connection strings using either
            // one resolve, and the EF provider services come from the EF6 provider.
            this.SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            this.SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            this.SetProviderServices("System.Data.SQLite", SQLiteProviderFactory.Instance.GetService(typeof(System.Data.Entity.Core.Common.DbProviderServices)) as System.Data.Entity.Core.Common.DbProviderServices);
        }
    }
}
