// Stand-in for the host application's framework: providers, the SQL Server data-tier base and the
// interfaces that a provider hands out.
using System.Data;
using System.Data.SqlClient;

namespace Topos.TPDataTier
{
    public abstract class Provider
    {
        private SqlConnection mConnection;

        public SqlConnection Connection
        {
            get { return mConnection; }
            set { mConnection = value; }
        }
    }

    public class ProviderSQLServer : Provider
    {
        private bool mIsCriticalEncryption;

        public bool IsCriticalEncryption
        {
            get { return mIsCriticalEncryption; }
            set { mIsCriticalEncryption = value; }
        }
    }

    public interface ICFR21 { }

    public interface IJournal { }

    public interface IUser { }

    public interface IGenPurpose
    {
        void TestConnection();
        bool RestrictConnectionErrorMsg { get; set; }
    }

    public interface ITopos
    {
        IGenPurpose GetGenPurpose();
    }

    /// <summary>
    /// Base of the SQL Server data tiers: runs a command and loads what it reads.
    /// </summary>
    public class MSSQLServer
    {
        public const int EM_SMALLDATETIMEBYTES = 8;

        private SqlConnection mConnection;
        private string mTableName;
        private string mPrimaryKey;
        private bool mRestrictConnectionErrorMsg;

        public MSSQLServer(SqlConnection connection)
        {
            mConnection = connection;
        }

        public SqlConnection Connection
        {
            get { return mConnection; }
        }

        public string TableName
        {
            get { return mTableName; }
            set { mTableName = value; }
        }

        public string PrimaryKey
        {
            get { return mPrimaryKey; }
            set { mPrimaryKey = value; }
        }

        public bool RestrictConnectionErrorMsg
        {
            get { return mRestrictConnectionErrorMsg; }
            set { mRestrictConnectionErrorMsg = value; }
        }

        /// <summary>Loads the rows into the table named TableName; returns the rows read.</summary>
        protected int LoadDataSet(DataSet dataSet, SqlCommand command)
        {
            try
            {
                return new SqlDataAdapter(command).Fill(dataSet, mTableName);
            }
            catch (SqlException ex)
            {
                throw new DataTierException(ErrorText(ex), ex);
            }
        }

        /// <summary>Loads the rows into the table; returns the rows read.</summary>
        protected int LoadDataTable(DataTable table, SqlCommand command)
        {
            try
            {
                return new SqlDataAdapter(command).Fill(table);
            }
            catch (SqlException ex)
            {
                throw new DataTierException(ErrorText(ex), ex);
            }
        }

        private string ErrorText(SqlException ex)
        {
            return mRestrictConnectionErrorMsg ? "Database request failed" : ex.Message;
        }
    }
}
