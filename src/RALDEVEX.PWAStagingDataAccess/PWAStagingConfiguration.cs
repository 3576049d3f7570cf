namespace RALDEVEX.PWAStagingDataAccess
{
    using System.Data.Entity;
    using System.Data.Entity.Core.Common;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    /// <summary>
    /// Registers the SQLite provider that the staging database runs on, in code: a system.data section in a
    /// .config file is not read on .NET. EF6 finds this class in the context's assembly.
    /// </summary>
    public class PWAStagingConfiguration : DbConfiguration
    {
        public PWAStagingConfiguration()
        {
            // The EF6 provider services come from the SQLite EF6 factory, so both invariant names
            // below resolve to the same services object.
            DbProviderServices providerServices = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
            // Both invariant names are registered, so a connection string or model naming either
            // provider finds a factory and services.
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", providerServices);
            SetProviderServices("System.Data.SQLite.EF6", providerServices);
        }
    }
}
