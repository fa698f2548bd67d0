/*
 * Loads sequence rows into a DataSet with their method name and version. GetSessionData writes the
 * parameter's SampleIDs into ManualWhereList as a parenthesized list and selects those sequences
 * by id. With no ids, it runs GetBrowserData, which filters by creation date and optionally by
 * method names bound as numbered parameters. A DataTierException from the base load is rethrown,
 * wrapped with a message.
 */
namespace DraroRel.Data{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Text;
	using System.Collections.Generic;
	using Sherpa.DataTierInterface;
	using Sherpa.BSTierInterface;

	/// <summary>
	/// Answers the IGetData calls for the Sequences table through the base class's LoadDataSet on
	/// the connection given at construction.
	/// </summary>
	public class SequenceSQL : Topos.TPDataTier.MSSQLServer, Sherpa.DataTierInterface.IGetData
	{
		#region Local Methods

		/// <summary>
		/// Points the base class at the Sequences table with Id as its key.
		/// </summary>
		public SequenceSQL(System.Data.SqlClient.SqlConnection connection) : base(connection)
		{
			TableName = "Sequences";
			PrimaryKey = "Id";
		}

		/// <summary>
		/// Adds a name filter value as a command parameter and returns the parameter name
		/// </summary>
		private static string AddNameParameter(List<SqlParameter> nameParams, object value)
		{
			// Numbering from the list's count gives each call a distinct name: @Name0, then
			// @Name1.
			string paramName = "@Name" + nameParams.Count;
			nameParams.Add(new SqlParameter(paramName, Convert.ToString(value)));
			return paramName;
		}

		/// <summary>
		/// Gets the sequence Data from database  - Manualy built sql statement
		/// </summary>
		/// <param name="dataSet">DataSet reference to hold SequenceData</param>
		/// <param name="seqBrwParam">Sequence browser params</param>
		private void GetSessionDataManual(System.Data.DataSet dataSet, SequenceBrowserParam seqBrwParam)
		{
			// Reads ManualWhereList, which GetSessionData sets just before this call, and appends
			// it directly after IN.
			StringBuilder cmdText = new StringBuilder("SELECT ");
			cmdText.Append(" S.Name AS [SequenceName], ");
			cmdText.Append(" S.DateCreated, S.Description, S.AuditMode, Methods.Name AS [MethodName], Methods.Version AS [MethodRev], ");
			cmdText.Append(" S.Id, S.FamilyId, S.ParentID, MethodId ");
			cmdText.Append(" FROM Sequences S");
			// The inner join drops any sequence whose method row has no match.
			cmdText.Append(" INNER JOIN Methods ON S.MethodId = Methods.Id ");

			cmdText.Append(" WHERE S.Id IN " + seqBrwParam.ManualWhereList);
			cmdText.Append(" ORDER BY S.Id");

			SqlCommand command = new SqlCommand(cmdText.ToString(), this.Connection);

			try
			{
				LoadDataSet(dataSet, command);
			}
			catch(Topos.TPDataTier.DataTierException e)
			{
                throw new Topos.TPDataTier.DataTierException("Failed Loading Sequence Data", e);
			}		
		}

		#endregion

		#region IGetData Members

		/// <summary>
		/// Builds a date-window query on DateCreated and adds a method-name group only when method
		/// names are given.
		/// </summary>
		public void GetBrowserData(DataSet dataSet, Sherpa.BSTierInterface.ISetupParams brParam)
		{
			int i;

			// The cast throws InvalidCastException if the setup parameters are not a
			// SequenceBrowserParam.
			SequenceBrowserParam seqBrwParam = (SequenceBrowserParam) brParam;

			StringBuilder cmdText;
			List<SqlParameter> nameParams = new List<SqlParameter>();

			cmdText = new StringBuilder("SELECT ");
			cmdText.Append(" S.Name AS [SequenceName], ");
			cmdText.Append(" S.DateCreated, S.Description, S.AuditMode, M.Name AS [MethodName], M.Version AS [MethodRev], ");
			cmdText.Append(" S.Id, S.FamilyId, S.ParentID, s.MethodID ");
			cmdText.Append(" FROM Sequences S");
			cmdText.Append(" INNER JOIN Methods M ON S.MethodId = M.Id ");

			cmdText.Append(" WHERE S.DateCreated >= @StartDate and S.DateCreated <= @EndDate");

			#region Build where list

			// Method entries match on name alone, with no version split, so two entries give AND
			// (M.Name = @Name0 OR M.Name = @Name1).
			if( seqBrwParam.MethodList != null && seqBrwParam.MethodList.Count > 0)
			{
				cmdText.Append(" AND (");
				cmdText.Append("M.Name = ");
				cmdText.Append(AddNameParameter(nameParams, seqBrwParam.MethodList[0]));
				for (i = 1; i < seqBrwParam.MethodList.Count; i++)
				{
					cmdText.Append(" OR M.Name = ");
					cmdText.Append(AddNameParameter(nameParams, seqBrwParam.MethodList[i]));
				}
				cmdText.Append(")");

			}


			#endregion  //End of setting up wher list

			// ORDER BY follows the optional method group, so it is appended last.
			cmdText.Append(" ORDER BY S.Id");

			SqlCommand command = new SqlCommand(cmdText.ToString(), this.Connection);
			command.Parameters.Add ("@StartDate", System.Data.SqlDbType.DateTime).Value = seqBrwParam.StartDate;
			command.Parameters.Add ("@EndDate", System.Data.SqlDbType.DateTime).Value = seqBrwParam.EndDate;
			// Adds the method-name parameters gathered above after the two date parameters.
			command.Parameters.AddRange(nameParams.ToArray());

			try
			{
				LoadDataSet(dataSet, command);
			}
			catch(Topos.TPDataTier.DataTierException e)
			{
                throw new Topos.TPDataTier.DataTierException("Failed Loading Sample Data", e);
			}		
		}

		public void GetSessionData(DataSet dataSet, Sherpa.BSTierInterface.ISetupParams brParam)
		{
			SequenceBrowserParam seqBrwParam = (SequenceBrowserParam)brParam;

			// The values in SampleIDs become sequence ids in the IN list; for example, ids 3 and 8
			// give "(3,8) ".
			if( seqBrwParam.SampleIDs.Count > 0 )
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("(");
				sb.Append(seqBrwParam.SampleIDs[0]);
				for (int i = 1; i < seqBrwParam.SampleIDs.Count; i++)
				{
					sb.Append(",");
					sb.Append(seqBrwParam.SampleIDs[i]);
				}
				sb.Append(") ");

				//Build manual where list
				seqBrwParam.ManualWhereList = sb.ToString();

				// Runs only after ManualWhereList is set, since the query text reads it.
				GetSessionDataManual(dataSet, seqBrwParam);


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
