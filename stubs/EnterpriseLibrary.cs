// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data, which NuGet does not serve here: a
// Database is named by a connection string of the application's config file.
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        public Database(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }
    }

    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string name)
        {
            return new Database(ConfigurationManager.ConnectionStrings[name].ConnectionString);
        }
    }
}
