/*
 * Loads sample rows into a DataSet, joined with their type label and their user, instrument,
 * library, method and sequence names. GetSessionData chooses the path. When the parameter object
 * carries sample ids, an id list is stored in ManualWhereList and a fixed query selects just those
 * rows. Otherwise GetBrowserData builds a query filtered by a date window, sample-type flags, name
 * lists, mode and active state. Name values are bound as numbered parameters gathered in a list.
 * After a browser load, the Samples table goes to AddInUtils.BuildManualWhereList, and the result
 * replaces ManualWhereList.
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
	public class ElementSampleSQL : Topos.TPDataTier.MSSQLServer, Sherpa.DataTierInterface.IGetData
	{
		#region Local Methods

		/// <summary>
		/// Points the base class at the Samples table with Id as its key, and hands the connection
		/// to the base, where every command built here runs.
		/// </summary>
		public ElementSampleSQL(System.Data.SqlClient.SqlConnection connection) : base(connection)
		{
			TableName = "Samples";
			PrimaryKey = "Id";
		}

		/// <summary>
		/// Adds a name filter value as a command parameter and returns the parameter name
		/// </summary>
		private static string AddNameParameter(List<SqlParameter> nameParams, object value)
		{
			// The name is numbered from the list's current count, so each call yields a distinct
			// name: the first call gives @Name0, the second @Name1. The same list must later be
			// added to the command.
			string paramName = "@Name" + nameParams.Count;
			// The value is converted to a string, so entries of any type in the method, folder,
			// user, instrument and sequence lists bind as text.
			nameParams.Add(new SqlParameter(paramName, Convert.ToString(value)));
			return paramName;
		}

		/// <summary>
		/// Turns the parameter's sample ids into a parenthesized list for an IN clause; for
		/// example, ids 4, 9 and 12 give "(4,9,12) ".
		/// </summary>
		private void BuildManualWhereList( SampleBrowserParam smplBrwParam)
		{
			// Cleared first, so an empty id list leaves ManualWhereList null rather than holding a
			// list from an earlier call.
			smplBrwParam.ManualWhereList = null;

			if( smplBrwParam.SampleIDs.Count > 0 )
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("(");
				// The first id is written before the loop, so commas only go between ids.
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
		/// Gets the sample Data from database - Manualy built sql statement
		/// </summary>
		/// <param name="dataSet">DataSet reference to hold SampleData</param>
		/// <param name="smplBrwParam">Sample browser params</param>
		private void GetSessionDataManual(System.Data.DataSet dataSet, SampleBrowserParam smplBrwParam)
		{
			// Selects the full column set for the samples whose ids appear in ManualWhereList; the
			// caller must fill that list first, since its text is appended right after IN.
			StringBuilder cmdText = new StringBuilder("SELECT ");
			cmdText.Append(" S.Name AS [SampleName], _SampleTypes.Label AS [SampleType], ");
			cmdText.Append(" S.AcquireDate AS [AcquireDate], ");
			cmdText.Append(" S.Comment, Methods.Name AS [Method], Methods.Version AS [MethodRev], ");
			cmdText.Append(" Users.Name AS [UserName], Instruments.Name AS [InstName], Library.Name AS [LibName], Sequences.Name AS [SequenceName], ");
			cmdText.Append(" S.Custom1, S.Custom2, S.Custom3, ");
			cmdText.Append(" S.CorrectionFactor, S.SampleWeight, S.NominalWeight, S.InitialVolume, ");
			cmdText.Append(" S.FinalVolume, S.AdjustmentFactor, S.Active, S.SemiQuant, S.Reprocessed, ");
			cmdText.Append(" S.StorageDate, S.CalculateByMSA, ");
			cmdText.Append(" S.Id, S.CheckTableNameId, S.LibraryId, S.MethodId, ");
			cmdText.Append(" S.UserId, S.InstrumentId, ");
			cmdText.Append(" S.SampleTypeId, S.ModeId, S.ReferenceSampleID ");
			cmdText.Append(" FROM Samples S");
			// Inner joins drop any sample whose type, user, instrument, library, method or
			// sequence row has no match.
			cmdText.Append(" INNER JOIN _SampleTypes ON S.SampleTypeId = _SampleTypes.Id ");
			cmdText.Append(" INNER JOIN Users ON S.UserId = Users.Id ");
			cmdText.Append(" INNER JOIN Instruments ON S.InstrumentId = Instruments.Id ");
			cmdText.Append(" INNER JOIN Library ON S.LibraryId = Library.Id ");
			cmdText.Append(" INNER JOIN Methods ON S.MethodId = Methods.Id ");
			cmdText.Append(" INNER JOIN Sequences ON S.SequenceId = Sequences.Id ");
			cmdText.Append(" WHERE S.Id IN " + smplBrwParam.ManualWhereList);
			cmdText.Append(" ORDER BY S.Id");

			SqlCommand command = new SqlCommand(cmdText.ToString(), this.Connection);

			// Only DataTierException is caught and rethrown with a sample-data message and the
			// original as inner exception; other exception types pass through unwrapped.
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
			int i;

			// set up selection parameters for samples

			SampleBrowserParam smplBrwParam = (SampleBrowserParam) brParam;

			StringBuilder cmdText;
			// Name parameters are collected in the order their placeholders are written, so the
			// numbering in the text matches the parameters added at the end.
			List<SqlParameter> nameParams = new List<SqlParameter>();

			cmdText = new StringBuilder("SELECT ");
			cmdText.Append(" S.Name AS [SampleName], _SampleTypes.Label AS [SampleType], ");
			cmdText.Append(" S.AcquireDate AS [AcquireDate], ");
			cmdText.Append(" S.Comment, Methods.Name AS [Method], Methods.Version AS [MethodRev], ");
			cmdText.Append(" Users.Name AS [UserName], Instruments.Name AS [InstName], Library.Name AS [LibName], Sequences.Name AS [SequenceName], ");
			cmdText.Append(" S.Custom1, S.Custom2, S.Custom3, ");
			cmdText.Append(" S.CorrectionFactor, S.SampleWeight, S.NominalWeight, S.InitialVolume, ");
			cmdText.Append(" S.FinalVolume, S.AdjustmentFactor, S.Active, S.SemiQuant, S.Reprocessed, ");
			cmdText.Append(" S.StorageDate, S.CalculateByMSA, ");
			cmdText.Append(" S.Id, S.CheckTableNameId, S.LibraryId, S.MethodId, ");
			cmdText.Append(" S.UserId, S.InstrumentId, ");
			cmdText.Append(" S.SampleTypeId, S.ModeId, S.ReferenceSampleID ");
			cmdText.Append(" FROM Samples S");
			cmdText.Append(" INNER JOIN _SampleTypes ON S.SampleTypeId = _SampleTypes.Id ");
			cmdText.Append(" INNER JOIN Users ON S.UserId = Users.Id ");
			cmdText.Append(" INNER JOIN Instruments ON S.InstrumentId = Instruments.Id ");
			cmdText.Append(" INNER JOIN Library ON S.LibraryId = Library.Id ");
			cmdText.Append(" INNER JOIN Methods ON S.MethodId = Methods.Id ");
			cmdText.Append(" INNER JOIN Sequences ON S.SequenceId = Sequences.Id ");

			// Dates are bound as parameters, and rows whose type label is FullFrame or TimeScan
			// are excluded whatever the other filters say.
			cmdText.Append(" WHERE S.AcquireDate >= @StartDate and S.AcquireDate <= @EndDate and _SampleTypes.Label<>'FullFrame' and _SampleTypes.Label<>'TimeScan'");
			// Only display samples


			#region Build where list

			string[] sWhereList = new string[12];
			// Counts the filled slots; nine flags are tested below, so at most nine of the twelve
			// slots are used.
			int sWhereCount = 0;
			// Each set flag adds one type-id test; for example, Unknowns and Blanks set give the
			// tests for ids 1 and 3.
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

			// The collected tests are joined with OR in one group, so Unknowns and Blanks give (
			// S.SampleTypeId = 1 OR S.SampleTypeId = 3). With no flag set, no type group is added
			// and every type passes apart from the excluded labels.
			if (sWhereCount >= 1 ) 
			{
				cmdText.Append("AND (");
				cmdText.Append(sWhereList[0]);

				for (i = 1; i < sWhereCount; i++)
				{
					cmdText.Append(" OR");
					cmdText.Append(sWhereList[i]);
				}
			
				cmdText.Append(")");
			}

			// A null method list and an empty one both add no method group.
			if( smplBrwParam.MethodList != null)
			{
				int nRevision = 0;
				string strMethodName = null;
				if( smplBrwParam.MethodList.Count > 0)
				{
					cmdText.Append("AND (");
					// AddInUtils.GetMethodAndRevision splits each method entry's text into a name,
					// which is bound as a parameter, and a revision number, which is written into
					// the text as a quoted literal.
					AddInUtils.GetMethodAndRevision(smplBrwParam.MethodList[0].ToString(), out strMethodName, out nRevision);
					// The first pair has no parentheses of its own but later pairs do. Because AND
					// binds tighter than OR in SQL, each pair still groups as name-and-version,
					// for example (Methods.Name = @Name0 AND Methods.Version = '2' OR
					// (Methods.Name = @Name1 AND Methods.Version = '1')).
					cmdText.AppendFormat("Methods.Name = {0} AND Methods.Version = '{1}'", AddNameParameter(nameParams, strMethodName), nRevision);
					for (i = 1; i < smplBrwParam.MethodList.Count; i++)
					{
						AddInUtils.GetMethodAndRevision(smplBrwParam.MethodList[i].ToString(), out strMethodName, out nRevision);
						cmdText.AppendFormat(" OR (Methods.Name = {0} AND Methods.Version = '{1}')", AddNameParameter(nameParams, strMethodName), nRevision);
					}
					cmdText.Append(")");

				}
			}

			// The folder, user, instrument and sequence lists each follow one pattern: they are
			// skipped when null or empty, otherwise they add one OR group of name matches.
			// Parameter numbers carry on from earlier groups, so three methods and then two
			// folders bind the folders as @Name3 and @Name4.
			if( smplBrwParam.FolderList != null && smplBrwParam.FolderList.Count > 0)
			{
				cmdText.Append("AND (");
				cmdText.AppendFormat("Library.Name = {0}", AddNameParameter(nameParams, smplBrwParam.FolderList[0]));
				for (i = 1; i < smplBrwParam.FolderList.Count; i++)
				{
					cmdText.AppendFormat(" OR Library.Name = {0}", AddNameParameter(nameParams, smplBrwParam.FolderList[i]));
				}
				cmdText.Append(")");

			}
			if( smplBrwParam.UserList != null && smplBrwParam.UserList.Count > 0)
			{
				cmdText.Append("AND (");
				cmdText.AppendFormat("Users.Name = {0}", AddNameParameter(nameParams, smplBrwParam.UserList[0]));
				for (i = 1; i < smplBrwParam.UserList.Count; i++)
				{
					cmdText.AppendFormat(" OR Users.Name = {0}", AddNameParameter(nameParams, smplBrwParam.UserList[i]));
				}
				cmdText.Append(")");

			}
			if( smplBrwParam.InstrumentList != null && smplBrwParam.InstrumentList.Count > 0)
			{
				cmdText.Append("AND (");
				cmdText.AppendFormat("Instruments.Name = {0}", AddNameParameter(nameParams, smplBrwParam.InstrumentList[0]));
				for (i = 1; i < smplBrwParam.InstrumentList.Count; i++)
				{
					cmdText.AppendFormat(" OR Instruments.Name = {0}", AddNameParameter(nameParams, smplBrwParam.InstrumentList[i]));
				}
				cmdText.Append(")");

			}
			if( smplBrwParam.SequenceList != null && smplBrwParam.SequenceList.Count > 0)
			{
				cmdText.Append("AND (");
				cmdText.AppendFormat("Sequences.Name = {0}", AddNameParameter(nameParams, smplBrwParam.SequenceList[0]));
				for (i = 1; i < smplBrwParam.SequenceList.Count; i++)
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
			// All adds no filter. Active matches S.Active = 1, and any other state matches 0.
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
			// The dates are bound as DateTime values to match @StartDate and @EndDate in the WHERE
			// text.
			command.Parameters.Add ("@StartDate", System.Data.SqlDbType.DateTime).Value = smplBrwParam.StartDate;
			command.Parameters.Add ("@EndDate", System.Data.SqlDbType.DateTime).Value = smplBrwParam.EndDate;
			// Adds the name parameters gathered while the filter groups were written.
			command.Parameters.AddRange(nameParams.ToArray());

			try
			{
				LoadDataSet(dataSet, command);
				// Only when the load produced a Samples table are that table and its Id column
				// passed to AddInUtils.BuildManualWhereList, whose result replaces
				// ManualWhereList.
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
		/// A non-empty SampleIDs list takes the id-list query; otherwise the full browser query
		/// runs with the same parameter object.
		/// </summary>
		public void GetSessionData(System.Data.DataSet dataSet, Sherpa.BSTierInterface.ISetupParams brParam)
		{
			SampleBrowserParam smplBrwParam = (SampleBrowserParam)brParam;

			if (smplBrwParam.SampleIDs.Count > 0)
			{
				// ManualWhereList has to be set before GetSessionDataManual, which reads it into
				// its IN clause.
				smplBrwParam.ManualWhereList = AddInUtils.BuildManualWhereList(smplBrwParam.SampleIDs);
				GetSessionDataManual(dataSet, smplBrwParam);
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
