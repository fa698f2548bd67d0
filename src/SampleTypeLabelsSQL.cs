/*
 * Reads the labels of sample types 4 and 5 and, when both rows come back, records in the
 * SampleBrowserParam which of the two Ids serves as StdCalibId and which as StdReslopeId.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Topos.TPDataTier;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;

namespace DraroRel.Data
{
	public class SampleTypeLabelsSQL : MSSQLServer, IGetData
	{
		public SampleTypeLabelsSQL (SqlConnection connection)
			: base (connection)
		{
			TableName = "_SampleTypes";
			PrimaryKey = "Id";
		}

		public void GetBrowserData (DataSet dataSet, ISetupParams setupParam)
		{
            // Build Query
            string sqlCommand = "SELECT Id, Label FROM _SampleTypes ST WHERE ST.Id IN ('4', '5') ORDER BY ST.Id";

			// Send Query
			SqlCommand sqlcmd = new SqlCommand (sqlCommand, Connection);
			try
			{
				int count = this.LoadDataSet (dataSet, sqlcmd);
				// Ids are assigned only when exactly two rows load; otherwise the param is left
				// untouched. ORDER BY ST.Id makes the first row Id 4, so if its label contains
				// "Calib" (case-sensitive) 4 becomes StdCalibId and 5 StdReslopeId, and in every
				// other case the roles swap; e.g. rows (4,'Calibration') and (5,'Other') give
				// StdCalibId 4, StdReslopeId 5.
				if (count == 2)
				{
					SampleBrowserParam par = (SampleBrowserParam)setupParam;
					DataTable dataTable = dataSet.Tables [0];
					DataRow dataRow = dataTable.Rows [0];
					if (((int)dataRow [0] == 4) && (((string)dataRow [1]).IndexOf ("Calib") != -1))
					{
						par.StdCalibId = 4;
						par.StdReslopeId = 5;
					}
					else
					{
						par.StdCalibId = 5;
						par.StdReslopeId = 4;
					}
				}
			}
			catch (DataTierException ex)
			{
				throw new DataTierException ("Failed Loading _SampleType Data", ex);
			}
		}

		public void GetSessionData (DataSet dataSet, ISetupParams brParam)
		{
		}
	}
}
