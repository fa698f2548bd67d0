/*
 * Loads per-exposure repeat results from ResultRepeats for a sample browser. GetBrowserData
 * selects either the samples listed in the parameter's ManualWhereList or those acquired between
 * StartDate and EndDate, and GetSessionData runs the same query. The delete methods do nothing and
 * ValidateData always returns false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;
using Topos.TPDataTier;


namespace DraroRel.Data
{
    public class RepeatSQL : MSSQLServer, IGetData
	{
        public RepeatSQL(SqlConnection connection)
			: base(connection)
		{
			TableName = "ResultRepeats";
			PrimaryKey = "SampleID";
		}
		public void GetBrowserData(DataSet dataSet, ISetupParams brParam)
		{
			// The parameters must be a SampleBrowserParam; any other type makes this cast throw.
			SampleBrowserParam bParam = (SampleBrowserParam) brParam;

            StringBuilder sb = new StringBuilder("SELECT");
			sb.Append(" ExposureNumber AS [RepeatNum], Result, RawDataAvgBack AS [RawAvgBKG], RawDataCenter AS [RawAvgCenter], FailFlag, SampleId, LineIndex");
			sb.Append(" FROM ResultRepeats");

			// ManualWhereList is appended directly after IN, so it must already be a parenthesised
			// list. The date parameters are still added, but only the subquery branch uses them.
			if (bParam.ManualWhereList != null)
				sb.Append(" WHERE SampleId IN " + bParam.ManualWhereList);
			else
			{
				sb.Append(" WHERE SampleId in (SELECT Id FROM Samples");
				sb.Append(" WHERE Samples.AcquireDate >= @StartDate and Samples.AcquireDate <= @EndDate");
				sb.Append(")");
			}

			SqlCommand cmd = new SqlCommand(sb.ToString(), Connection);
			cmd.Parameters.Add("@StartDate", SqlDbType.DateTime, EM_SMALLDATETIMEBYTES).Value = bParam.StartDate;
			cmd.Parameters.Add("@EndDate", SqlDbType.DateTime, EM_SMALLDATETIMEBYTES).Value = bParam.EndDate;
			try
			{
				base.LoadDataSet(dataSet, cmd);
			}
			catch (DataTierException dtEx)
			{
				throw new DataTierException("Failed Loading Repeats Data", dtEx);
			}
		}
		public void GetSessionData(DataSet dataSet, ISetupParams brParam)
		{
			GetBrowserData(dataSet, brParam);
		}
        public new void DeleteBrowser(DataSet dataSet, ISetupParams brParam)
        {
        }
        public new void DeleteData(DataSet dataSet, ISetupParams brParam)
        {
        }
        public bool ValidateData(int RecordId)
        {
            return false;
        }
    }
}
