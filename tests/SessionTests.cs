/*
 * Runs the jobs end to end through BSTSample, BSTElement and BSTSequence on the shared example
 * database, as the host would. Dialog tests arm OnOpen with a driver that fills in and clicks
 * through a browser dialog, then pass the tier's AcquireSession, Append or ShowDialog to Dialog so
 * that the driver runs inside the modal loop. Other tests feed a saved query from Saved into
 * AcquireSession. Results are checked through the SessionData tables and relations, and tests that
 * change rows restore them in finally, because every test in the Lab collection sees the same
 * database.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;
using Topos.DatabaseTypes;
using Topos.ToposExceptions;
using Topos.TPDBConnection;
using Xunit;
using static DraroRel.Data.Tests.Lab;

namespace DraroRel.Data.Tests
{
    /// <summary>The jobs, each through a tier as the host runs it, on the example data.</summary>
    [Collection("Lab")]
    public class SessionTests
    {
        private readonly LabDatabase mLab;

        public SessionTests(LabDatabase lab)
        {
            mLab = lab;
        }

        [Fact]
        public void SampleSessionFromTheBrowser()
        {
            BSTSample tier = mLab.Connect<BSTSample>();
            // Screen one takes the last 3 days and drops Blanks, screen two picks the Steel folder
            // and clears Nickel and Manganese, and screen three selects two samples by name.
            OnOpen<SampleBrowserDlg>(dlg =>
            {
                Find<RadioButton>(dlg, "rbLastDays").Checked = true;
                Find<NumericUpDown>(dlg, "nudDays").Value = 3;
                Find<CheckBox>(dlg, "chkBlanks").Checked = false;
                Click(dlg, "btnNext");
                CheckItems(dlg, "clbFolders", true, "Steel");
                CheckItems(dlg, "clbElements", false, "Nickel", "Manganese");
                Click(dlg, "btnNext");
                SelectRows(dlg, "dgvSamples", "SampleName", "Steel A-01", "Steel A-02");
                Click(dlg, "btnOK");
            });

            Assert.Equal(DialogResult.OK, Dialog(tier.AcquireSession));
            DataSet ds = tier.SessionData;
            Assert.Equal(new[] { "Steel A-01", "Steel A-02" }, Column(ds, "Samples", "SampleName"));
            // Only Chromium and Iron lines remain, and 5 lines with three repeats each make the 15
            // repeat rows.
            Assert.Equal(new[] { "Chromium", "Iron" }, Column(ds, "ElementLines", "ElemName").Distinct().OrderBy(n => n));
            Assert.Equal(5, ds.Tables["ElementLines"].Rows.Count);
            Assert.Equal(15, ds.Tables["ResultRepeats"].Rows.Count);
            Assert.NotNull(ds.Relations["SamplesElementLines"]);
            Assert.NotNull(ds.Relations["ElementLinesResultRepeats"]);
        }

        [Fact]
        public void ElementSessionFromTheBrowser()
        {
            BSTElement tier = mLab.Connect<BSTElement>();
            OnOpen<SampleBrowserDlg>(dlg =>
            {
                // The options tab is expected to be disabled when the browser serves the element
                // tier.
                Assert.False(Find<Control>(dlg, "tabOptions").Enabled);
                Click(dlg, "btnNext");
                Click(dlg, "btnNext");
                SelectRows(dlg, "dgvSamples", "SampleName", "Steel A-01", "Steel A-02");
                Click(dlg, "btnOK");
            });

            Assert.Equal(DialogResult.OK, Dialog(tier.AcquireSession));
            DataSet ds = tier.SessionData;
            // An element session has no Samples table, and the two samples are expected to give 5
            // unique element rows.
            Assert.False(ds.Tables.Contains("Samples"));
            Assert.Equal(5, ds.Tables["ElementsUnique"].Rows.Count);
            // Single asserts that exactly one Fe line with DuplicateNum 1 belongs to Steel A-02;
            // that line carries its method, sequence and user by name.
            DataRow iron = ds.Tables["ElementLines"].Select("ElemSymbol = 'Fe' AND DuplicateNum = 1 AND SampleName = 'Steel A-02'").Single();
            Assert.Equal("SteelTrace", iron["Method"]);
            Assert.Equal("Morning steel run", iron["Sequence"]);
            Assert.Equal("Alice Moreau", iron["UserName"]);
        }

        [Fact]
        public void SequenceSessionFromTheBrowser()
        {
            BSTSequence tier = mLab.Connect<BSTSequence>();
            OnOpen<SequenceBrowserDlg>(dlg =>
            {
                // Sets a date range from five days ago to today, turns repeats on and narrows the
                // methods to SteelTrace, then selects two sequences.
                Find<DateTimePicker>(dlg, "dtpFrom").Value = DateTime.Today.AddDays(-5);
                Find<DateTimePicker>(dlg, "dtpTo").Value = DateTime.Today;
                Find<RadioButton>(dlg, "rbRange").Checked = true;
                Find<CheckBox>(dlg, "chkGetRepeats").Checked = true;
                CheckItems(dlg, "clbMethods", true, "SteelTrace");
                SelectRows(dlg, "dgvSequences", "SequenceName", "Morning steel run", "Water survey");
                Click(dlg, "btnOK");
            });

            Assert.Equal(DialogResult.OK, Dialog(tier.AcquireSession));
            DataSet ds = tier.SessionData;
            Assert.Equal(new[] { "Morning steel run", "Water survey" }, Column(ds, "Sequences", "SequenceName"));
            // Method data of versions 1 and 2 is expected, compared as text after sorting.
            Assert.Equal(new[] { "1", "2" }, Column(ds, "Method", "Version").OrderBy(v => v).ToArray());
            Assert.Equal(10, ds.Tables["Samples"].Rows.Count);
            // Each element line is expected to have three repeats.
            Assert.Equal(ds.Tables["ElementLines"].Rows.Count * 3, ds.Tables["ResultRepeats"].Rows.Count);
            foreach (string relation in new[] { "MethodData", "SequencesSamples", "SamplesElementLines", "ElementLinesResultRepeats" })
                Assert.NotNull(ds.Relations[relation]);

            // no sequence chosen: the lines and repeats of the sequences created in the date window
            SequenceBrowserParam today = new SequenceBrowserParam();
            // With method data off, repeats on and no SampleIDs, the default date window decides:
            // one sequence, 30 lines and 90 repeats, which is 30 times 3.
            today.GetMethodData = false;
            today.GetRepeats = true;
            ds = mLab.Connect<BSTSequence>().AcquireSession(Saved(today));
            Assert.Equal(new[] { "Morning steel run" }, Column(ds, "Sequences", "SequenceName"));
            Assert.Equal(30, ds.Tables["ElementLines"].Rows.Count);
            Assert.Equal(90, ds.Tables["ResultRepeats"].Rows.Count);
        }

        [Fact]
        public void AppendAddsToTheSession()
        {
            SampleBrowserParam sample = new SampleBrowserParam();
            // The session starts from a saved query for sample 7, and Append then adds Steel A-01
            // through the dialog; the lines of both samples, 10 in all, are expected in
            // SessionData.
            sample.SampleIDs.Add(7);
            BSTSample sampleTier = mLab.Connect<BSTSample>();
            sampleTier.AcquireSession(Saved(sample));
            OnOpen<SampleBrowserDlg>(dlg =>
            {
                Click(dlg, "btnNext");
                Click(dlg, "btnNext");
                SelectRows(dlg, "dgvSamples", "SampleName", "Steel A-01");
                Click(dlg, "btnOK");
            });
            Assert.Equal(DialogResult.OK, Dialog(sampleTier.Append));
            Assert.Equal(new[] { "Alloy B-01", "Steel A-01" }, Column(sampleTier.SessionData, "Samples", "SampleName"));
            Assert.Equal(10, sampleTier.SessionData.Tables["ElementLines"].Rows.Count);

            SequenceBrowserParam sequence = new SequenceBrowserParam();
            // Sequence 2 loads Alloy check, and Append then adds Morning steel run, so both
            // sequences end up in the session.
            sequence.SampleIDs.Add(2);
            BSTSequence sequenceTier = mLab.Connect<BSTSequence>();
            sequenceTier.AcquireSession(Saved(sequence));
            OnOpen<SequenceBrowserDlg>(dlg =>
            {
                SelectRows(dlg, "dgvSequences", "SequenceName", "Morning steel run");
                Click(dlg, "btnOK");
            });
            Assert.Equal(DialogResult.OK, Dialog(sequenceTier.Append));
            Assert.Equal(new[] { "Alloy check", "Morning steel run" }, Column(sequenceTier.SessionData, "Sequences", "SequenceName"));
        }

        [Fact]
        public void RefreshBringsNewSamplesOrTheDateWindow()
        {
            SampleBrowserParam steel = new SampleBrowserParam();
            steel.FolderList.Add("Steel");
            // With the refresh-new-samples state on, Refresh is expected to return null while no
            // new sample exists.
            steel.IsRefreshNewSamplesState = true;
            BSTSample tier = mLab.Connect<BSTSample>();
            tier.AcquireSession(Saved(steel));
            Assert.Equal(7, tier.SessionData.Tables["Samples"].Rows.Count);
            Assert.Null(tier.Refresh());
            try
            {
                // Copies samples 1, 7 and 13 with ids above 100 and " new" added to their names,
                // and gives copy 101 one iron line. Of the copies, only Steel A-01 new is expected
                // to join the Steel session, which takes it to 8 samples.
                mLab.Execute("INSERT INTO Samples (Id, Name, AcquireDate, SampleTypeId, ModeId, UserId, InstrumentId, LibraryId, MethodId, SequenceId, Active) " +
                    "SELECT Id + 100, Name || ' new', AcquireDate, SampleTypeId, ModeId, UserId, InstrumentId, LibraryId, MethodId, SequenceId, Active FROM Samples WHERE Id IN (1, 7, 13)");
                mLab.Execute("INSERT INTO ElementLines (SampleId, LineIndex, ElementName, ElementSymbol, Wavelength, iOrder, DuplicateNumber) VALUES (101, 0, 'Iron', 'Fe', 259.94, 1, 1)");

                Assert.NotNull(tier.Refresh());
                Assert.Equal("Steel A-01 new", Column(tier.SessionData, "Samples", "SampleName").Last());
                Assert.Equal(8, tier.SessionData.Tables["Samples"].Rows.Count);
                // A second Refresh right after the first is expected to bring nothing.
                Assert.Null(tier.Refresh());
            }
            finally
            {
                // Removes the copies' lines first and then the copies, so other tests find the
                // example data unchanged.
                mLab.Execute("DELETE FROM ElementLines WHERE SampleId > 100");
                mLab.Execute("DELETE FROM Samples WHERE Id > 100");
            }

            // Without the refresh state, Refresh is expected to rerun the query's date window,
            // giving 7 samples with sample 1 not repeated.
            SampleBrowserParam one = new SampleBrowserParam();
            one.SampleIDs.Add(1);
            BSTSample window = mLab.Connect<BSTSample>();
            window.AcquireSession(Saved(one));
            Assert.NotNull(window.Refresh());
            string[] names = Column(window.SessionData, "Samples", "SampleName");
            Assert.Equal(7, names.Length);
            Assert.Equal(names.Distinct(), names);
        }

        [Fact]
        public void SavedQueriesAreReadBack()
        {
            SampleBrowserParam sample = new SampleBrowserParam();
            sample.SampleIDs.Add(1);
            sample.GetMethodData = true;
            sample.FolderList.Add("Steel");
            BSTSample sampleTier = mLab.Connect<BSTSample>();
            sampleTier.AcquireSession(Saved(sample));
            MemoryStream saved = new MemoryStream();
            // SaveSetupParams writes the session's parameters, and a new tier that reads them back
            // must get the same folder, sample and method data.
            sampleTier.SaveSetupParams(saved);
            saved.Position = 0;
            BSTSample again = mLab.Connect<BSTSample>();
            DataSet ds = again.AcquireSession(saved);
            Assert.Equal(new[] { "Steel" }, ((SampleBrowserParam)again.SetupParams).FolderList.Cast<string>());
            Assert.Equal(new[] { "Steel A-01" }, Column(ds, "Samples", "SampleName"));
            Assert.Equal("SteelTrace", ds.Tables["Samples"].Rows[0].GetChildRows("MethodData").Single()["Method"]);

            SequenceBrowserParam sequence = new SequenceBrowserParam();
            sequence.SampleIDs.Add(2);
            // The weeks date choice of a sequence query must survive the save and the read.
            sequence.DateSelectType = DateTimeParams.WeeksSelect;
            BSTSequence sequenceTier = mLab.Connect<BSTSequence>();
            Assert.Equal(new[] { "Alloy check" }, Column(sequenceTier.AcquireSession(Saved(sequence)), "Sequences", "SequenceName"));
            Assert.Equal(DateTimeParams.WeeksSelect, ((SequenceBrowserParam)sequenceTier.SetupParams).DateSelectType);

            MonitorBrowserParam monitor = new MonitorBrowserParam();
            // The filter text of a monitor query must come back unchanged.
            monitor.FilterList.Add("SampleType = 'Unknown'");
            BSTSample monitorTier = mLab.Connect<BSTSample>();
            monitorTier.AcquireSession(Saved(monitor));
            Assert.Equal(new object[] { "SampleType = 'Unknown'" }, ((MonitorBrowserParam)monitorTier.SetupParams).FilterList.ToArray());

            // a saved query reads back the query parameters alone, no other type
            sample.FolderList.Add(new Uri("file:///lab/folders"));
            // Saved still writes the stream; only reading it in AcquireSession is expected to fail
            // because of the Uri in FolderList.
            BSTierException error = Assert.Throws<BSTierException>(() => mLab.Connect<BSTSample>().AcquireSession(Saved(sample)));
            Assert.Equal("Failed reading Query Parameters", error.Message);
        }

        [Fact]
        public void MonitorBrowserHandsItsDataToTheMonitor()
        {
            BSTSample tier = mLab.Connect<BSTSample>();
            Monitor monitor = new Monitor();
            // The browser gets the tier, the tier's parameters and the recording monitor defined
            // below.
            MonitorBrowserDlg browser = new MonitorBrowserDlg(tier, tier.SetupParams, monitor);
            OnOpen<MonitorBrowserDlg>(dlg =>
            {
                // The driver checks the notice, walks to screen three and back, unchecks Blanks
                // and clicks OK.
                Assert.True(Find<Label>(dlg, "lblMonitorNotice").Visible);
                Click(dlg, "btnNext");
                Click(dlg, "btnNext");
                Assert.True(Find<Panel>(dlg, "pnlScreen3").Visible);
                Assert.False(Find<Label>(dlg, "lblInstruct3").Visible);
                Click(dlg, "btnBack");
                Click(dlg, "btnBack");
                Find<CheckBox>(dlg, "chkBlanks").Checked = false;
                Click(dlg, "btnOK");
            });

            // Even after OK the dialog is expected to return Cancel. Instead the data goes to the
            // monitor, 6 samples and one instrument, and GetChangeStatus reports a change.
            Assert.Equal(DialogResult.Cancel, Dialog(browser.ShowDialog));
            Assert.True(browser.GetChangeStatus());
            Assert.Equal(6, monitor.Handed.Tables["Samples"].Rows.Count);
            Assert.Equal(new[] { "Spectrometer A" }, Column(monitor.Handed, "Instruments", "Name"));
        }

        private class Monitor : IMonitorBrowser
        {
            /// <summary>
            /// Records the DataSet that the browser passes to MonitorSaveBrParams, so the test can
            /// inspect it.
            /// </summary>
            public DataSet Handed;

            public void MonitorSaveBrParams(DataSet dataSet)
            {
                Handed = dataSet;
            }
        }

        [Fact]
        public void TestConnectionReportsAWrongServer()
        {
            // The working server must pass TestConnection without throwing.
            mLab.Connect<BSTSample>().TestConnection();
            BSTElement tier = new BSTElement();
            // The wrong server address fails within the 3-second connect timeout, and only the
            // start of the message is checked.
            tier.Connect(new DBConnection("Data Source=127.0.0.1,9;Initial Catalog=Lab;User ID=lab;Password=lab;Encrypt=false;Connect Timeout=3"));
            BSTierException error = Assert.Throws<BSTierException>(() => tier.TestConnection());
            Assert.StartsWith("Failed Connecting to the Database", error.Message);
        }

        [Fact]
        public void SampleTypeLabelsChooseTheStandards()
        {
            try
            {
                // Swaps the labels of sample types 4 and 5, so that type 5 becomes the one
                // labelled Calib Standard; finally swaps them back.
                mLab.Execute("UPDATE _SampleTypes SET Label = CASE Id WHEN 4 THEN 'Reslope Standard' ELSE 'Calib Standard' END WHERE Id IN (4, 5)");
                BSTSample tier = mLab.Connect<BSTSample>();
                OnOpen<SampleBrowserDlg>(dlg =>
                {
                    foreach (string type in new[] { "chkUnknowns", "chkReslopeStandards", "chkQCs", "chkBlanks", "chkRecoveries", "chkSpikes", "chkDuplicates", "chkRinse" })
                        Find<CheckBox>(dlg, type).Checked = false;
                    // Only Cal Standards stays checked. Of the two samples selected, only Reslope
                    // Std 1 is expected to come through, and StdCalibId follows the label to 5.
                    Find<CheckBox>(dlg, "chkCalStandards").Checked = true;
                    Click(dlg, "btnNext");
                    Click(dlg, "btnNext");
                    SelectRows(dlg, "dgvSamples", "SampleName", "Cal Std 1", "Reslope Std 1");
                    Click(dlg, "btnOK");
                });

                Assert.Equal(DialogResult.OK, Dialog(tier.AcquireSession));
                Assert.Equal(new[] { "Reslope Std 1" }, Column(tier.SessionData, "Samples", "SampleName"));
                Assert.Equal(5, ((SampleBrowserParam)tier.SetupParams).StdCalibId);
            }
            finally
            {
                mLab.Execute("UPDATE _SampleTypes SET Label = CASE Id WHEN 4 THEN 'Calib Standard' ELSE 'Reslope Standard' END WHERE Id IN (4, 5)");
            }
        }

        [Fact]
        public void ProviderLists()
        {
            // BSTSample and BSTElement report only tpORACLE, and BSTSequence reports only
            // CydetiaProvider.
            Assert.Equal(new[] { ProviderType.tpORACLE }, new BSTSample().GetProviderList());
            Assert.Equal(new[] { ProviderType.tpORACLE }, new BSTElement().GetProviderList());
            Assert.Equal(new[] { ProviderType.CydetiaProvider }, new BSTSequence().GetProviderList());
        }
    }
}
