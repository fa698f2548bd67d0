/*
 * Reads the Samples table for a monitor that polls for new rows. GetLastRow finds the highest
 * sample id. GetDataRowRange loads the joined sample details for ids above one bound and up to
 * another, filtered by the sample-type, method, folder, user, instrument, sequence, mode and
 * active settings in a SampleBrowserParam. The filtered query is built once and cached in
 * mGetDataRowRangeQuery, so later calls reuse it with new range parameters. ClearSQLStatments must
 * be called after the filter settings change, or the old filter keeps applying.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using Topos.DatabaseTypes;
using Topos.TPDataTier;
using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;

namespace DraroRel.Data
{
    public class MonitorSampleSQL : MSSQLServer, IGetDataMonitor
    {
        /// <summary>
        /// Cached text of the range query; null means the next GetDataRowRange call rebuilds it
        /// from the current parameters.
        /// </summary>
        private string mGetDataRowRangeQuery;

        public MonitorSampleSQL(SqlConnection connection)
            : base(connection)
        {
            TableName = "Samples";
            PrimaryKey = "Id";
        }

        public void ClearSQLStatments()
        {
            mGetDataRowRangeQuery = null;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal; for example,
        /// a'b becomes a''b.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Returns the id of the newest sample by loading one row, ordered by Id descending, into
        /// tbl; the table name is set to Samples before loading.
        /// </summary>
        public int GetLastRow(DataTable tbl, ISetupParams brParam)
        {
            int result = -1;

            StringBuilder sb = new StringBuilder("SELECT TOP 1 S.Id ");
            sb.Append("FROM Samples S ORDER BY S.Id DESC");

            SqlCommand cmd = new SqlCommand(sb.ToString(), Connection);

            try
            {
                tbl.TableName = TableName;
                result = base.LoadDataTable(tbl, cmd);
            }
            catch (DataTierException dtEx)
            {
                throw new DataTierException("Failed Loading Sample Data", dtEx);
            }
            // Succeeds only when exactly one row with an Id column came back. Any other outcome,
            // such as no rows, ends in the exception below, which reports the count LoadDataTable
            // returned.
            if (result == 1 && tbl.Rows.Count == 1 && tbl.Columns.Contains("Id"))
            {
                // Reads the first column, which the query makes the Id.
                return ((int)tbl.Rows[0][0]);
            }

            throw new DataTierException("Get Last Sample Row resulted in counts read - " + result);
        }

        public int GetRowCount(DataTable tbl, ISetupParams brParam, int fromID)
        {
            return -1;

        }
        /// <summary>
        /// Loads samples with fromID &lt; Id &lt;= toID, so consecutive calls with the ranges
        /// (0,10] and then (10,20] neither skip nor repeat a row; returns the count from
        /// LoadDataTable.
        /// </summary>
        public int GetDataRowRange(DataTable tbl, ISetupParams brParam, int fromID, int toID)
        {
            int count = -1;
            StringBuilder sb;

            // Throws InvalidCastException if any other parameter type is passed.
            SampleBrowserParam bParam = (SampleBrowserParam)brParam;

            // The filter below is read from bParam only on this first build. Later calls ignore
            // bParam's filter fields until ClearSQLStatments resets the cache.
            if (mGetDataRowRangeQuery == null)
            {
                sb = new StringBuilder("SELECT ");

                sb.Append(" S.Name AS [SampleName], ");
                sb.Append(" S.AcquireDate AS [AcquireDate], _SampleTypes.Label AS [SampleType], ");
                sb.Append(" Methods.Name AS [Method], Users.Name AS [UserName], Instruments.Name AS [InstName], ");
                sb.Append(" Library.Name AS [LibName], Sequences.Name AS [SequenceName], _ModeTypes.Label AS [Mode], ");
                sb.Append(" S.Comment, S.Custom1, S.Custom2, S.Custom3, ");
                sb.Append(" S.CorrectionFactor, S.SampleWeight, S.NominalWeight, S.InitialVolume, ");
                sb.Append(" S.FinalVolume, S.AdjustmentFactor, S.Active, S.SemiQuant, S.Reprocessed, ");
                sb.Append(" S.StorageDate, S.CalculateByMSA, ");
                sb.Append(" S.Id, S.CheckTableNameId, S.LibraryId, S.MethodId, ");
                sb.Append(" S.UserId, S.InstrumentId, ");
                sb.Append(" S.SampleTypeId, S.ModeId, S.ReferenceSampleID ");

                sb.Append(" FROM Samples S");
                // Inner joins drop any sample whose type, mode, user, instrument, library, method
                // or sequence id has no matching row.
                sb.Append(" INNER JOIN _SampleTypes ON S.SampleTypeId = _SampleTypes.Id ");
                sb.Append(" INNER JOIN _ModeTypes ON S.ModeId = _ModeTypes.Id ");
                sb.Append(" INNER JOIN Users ON S.UserId = Users.Id ");
                sb.Append(" INNER JOIN Instruments ON S.InstrumentId = Instruments.Id ");
                sb.Append(" INNER JOIN Library ON S.LibraryId = Library.Id ");
                sb.Append(" INNER JOIN Methods ON S.MethodId = Methods.Id ");
                sb.Append(" INNER JOIN Sequences ON S.SequenceId = Sequences.Id ");

                // The bounds stay as SQL parameters so the cached text works for every range.
                // Samples labelled FullFrame or TimeScan are always excluded.
                sb.Append(" WHERE S.Id > @FromID AND S.Id <= @ToID  and _SampleTypes.Label<>'FullFrame' and _SampleTypes.Label<>'TimeScan'");

                // The nine flags below can fill at most nine of these twelve slots; index counts
                // the filled ones.
                string[] wherePieces = new string[12];

                int index = 0;

                if (bParam.Spikes)
                    wherePieces[index++] = " S.SampleTypeId = 0";

                if (bParam.Unknowns)
                    wherePieces[index++] = " S.SampleTypeId = 1";

                if (bParam.QCs)
                    wherePieces[index++] = " S.SampleTypeId = 2";

                if (bParam.Blanks)
                    wherePieces[index++] = " S.SampleTypeId = 3";

                if (bParam.CalStandards)
                    wherePieces[index++] = " S.SampleTypeId = 4";

                if (bParam.ReslopeStandards)
                    wherePieces[index++] = " S.SampleTypeId = 5";

                if (bParam.Recoveries)
                    wherePieces[index++] = " S.SampleTypeId = 6";

                if (bParam.Duplicates)
                    wherePieces[index++] = " S.SampleTypeId = 7";

                if (bParam.Rinse)
                    wherePieces[index++] = " S.SampleTypeId = 12";

                // Chosen types are ORed: Unknowns and Blanks give AND ( S.SampleTypeId = 1 OR
                // S.SampleTypeId = 3). With none chosen, the clause asks for type id -1 instead.
                if (index >= 1)
                {
                    sb.Append("AND (");
                    sb.Append(wherePieces[0]);
                    for (int i = 1; i < index; i++)
                    {
                        sb.Append(" OR");
                        sb.Append(wherePieces[i]);
                    }
                    sb.Append(")");
                }
                else
                    sb.Append(" AND (S.SampleTypeId = -1)");

                // Each list adds its own ANDed group of ORed name matches, so a sample must
                // satisfy every non-empty list. Method entries hold a name and a revision, but
                // only the name part returned by AddInUtils.GetMethodAndRevision is matched, so
                // every revision of a method qualifies.
                if (bParam.MethodList != null && bParam.MethodList.Count > 0)
                {
                    string methodName;
                    int revision;
                    sb.Append("AND (");
                    AddInUtils.GetMethodAndRevision(bParam.MethodList[0].ToString(), out methodName, out revision);
                    sb.AppendFormat("Methods.Name = '{0}'", EscapeSqlLiteral(methodName));

                    for (int i = 1; i < bParam.MethodList.Count; i++)
                    {
                        AddInUtils.GetMethodAndRevision(bParam.MethodList[i].ToString(), out methodName, out revision);
                        sb.AppendFormat("OR Methods.Name = '{0}'", EscapeSqlLiteral(methodName));
                    }
                    sb.Append(")");
                }
                if (bParam.FolderList != null && bParam.FolderList.Count > 0)
                {
                    sb.Append("AND (");
                    sb.AppendFormat("Library.Name = '{0}'", EscapeSqlLiteral(bParam.FolderList[0]));

                    for (int i = 1; i < bParam.FolderList.Count; i++)
                    {
                        sb.AppendFormat("OR Library.Name = '{0}'", EscapeSqlLiteral(bParam.FolderList[i]));
                    }
                    sb.Append(")");
                }
                if (bParam.UserList != null && bParam.UserList.Count > 0)
                {
                    sb.Append("AND (");
                    sb.AppendFormat("Users.Name = '{0}'", EscapeSqlLiteral(bParam.UserList[0]));

                    for (int i = 1; i < bParam.UserList.Count; i++)
                    {
                        sb.AppendFormat("OR Users.Name = '{0}'", EscapeSqlLiteral(bParam.UserList[i]));
                    }
                    sb.Append(")");
                }
                if (bParam.InstrumentList != null && bParam.InstrumentList.Count > 0)
                {
                    sb.Append("AND (");
                    sb.AppendFormat("Instruments.Name = '{0}'", EscapeSqlLiteral(bParam.InstrumentList[0]));

                    for (int i = 1; i < bParam.InstrumentList.Count; i++)
                    {
                        sb.AppendFormat("OR Instruments.Name = '{0}'", EscapeSqlLiteral(bParam.InstrumentList[i]));
                    }
                    sb.Append(")");
                }
                if (bParam.SequenceList != null && bParam.SequenceList.Count > 0)
                {
                    sb.Append("AND (");
                    sb.AppendFormat("Sequences.Name = '{0}'", EscapeSqlLiteral(bParam.SequenceList[0]));

                    for (int i = 1; i < bParam.SequenceList.Count; i++)
                    {
                        sb.AppendFormat("OR Sequences.Name = '{0}'", EscapeSqlLiteral(bParam.SequenceList[i]));
                    }
                    sb.Append(")");
                }

                // A ModeId of -1 means no mode filter.
                if (bParam.ModeId != -1)
                {
                    sb.Append("AND (");
                    sb.AppendFormat("S.ModeId = '{0}'", bParam.ModeId);
                    sb.Append(")");
                }

                // All skips the clause; Active matches S.Active 1, and any other state matches 0.
                if (bParam.ActiveStateRef != SampleBrowserParam.ActiveState.All)
                {
                    sb.Append("AND (");
                    sb.Append("S.Active = '");

                    if (bParam.ActiveStateRef == SampleBrowserParam.ActiveState.Active)
                        sb.Append("1");
                    else
                        sb.Append("0");

                    sb.Append("'");
                    sb.Append(")");
                }

                // Ordered by Id, so rows arrive in the same order in which the range bounds
                // advance.
                sb.Append(" ORDER BY S.Id");

                mGetDataRowRangeQuery = sb.ToString();
            }

            // The range bounds are bound fresh on every call, which is what lets the cached text
            // be reused.
            SqlCommand cmd = new SqlCommand(mGetDataRowRangeQuery, Connection);
            cmd.Parameters.Add("@FromID", SqlDbType.Int).Value = fromID;
            cmd.Parameters.Add("@ToID", SqlDbType.Int).Value = toID;

            try
            {
                tbl.TableName = TableName;
                count = base.LoadDataTable(tbl, cmd);
            }
            catch (DataTierException dtEx)
            {
                throw new DataTierException("Failed Loading Sample Data", dtEx);
            }
            return count;
        }
    }
}
