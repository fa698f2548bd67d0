/*
 * Contract for readers that poll a table incrementally: find the newest row id, count or load rows
 * in an id range, clear stored SQL statements, and switch whether connection error messages are
 * restricted.
 */
using System.Data;
using System.Data.SqlClient;

using Sherpa.BSTierInterface;

namespace DraroRel.Data
{
    public interface IGetDataMonitor
    {
        int GetLastRow(DataTable tbl, ISetupParams brParam);
        int GetRowCount(DataTable tbl, ISetupParams brParam, int fromID);
        int GetDataRowRange(DataTable tbl, ISetupParams brParam, int fromID, int toID);
        void ClearSQLStatments();
        bool RestrictConnectionErrorMsg
        {
            get;
            set;
        }
    }
}
