/*
 * Loads sample rows for the sequence browser, resolving each sample's type label, user, method,
 * library and, depending on the query, instrument or mode through inner joins. GetSessionData
 * picks the path. When the param carries sample Ids, it runs the full or short query over an
 * explicit sequence Id list, chosen by GetAllSampleInfo. Otherwise it falls back to
 * GetBrowserData, which selects samples by acquisition date. Every query orders by SequenceId and
 * runs through the inherited LoadDataSet, with a DataTierException rewrapped under a message; the
 * delete members do nothing and ValidateData returns false.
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
	public class SequenceSampleSQL : MSSQLServer, IGetData
	{
		public SequenceSampleSQL (SqlConnection connection) : 
				base(connection)
		{
			TableName = "Samples";
			PrimaryKey = "Id";
		}

		#region V 4.0.0 Upgrade
		/// <summary>
		/// Returns every sample column, including status flags, storage date and all foreign-key
		/// Ids, using the same column list and joins as GetBrowserData but filtered by sequence
		/// instead of by date.
		/// </summary>
		private void GetSessionDataManual (DataSet dataSet, SequenceBrowserParam seqBrwParam)
		{
			//
			// Build query
			//
			StringBuilder sqlCommand = new StringBuilder ("SELECT ");
			sqlCommand.Append (" S.Name AS [SampleName], _SampleTypes.Label AS [SampleType], ");
            sqlCommand.Append (" S.AcquireDate AS [AcquireDate], ");
			sqlCommand.Append (" S.Comment, Methods.Name AS [Method], Methods.Version AS [MethodRev], ");
			sqlCommand.Append (" Users.Name AS [UserName], Instruments.Name AS [InstName], Library.Name AS [LibName], ");
			sqlCommand.Append (" S.Custom1, S.Custom2, S.Custom3, ");
			sqlCommand.Append (" S.CorrectionFactor, S.SampleWeight, S.NominalWeight, S.InitialVolume, ");
			sqlCommand.Append (" S.FinalVolume, S.AdjustmentFactor, S.Active, S.SemiQuant, S.Reprocessed, ");
			sqlCommand.Append (" S.StorageDate, S.CalculateByMSA, ");
			sqlCommand.Append (" S.Id, S.CheckTableNameId, S.LibraryId, S.MethodId, ");
			sqlCommand.Append (" S.UserId, S.InstrumentId, S.SequenceId, ");
			sqlCommand.Append (" S.SampleTypeId, S.ModeId, S.ReferenceSampleID ");
            
            sqlCommand.Append (" FROM Samples S");
			// Because these are inner joins, a sample with no matching type, user, instrument,
			// library or method row is left out of the result.
			sqlCommand.Append (" INNER JOIN _SampleTypes ON S.SampleTypeId = _SampleTypes.Id ");
			sqlCommand.Append (" INNER JOIN Users ON S.UserId = Users.Id ");
			sqlCommand.Append (" INNER JOIN Instruments ON S.InstrumentId = Instruments.Id ");
			sqlCommand.Append (" INNER JOIN Library ON S.LibraryId = Library.Id ");
			sqlCommand.Append (" INNER JOIN Methods ON S.MethodId = Methods.Id ");
			// ManualWhereList is inserted as raw SQL after IN and matched against S.SequenceId, so
			// it must be a parenthesized list of sequence Ids; no parameters are bound here.
			sqlCommand.Append (" WHERE S.SequenceId IN " + seqBrwParam.ManualWhereList);
			sqlCommand.Append (" ORDER BY S.SequenceId");

			//
			// Send the query
			//
			SqlCommand sqlcmd = new SqlCommand (sqlCommand.ToString (), Connection);
			try
			{
				LoadDataSet (dataSet, sqlcmd);
			}
			catch (DataTierException ex)
			{
				throw new DataTierException ("Failed Loading Sequence Sample Data", ex);
			}
		}
		/// <summary>
		/// Returns a narrower column set: it adds the mode label from _ModeTypes, drops the
		/// instrument join along with the status flags and most foreign-key Ids, and keeps
		/// SequenceId and Id.
		/// </summary>
		private void GetSessionDataManualShort (DataSet dataSet, SequenceBrowserParam seqBrwParam)
		{
			// Build query
			StringBuilder sqlCommand = new StringBuilder ("SELECT ");
			sqlCommand.Append (" S.Name AS [SampleName], _SampleTypes.Label AS [SampleType],");
            sqlCommand.Append (" S.AcquireDate AS [AcquireDate], ");
			sqlCommand.Append (" S.Comment, Methods.Name AS [Method], Methods.Version AS [MethodRev], ");
			sqlCommand.Append (" Users.Name AS [UserName], Library.Name AS [LibName], ");
			sqlCommand.Append (" _ModeTypes.Label AS [Mode], ");
			sqlCommand.Append (" S.Custom1, S.Custom2, S.Custom3, ");
			sqlCommand.Append (" S.CorrectionFactor, S.SampleWeight, S.NominalWeight, S.InitialVolume, S.FinalVolume, S.AdjustmentFactor, ");
			sqlCommand.Append (" S.SequenceId, ");
			// MethodId is present only when GetMethodData is set, so consumers of the short result
			// cannot count on that column otherwise.
			if (seqBrwParam.GetMethodData) sqlCommand.Append (" S.MethodId, ");
			// S.Id comes last with no trailing comma, which is why the optional MethodId above
			// carries its own trailing comma and the column list stays valid either way.
			sqlCommand.Append (" S.Id ");
			
			sqlCommand.Append (" FROM Samples S");
			sqlCommand.Append (" INNER JOIN _SampleTypes ON S.SampleTypeId = _SampleTypes.Id ");
			// Joining _ModeTypes means samples whose ModeId has no match are dropped here, even
			// where the full query would return them.
			sqlCommand.Append (" INNER JOIN _ModeTypes ON S.ModeId = _ModeTypes.Id ");
			sqlCommand.Append (" INNER JOIN Users ON S.UserId = Users.Id ");
			sqlCommand.Append (" INNER JOIN Methods ON S.MethodId = Methods.Id ");
			sqlCommand.Append (" INNER JOIN Library ON S.LibraryId = Library.Id ");
			sqlCommand.Append (" WHERE S.SequenceId IN " + seqBrwParam.ManualWhereList);

			sqlCommand.Append (" ORDER BY S.SequenceId");

			// Send query
			SqlCommand sqlcmd = new SqlCommand (sqlCommand.ToString (), Connection);
			try
			{
				LoadDataSet (dataSet, sqlcmd);
			}
			catch (DataTierException ex)
			{
				throw new DataTierException ("Failed Loading Sample Data", ex);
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
			// Build query
			StringBuilder sqlCommand;
			sqlCommand = new StringBuilder ("SELECT ");

			sqlCommand.Append (" S.Name AS [SampleName], _SampleTypes.Label AS [SampleType], ");
            sqlCommand.Append (" S.AcquireDate AS [AcquireDate], ");
			sqlCommand.Append (" S.Comment, Methods.Name AS [Method], Methods.Version AS [MethodRev], ");
			sqlCommand.Append (" Users.Name AS [UserName], Instruments.Name AS [InstName], Library.Name AS [LibName], ");
			sqlCommand.Append (" S.Custom1, S.Custom2, S.Custom3, ");
			sqlCommand.Append (" S.CorrectionFactor, S.SampleWeight, S.NominalWeight, S.InitialVolume, ");
			sqlCommand.Append (" S.FinalVolume, S.AdjustmentFactor, S.Active, S.SemiQuant, S.Reprocessed, ");
			sqlCommand.Append (" S.StorageDate, S.CalculateByMSA, ");
			sqlCommand.Append (" S.Id, S.CheckTableNameId, S.LibraryId, S.MethodId, ");
			sqlCommand.Append (" S.UserId, S.InstrumentId, S.SequenceId, ");
			sqlCommand.Append (" S.SampleTypeId, S.ModeId, S.ReferenceSampleID ");
            
            sqlCommand.Append (" FROM Samples S");
			sqlCommand.Append (" INNER JOIN _SampleTypes ON S.SampleTypeId = _SampleTypes.Id ");
			sqlCommand.Append (" INNER JOIN Users ON S.UserId = Users.Id ");
			sqlCommand.Append (" INNER JOIN Instruments ON S.InstrumentId = Instruments.Id ");
			sqlCommand.Append (" INNER JOIN Library ON S.LibraryId = Library.Id ");
			sqlCommand.Append (" INNER JOIN Methods ON S.MethodId = Methods.Id ");
			// Both date bounds are inclusive, and samples whose type label is FullFrame or
			// TimeScan are excluded; a type with a null label also fails the <> tests in SQL and
			// is dropped.
			sqlCommand.Append (" WHERE S.AcquireDate >= @StartDate and S.AcquireDate <= @EndDate and _SampleTypes.Label<>'FullFrame' and _SampleTypes.Label<>'TimeScan'");
			sqlCommand.Append (" ORDER BY S.SequenceId");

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
				throw new DataTierException ("Failed Loading Sequence Sample Data", ex);
			}
		}

		// build query and get data back given the 'from date' and 'to date'
		public void GetSessionData (DataSet dataSet, ISetupParams brParam)
		{
			SequenceBrowserParam par = (SequenceBrowserParam)brParam;
			// The count only chooses the path; the sequence-list queries filter rows by
			// ManualWhereList, not by SampleIDs itself. A null SampleIDs throws
			// NullReferenceException here.
			if (par.SampleIDs.Count > 0)
			{	// session data for a selected sequence from the browser, or from other apps
				// GetAllSampleInfo true gives the full column set; false gives the short one with
				// the mode label and the optional MethodId.
				if (par.GetAllSampleInfo) GetSessionDataManual (dataSet, par);
				else GetSessionDataManualShort (dataSet, par);
			}
			else GetBrowserData (dataSet, brParam);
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
