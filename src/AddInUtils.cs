using System;
using System.Collections;
using System.Data;
using System.Text;

namespace DraroRel.Data
{
	/// <summary>
	/// Id lists and method entries shared by the data tiers and the sample browser.
	/// </summary>
	public class AddInUtils
	{
		/// <summary>
		/// The ids of a column, one per row.
		/// </summary>
		public static ArrayList BuildSampleIDList(DataTable table, string column)
		{
			ArrayList ids = new ArrayList();
			foreach (DataRow row in table.Rows)
			{
				ids.Add(row[column]);
			}
			return ids;
		}

		/// <summary>
		/// The ids as an IN list, for example "(3,5,8) "; null when there are none.
		/// </summary>
		public static string BuildManualWhereList(ArrayList ids)
		{
			if (ids == null || ids.Count == 0)
				return null;

			StringBuilder sb = new StringBuilder();
			sb.Append("(");
			sb.Append(ids[0]);
			for (int i = 1; i < ids.Count; i++)
			{
				sb.Append(",");
				sb.Append(ids[i]);
			}
			sb.Append(") ");
			return sb.ToString();
		}

		/// <summary>
		/// The ids of a column from a first row on, as an IN list; null when there are none.
		/// </summary>
		public static string BuildManualWhereList(DataTable table, string column, int firstRow)
		{
			ArrayList ids = new ArrayList();
			for (int i = firstRow; i < table.Rows.Count; i++)
			{
				ids.Add(table.Rows[i][column]);
			}
			return BuildManualWhereList(ids);
		}

		/// <summary>
		/// A method entry as the sample browser lists it: the name, then the revision in
		/// parentheses.
		/// </summary>
		public static string MethodEntry(string name, object revision)
		{
			return name + " (" + revision + ")";
		}

		/// <summary>
		/// Splits a method entry into its name and revision; an entry with no revision is all
		/// name, with revision 0.
		/// </summary>
		public static void GetMethodAndRevision(string entry, out string name, out int revision)
		{
			name = entry;
			revision = 0;
			int open = entry.LastIndexOf(" (");
			if (open > 0 && entry.EndsWith(")") &&
				Int32.TryParse(entry.Substring(open + 2, entry.Length - open - 3), out revision))
			{
				name = entry.Substring(0, open);
			}
		}
	}
}
