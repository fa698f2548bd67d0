using System.Data;
using System.Data.SqlClient;
using Topos.TPDataTier;

namespace DraroRel.Data
{
	public class GenPurposeSQL : MSSQLServer, IGenPurpose
	{
		public GenPurposeSQL (SqlConnection connection)
			: base (connection)
		{
		}

		// a trivial query; it fails when the server can't be reached
		public void TestConnection ()
		{
			SqlCommand sqlcmd = new SqlCommand ("SELECT 1 AS [Connected]", Connection);
			try
			{
				LoadDataTable (new DataTable (), sqlcmd);
			}
			catch (DataTierException ex)
			{
				throw new DataTierException ("Failed Connecting to the Database: " + ex.Message, ex);
			}
		}
	}
}
