/*
 * Loads into the given DataSet the Name of each user whose Id is the UserId of a sample chosen by
 * the SampleBrowserParam.
 */
using System.Data;
using System.Text;
using System.Data.SqlClient;
using Topos.TPDataTier;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;

namespace DraroRel.Data
{
	public class UserDataSQL : MSSQLServer, IGetData
	{
		#region Constructs

		public UserDataSQL (SqlConnection connection)
			: base (connection)
		{
			TableName = "Users";
			PrimaryKey = "Id";
		}
		#endregion

		#region IGetData Members

		// the names of the users of the browsed samples
		public void GetBrowserData (DataSet dataSet, ISetupParams brParam)
		{
			SampleBrowserParam par = (SampleBrowserParam)brParam;
			// Build query
			StringBuilder sqlCommand = new StringBuilder ("SELECT Name");
			sqlCommand.Append (" FROM  Users ");
			sqlCommand.Append (" WHERE Id in (SELECT DISTINCT UserId FROM Samples ");
			// Without a ManualWhereList the subquery compares Samples.Id with @NoSampleId, which
			// is set to -1 below, so only a sample with Id -1 could match.
			if (par.ManualWhereList != null) sqlCommand.Append (" WHERE Samples.Id IN " + par.ManualWhereList);
			else sqlCommand.Append (" WHERE Samples.Id = @NoSampleId");
			sqlCommand.Append (")");
			// Send query
			SqlCommand sqlcmd = new SqlCommand (sqlCommand.ToString (), Connection);
			sqlcmd.Parameters.Add ("@NoSampleId", SqlDbType.Int).Value = -1;
			try
			{
				LoadDataSet (dataSet, sqlcmd);
			}
			catch (DataTierException ex)
			{
				// A load failure is rethrown as a new DataTierException that keeps the original as
				// its inner exception.
				throw new DataTierException ("Failed Loading User Data", ex);
			}
		}

		public void GetSessionData (DataSet dataSet, ISetupParams brParam)
		{
		}

		#endregion
	}
}
