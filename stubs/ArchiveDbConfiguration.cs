// Stand-in for the archive SQL Server: the EF6 configuration that puts ArchiveContext on SQLite.
// App.config names it (entityFramework codeConfigurationType), so the archive code names no
// SQLite type.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace Zendeza.Stubs
{
    public class ArchiveDbConfiguration : DbConfiguration
    {
        public ArchiveDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            var services = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
            SetProviderFactoryResolver(new FactoryResolver());
            SetDefaultConnectionFactory(new ArchiveConnectionFactory());
        }

        /// <summary>
        /// SQLite for a SQLite connection; EF's own factory for the entity connections it builds.
        /// </summary>
        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection) return SQLiteFactory.Instance;
                return EntityProviderFactory.Instance;
            }
        }
    }
}
