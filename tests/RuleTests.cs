/*
 * Checks the tiers' data rules directly against the shared example database, mostly without
 * dialogs. SampleTier and ElementTier subclass the tiers only to set the inherited query
 * parameters and acquisition type and then call GetData. Other tests build parameter objects,
 * serialize an older layout of them with BinaryFormatter, call the browser queries or use the
 * provider's row-range calls. Expected names and counts come from the example data that
 * LabDatabase loads, and the last test follows the exception chain of a failing query.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Sherpa.DataTierInterface;
using Sherpa.SherpaBSTier;
using Topos.ToposExceptions;
using Xunit;
using static DraroRel.Data.Tests.Lab;

namespace DraroRel.Data.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    [Collection("Lab")]
    public class RuleTests
    {
        private readonly LabDatabase mLab;

        public RuleTests(LabDatabase lab)
        {
            mLab = lab;
        }

        private class SampleTier : BSTSample
        {
            /// <summary>
            /// Sets the inherited parameters and the acquisition type before GetData, so the query
            /// runs with the given parameters and no dialog.
            /// </summary>
            public DataSet Load(SampleBrowserParam setupParams)
            {
                mISetupParams = setupParams;
                mAcquisitionType = AcquisitionType.Normal;
                return GetData();
            }
        }

        private class ElementTier : BSTElement
        {
            /// <summary>
            /// Unlike SampleTier, this keeps the tier's own SetupParams, which the test edits
            /// before calling Load.
            /// </summary>
            public DataSet Load()
            {
                mAcquisitionType = AcquisitionType.Normal;
                return GetData();
            }
        }

        /// <summary>
        /// Builds parameters that choose samples by id only, leaving every other field at its
        /// default.
        /// </summary>
        private static SampleBrowserParam Samples(params int[] ids)
        {
            SampleBrowserParam setupParams = new SampleBrowserParam();
            setupParams.SampleIDs = new ArrayList(ids);
            return setupParams;
        }

        [Fact]
        public void ExcludedElementsTakeTheirRepeatsAndEmptySamples()
        {
            // Samples 1 and 12 are loaded with Manganese and Nickel dropped. Sample 12 is expected
            // to disappear from Samples as well, and only the repeats of line indexes 0, 1 and 4
            // should remain.
            SampleBrowserParam setupParams = Samples(1, 12);
            setupParams.DelElementList.AddRange(new[] { "Manganese", "Nickel" });
            DataSet ds = mLab.Connect<SampleTier>().Load(setupParams);

            Assert.Equal(new[] { "Steel A-01" }, Column(ds, "Samples", "SampleName"));
            Assert.Equal(new[] { "Iron", "Chromium", "Iron" }, Column(ds, "ElementLines", "ElemName"));
            Assert.Equal(new[] { "0", "1", "4" }, Column(ds, "ResultRepeats", "LineIndex").Distinct());
        }

        [Fact]
        public void AverageIntensityIsTheMeanNetOfTheRepeats()
        {
            SampleBrowserParam setupParams = Samples(1);
            setupParams.GetAllSampleInfo = true;
            DataSet ds = mLab.Connect<SampleTier>().Load(setupParams);

            // center - background of repeat n is 950 + 10 * sample + 100 * line + n
            Assert.Equal(new[] { 962.0, 1062.0, 1162.0, 1262.0, 1362.0 }, ds.Tables["ElementLines"].Rows.Cast<DataRow>().Select(r => (double)r["AvgIntensity"]));

            // With repeats off there is nothing to average, so the column is expected to be absent
            // rather than zero.
            setupParams.GetRepeats = false;
            Assert.False(mLab.Connect<SampleTier>().Load(setupParams).Tables["ElementLines"].Columns.Contains("AvgIntensity"));
        }

        [Fact]
        public void ElementsUniqueKeysAndNumbers()
        {
            ElementTier tier = mLab.Connect<ElementTier>();
            // The tier's own parameters are a SampleBrowserParam and are changed in place, so Load
            // sees samples 1 to 3 without Chromium.
            SampleBrowserParam setupParams = (SampleBrowserParam)tier.SetupParams;
            setupParams.SampleIDs = new ArrayList(new[] { 1, 2, 3 });
            setupParams.DelElementList.Add("Chromium");
            DataSet ds = tier.Load();

            DataTable unique = ds.Tables["ElementsUnique"];
            // Unique rows are keyed by symbol and DuplicateNum, so iron appears twice, as Fe-1 and
            // Fe-2, and each of the four rows has its own LineKey.
            Assert.Equal(new[] { "Fe-1", "Ni-1", "Mn-1", "Fe-2" }, unique.Rows.Cast<DataRow>().Select(r => r["ElemSymbol"] + "-" + r["DuplicateNum"]));
            Assert.Equal(4, unique.Rows.Cast<DataRow>().Select(r => r["LineKey"]).Distinct().Count());
            // The ElementUniqueLines relation links Fe-1 to its line in each of samples 1, 2 and
            // 3, numbered 1 to 3 in that order.
            DataRow[] iron = unique.Rows[0].GetChildRows("ElementUniqueLines");
            Assert.Equal(new[] { "Steel A-01", "Steel A-02", "Cal Std 1" }, iron.Select(r => (string)r["SampleName"]));
            Assert.Equal(new[] { 1, 2, 3 }, iron.Select(r => (int)r["Num"]));
            // Excluded Chromium lines stay in ElementLines but get no Num.
            Assert.True(ds.Tables["ElementLines"].Select("ElemName = 'Chromium'").All(r => r.IsNull("Num")));
        }

        /// <summary>A sample query as version 1 wrote it: the date choice beside the other fields.</summary>
        [Serializable]
        private class Version1Params : ISerializable
        {
            /// <summary>
            /// SetType makes BinaryFormatter record SampleBrowserParam as the type, so
            /// deserializing builds a SampleBrowserParam from these entries, with the dates at the
            /// top level.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.SetType(typeof(SampleBrowserParam));
                // The dates run from the start of yesterday to one second before tomorrow begins,
                // which is today at 23:59:59.
                info.AddValue("StartDate", DateTime.Today.AddDays(-1));
                info.AddValue("EndDate", DateTime.Today.AddDays(1).AddSeconds(-1));
                info.AddValue("SampleIDs", new ArrayList());
                info.AddValue("IsRefreshNewSamplesState", false);
                info.AddValue("SampleBrowserVersion", 1);
                foreach (string flag in new[] { "GetElements", "GetRepeats", "GetMethodData", "GetAllSampleInfo", "Unk", "CalStd", "Std", "QC", "Blank", "Rcvry", "Spike", "Dup", "Rinse" })
                    info.AddValue(flag, flag != "GetMethodData");
                foreach (string list in new[] { "UserNames", "FolderNames", "InstNames", "MethodNames", "SequenceNames" })
                    info.AddValue(list, new ArrayList());
                info.AddValue("ModeId", -1);
                info.AddValue("ActiveState", 0);
                info.AddValue("DateSelectType", DateTimeParams.DaysSelect);
                info.AddValue("DaysSelected", 1);
                info.AddValue("WeeksSelected", 2);
            }
        }

        [Fact]
        public void Version1SampleQueriesAreStillRead()
        {
            MemoryStream stream = new MemoryStream();
            // The stream carries the SampleBrowserParam type with the version 1 entries, so
            // AcquireSession reads it as a saved query.
            new BinaryFormatter().Serialize(stream, new Version1Params());
            stream.Position = 0;
            BSTSample tier = mLab.Connect<BSTSample>();
            DataSet ds = tier.AcquireSession(stream);

            // The old top-level date fields are expected to end up in RefDateTimeParams.
            DateTimeParams dates = ((SampleBrowserParam)tier.SetupParams).RefDateTimeParams;
            Assert.Equal(DateTimeParams.DaysSelect, dates.DateSelectType);
            Assert.Equal(DateTime.Today.AddDays(-1), dates.StartDate);
            Assert.Equal(10, ds.Tables["Samples"].Rows.Count);
        }

        [Fact]
        public void BrowserFiltersNarrowTheSamples()
        {
            BSTSample tier = mLab.Connect<BSTSample>();
            SampleBrowserParam setupParams = (SampleBrowserParam)tier.SetupParams;
            Func<string[]> browse = () => Column(tier.GetBrowserData(), "Samples", "SampleName");
            // With default parameters the browser lists 7 samples, and the library list includes
            // Steel.
            Assert.Equal(7, browse().Length);
            Assert.Contains("Steel", Column(tier.GetBrowserData(), "Library", "Name"));

            // Mode 0 narrows the list to two samples, and -1 is restored so that the mode does not
            // narrow the later steps.
            setupParams.ModeId = 0;
            Assert.Equal(new[] { "Cal Std 1", "Rinse 1" }, browse());
            setupParams.ModeId = -1;

            setupParams.RefDateTimeParams.DateSelectType = DateTimeParams.WeeksSelect;
            setupParams.RefDateTimeParams.WeeksSelected = 4;
            setupParams.InitStartEndDates();
            // With a four-week window, Deactive is expected to give the two inactive samples.
            setupParams.ActiveStateRef = SampleBrowserParam.ActiveState.Deactive;
            Assert.Equal(new[] { "Alloy B-01 Dup", "Old steel 7" }, browse());
            setupParams.ActiveStateRef = SampleBrowserParam.ActiveState.All;

            // Two method entries, each given by name and version, select six samples, which are
            // sorted first so that only the names are compared.
            setupParams.MethodList.Add(AddInUtils.MethodEntry("AlloyMajor", 2));
            setupParams.MethodList.Add(AddInUtils.MethodEntry("SteelTrace", 1));
            Assert.Equal(new[] { "Alloy B-01", "Alloy B-01 Dup", "Alloy Spike", "Old steel 7", "River W-01", "River W-01 Recovery" }, browse().OrderBy(n => n));
            setupParams.MethodList.Clear();

            // no type chosen: the sample browser finds none, the element browser every type
            BSTElement elements = mLab.Connect<BSTElement>();
            // Reflection sets each of the nine sample-type flags to false on both parameter
            // objects, the sample browser's and the element browser's.
            foreach (SampleBrowserParam noTypes in new[] { setupParams, (SampleBrowserParam)elements.SetupParams })
                foreach (string flag in new[] { "Unknowns", "CalStandards", "ReslopeStandards", "QCs", "Blanks", "Recoveries", "Spikes", "Duplicates", "Rinse" })
                    typeof(SampleBrowserParam).GetProperty(flag).SetValue(noTypes, false);
            Assert.Empty(browse());
            Assert.Equal(7, elements.GetBrowserData().Tables["Samples"].Rows.Count);
        }

        [Fact]
        public void NewSampleRangeKeepsTheFilters()
        {
            ProviderCydetia provider = new ProviderCydetia();
            // The provider runs on a plain SqlConnection to the fixture, filtered by the Alloys
            // folder, active samples and AlloyMajor version 2.
            provider.Connection = new SqlConnection(mLab.ConnectionString);
            SampleBrowserParam setupParams = new SampleBrowserParam();
            setupParams.FolderList.Add("Alloys");
            setupParams.ActiveStateRef = SampleBrowserParam.ActiveState.Active;
            setupParams.MethodList.Add(AddInUtils.MethodEntry("AlloyMajor", 2));

            // The last row under these filters is expected to be 15, and only two rows between 6
            // and 15, samples 7 and 9, should pass them.
            Assert.Equal(15, provider.GetMonitorSample().GetLastRow(new DataTable(), setupParams));
            DataTable range = new DataTable();
            Assert.Equal(2, provider.GetMonitorSample().GetDataRowRange(range, setupParams, 6, 15));
            Assert.Equal(new[] { 7, 9 }, AddInUtils.BuildSampleIDList(range, "Id").Cast<int>());
        }

        [Fact]
        public void AFailingQueryIsReportedByTheTier()
        {
            // without chosen sequences the method query has no id list to read
            BSTSequence tier = mLab.Connect<BSTSequence>();
            // The failure arrives wrapped: the SqlException from the server sits three
            // InnerException steps below the BSTierException.
            BSTierException error = Assert.Throws<BSTierException>(() => tier.AcquireSession(Saved(new SequenceBrowserParam())));
            Assert.Equal("Failed getting Session Data", error.Message);
            Assert.IsType<SqlException>(error.InnerException.InnerException.InnerException);
        }
    }
}
