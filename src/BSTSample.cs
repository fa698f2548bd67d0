/*
 * Loads samples for a browser session, optionally with their element lines, per-repeat results and
 * method data, linked by DataSet relations rather than flattened. For refresh and append requests,
 * GetData adds to the session's existing mDataSet and remembers where Samples and ElementLines
 * ended, so averaging and filtering touch only new rows. Otherwise it starts a new DataSet.
 * Element lines listed for removal go together with their repeats, and a sample whose lines all go
 * is removed as well. GetRefreshData finds new sample IDs through the monitor interface, writes
 * them into the shared parameters and calls GetData.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;

using Topos.ToposExceptions;

using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Sherpa.DataTierInterface;
using Topos.TPDataTier;

using Topos.DatabaseTypes;
using Topos.TPDBConnection;

namespace DraroRel.Data
{
    public class BSTSample : BSTier
    {
        #region Declarations

        // Data Provider
        private ProviderCydetia mProviderCydetia;

        // Get Data interfaces
        private IGetData mIGetDataSample = null;
        /// <summary>
        /// As with mIGetDataSample, each interface stays null until EstablishDataTiers fills it
        /// from the provider.
        /// </summary>
        private IGetData mIGetDataElements = null;
        private IGetData mIGetDataRepeats = null;
        private IGetData mIGetDataMethod = null;
        private IGetData mIGetDataLibrary = null;
        private IGetData mIGetDataUser = null;
        private IGetData mIGetDataInstrument = null;
        private IGetData mIGetDataSequenceData = null;
        private IGetData mIGetDataSampleTypeLabels = null;

        // Setup interfaces
        protected ISetupParams mISetupParams = null;

        protected string mIdColName = "Id";
        /// <summary>
        /// Highest monitor row ID recorded; -1 means the next new-samples refresh only records a
        /// baseline.
        /// </summary>
        protected int mRefreshLastID = -1;
        #endregion

        /// <summary>
        /// Append is enabled here, matching the AppendGetData path in GetData.
        /// </summary>
        public BSTSample()
        {
            mDeleteEnabled = false;
            mRequeryEnable = true;
            mAppendEnable = true;
            mRefreshEnable = true;
        }

        #region Register Overides
        protected override Provider ProviderRef
        {
            // Gives the base class the provider from EstablishProvider; it is null before that
            // call.
            get { return mProviderCydetia; }
        }
        #endregion

        #region Utility Routines
        /// <summary>
        /// Starts at startingSamplesRow, so samples already in an appended DataSet are not checked
        /// again. Each sample's ElementLines children whose column 0 value is in DelElementList are
        /// deleted, and so are their ResultRepeats children when repeats were loaded. Example: with
        /// lines for Cu and Fe and only Cu listed, the Fe line and the sample stay; with both
        /// listed, the sample is deleted too.
        /// </summary>
        private void FilterElements(DataSet ds, SampleBrowserParam smplBrwParam, int startingSamplesRow)
        {
            ArrayList delElementList = smplBrwParam.DelElementList;
            if (delElementList.Count == 0)
                return;

            bool toDeleteParent;
            int eleNameCol = 0;
            DataRelation rel = ds.Relations["SamplesElementLines"];
            DataRelation rel2 = null;
            if (smplBrwParam.GetRepeats)
            {
                rel2 = ds.Relations["ElementLinesResultRepeats"];
            }
            DataRow drParent;
            DataTable samplesTable = ds.Tables["Samples"];
            for (int i = startingSamplesRow; i < samplesTable.Rows.Count; i++)
            {
                drParent = samplesTable.Rows[i];
                DataRow[] childRows = drParent.GetChildRows(rel);
                // A sample with no lines starts at false and is kept; any line that survives also
                // clears the flag.
                toDeleteParent = childRows.Length > 0;
                foreach (DataRow dr in childRows)
                {
                    if (delElementList.Contains(dr.ItemArray.GetValue(eleNameCol)))
                    {
                        // delete related ResultRepeats rows
                        if (rel2 != null)
                        {
                            DataRow[] childRows2 = dr.GetChildRows(rel2);
                            foreach (DataRow dr2 in childRows2)
                            {
                                dr2.Delete();
                            }
                        }
                        dr.Delete();
                    }
                    else
                    {
                        toDeleteParent = false;
                    }
                }
                if (toDeleteParent)
                {
                    drParent.Delete();
                }
            }
            // AcceptChanges commits the deletions; ResultRepeats exists only when repeats were
            // loaded, hence the GetRepeats check.
            ds.Tables["Samples"].AcceptChanges();
            // delete related ResultRepeats rows and ElementLines rows
            ds.Tables["ElementLines"].AcceptChanges();
            if (smplBrwParam.GetRepeats)
            {
                ds.Tables["ResultRepeats"].AcceptChanges();
            }
        }

        /// <summary>
        /// Sets AvgIntensity on each ElementLines row from startingElementRow on, using the mean of
        /// RawAvgCenter minus RawAvgBKG over the row's ResultRepeats rows. Example: repeats (1500,
        /// 200) and (1700, 300) give (1300 + 1400) / 2 = 1350. The method requires the
        /// ElementLinesResultRepeats relation.
        /// </summary>
        private void CalculateAverageIntensities(DataSet dataSet, int startingElementRow)
        {
            DataColumn newCol;
            DataTable tblLines = dataSet.Tables["ElementLines"];
            DataTable tblReps = dataSet.Tables["ResultRepeats"];

            newCol = tblLines.Columns["AvgIntensity"];
            // The column is added only once, so an append reuses it and keeps the values computed
            // earlier.
            if (newCol == null)
            {
                newCol = new DataColumn();
                newCol.DataType = System.Type.GetType("System.Double");
                newCol.AllowDBNull = true;
                newCol.ColumnName = "AvgIntensity";
                newCol.DefaultValue = 0.0;
                tblLines.Columns.Add(newCol);
            }

            int intNewCol = tblLines.Columns.IndexOf("AvgIntensity");
            int intRawAvgCenter = tblReps.Columns.IndexOf("RawAvgCenter");
            int intRawAvgBKG = tblReps.Columns.IndexOf("RawAvgBKG");

            for (int i = startingElementRow; i < tblLines.Rows.Count; i++)
            {
                DataRow lineRow = tblLines.Rows[i];
                DataRow[] rows;
                try
                {
                    rows = lineRow.GetChildRows("ElementLinesResultRepeats");
                    int count = rows.Length;
                    // must check to see if there are repeats
                    if (count == 0)
                    {
                        // With no repeats there is no average, so 0 is stored instead of dividing
                        // by zero.
                        lineRow[intNewCol] = 0.000;
                    }
                    else
                    {
                        double sum = 0.0;
                        for (int j = 0; j < count; j++)
                        {
                            double center = Convert.ToDouble(rows[j][intRawAvgCenter]);
                            double bkg = Convert.ToDouble(rows[j][intRawAvgBKG]);
                            sum += center - bkg;
                        }
                        lineRow[intNewCol] = sum / count;
                    }
                }
                catch
                {
                    lineRow[intNewCol] = 0.000;
                }
            }
        }

        #endregion

        //*******************************************************************
        protected override void EstablishDataTiers()
        {
            // Needs the provider from EstablishProvider; this class uses the general GetSample and
            // GetElements interfaces, where BSTElement uses element-specific ones.
            if (mProviderCydetia != null)
            {
                mIGetDataSample = mProviderCydetia.GetSample();
                mIGetDataElements = mProviderCydetia.GetElements();
                mIGetDataRepeats = mProviderCydetia.GetRepeats();
                mIGetDataMethod = mProviderCydetia.GetMethodData();
                mIGetDataLibrary = mProviderCydetia.GetLibrary();
                mIGetDataUser = mProviderCydetia.GetDataUser();
                mIGetDataInstrument = mProviderCydetia.GetInstrument();
                mIGetDataSequenceData = mProviderCydetia.GetSequenceData();
                mIGetDataSampleTypeLabels = mProviderCydetia.GetDataSampleTypeLabels();
            }
        }

        //*******************************************************************
        protected override IBSTierSetup InvokeBSTierSetup()
        {
            // Loads sample type labels into a temporary DataSet that finally disposes; a
            // DataTierException stops the method before the dialog is created.
            DataSet labelDs = new DataSet();
            try
            {
                mIGetDataSampleTypeLabels.GetBrowserData(labelDs, mISetupParams);
            }
            catch (DataTierException ex)
            {
                throw new BSTierException("Failed getting Sample Types for Browser Data", ex);
            }
            finally
            {
                labelDs.Dispose();
                labelDs = null;
            }

            // The dialog shares mISetupParams, and unlike in BSTElement, its Options tab is left
            // enabled.
            return new SampleBrowserDlg(this, mISetupParams);
        }
        //*******************************************************************
        protected override ISetupParams EstablishSetupParams()
        {
            // Starts a default parameter set and stores it as the shared instance.
            mISetupParams = new SampleBrowserParam();
            return mISetupParams;
        }

        //*******************************************************************
        protected override ISetupParams EstablishSetupParams(Stream stream)
        {
            // Reads saved parameters with BinaryFormatter and SetupParamsBinder; any failure is
            // rethrown as BSTierException, and mISetupParams changes only on success.
            SampleBrowserParam sampleBrwParam = null;
            try
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                bFormatter.Binder = new SetupParamsBinder();
                sampleBrwParam = (SampleBrowserParam)bFormatter.Deserialize(stream);
                if (sampleBrwParam == null)
                    throw new BSTierException("Failed reading Query Parameters");
            }
            catch (SerializationException ex)
            {
                throw new BSTierException("Failed reading Query Parameters", ex);
            }
            catch (TargetInvocationException ex)
            {
                throw new BSTierException("Failed reading Query Parameters", ex);
            }
            catch (SystemException ex)
            {
                throw new BSTierException("Failed reading Query Parameters", ex);
            }

            if (sampleBrwParam != null)
                mISetupParams = sampleBrwParam;
            return mISetupParams;
        }

        //*******************************************************************
        protected override void EstablishDepSessionObjects()
        {

        }

        //*******************************************************************
        protected override DataSet GetData()
        {
            DataSet dSet;
            // Row counts at entry. They stay 0 for a new DataSet, so averaging and filtering then
            // cover every row.
            int startCntSamples = 0;
            int startCntElements = 0;
            if (mAcquisitionType == AcquisitionType.Normal ||
                mAcquisitionType == AcquisitionType.TemplateLog ||
                mAcquisitionType == AcquisitionType.ResultsData)
            {
                dSet = new DataSet();
            }
            else if (mAcquisitionType == AcquisitionType.RefreshGetData || 
                mAcquisitionType == AcquisitionType.AppendGetData)
            {
                // Refresh and append requests add to the session's mDataSet, and without one they
                // are rejected. Example: if Samples holds 40 rows and ElementLines 300, only rows
                // from index 40 and 300 on are processed.
                if (mDataSet != null)
                {
                    dSet = mDataSet;
                    if (dSet.Tables.Contains("Samples"))
                        startCntSamples = dSet.Tables["Samples"].Rows.Count;
                    if (dSet.Tables.Contains("ElementLines"))
                        startCntElements = dSet.Tables["ElementLines"].Rows.Count;
                }
                else
                    throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
            }
            else
            {
                throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
            }


            try
            {

                // Sample rows are loaded first because the element and method relations below both
                // refer to Samples.
                mIGetDataSample.GetSessionData(dSet, mISetupParams);
                SampleBrowserParam sampleBrwParam = (SampleBrowserParam)mISetupParams;

                if (sampleBrwParam.GetElements)
                {
                    mIGetDataElements.GetSessionData(dSet, mISetupParams);
                    // Lines link to samples by SampleId; FilterElements looks this relation up by
                    // its name.
                    AddRelation(dSet, "Samples", "Id", "ElementLines", "SampleId", "SamplesElementLines", false);

                    if (sampleBrwParam.GetRepeats)
                    {
                        mIGetDataRepeats.GetSessionData(dSet, mISetupParams);
                        // Repeats match lines on the pair SampleId and LineIndex, which serve as
                        // both the parent and the child columns.
                        string[] childCols = { "SampleId", "LineIndex" };
                        AddRelation(dSet, "ElementLines", childCols, "ResultRepeats", childCols, "ElementLinesResultRepeats");

                        if (sampleBrwParam.GetAllSampleInfo)
                        {
                            // Averages are computed only with GetAllSampleInfo set, and only after
                            // the repeats relation exists.
                            CalculateAverageIntensities(dSet, startCntElements);
                        }
                    }
                }

                if (sampleBrwParam.GetElements)
                {
                    // Filtering needs the SamplesElementLines relation, so it runs only when
                    // elements were loaded, and after averaging.
                    FilterElements(dSet, sampleBrwParam, startCntSamples);
                }

                if (sampleBrwParam.GetMethodData)
                {
                    mIGetDataMethod.GetSessionData(dSet, mISetupParams);
                    // Method rows link to samples through Samples.MethodId.
                    AddRelation(dSet, "Samples", "MethodId", "Method", "Id", "MethodData", false);
                }

                // In new-samples refresh mode, the last monitor row becomes the refresh baseline;
                // ResultsData requests leave it unchanged.
                if (sampleBrwParam.IsRefreshNewSamplesState && mAcquisitionType != AcquisitionType.ResultsData)
                {
                    DataTable dataTable = new DataTable();
                    IGetDataMonitor monitor = mProviderCydetia.GetMonitorSample();
                    mRefreshLastID = monitor.GetLastRow(dataTable, mISetupParams);
                }
            }
            catch (DataTierException de)
            {
                throw new BSTierException("Failed getting Session Data", de);
            }

            return dSet;
        }


        //*******************************************************************
        protected override DataSet GetRefreshData()
        {
            DataTable dt = null;
            // Returns null when no params exist, when the first new-samples call only records a
            // baseline, or when no new sample rows are found; otherwise it reruns GetData.
            IGetDataMonitor monitor = mProviderCydetia.GetMonitorSample();

            if (mISetupParams != null)
            {
                SampleBrowserParam sampleBrwParam = (SampleBrowserParam)mISetupParams;

                if (!sampleBrwParam.IsRefreshNewSamplesState)
                {
                    // In date-based mode, the params get refresh start and end dates before the
                    // browser query supplies Samples rows.
                    sampleBrwParam.InitRefreshStartEndDates();
                    DataSet ds = GetBrowserData();
                    dt = ds.Tables["Samples"];
                }
                else
                {
                    if (mRefreshLastID == -1)
                    {
                        DataTable dataTable = new DataTable();
                        mRefreshLastID = monitor.GetLastRow(dataTable, mISetupParams);
                        // not data to refresh with, just set Id as last known data base row
                        return null;
                    }
                    else
                    {
                        dt = new DataTable();
                        DataTable dataTable = new DataTable();
                        int lastID = monitor.GetLastRow(dataTable, mISetupParams);
                        // The baseline advances only when the range query returned rows, so an
                        // empty fetch is retried from the same ID.
                        if (lastID > mRefreshLastID)
                        {
                            int rows = monitor.GetDataRowRange(dt, mISetupParams, mRefreshLastID, lastID);
                            if (rows > 0)
                            {
                                mRefreshLastID = lastID;
                            }
                        }
                    }
                }

                if (dt != null && dt.Rows.Count > 0)
                {
                    // The IDs stay on the shared params object after GetData has used them.
                    sampleBrwParam.SampleIDs = AddInUtils.BuildSampleIDList(dt, mIdColName);
                    if (sampleBrwParam.SampleIDs != null && sampleBrwParam.SampleIDs.Count > 0)
                    {
                        // GetData runs with the current acquisition type; refresh and append types
                        // add the rows to mDataSet.
                        return GetData();
                    }
                }
            }

            return null;
        }

        //*******************************************************************
        public override void EstablishProvider(DBConnection dbCon)
        {
            // Creates the provider without using dbCon; EstablishDataTiers must follow to obtain
            // the interfaces.
            mProviderCydetia = new ProviderCydetia();
            if (mProviderCydetia == null)
            {
                throw new BSTierException("Failed to get a valid database provider");
            }
        }

        //*******************************************************************
        public override DataSet GetBrowserData()
        {
            // Fills one DataSet from seven interfaces in a fixed order; any DataTierException
            // drops the partial set and is rethrown wrapped.
            DataSet dSet = new DataSet();

            try
            {
                mIGetDataSample.GetBrowserData(dSet, mISetupParams);
                mIGetDataLibrary.GetBrowserData(dSet, mISetupParams);
                mIGetDataUser.GetBrowserData(dSet, mISetupParams);
                mIGetDataInstrument.GetBrowserData(dSet, mISetupParams);
                mIGetDataMethod.GetBrowserData(dSet, mISetupParams);
                mIGetDataSequenceData.GetBrowserData(dSet, mISetupParams);
                // must be the last table since large amount of data and parameters applied in order
                mIGetDataElements.GetBrowserData(dSet, mISetupParams);
            }
            catch (DataTierException ex)
            {
                throw new BSTierException("Failed getting Browser Data", ex);
            }

            return dSet;
        }

        //*******************************************************************
        public override ProviderType[] GetProviderList()
        {
            // Oracle is the only provider type offered.
            ProviderType[] providerTypes = new ProviderType[1];
            providerTypes[0] = ProviderType.tpORACLE;
            return providerTypes;
        }

        //*******************************************************************
        public override void TestConnection()
        {
            IGenPurpose genPurpose = mProviderCydetia.GetGenPurpose();
            try
            {
                genPurpose.TestConnection();
            }
            catch (DataTierException e)
            {
                // Only the data tier's message carries over into the BSTierException.
                throw new BSTierException(e.Message);
            }
        }

    }
}
