/*
 * Loads method records linked to sequences, matching Methods to Sequences through
 * Sequences.MethodId. GetBrowserData takes the methods of sequences created inside a date range
 * and returns only name, version and Id. GetSessionData hands off to the private
 * GetSessionDataManual, which takes the methods of an explicit sequence Id list and returns full
 * method details plus the instrument name. Both send the command through the inherited LoadDataSet
 * and rewrap a DataTierException with a message; the delete members do nothing and ValidateData
 * returns false.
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
	public class SequenceMethodDataSQL : MSSQLServer, IGetData
	{
		public SequenceMethodDataSQL (SqlConnection connection) : 
				base(connection)
		{
			TableName = "Method";
			PrimaryKey = "SampleID";
		}

		#region V 4.0.0 Upgrade
		/// <summary>
		/// Casts to SequenceBrowserParam, so any other ISetupParams type throws
		/// InvalidCastException before the query is built.
		/// </summary>
		private void GetSessionDataManual (DataSet dataSet, ISetupParams brParam)
		{
			//
			// Build query
			//
			SequenceBrowserParam par = (SequenceBrowserParam)brParam;
			//
			StringBuilder sqlCommand = new StringBuilder ("SELECT ");
			sqlCommand.Append (" M.Name AS [Method], Version, DateCreated, ");
            sqlCommand.Append (" DateModified, DateDeleted, Description, Creator, ModifiedBy, Locked, ");
			sqlCommand.Append (" I.Name AS [InstrumentName], M.Id ");
			sqlCommand.Append (" FROM ");
			sqlCommand.Append (" Methods M");
			// The inner join leaves out any method whose InstrumentId has no matching Instruments
			// row.
			sqlCommand.Append (" INNER JOIN Instruments I ON M.InstrumentId = I.Id ");
			sqlCommand.Append (" WHERE M.Id in (SELECT DISTINCT MethodId FROM Sequences S");
			// ManualWhereList is appended with no null check, so it must hold SQL list text such
			// as a parenthesized list of sequence Ids; a null value leaves IN followed directly by
			// the closing parenthesis, which is not valid SQL.
			sqlCommand.Append (" WHERE S.Id IN " + par.ManualWhereList);
			sqlCommand.Append (")");

			//
			// Send the query
			//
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
				throw new DataTierException ("Failed Loading Method Data", ex);
			}
		}

		#endregion

		#region IGetData Members

		public void GetBrowserData (DataSet dataSet, ISetupParams brParam)
		{
			//
			// Build query
			//
			SequenceBrowserParam par = (SequenceBrowserParam)brParam;
			//
			StringBuilder sqlCommand = new StringBuilder ("SELECT ");
			sqlCommand.Append (" M.Name AS [Method], M.Version AS [MethodRev], ");
			sqlCommand.Append (" M.Id ");
			sqlCommand.Append (" FROM ");
			sqlCommand.Append (" Methods M");
			sqlCommand.Append (" WHERE M.Id in (SELECT DISTINCT MethodId FROM Sequences S");
			// Both bounds are inclusive and compare against the sequence's DateCreated, not a
			// sample's AcquireDate.
			sqlCommand.Append (" WHERE S.DateCreated >= @StartDate and S.DateCreated <= @EndDate");
			sqlCommand.Append (")");

			//
			// Send the query
			//
			SqlCommand sqlcmd = new SqlCommand (sqlCommand.ToString (), Connection);
			// fill the parameter with data
			sqlcmd.Parameters.Add ("@StartDate", SqlDbType.DateTime, 8).Value = par.StartDate;
			sqlcmd.Parameters.Add ("@EndDate", SqlDbType.DateTime, 8).Value = par.EndDate;
			try
			{
				this.LoadDataSet (dataSet, sqlcmd);
			}
			catch (DataTierException ex)
			{
				throw new DataTierException ("Failed Loading Method Data", ex);
			}
		}

		public void GetSessionData (DataSet dataSet, ISetupParams brParam)
		{
			// Session data ignores the dates and always uses the sequence Id list.
			GetSessionDataManual(dataSet, brParam);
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
