/*
 * Reads element-line data from the ElementLines table for a set of samples chosen either by an
 * explicit Id list or by an acquisition-date range. GetBrowserData returns only the distinct
 * element names. GetSessionData hands off to GetSessionDataManual, which returns the full per-line
 * result columns. Both build the SQL text, bind the start and end dates as DateTime parameters,
 * and pass the command to the inherited LoadDataSet, rewrapping any DataTierException with a
 * message. The delete members do nothing, and ValidateData returns false.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using Topos.TPDataTier;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;

namespace DraroRel.Data
{
	public class ElementElementSQL : MSSQLServer, IGetData
	{
		/// <summary>
		/// Sets the inherited TableName and PrimaryKey to ElementLines and SampleID for the base
		/// class to work with.
		/// </summary>
		public ElementElementSQL (SqlConnection connection) : 
				base(connection)
		{
			TableName = "ElementLines";
			PrimaryKey = "SampleID";
		}

		#region Cydetia Upgrade
		// build query and get data back given the 'from date' and 'to date'
		public void GetBrowserData (DataSet dataSet, ISetupParams brParam)
		{
			//
			// Build query
			//
			SampleBrowserParam par = (SampleBrowserParam)brParam;
			
			string manualWhereList = par.ManualWhereList;
			DateTime startDate = par.StartDate;
			DateTime endDate = par.EndDate;
			
			string sqlCommand;
			// A non-null ManualWhereList takes priority over the dates and is spliced directly
			// after IN, so it must already be SQL list text such as a parenthesized list of sample
			// Ids; the date branch keeps both bounds inclusive.
			if (manualWhereList != null) sqlCommand = "SELECT DISTINCT ElementName FROM ElementLines " + 
				" WHERE SampleId IN " + manualWhereList;
			else sqlCommand = "SELECT DISTINCT ElementName FROM ElementLines " + 
				" WHERE SampleId in (SELECT Id FROM Samples " + 
				" WHERE Samples.AcquireDate >= @StartDate and Samples.AcquireDate <= @EndDate)";
			// Send query
			SqlCommand sqlcmd = new SqlCommand (sqlCommand, Connection);
			// fill the parameter with data
			sqlcmd.Parameters.Add ("@StartDate", SqlDbType.DateTime, 8).Value = startDate;
			sqlcmd.Parameters.Add ("@EndDate", SqlDbType.DateTime, 8).Value = endDate;
			// Only DataTierException is caught and rewrapped; an InvalidCastException from the
			// cast above, or any other exception type, passes through unchanged.
			try
			{
				LoadDataSet (dataSet, sqlcmd);
			}
			catch (DataTierException ex)
			{
				throw new DataTierException ("Failed Loading Elements Data", ex);
			}
		}

		// build query and get data back given the 'from date' and 'to date'
		public void GetSessionDataManual (DataSet dataSet, ISetupParams brParam)
		{
			//
			// Build query
			//
			StringBuilder sqlCommand;
			SampleBrowserParam par = (SampleBrowserParam)brParam;
			// Columns are renamed with AS, so callers read AnalysisResult, Average, StdDev, RSD,
			// ElemName, ElemSymbol, DuplicateNum and Order instead of the stored column names.
			sqlCommand = new StringBuilder ("SELECT ");
			
			sqlCommand.Append (" Units, ");
			sqlCommand.Append (" PrintAverageResult AS [AnalysisResult], AverageResult AS [Average], StandardDeviation  AS [StdDev], PercentRSD AS [RSD], FailFlags, ");
			sqlCommand.Append (" InternalStandard, ");
			sqlCommand.Append (" PerformCheck, CheckResultCode, CheckFlag, CheckValue, CheckUnits, LowCheckWarn, HighCheckWarn, LowCheckFail, HighCheckFail, ");
			sqlCommand.Append (" ElementName AS [ElemName], ElementSymbol AS [ElemSymbol], Wavelength, DuplicateNumber AS [DuplicateNum], iOrder AS [Order], ");
			sqlCommand.Append (" SampleId, LineIndex ");
			
			sqlCommand.Append (" FROM ElementLines");
			sqlCommand.Append (" WHERE SampleId in (SELECT Id FROM Samples");
			// Here the Id list filters Samples.Id inside the subquery rather than
			// ElementLines.SampleId directly, which selects the same element lines for Ids that
			// exist in Samples.
			if (par.ManualWhereList != null) sqlCommand.Append (" WHERE Samples.Id IN " + par.ManualWhereList);
			else sqlCommand.Append (" WHERE Samples.AcquireDate >= @StartDate and Samples.AcquireDate <= @EndDate");
			sqlCommand.Append (")");

			// Send query
			SqlCommand sqlcmd = new SqlCommand (sqlCommand.ToString (), Connection);
			// fill the parameter with data
			sqlcmd.Parameters.Add ("@StartDate", SqlDbType.DateTime, 8).Value = par.StartDate;
			sqlcmd.Parameters.Add ("@EndDate", SqlDbType.DateTime, 8).Value = par.EndDate;
			try
			{
				LoadDataSet (dataSet, sqlcmd);
			}
			catch (DataTierException ex)
			{
				throw new DataTierException ("Failed Loading Elements Data", ex);
			}
		}
		#endregion
		// build query and get data back given the 'from date' and 'to date'
		public void GetSessionData (DataSet dataSet, ISetupParams brParam)
		{
			// Session data always goes through the manual query, which itself chooses between the
			// Id list and the date range.
			GetSessionDataManual (dataSet, brParam);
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
	}
}
