using System.Data;
using System.Text;
using System.Data.SqlClient;
using Topos.TPDataTier;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;

namespace DraroRel.Data
{
	public class MethodDataSQL : MSSQLServer, IGetData
	{
		public MethodDataSQL (SqlConnection connection) : 
				base(connection)
		{
			TableName = "Method";
			PrimaryKey = "Id";
		}

		#region IGetData Members

		// name and revision of the browsed samples' methods
		public void GetBrowserData (DataSet dataSet, ISetupParams brParam)
		{
			SampleBrowserParam par = (SampleBrowserParam)brParam;
			StringBuilder sqlCommand = new StringBuilder ("SELECT DISTINCT");
			// The browser's method list reads the columns Method and MethodRev. Renaming either
			// one empties that list.
			sqlCommand.Append (" M.Name AS [Method], M.Version AS [MethodRev] ");
			sqlCommand.Append (" FROM Methods M ");
			AppendSampleMethods (sqlCommand, par);
			LoadMethods (dataSet, sqlCommand);
		}

		// the methods of the session's samples; Samples.MethodId relates to Id
		public void GetSessionData (DataSet dataSet, ISetupParams brParam)
		{
			SampleBrowserParam par = (SampleBrowserParam)brParam;
			StringBuilder sqlCommand = new StringBuilder ("SELECT ");
			sqlCommand.Append (" M.Name AS [Method], Version, DateCreated, ");
			sqlCommand.Append (" DateModified, DateDeleted, Description, Creator, ModifiedBy, Locked, ");
			sqlCommand.Append (" I.Name AS [InstrumentName], M.Id ");
			sqlCommand.Append (" FROM Methods M");
			// The inner join leaves out any method whose InstrumentId matches no instrument.
			sqlCommand.Append (" INNER JOIN Instruments I ON M.InstrumentId = I.Id ");
			AppendSampleMethods (sqlCommand, par);
			LoadMethods (dataSet, sqlCommand);
		}

		#endregion

		private void AppendSampleMethods (StringBuilder sqlCommand, SampleBrowserParam par)
		{
			// Both queries share this filter. Without a list it matches only Samples.Id = -1.
			sqlCommand.Append (" WHERE M.Id in (SELECT DISTINCT MethodId FROM Samples");
			if (par.ManualWhereList != null) sqlCommand.Append (" WHERE Samples.Id IN " + par.ManualWhereList);
			else sqlCommand.Append (" WHERE Samples.Id = @NoSampleId");
			sqlCommand.Append (")");
		}

		private void LoadMethods (DataSet dataSet, StringBuilder sqlCommand)
		{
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
				// The wrapper keeps the SQL error as its inner exception.
				throw new DataTierException ("Failed Loading Method Data", ex);
			}
		}
	}
}
