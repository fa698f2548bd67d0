// Stand-in for the host application's framework: the connection a tier is given and the provider types.
namespace Topos.TPDBConnection
{
    public class DBConnection
    {
        private string mConnectionString;

        public DBConnection(string connectionString)
        {
            mConnectionString = connectionString;
        }

        public string ConnectionString
        {
            get { return mConnectionString; }
        }
    }
}

namespace Topos.DatabaseTypes
{
    public enum ProviderType
    {
        tpORACLE,
        CydetiaProvider
    }
}
