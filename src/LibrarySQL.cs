/*
 * Looks up the names of the libraries used by a chosen set of samples, through a subquery over
 * Samples.LibraryId, and loads them into the caller's DataSet via the inherited LoadDataSet. Only
 * GetBrowserData runs a query; GetSessionData is empty.
 */
using System.Data;
using System.Text;
using System.Data.SqlClient;
using Topos.TPDataTier;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;

namespace DraroRel.Data
{
	public class LibrarySQL : MSSQLServer, IGetData
	{
		#region Constructs

		public LibrarySQL (SqlConnection connection)
			: base (connection)
		{
			TableName = "Library";
			PrimaryKey = "Id";
		}
		#endregion

		#region IGetData Members

		public void GetBrowserData (DataSet dataSet, ISetupParams brParam)
		{
			//
			// Build query
			//
			SampleBrowserParam par = (SampleBrowserParam)brParam;
			// Build query
			StringBuilder sqlCommand;
			sqlCommand = new StringBuilder ("SELECT Name");
			sqlCommand.Append (" FROM  Library ");
			sqlCommand.Append (" WHERE Id in (SELECT DISTINCT LibraryId FROM Samples ");
			// The Id list is appended as raw SQL after IN; with no list the filter falls back to
			// Samples.Id = '-1' instead of a date range, and no parameters are bound.
			if (par.ManualWhereList != null) sqlCommand.Append (" WHERE Samples.Id IN " + par.ManualWhereList);
			else sqlCommand.Append (" WHERE Samples.Id = '-1'");
			sqlCommand.Append (")");
			// Send query
			SqlCommand sqlcmd = new SqlCommand (sqlCommand.ToString (), Connection);
			try
			{
				LoadDataSet (dataSet, sqlcmd);
			}
			catch (DataTierException ex)
			{
				throw new DataTierException ("Failed Loading Library Data", ex);
			}
		}

		public void GetSessionData (DataSet dataSet, ISetupParams brParam)
		{
		}

		#endregion
	}
}
