/*
 * Loads element-line results for the samples of selected sequences. GetSessionData chooses between
 * the full column set, also used for the browser view, and a shorter column set used when
 * GetAllSampleInfo is off. Both queries select rows whose sample belongs to a sequence chosen by
 * ManualWhereList or, in the full query only, by creation date between StartDate and EndDate. The
 * delete methods do nothing and ValidateData always returns false.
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
    public class SequenceElementSQL : MSSQLServer, IGetData
    {
        public SequenceElementSQL(SqlConnection connection)
            : base(connection)
        {
            TableName = "ElementLines";
            PrimaryKey = "SampleID";
        }

        /// <summary>
        /// The short variant has fewer columns, without DuplicateNumber, the print limits or the
        /// significant-figure fields. It filters only by ManualWhereList, so it relies on that list
        /// being set.
        /// </summary>
        private void GetSessionDataManualShort(DataSet dataSet, ISetupParams brParam)
        {
            SequenceBrowserParam bParam = (SequenceBrowserParam)brParam;

            StringBuilder sb = new StringBuilder("SELECT ");

            sb.Append(" ElementName AS [ElemName], ElementSymbol AS [ElemSymbol], Wavelength, iOrder AS [Order], InternalStandard, Units, ");
            sb.Append(" PrintAverageResult AS [AnalysisResult], AverageResult AS [Average], StandardDeviation  AS [StdDev], PercentRSD AS [RSD], FailFlags, ");
            sb.Append(" PerformCheck, CheckResultCode, CheckFlag, CheckValue, CheckUnits, LowCheckWarn, HighCheckWarn, LowCheckFail, HighCheckFail, ");

            // SampleId and LineIndex are kept in both variants because BSTSequence relates
            // ResultRepeats to ElementLines on that pair and ElementLines to Samples on SampleId.
            sb.Append(" SampleId, LineIndex ");

            sb.Append(" FROM ElementLines");

            sb.Append(" WHERE SampleId in (SELECT Id FROM Samples S");
            sb.Append(" WHERE S.SequenceId IN " + bParam.ManualWhereList);
            sb.Append(")");

            SqlCommand cmd = new SqlCommand(sb.ToString(), Connection);
            cmd.Parameters.Add("@StartDate", SqlDbType.DateTime, EM_SMALLDATETIMEBYTES).Value = bParam.StartDate;
            cmd.Parameters.Add("@EndDate", SqlDbType.DateTime, EM_SMALLDATETIMEBYTES).Value = bParam.EndDate;
            try
            {
                base.LoadDataSet(dataSet, cmd);
            }
            catch (DataTierException dtEx)
            {
                throw new DataTierException("Failed Loading Elements Data", dtEx);
            }
        }

        public void GetBrowserData(DataSet dataSet, ISetupParams brParam)
        {
            SequenceBrowserParam bParam = (SequenceBrowserParam)brParam;

            StringBuilder sb = new StringBuilder("SELECT ");

            sb.Append(" ElementName AS [ElemName], ElementSymbol AS [ElemSymbol], Wavelength, iOrder AS [Order], DuplicateNumber AS [DuplicateNum], InternalStandard, Units, ");
            sb.Append(" PrintAverageResult AS [AnalysisResult], AverageResult AS [Average], StandardDeviation  AS [StdDev], PercentRSD AS [RSD], FailFlags, ConcentrationFactor AS [ConcFactor], ");
            sb.Append(" PerformLowPrtLimCheck, LowPrintLimit, PerformHighPrtLimCheck, HighPrintLimit, ");
            sb.Append(" PerformCheck, CheckResultCode, CheckFlag, CheckValue, CheckUnits, LowCheckWarn, HighCheckWarn, LowCheckFail, HighCheckFail, ");
            sb.Append(" UseSigFigs, SignificantFigures, CalibrationCorrCoeff, ");
            sb.Append(" IEC, IntStdReference, AutoDilutionFactor, EL.Reprocessed, ");
            sb.Append(" PerformMDLCheck, MDL, PerformMQLCheck, MQL, ");

            sb.Append(" SampleId, LineIndex ");

            sb.Append(" FROM ElementLines EL");

            sb.Append(" WHERE SampleId in (SELECT Id FROM Samples S");
            // A manual list replaces the date filter; otherwise sequences created between
            // StartDate and EndDate, inclusive at both ends, supply the sample ids.
            if (bParam.ManualWhereList != null)
                sb.Append(" WHERE S.SequenceId IN " + bParam.ManualWhereList);
            else
                sb.Append(" WHERE S.SequenceId IN (SELECT Id FROM Sequences WHERE Sequences.DateCreated >= @StartDate and Sequences.DateCreated <= @EndDate)");
            sb.Append(")");

            SqlCommand cmd = new SqlCommand(sb.ToString(), Connection);
            cmd.Parameters.Add("@StartDate", SqlDbType.DateTime, EM_SMALLDATETIMEBYTES).Value = bParam.StartDate;
            cmd.Parameters.Add("@EndDate", SqlDbType.DateTime, EM_SMALLDATETIMEBYTES).Value = bParam.EndDate;
            try
            {
                base.LoadDataSet(dataSet, cmd);
            }
            catch (DataTierException dtEx)
            {
                throw new DataTierException("Failed Loading Elements Data", dtEx);
            }
        }
        /// <summary>
        /// GetAllSampleInfo true gives the full column set, false the short one.
        /// </summary>
        public void GetSessionData(DataSet dataSet, ISetupParams brParam)
        {
            SequenceBrowserParam bParam = (SequenceBrowserParam)brParam;

            if (bParam.GetAllSampleInfo == true)
            {
                GetBrowserData(dataSet, brParam);
                return;
            }

            GetSessionDataManualShort(dataSet, brParam);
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
