/*
 * Loads sample rows into a DataSet, joined with their type and mode labels and their user,
 * instrument, library, method and sequence names. GetSessionData chooses the path. With sample ids
 * on the parameter object, it builds an id list into ManualWhereList and selects those rows, using
 * the full or the shorter column set according to GetAllSampleInfo. Without ids, GetBrowserData
 * filters by date window, type flags, name lists, mode and active state, binding name values as
 * numbered parameters. After a browser load, the Samples table goes to
 * AddInUtils.BuildManualWhereList, and the result replaces ManualWhereList.
 */
namespace DraroRel.Data
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Text;
	using System.Collections.Generic;
	using Sherpa.DataTierInterface;
	using Sherpa.BSTierInterface;

	/// <summary>
	/// Answers the IGetData calls for the Samples table, running each built command through the
	/// base class's LoadDataSet on the connection given at construction.
	/// </summary>
	public class SampleSQL : Topos.TPDataTier.MSSQLServer, Sherpa.DataTierInterface.IGetData
	{
		#region Local Methods

		/// <summary>
		/// Points the base class at the Samples table with Id as its key, and hands the connection
		/// to the base for every command built here.
		/// </summary>
		public SampleSQL(System.Data.SqlClient.SqlConnection connection) : base(connection)
		{
			TableName = "Samples";
			PrimaryKey = "Id";
		}

		/// <summary>
		/// Adds a name filter value as a command parameter and returns the parameter name
		/// </summary>
		private static string AddNameParameter(List<SqlParameter> nameParams, object value)
		{
			// The name is numbered from the list's current count, so calls yield @Name0, @Name1
			// and so on. The same list must later be added to the command.
			string paramName = "@Name" + nameParams.Count;
			// The value is converted to a string, so list entries of any type bind as text.
			nameParams.Add(new SqlParameter(paramName, Convert.ToString(value)));
			return paramName;
		}

        /// <summary>
        /// Turns the parameter's sample ids into a parenthesized IN list; for example, ids 4, 9 and
        /// 12 give "(4,9,12) ", and with no ids the list is left null.
        /// </summary>
        private void BuildManualWhereList(SampleBrowserParam smplBrwParam)
        {
            // Cleared first, so an empty id list never keeps a list from an earlier call.
            smplBrwParam.ManualWhereList = null;

            if (smplBrwParam.SampleIDs.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("(");
                sb.Append(smplBrwParam.SampleIDs[0]);
                for (int i = 1; i < smplBrwParam.SampleIDs.Count; i++)
                {
                    sb.Append(",");
                    sb.Append(smplBrwParam.SampleIDs[i]);
                }
                sb.Append(") ");

                //Build manual where list
                smplBrwParam.ManualWhereList = sb.ToString();
            }
        }
		/// <summary>
		/// Gets the sample Data from database  - Manualy built sql statement
		/// </summary>
		/// <param name="dataSet">DataSet reference to hold SampleData</param>
		/// <param name="smplBrwParam">Sample browser params</param>
		private void GetSessionDataManual(System.Data.DataSet dataSet, SampleBrowserParam smplBrwParam)
		{
			// Selects the full column set, including the mode label, for the samples listed in
			// ManualWhereList; the caller must fill that list first, since its text follows IN
			// directly.
			StringBuilder cmdText = new StringBuilder("SELECT ");
			cmdText.Append(" S.Name AS [SampleName], ");
            cmdText.Append(" S.AcquireDate AS [AcquireDate], _SampleTypes.Label AS [SampleType], ");
			cmdText.Append(" Methods.Name AS [Method], Methods.Version AS [MethodRev], ");
            cmdText.Append(" Users.Name AS [UserName], Instruments.Name AS [InstName], Library.Name AS [LibName], ");
			cmdText.Append(" Sequences.Name AS [SequenceName], _ModeTypes.Label AS [Mode], ");
			cmdText.Append(" S.Comment, S.Custom1, S.Custom2, S.Custom3, ");
			cmdText.Append(" S.CorrectionFactor, S.SampleWeight, S.NominalWeight, S.InitialVolume, ");
			cmdText.Append(" S.FinalVolume, S.AdjustmentFactor, S.Active, S.SemiQuant, S.Reprocessed, ");
			cmdText.Append(" S.StorageDate, S.CalculateByMSA, ");
			// S.Id comes last in this select but first in GetBrowserData, so column order differs
			// between the two paths.
			cmdText.Append(" S.MethodId, S.ReferenceSampleID, S.Id ");
			cmdText.Append(" FROM Samples S");
			cmdText.Append(" INNER JOIN _SampleTypes ON S.SampleTypeId = _SampleTypes.Id ");
			// The mode join adds the Mode column; like the other inner joins, it drops a sample
			// that has no matching row.
			cmdText.Append(" INNER JOIN _ModeTypes ON S.ModeId = _ModeTypes.Id ");
			cmdText.Append(" INNER JOIN Users ON S.UserId = Users.Id ");
			cmdText.Append(" INNER JOIN Instruments ON S.InstrumentId = Instruments.Id ");
			cmdText.Append(" INNER JOIN Library ON S.LibraryId = Library.Id ");
			cmdText.Append(" INNER JOIN Methods ON S.MethodId = Methods.Id ");
			cmdText.Append(" INNER JOIN Sequences ON S.SequenceId = Sequences.Id ");
			cmdText.Append(" WHERE S.Id IN " + smplBrwParam.ManualWhereList);
			cmdText.Append(" ORDER BY S.Id");

			SqlCommand command = new SqlCommand(cmdText.ToString(), this.Connection);

			// Only DataTierException is wrapped with a sample-data message and rethrown; other
			// exception types pass through unwrapped.
			try
			{
				LoadDataSet(dataSet, command);
			}
			catch(Topos.TPDataTier.DataTierException e)
			{
                throw new Topos.TPDataTier.DataTierException("Failed Loading Sample Data", e);
			}		
		}

		/// <summary>
		/// Selects a shorter column set for the same id list: no instrument name, active, storage
		/// or reprocessing columns. Without the instrument join, a sample is not dropped for
		/// lacking an instrument row.
		/// </summary>
		private void GetSessionDataManualShort(System.Data.DataSet dataSet, SampleBrowserParam smplBrwParam)
		{
			StringBuilder cmdText = new StringBuilder("SELECT ");
			cmdText.Append(" S.Name AS [SampleName], ");
            cmdText.Append(" S.AcquireDate AS [AcquireDate], _SampleTypes.Label AS [SampleType], ");
			cmdText.Append(" Methods.Name AS [Method], Methods.Version AS [MethodRev], ");
            cmdText.Append(" Users.Name AS [UserName], Library.Name AS [LibName], Sequences.Name AS [SequenceName], ");
			cmdText.Append(" _ModeTypes.Label AS [Mode], S.Comment, S.Custom1, S.Custom2, S.Custom3, ");
			cmdText.Append(" S.CorrectionFactor, S.SampleWeight, S.NominalWeight, S.InitialVolume, S.FinalVolume, S.AdjustmentFactor, ");
			// Method and sequence ids are added only when GetMethodData is set; the trailing comma
			// is valid because S.Id always follows.
			if( smplBrwParam.GetMethodData)
			{
				cmdText.Append(" S.MethodId, S.SequenceId, ");
			}
			cmdText.Append(" S.Id ");
			cmdText.Append(" FROM Samples S");
			cmdText.Append(" INNER JOIN _SampleTypes ON S.SampleTypeId = _SampleTypes.Id ");
			cmdText.Append(" INNER JOIN _ModeTypes ON S.ModeId = _ModeTypes.Id ");
			cmdText.Append(" INNER JOIN Users ON S.UserId = Users.Id ");
            cmdText.Append(" INNER JOIN Methods ON S.MethodId = Methods.Id ");
            cmdText.Append(" INNER JOIN Sequences ON S.SequenceId = Sequences.Id ");
            cmdText.Append(" INNER JOIN Library ON S.LibraryId = Library.Id ");
			cmdText.Append(" WHERE S.Id IN " + smplBrwParam.ManualWhereList);
			cmdText.Append(" ORDER BY S.Id");

			SqlCommand command = new SqlCommand(cmdText.ToString(), this.Connection);

			try
			{
				LoadDataSet(dataSet, command);
			}
			catch(Topos.TPDataTier.DataTierException e)
			{
                throw new Topos.TPDataTier.DataTierException("Failed Loading Sample Data", e);
			}		
		}

		#endregion

		#region IGetData Members

		/// <summary>
		/// Builds the browser query from a fixed select and joins, a date window and label
		/// exclusion, then one AND group for each filter in use, each group an OR of its entries.
		/// </summary>
		public void GetBrowserData(DataSet dataSet, Sherpa.BSTierInterface.ISetupParams brParam)
		{

			// set up selection parameters for samples

			SampleBrowserParam smplBrwParam = (SampleBrowserParam) brParam;

			StringBuilder cmdText;
			// Name parameters are collected in the order their placeholders are written, so the
			// numbering matches the parameters added at the end.
			List<SqlParameter> nameParams = new List<SqlParameter>();

			cmdText = new StringBuilder("SELECT ");
			cmdText.Append(" S.Id, S.Name AS [SampleName], ");
            cmdText.Append(" S.AcquireDate AS [AcquireDate], _SampleTypes.Label AS [SampleType], ");
			cmdText.Append(" Methods.Name AS [Method], Methods.Version AS [MethodRev], Users.Name AS [UserName], Instruments.Name AS [InstName], ");
			cmdText.Append(" Library.Name AS [LibName], Sequences.Name AS [SequenceName], _ModeTypes.Label AS [Mode], ");
			cmdText.Append(" S.Comment, S.Custom1, S.Custom2, S.Custom3, ");
			cmdText.Append(" S.CorrectionFactor, S.SampleWeight, S.NominalWeight, S.InitialVolume, ");
			cmdText.Append(" S.FinalVolume, S.AdjustmentFactor, S.Active, S.SemiQuant, S.Reprocessed, ");
			cmdText.Append(" S.StorageDate, S.CalculateByMSA, ");
			cmdText.Append(" S.CheckTableNameId, S.LibraryId, S.MethodId, ");
			cmdText.Append(" S.UserId, S.InstrumentId, ");
			cmdText.Append(" S.SampleTypeId, S.ModeId, S.ReferenceSampleID ");
			cmdText.Append(" FROM Samples S");
			cmdText.Append(" INNER JOIN _SampleTypes ON S.SampleTypeId = _SampleTypes.Id ");
			cmdText.Append(" INNER JOIN _ModeTypes ON S.ModeId = _ModeTypes.Id ");
			cmdText.Append(" INNER JOIN Users ON S.UserId = Users.Id ");
			cmdText.Append(" INNER JOIN Instruments ON S.InstrumentId = Instruments.Id ");
			cmdText.Append(" INNER JOIN Library ON S.LibraryId = Library.Id ");
			cmdText.Append(" INNER JOIN Methods ON S.MethodId = Methods.Id ");
			cmdText.Append(" INNER JOIN Sequences ON S.SequenceId = Sequences.Id ");


			// Dates are bound as parameters, and rows labeled FullFrame or TimeScan are excluded
			// whatever the other filters say.
			cmdText.Append(" WHERE S.AcquireDate >= @StartDate and S.AcquireDate <= @EndDate and _SampleTypes.Label<>'FullFrame' and _SampleTypes.Label<>'TimeScan'");
			// Only display samples


			#region Build where list

			string[] sWhereList = new string[12];
			// Counts the filled slots; nine flags are tested, so at most nine of the twelve slots
			// are used.
			int sWhereCount = 0;
			// Each set flag adds one type-id test; for example, Spikes and QCs set give the tests
			// for ids 0 and 2.
			if (smplBrwParam.Spikes == true)
			{
				sWhereList[sWhereCount++] = " S.SampleTypeId = 0";
			}
            if (smplBrwParam.Unknowns == true)
			{
				sWhereList[sWhereCount++] = " S.SampleTypeId = 1";
			}
			if (smplBrwParam.QCs == true)
			{
				sWhereList[sWhereCount++] = " S.SampleTypeId = 2";
			}
			if (smplBrwParam.Blanks == true)
			{
				sWhereList[sWhereCount++] = " S.SampleTypeId = 3";
			}
			if (smplBrwParam.CalStandards == true)
			{
				sWhereList[sWhereCount++] = " S.SampleTypeId = 4";
			}
			if (smplBrwParam.ReslopeStandards == true)
			{
				sWhereList[sWhereCount++] = " S.SampleTypeId = 5";
			}
			if (smplBrwParam.Recoveries == true)
			{
				sWhereList[sWhereCount++] = " S.SampleTypeId = 6";
			}
			if (smplBrwParam.Duplicates == true)
			{
				sWhereList[sWhereCount++] = " S.SampleTypeId = 7";
			}
			if (smplBrwParam.Rinse == true)
			{
				sWhereList[sWhereCount++] = " S.SampleTypeId = 12";
			}

			// The collected tests are joined with OR in one group, so Spikes and QCs give (
			// S.SampleTypeId = 0 OR S.SampleTypeId = 2).
			if (sWhereCount >= 1 ) 
			{
				cmdText.Append("AND (");
				cmdText.Append(sWhereList[0]);

				for (int i = 1; i < sWhereCount; i++)
				{
					cmdText.Append(" OR");
					cmdText.Append(sWhereList[i]);
				}
			
				cmdText.Append(")");
			}
			else
			{
				// With no flag set, a test for type id -1 is added instead of leaving the type
				// unfiltered.
				cmdText.Append(" AND (S.SampleTypeId = -1)");
			}

			// A null or empty method list adds no method group.
			if( smplBrwParam.MethodList != null)
			{
				int nRevision = 0;
				string strMethodName = null;
				if( smplBrwParam.MethodList.Count > 0)
				{
					cmdText.Append("AND (");
					// AddInUtils.GetMethodAndRevision splits each entry's text into a name, bound
					// as a parameter, and a revision, written as a quoted literal.
					AddInUtils.GetMethodAndRevision(smplBrwParam.MethodList[0].ToString(), out strMethodName, out nRevision);
					// Later pairs are parenthesized and the first is not. Since AND binds tighter
					// than OR, every pair still groups as name-and-version: (Methods.Name = @Name0
					// AND Methods.Version = '2' OR (Methods.Name = @Name1 AND Methods.Version =
					// '1')).
					cmdText.AppendFormat("Methods.Name = {0} AND Methods.Version = '{1}'", AddNameParameter(nameParams, strMethodName), nRevision);
					for (int i = 1; i < smplBrwParam.MethodList.Count; i++)
					{
						AddInUtils.GetMethodAndRevision(smplBrwParam.MethodList[i].ToString(), out strMethodName, out nRevision);
						cmdText.AppendFormat(" OR (Methods.Name = {0} AND Methods.Version = '{1}')", AddNameParameter(nameParams, strMethodName), nRevision);
					}
					cmdText.Append(")");

				}
			}

			// The folder, user, instrument and sequence lists follow one pattern: they are skipped
			// when null or empty, otherwise they add an OR group of name matches. Numbering
			// carries on, so two methods and then one user bind the user as @Name2.
			if( smplBrwParam.FolderList != null && smplBrwParam.FolderList.Count > 0)
			{
				cmdText.Append("AND (");
				cmdText.AppendFormat("Library.Name = {0}", AddNameParameter(nameParams, smplBrwParam.FolderList[0]));
				for (int i = 1; i < smplBrwParam.FolderList.Count; i++)
				{
					cmdText.AppendFormat(" OR Library.Name = {0}", AddNameParameter(nameParams, smplBrwParam.FolderList[i]));
				}
				cmdText.Append(")");

			}
			if( smplBrwParam.UserList != null && smplBrwParam.UserList.Count > 0)
			{
				cmdText.Append("AND (");
				cmdText.AppendFormat("Users.Name = {0}", AddNameParameter(nameParams, smplBrwParam.UserList[0]));
				for (int i = 1; i < smplBrwParam.UserList.Count; i++)
				{
					cmdText.AppendFormat(" OR Users.Name = {0}", AddNameParameter(nameParams, smplBrwParam.UserList[i]));
				}
				cmdText.Append(")");

			}
			if( smplBrwParam.InstrumentList != null && smplBrwParam.InstrumentList.Count > 0)
			{
				cmdText.Append("AND (");
				cmdText.AppendFormat("Instruments.Name = {0}", AddNameParameter(nameParams, smplBrwParam.InstrumentList[0]));
				for (int i = 1; i < smplBrwParam.InstrumentList.Count; i++)
				{
					cmdText.AppendFormat(" OR Instruments.Name = {0}", AddNameParameter(nameParams, smplBrwParam.InstrumentList[i]));
				}
				cmdText.Append(")");

			}
			if( smplBrwParam.SequenceList != null && smplBrwParam.SequenceList.Count > 0)
			{
				cmdText.Append("AND (");
				cmdText.AppendFormat("Sequences.Name = {0}", AddNameParameter(nameParams, smplBrwParam.SequenceList[0]));
				for (int i = 1; i < smplBrwParam.SequenceList.Count; i++)
				{
					cmdText.AppendFormat(" OR Sequences.Name = {0}", AddNameParameter(nameParams, smplBrwParam.SequenceList[i]));
				}
				cmdText.Append(")");

			}
			// A ModeId of -1 adds no mode filter; any other value is compared with S.ModeId as a
			// quoted literal.
			if (smplBrwParam.ModeId != -1)
			{
				cmdText.Append("AND (");
				cmdText.Append("S.ModeId = '");
				cmdText.Append(smplBrwParam.ModeId);
				cmdText.Append("'");
				cmdText.Append(")");
			}
			// All leaves the active state unfiltered. Active maps to 1, and any other state
			// maps to 0.
			if (smplBrwParam.ActiveStateRef != SampleBrowserParam.ActiveState.All)
			{
				cmdText.Append("AND (");
				cmdText.Append("S.Active = '");
				if (smplBrwParam.ActiveStateRef == SampleBrowserParam.ActiveState.Active)
				{
					cmdText.Append("1");
				}
				else
				{
					cmdText.Append("0");
				}
				cmdText.Append("'");
				cmdText.Append(")");
			}

			#endregion  //End of setting up wher list

			// ORDER BY has to follow every WHERE group, so it is appended last.
			cmdText.Append(" ORDER BY S.Id");

			SqlCommand command = new SqlCommand(cmdText.ToString(), this.Connection);
			// The dates are bound as DateTime values matching @StartDate and @EndDate in the text.
			command.Parameters.Add ("@StartDate", System.Data.SqlDbType.DateTime).Value = smplBrwParam.StartDate;
			command.Parameters.Add ("@EndDate", System.Data.SqlDbType.DateTime).Value = smplBrwParam.EndDate;
			// Adds the name parameters gathered while the filter groups were written.
			command.Parameters.AddRange(nameParams.ToArray());

			try
			{
				LoadDataSet(dataSet, command);
				// Only when a Samples table was loaded are that table and its Id column passed to
				// AddInUtils.BuildManualWhereList, whose result replaces ManualWhereList.
				if (dataSet.Tables.Contains("Samples"))
				{
					smplBrwParam.ManualWhereList = AddInUtils.BuildManualWhereList(
						dataSet.Tables["Samples"], "Id", 0);
				}
			}
			catch(Topos.TPDataTier.DataTierException e)
			{
                throw new Topos.TPDataTier.DataTierException("Failed Loading Sample Data", e);
			}		
		}

		/// <summary>
		/// A non-empty SampleIDs list takes an id-list query; otherwise the full browser query runs
		/// with the same parameter object.
		/// </summary>
		public void GetSessionData(System.Data.DataSet dataSet, Sherpa.BSTierInterface.ISetupParams brParam)
		{
			SampleBrowserParam smplBrwParam = (SampleBrowserParam)brParam;

			if (smplBrwParam.SampleIDs.Count > 0)
			{
				// ManualWhereList has to be set before either id-list query runs, since both read
				// it into their IN clause.
				smplBrwParam.ManualWhereList = AddInUtils.BuildManualWhereList(smplBrwParam.SampleIDs);

				// GetAllSampleInfo picks the full column set; otherwise the short one runs, whose
				// extra method columns depend on GetMethodData.
				if (smplBrwParam.GetAllSampleInfo)
					GetSessionDataManual(dataSet, smplBrwParam);
				else
					GetSessionDataManualShort(dataSet, smplBrwParam);
			}
			else
				GetBrowserData(dataSet, brParam);
		}

		public void DeleteBrowser(DataSet dataSet, Sherpa.BSTierInterface.ISetupParams brParam)
		{
		}
		public void DeleteData(DataSet dataSet, Sherpa.BSTierInterface.ISetupParams brParam)
		{
		}
		public bool ValidateData(int RecordId)
		{
			return false;
		}

		#endregion
	}
}
