/*
 * Loads per-exposure repeat results for the samples of selected sequences into a DataSet.
 * GetBrowserData and GetSessionData run the same query, which picks sequences from ManualWhereList
 * when it is set and otherwise by creation date between StartDate and EndDate. The delete methods
 * do nothing and ValidateData always returns false.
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
    public class SequenceRepeatSQL : MSSQLServer, IGetData
    {
        public SequenceRepeatSQL(SqlConnection connection)
            : base(connection)
        {
            TableName = "ResultRepeats";
            PrimaryKey = "SampleID";
        }
        public void GetBrowserData(DataSet dataSet, ISetupParams brParam)
        {
            // Unlike RepeatSQL, which filters samples by acquisition date, this filters by the
            // date their sequence was created.
            SequenceBrowserParam bParam = (SequenceBrowserParam)brParam;

            StringBuilder sb = new StringBuilder("SELECT ");
            // SampleId and LineIndex are selected so BSTSequence can relate each repeat to its
            // element line.
            sb.Append(" ExposureNumber AS [RepeatNum], Result, RawDataAvgBack AS [RawAvgBKG], RawDataCenter AS [RawAvgCenter], FailFlag, SampleId, LineIndex");
            sb.Append(" FROM ResultRepeats");

            sb.Append(" WHERE SampleId in (SELECT Id FROM Samples S");
            if (bParam.ManualWhereList != null)
                sb.Append(" WHERE S.SequenceId IN " + bParam.ManualWhereList);
            else
                sb.Append(" WHERE S.SequenceId IN (SELECT Id FROM Sequences WHERE Sequences.DateCreated >= @StartDate and Sequences.DateCreated <= @EndDate)");
            sb.Append(")");

            SqlCommand cmd = new SqlCommand(sb.ToString(), Connection);
            // Both date parameters are added on every call, even when the manual-list branch
            // leaves them out of the query text.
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
