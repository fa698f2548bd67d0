using System.Data;
using System.Text;
using System.Data.SqlClient;
using Topos.TPDataTier;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;

namespace DraroRel.Data
{
	public class InstrumentSQL : MSSQLServer, IGetData
	{
		#region Constructs

		public InstrumentSQL (SqlConnection connection)
			: base (connection)
		{
			TableName = "Instruments";
			PrimaryKey = "Id";
		}
		#endregion

		#region IGetData Members

		// the names of the instruments of the browsed samples
		public void GetBrowserData (DataSet dataSet, ISetupParams brParam)
		{
			SampleBrowserParam par = (SampleBrowserParam)brParam;
			// Build query
			StringBuilder sqlCommand = new StringBuilder ("SELECT Name");
			sqlCommand.Append (" FROM  Instruments ");
			sqlCommand.Append (" WHERE Id in (SELECT DISTINCT InstrumentId FROM Samples ");
			// Without a list, the subquery is limited to Samples.Id = -1 instead of being left
			// unfiltered.
			if (par.ManualWhereList != null) sqlCommand.Append (" WHERE Samples.Id IN " + par.ManualWhereList);
			else sqlCommand.Append (" WHERE Samples.Id = @NoSampleId");
			sqlCommand.Append (")");
			// Send query
			SqlCommand sqlcmd = new SqlCommand (sqlCommand.ToString (), Connection);
			// The parameter is bound in both branches, but only the text built without a list uses
			// it.
			sqlcmd.Parameters.Add ("@NoSampleId", SqlDbType.Int).Value = -1;
			try
			{
				LoadDataSet (dataSet, sqlcmd);
			}
			catch (DataTierException ex)
			{
				throw new DataTierException ("Failed Loading Instrument Data", ex);
			}
		}

		/// <summary>
		/// This adds nothing to a session's DataSet; instruments appear only in browser data.
		/// </summary>
		public void GetSessionData (DataSet dataSet, ISetupParams brParam)
		{
		}

		#endregion
	}
}
