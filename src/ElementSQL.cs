/*
 * Loads element line rows from the ElementLines table into a caller's DataSet, limited to a chosen
 * set of samples. GetSessionData selects either the full column list or a shorter one, based on
 * the parameter object's GetAllSampleInfo flag. GetBrowserData returns only the distinct element
 * names. Each query picks samples in one of two ways: it appends the caller's ManualWhereList
 * after IN, or, when that is null, it runs a subquery over Samples bounded by the parameter's
 * start and end dates. All loads go through the base LoadDataSet and rewrap a DataTierException
 * with one shared message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Sherpa.DataTierInterface;
using Topos.TPDataTier;
using System.Text;
using System.Resources;
using Sherpa.BSTierInterface;

namespace DraroRel.Data
{
	/// <summary>
	/// Summary description for ElementSQL.
	/// </summary>
	public class ElementSQL : Topos.TPDataTier.MSSQLServer, IGetData
	{
		/// <summary>
		/// Records the table name and key column on the base class; the queries below write
		/// ElementLines directly into their SQL text, so changing TableName here does not change
		/// what they read.
		/// </summary>
		public ElementSQL(SqlConnection connection) : base(connection)
		{
			base.TableName = "ElementLines";
			base.PrimaryKey="SampleID";
		}
        /// <summary>
        /// Short variant, used when GetAllSampleInfo is false. It selects element identity, result,
        /// statistics and check columns plus SampleId and LineIndex. It leaves out the duplicate,
        /// print-limit, significant-figure, calibration and MDL/MQL columns that
        /// GetSessionDataManual adds. Aliases such as [ElemName] and [Average] become the result
        /// column names, so code reading the DataSet depends on them.
        /// </summary>
        private void GetSessionDataManualShort(DataSet dataSet, ISetupParams brParam)
        {
            // The cast throws InvalidCastException unless brParam is a SampleBrowserParam or a
            // subclass of it such as MonitorBrowserParam.
            SampleBrowserParam sampleParam = (SampleBrowserParam)brParam;

            StringBuilder sb = new StringBuilder("SELECT ");

            sb.Append(" ElementName AS [ElemName], ElementSymbol AS [ElemSymbol], Wavelength, iOrder AS [Order], InternalStandard, Units, ");
            sb.Append(" PrintAverageResult AS [AnalysisResult], AverageResult AS [Average], StandardDeviation  AS [StdDev], PercentRSD AS [RSD], FailFlags, ");
            sb.Append(" PerformCheck, CheckResultCode, CheckFlag, CheckValue, CheckUnits, LowCheckWarn, HighCheckWarn, LowCheckFail, HighCheckFail, ");
            sb.Append(" SampleId, LineIndex ");
            sb.Append(" FROM ElementLines");
            // ManualWhereList is appended as raw SQL text right after IN, so it must already be a
            // complete parenthesized list, e.g. "(12, 15, 20)" gives "WHERE SampleId IN (12, 15,
            // 20)"; when it is set, the date range plays no part in the filter.
            if (sampleParam.ManualWhereList != null)
            {
                sb.Append(" WHERE SampleId IN " + sampleParam.ManualWhereList);
            }
            else
            {
                // Without a manual list, samples are chosen by AcquireDate, inclusive at both ends
                // of the range.
                sb.Append(" WHERE SampleId in (SELECT Id FROM Samples");
                sb.Append(" WHERE Samples.AcquireDate >= @StartDate and Samples.AcquireDate <= @EndDate");
                sb.Append(")");
            }


            SqlCommand command = new SqlCommand(sb.ToString(), Connection);
            // Both date parameters are added in either branch, so the command setup is the same
            // whichever filter text was built.
            command.Parameters.Add("@StartDate", SqlDbType.DateTime, 8).Value = sampleParam.StartDate;
            command.Parameters.Add("@EndDate", SqlDbType.DateTime, 8).Value = sampleParam.EndDate;

            try
            {
                // A DataTierException from loading is rewrapped with the element-specific message,
                // keeping the original as the inner exception; other exception types pass through
                // unchanged.
                LoadDataSet(dataSet, command);
            }
            catch (DataTierException e)
            {
                throw new DataTierException("Failed Loading Elements Data", e);
            }


        }

		/// <summary>
		/// Full variant, used when GetAllSampleInfo is true. It applies the same sample filter as
		/// the short query. It adds duplicate number, concentration factor, print limits,
		/// significant figures, calibration coefficient, IEC, internal standard reference, auto
		/// dilution, reprocessed and MDL/MQL columns. Parameter values are copied to locals first;
		/// otherwise it behaves like GetSessionDataManualShort.
		/// </summary>
		public void GetSessionDataManual(DataSet dataSet, ISetupParams brParam)
		{
			SampleBrowserParam sampleParam = (SampleBrowserParam) brParam;

            string whereManual = sampleParam.ManualWhereList;
          
            DateTime startDate = sampleParam.StartDate;
            DateTime endDate = sampleParam.EndDate;
            
            StringBuilder sb = new StringBuilder("SELECT ");

            sb.Append(" ElementName AS [ElemName], ElementSymbol AS [ElemSymbol], Wavelength, iOrder AS [Order], DuplicateNumber AS [DuplicateNum], InternalStandard, Units, ");
            sb.Append(" PrintAverageResult AS [AnalysisResult], AverageResult AS [Average], StandardDeviation  AS [StdDev], PercentRSD AS [RSD], FailFlags, ConcentrationFactor AS [ConcFactor], ");
            sb.Append(" PerformLowPrtLimCheck, LowPrintLimit, PerformHighPrtLimCheck, HighPrintLimit, ");
            sb.Append(" PerformCheck, CheckResultCode, CheckFlag, CheckValue, CheckUnits, LowCheckWarn, HighCheckWarn, LowCheckFail, HighCheckFail, ");
            sb.Append(" UseSigFigs, SignificantFigures, CalibrationCorrCoeff, ");
            sb.Append(" IEC, IntStdReference, AutoDilutionFactor, Reprocessed, ");
            sb.Append(" PerformMDLCheck, MDL, PerformMQLCheck, MQL, ");
            sb.Append(" SampleId, LineIndex ");
            sb.Append(" FROM ElementLines");


            if(whereManual!=null)
            {
                sb.Append(" WHERE SampleId IN "+whereManual);
            }
            else
            {
                sb.Append(" WHERE SampleId in (SELECT Id FROM Samples");
                sb.Append(" WHERE Samples.AcquireDate >= @StartDate and Samples.AcquireDate <= @EndDate");
                sb.Append(")");
            }


            SqlCommand command = new SqlCommand(sb.ToString(), Connection);
			command.Parameters.Add("@StartDate", SqlDbType.DateTime, 8).Value = startDate;
			command.Parameters.Add("@EndDate", SqlDbType.DateTime, 8).Value = endDate;

			try
			{
				LoadDataSet(dataSet, command);
			}
			catch (DataTierException e)
			{
				throw new DataTierException("Failed Loading Elements Data", e);
			}
			   
			   
        }
        /// <summary>
        /// Entry point that dispatches on GetAllSampleInfo; both branches fill the given DataSet
        /// with the same rows, so only the set of columns differs.
        /// </summary>
        public void GetSessionData(DataSet dataSet, ISetupParams brParam)
        {
            SampleBrowserParam sampleParam = (SampleBrowserParam)brParam;
            if (sampleParam.GetAllSampleInfo)
            {
                GetSessionDataManual(dataSet, brParam);
            }
            else
            {
                GetSessionDataManualShort(dataSet, brParam);
            }
        }


        /// <summary>
        /// Returns one row per distinct ElementName among the selected samples, using the same
        /// manual-list or date-range choice as the session queries; with a manual list of "(3, 4)",
        /// each element measured in sample 3 or 4 appears once.
        /// </summary>
        public void GetBrowserData(DataSet dataSet, ISetupParams brParam)
        {
            SampleBrowserParam sampleParam = (SampleBrowserParam)brParam;

            string whereManual = sampleParam.ManualWhereList;

            DateTime startDate = sampleParam.StartDate;
            DateTime endDate = sampleParam.EndDate;

            string sqlCommand;

            if (whereManual != null)
            {
                sqlCommand = "SELECT DISTINCT ElementName FROM ElementLines " +
                     " WHERE SampleId IN " + whereManual;
            }
            else
            {
                sqlCommand = "SELECT DISTINCT ElementName FROM ElementLines " +
                    " WHERE SampleId in (SELECT Id FROM Samples " +
                    " WHERE Samples.AcquireDate >= @StartDate and Samples.AcquireDate <= @EndDate)";
            }

            SqlCommand command = new SqlCommand(sqlCommand, Connection);
            command.Parameters.Add("@StartDate", SqlDbType.DateTime, 8).Value = startDate;
            command.Parameters.Add("@EndDate", SqlDbType.DateTime, 8).Value = endDate;

            try
            {
                LoadDataSet(dataSet, command);
            }
            catch (DataTierException e)
            {
                throw new DataTierException("Failed Loading Elements Data", e);
            }

        
        }

        public void DeleteBrowser(DataSet dataSet, ISetupParams brParam)
        {
 
        }

        public void DeleteData(DataSet dataSet, ISetupParams brParam)
        {
             
        }

        public bool ValidateData(int RecordId)
        {
            return false;
        }
		
		
	}
}
