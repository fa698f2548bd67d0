// Stand-in for the host application's framework: the base of the data tiers that the host loads,
// with the host's session steps (connect, acquire, append, refresh, save the query).
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;
using Topos.DatabaseTypes;
using Topos.TPDataTier;
using Topos.TPDBConnection;

namespace Sherpa.SherpaBSTier
{
    public enum AcquisitionType
    {
        Normal,
        TemplateLog,
        ResultsData,
        RefreshGetData,
        AppendGetData
    }

    public abstract class BSTier
    {
        protected bool mDeleteEnabled;
        protected bool mRequeryEnable;
        protected bool mAppendEnable;
        protected bool mRefreshEnable;
        protected AcquisitionType mAcquisitionType = AcquisitionType.Normal;
        protected DataSet mDataSet;

        private ISetupParams mSetupParams;

        protected abstract Provider ProviderRef { get; }
        public abstract void EstablishProvider(DBConnection dbCon);
        protected abstract void EstablishDataTiers();
        protected abstract ISetupParams EstablishSetupParams();
        protected abstract ISetupParams EstablishSetupParams(Stream stream);
        protected abstract void EstablishDepSessionObjects();
        protected abstract IBSTierSetup InvokeBSTierSetup();
        protected abstract DataSet GetData();
        public abstract DataSet GetBrowserData();
        public abstract ProviderType[] GetProviderList();
        public abstract void TestConnection();

        protected virtual DataSet GetRefreshData()
        {
            return null;
        }

        #region Host session steps

        public void Connect(DBConnection dbCon)
        {
            EstablishProvider(dbCon);
            ProviderRef.Connection = new SqlConnection(dbCon.ConnectionString);
            EstablishDataTiers();
            mSetupParams = EstablishSetupParams();
            EstablishDepSessionObjects();
        }

        public DialogResult AcquireSession()
        {
            DialogResult result = InvokeBSTierSetup().ShowDialog();
            if (result == DialogResult.OK)
            {
                mAcquisitionType = AcquisitionType.Normal;
                mDataSet = GetData();
            }
            return result;
        }

        public DataSet AcquireSession(Stream stream)
        {
            mSetupParams = EstablishSetupParams(stream);
            mAcquisitionType = AcquisitionType.TemplateLog;
            mDataSet = GetData();
            return mDataSet;
        }

        public DialogResult Append()
        {
            if (!mAppendEnable)
                return DialogResult.None;
            DialogResult result = InvokeBSTierSetup().ShowDialog();
            if (result == DialogResult.OK)
            {
                mAcquisitionType = AcquisitionType.AppendGetData;
                mDataSet = GetData();
            }
            return result;
        }

        public DataSet Refresh()
        {
            if (!mRefreshEnable)
                return null;
            BrowserParam browserParam = mSetupParams as BrowserParam;
            mAcquisitionType = mAppendEnable && browserParam != null && browserParam.IsRefreshNewSamplesState
                ? AcquisitionType.RefreshGetData : AcquisitionType.Normal;
            DataSet refreshed = GetRefreshData();
            if (refreshed != null)
                mDataSet = refreshed;
            return refreshed;
        }

        public void SaveSetupParams(Stream stream)
        {
            mSetupParams.Save(stream);
        }

        public ISetupParams SetupParams
        {
            get { return mSetupParams; }
        }

        public DataSet SessionData
        {
            get { return mDataSet; }
        }

        #endregion

        protected void AddRelation(DataSet dataSet, string parentTable, string parentColumn, string childTable, string childColumn, string relationName, bool createConstraints)
        {
            AddRelation(dataSet, parentTable, new string[] { parentColumn }, childTable, new string[] { childColumn }, relationName, createConstraints);
        }

        protected void AddRelation(DataSet dataSet, string parentTable, string[] parentColumns, string childTable, string[] childColumns, string relationName)
        {
            AddRelation(dataSet, parentTable, parentColumns, childTable, childColumns, relationName, false);
        }

        private void AddRelation(DataSet dataSet, string parentTable, string[] parentColumns, string childTable, string[] childColumns, string relationName, bool createConstraints)
        {
            // an append calls this again: the relation made the first time stands
            if (dataSet.Relations.Contains(relationName))
                return;
            DataTable parent = dataSet.Tables[parentTable];
            DataTable child = dataSet.Tables[childTable];
            DataColumn[] parentCols = new DataColumn[parentColumns.Length];
            DataColumn[] childCols = new DataColumn[childColumns.Length];
            for (int i = 0; i < parentColumns.Length; i++)
            {
                parentCols[i] = parent.Columns[parentColumns[i]];
                childCols[i] = child.Columns[childColumns[i]];
            }
            dataSet.Relations.Add(new DataRelation(relationName, parentCols, childCols, createConstraints));
        }
    }
}
