/*
 * Returns the distinct names of sequences that contain any sample in a chosen Id list, keeping
 * Sequences whose Id appears among those samples' SequenceId values. GetBrowserData builds and
 * runs that query through the inherited LoadDataSet; the session and delete members do nothing,
 * and ValidateData returns false.
 */
using System.Data;
using System.Text;
using System.Data.SqlClient;
using Topos.TPDataTier;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;

namespace DraroRel.Data
{
	public class SequenceDataSQL : MSSQLServer, IGetData
	{
		public SequenceDataSQL (SqlConnection connection) : 
				base(connection)
		{
			TableName = "Sequences";
			PrimaryKey = "Id";
		}

		#region IGetData Members

		public void GetBrowserData (DataSet dataSet, ISetupParams brParam)
		{
			//
			// Build query
			//
			SampleBrowserParam par = (SampleBrowserParam)brParam;
			// Build query
			StringBuilder sqlCommand;
			sqlCommand = new StringBuilder ("SELECT DISTINCT");
			sqlCommand.Append (" SQ.Name AS [SequenceName] ");
			sqlCommand.Append (" FROM Sequences SQ ");
			sqlCommand.Append (" WHERE SQ.Id in (SELECT SequenceId FROM Samples");
			// The Id list goes into the subquery as raw SQL after IN; without one the filter
			// becomes Samples.Id = '-1', and no date parameters are bound.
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
				// Failures are rewrapped with the message "Failed Loading Method Data", the same
				// text SequenceMethodDataSQL uses, so the message alone does not tell the two
				// apart.
				throw new DataTierException ("Failed Loading Method Data", ex);
			}
		}

		public void GetSessionData (DataSet dataSet, ISetupParams brParam)
		{
		}

		public void DeleteBrowser (DataSet dataSet, ISetupParams brParam)
		{
		}

		public void DeleteData (DataSet dataSet, ISetupParams brParam)
		{
		}

		public bool ValidateData (int RecordId)
		{
			return false;
		}

		#endregion
	}
}
