namespace DraroRel.Data
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Drawing;
	using System.Windows.Forms;
	using Sherpa.BSTierInterface;
	using Sherpa.DataTierInterface;
	using Sherpa.SherpaBSTier;
	using Topos.ToposExceptions;

	//THIS CLASS is the sample browser: a three screen wizard (which samples, narrow by name,
	//the samples themselves) and an options page. It edits the SampleBrowserParam in place.

	public class SampleBrowserDlg : Form, IBSTierSetup
	{
		private BSTier				mBSTier = null;
		private SampleBrowserParam	mParam = null;
		private DataSet				mDataSet = null;
		private int					mScreen = 1;
		/// <summary>
		/// OK writes screen 2 only once its lists have been filled. Before that, the empty lists
		/// would overwrite the param's name lists.
		/// </summary>
		private bool				mScreen2Reached = false;

		private TabControl tabControl;
		private TabPage tabBrowse;
		private TabPage tabOptions;
		private Button btnBack;
		private Button btnNext;
		private Button btnOK;
		private Button btnCancel;
		private Label lblMonitorNotice;

		private Panel pnlScreen1;
		private Label lblInstruct1;
		private GroupBox grpDates;
		private RadioButton rbToday;
		private RadioButton rbLastDays;
		private RadioButton rbLastWeeks;
		private RadioButton rbRange;
		private NumericUpDown nudDays;
		private NumericUpDown nudWeeks;
		private Label lblDays;
		private Label lblWeeks;
		private DateTimePicker dtpFrom;
		private Label lblTo;
		private DateTimePicker dtpTo;
		private GroupBox grpTypes;
		private CheckBox chkUnknowns;
		private CheckBox chkCalStandards;
		private CheckBox chkReslopeStandards;
		private CheckBox chkQCs;
		private CheckBox chkBlanks;
		private CheckBox chkRecoveries;
		private CheckBox chkSpikes;
		private CheckBox chkDuplicates;
		private CheckBox chkRinse;
		private Label lblMode;
		private ComboBox cboMode;
		private Label lblActive;
		private ComboBox cboActive;

		private Panel pnlScreen2;
		private Label lblInstruct2;
		private Label lblFolders;
		private CheckedListBox clbFolders;
		private Label lblUsers;
		private CheckedListBox clbUsers;
		private Label lblInstruments;
		private CheckedListBox clbInstruments;
		private Label lblMethods;
		private CheckedListBox clbMethods;
		private Label lblSequences;
		private CheckedListBox clbSequences;
		private Label lblElements;
		private CheckedListBox clbElements;

		private Panel pnlScreen3;
		private Label lblInstruct3;
		private DataGridView dgvSamples;

		private CheckBox chkGetElements;
		private CheckBox chkGetRepeats;
		private CheckBox chkGetMethodData;
		private CheckBox chkGetAllSampleInfo;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Parameterless constructor for designer support.
		/// </summary>
		public SampleBrowserDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// setupParams must be a SampleBrowserParam, or the cast throws. With the parameterless
		/// constructor mParam stays null, and Next and OK leave no param to write.
		/// </summary>
		public SampleBrowserDlg(BSTier bsTier, ISetupParams setupParams) : this()
		{
			mBSTier = bsTier;
			mParam = (SampleBrowserParam)setupParams;
			LoadFromParam();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Disables the options page; its check boxes keep the param's values.
		/// </summary>
		public void DisableOptionsTab()
		{
			tabOptions.Enabled = false;
			foreach (Control control in tabOptions.Controls)
			{
				control.Enabled = false;
			}
		}

		/// <summary>
		/// Shows the monitor notice: the given text, or when null the default one.
		/// </summary>
		protected void InitMonitorMode(string text)
		{
			if (text == null)
				text = "This is a monitor mode browser: changes made here may or may not be accepted.";
			lblMonitorNotice.Text = text;
			lblMonitorNotice.Visible = true;
		}

		/// <summary>
		/// Hides the instruction line of wizard screen 1, 2 or 3.
		/// </summary>
		protected void RemoveWizardInstruct(int screen)
		{
			switch (screen)
			{
				case 1:
					lblInstruct1.Visible = false;
					break;
				case 2:
					lblInstruct2.Visible = false;
					break;
				case 3:
					lblInstruct3.Visible = false;
					break;
			}
		}

		/// <summary>
		/// Called last on OK, after the param holds all choices. The base adds nothing.
		/// </summary>
		protected virtual void InitDerivedBrowserParam()
		{
		}

		/// <summary>
		/// The DataSet that the last GetBrowserData returned.
		/// </summary>
		protected DataSet DataSetRef
		{
			// This is null until the first GetBrowserData has run.
			get { return mDataSet; }
		}

		#region Param in and out

		private void LoadFromParam()
		{
			DateTimeParams dates = mParam.RefDateTimeParams;
			if (dates.DateSelectType == DateTimeParams.DaysSelect)
				rbLastDays.Checked = true;
			else if (dates.DateSelectType == DateTimeParams.WeeksSelect)
				rbLastWeeks.Checked = true;
			else if (dates.DateSelectType == DateTimeParams.RangeSelect)
				rbRange.Checked = true;
			else
				rbToday.Checked = true;
			// The stored counts are clamped to the controls' ranges, 1..3650 days and 1..520
			// weeks, because NumericUpDown throws on an out-of-range Value. A stored 0 shows as 1.
			nudDays.Value = Limit(nudDays, dates.DaysSelected);
			nudWeeks.Value = Limit(nudWeeks, dates.WeeksSelected);
			dtpFrom.Value = dates.FromDate;
			dtpTo.Value = dates.ToDate;

			chkUnknowns.Checked = mParam.Unknowns;
			// the boxes stand for the types StdCalibId and StdReslopeId: where the labels swap
			// them, each box shows the other flag
			bool swapped = mParam.StdCalibId == 5;
			chkCalStandards.Checked = swapped ? mParam.ReslopeStandards : mParam.CalStandards;
			chkReslopeStandards.Checked = swapped ? mParam.CalStandards : mParam.ReslopeStandards;
			chkQCs.Checked = mParam.QCs;
			chkBlanks.Checked = mParam.Blanks;
			chkRecoveries.Checked = mParam.Recoveries;
			chkSpikes.Checked = mParam.Spikes;
			chkDuplicates.Checked = mParam.Duplicates;
			chkRinse.Checked = mParam.Rinse;

			// "All" is ModeId -1
			cboMode.Items.Clear();
			cboMode.Items.Add("All");
			for (int i = 0; i <= 3; i++)
			{
				cboMode.Items.Add(mParam.ModeString(i));
			}
			// ModeId -1..3 maps to index 0..4, so ModeId 2 is index 3. Any other ModeId shows
			// "All".
			cboMode.SelectedIndex = (mParam.ModeId >= -1 && mParam.ModeId <= 3) ? mParam.ModeId + 1 : 0;

			cboActive.Items.Clear();
			cboActive.Items.AddRange(Enum.GetNames(typeof(SampleBrowserParam.ActiveState)));
			// A state name that isn't listed gives IndexOf -1, and the first entry is selected
			// instead.
			cboActive.SelectedIndex = Math.Max(0, cboActive.Items.IndexOf(mParam.ActiveStateRef.ToString()));

			chkGetElements.Checked = mParam.GetElements;
			chkGetRepeats.Checked = mParam.GetRepeats;
			chkGetMethodData.Checked = mParam.GetMethodData;
			chkGetAllSampleInfo.Checked = mParam.GetAllSampleInfo;
		}

		private static decimal Limit(NumericUpDown nud, int value)
		{
			return Math.Min(nud.Maximum, Math.Max(nud.Minimum, value));
		}

		private void WriteScreen1()
		{
			DateTimeParams dates = mParam.RefDateTimeParams;
			if (rbLastDays.Checked)
				dates.DateSelectType = DateTimeParams.DaysSelect;
			else if (rbLastWeeks.Checked)
				dates.DateSelectType = DateTimeParams.WeeksSelect;
			else if (rbRange.Checked)
				dates.DateSelectType = DateTimeParams.RangeSelect;
			else
				dates.DateSelectType = DateTimeParams.TodaySelect;
			dates.DaysSelected = (int)nudDays.Value;
			dates.WeeksSelected = (int)nudWeeks.Value;
			// Only the date part is kept; the time of day is dropped.
			dates.FromDate = dtpFrom.Value.Date;
			dates.ToDate = dtpTo.Value.Date;

			mParam.Unknowns = chkUnknowns.Checked;
			// This must swap exactly as LoadFromParam does, or a load and save round trip
			// exchanges the two flags.
			bool swapped = mParam.StdCalibId == 5;
			mParam.CalStandards = swapped ? chkReslopeStandards.Checked : chkCalStandards.Checked;
			mParam.ReslopeStandards = swapped ? chkCalStandards.Checked : chkReslopeStandards.Checked;
			mParam.QCs = chkQCs.Checked;
			mParam.Blanks = chkBlanks.Checked;
			mParam.Recoveries = chkRecoveries.Checked;
			mParam.Spikes = chkSpikes.Checked;
			mParam.Duplicates = chkDuplicates.Checked;
			mParam.Rinse = chkRinse.Checked;

			// This reverses the mapping in LoadFromParam: index 0 ("All") gives -1.
			mParam.ModeId = cboMode.SelectedIndex - 1;
			if (cboActive.SelectedIndex >= 0)
				mParam.ActiveStateRef = (SampleBrowserParam.ActiveState)Enum.Parse(typeof(SampleBrowserParam.ActiveState), (string)cboActive.SelectedItem);

			mParam.InitStartEndDates();
		}

		private void WriteScreen2()
		{
			mParam.FolderList = CheckedNames(clbFolders);
			mParam.UserList = CheckedNames(clbUsers);
			mParam.InstrumentList = CheckedNames(clbInstruments);
			mParam.MethodList = CheckedNames(clbMethods);
			mParam.SequenceList = CheckedNames(clbSequences);

			// every listed element, and the unchecked ones to leave out
			ArrayList elements = new ArrayList();
			ArrayList delElements = new ArrayList();
			for (int i = 0; i < clbElements.Items.Count; i++)
			{
				elements.Add(clbElements.Items[i]);
				if (!clbElements.GetItemChecked(i))
					delElements.Add(clbElements.Items[i]);
			}
			// With every element checked, DelElementList is empty.
			mParam.ElementList = elements;
			mParam.DelElementList = delElements;
		}

		private void WriteOptions()
		{
			mParam.GetElements = chkGetElements.Checked;
			mParam.GetRepeats = chkGetRepeats.Checked;
			mParam.GetMethodData = chkGetMethodData.Checked;
			mParam.GetAllSampleInfo = chkGetAllSampleInfo.Checked;
		}

		private static ArrayList CheckedNames(CheckedListBox clb)
		{
			ArrayList names = new ArrayList();
			foreach (object item in clb.CheckedItems)
			{
				names.Add(item);
			}
			return names;
		}

		#endregion

		#region Browser data

		/// <summary>
		/// The distinct names of a column of the browser data; with a revision column, the
		/// method entries. A missing table or column gives no names.
		/// </summary>
		private ArrayList GetNames(string tableName, string column, string revColumn)
		{
			ArrayList names = new ArrayList();
			// A missing table gives null here, and GetNames then returns no names.
			DataTable table = (mDataSet == null) ? null : mDataSet.Tables[tableName];
			if (table == null || !table.Columns.Contains(column))
				return names;
			bool withRev = revColumn != null && table.Columns.Contains(revColumn);
			foreach (DataRow row in table.Rows)
			{
				// Null cells are skipped. Names are compared as strings, so each one is listed
				// once.
				if (row[column] == DBNull.Value)
					continue;
				string name = withRev ? AddInUtils.MethodEntry(row[column].ToString(), row[revColumn]) : row[column].ToString();
				if (!names.Contains(name))
					names.Add(name);
			}
			return names;
		}

		/// <summary>
		/// Lists the names. A name listed before keeps its check; a new one gets newChecked.
		/// </summary>
		private static void FillList(CheckedListBox clb, ArrayList names, bool newChecked)
		{
			// The old items and checks are copied before Clear, which discards both.
			ArrayList listed = new ArrayList(clb.Items);
			ArrayList isChecked = CheckedNames(clb);
			clb.BeginUpdate();
			clb.Items.Clear();
			foreach (string name in names)
			{
				clb.Items.Add(name, listed.Contains(name) ? isChecked.Contains(name) : newChecked);
			}
			clb.EndUpdate();
		}

		private void FillLists()
		{
			FillList(clbFolders, GetNames("Library", "Name", null), false);
			FillList(clbUsers, GetNames("Users", "Name", null), false);
			FillList(clbInstruments, GetNames("Instruments", "Name", null), false);
			FillList(clbMethods, GetNames("Method", "Method", "MethodRev"), false);
			FillList(clbSequences, GetNames("Sequences", "SequenceName", null), false);
			// Elements start checked because only unchecked ones are left out. The other lists
			// start unchecked, because nothing checked means no filter.
			FillList(clbElements, GetNames("ElementLines", "ElementName", null), true);
		}

		private void BindSamples()
		{
			dgvSamples.DataSource = (mDataSet == null) ? null : mDataSet.Tables["Samples"];
			// the grid selects its first row by itself: nothing is selected until the user does
			dgvSamples.ClearSelection();
		}

		private ArrayList SelectedIds()
		{
			ArrayList ids = new ArrayList();
			foreach (DataGridViewRow row in dgvSamples.SelectedRows)
			{
				DataRowView item = row.DataBoundItem as DataRowView;
				// Rows without an Id column add nothing.
				if (item != null && item.Row.Table.Columns.Contains("Id"))
					ids.Add(item["Id"]);
			}
			// Ids come out ascending whatever the selection order, so selecting 8, 3, 5 gives 3,
			// 5, 8.
			ids.Sort();
			return ids;
		}

		private void ShowScreen(int screen)
		{
			mScreen = screen;
			pnlScreen1.Visible = screen == 1;
			pnlScreen2.Visible = screen == 2;
			pnlScreen3.Visible = screen == 3;
			btnBack.Enabled = screen > 1;
			btnNext.Enabled = screen < 3;
		}

		#endregion

		#region Event handlers

		private void btnNext_Click(object sender, EventArgs e)
		{
			if (mParam == null)
				return;
			try
			{
				if (mScreen == 1)
				{
					WriteScreen1();
					// no name filter, so the lists offer every name of the chosen samples
					mParam.FolderList = new ArrayList();
					mParam.UserList = new ArrayList();
					mParam.InstrumentList = new ArrayList();
					mParam.MethodList = new ArrayList();
					mParam.SequenceList = new ArrayList();
					// The name lists are cleared first, so this read is not narrowed by earlier
					// choices.
					mDataSet = mBSTier.GetBrowserData();
					FillLists();
					// This is set only after the read succeeds; a failure leaves the dialog on
					// screen 1.
					mScreen2Reached = true;
					ShowScreen(2);
				}
				else if (mScreen == 2)
				{
					WriteScreen2();
					// The data is read again with the name filter, so screen 3 lists the narrowed
					// samples.
					mDataSet = mBSTier.GetBrowserData();
					ShowScreen(3);
					BindSamples();
				}
			}
			catch (BSTierException ex)
			{
				// On failure, mDataSet and the current screen stay as they were.
				string text = ex.Message;
				if (ex.InnerException != null)
					text += Environment.NewLine + ex.InnerException.Message;
				MessageBox.Show(this, text, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			// the grid is bound again on the way forward; its selection does not outlive it
			if (mScreen == 3)
				dgvSamples.DataSource = null;
			if (mScreen > 1)
				ShowScreen(mScreen - 1);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			if (mParam != null)
			{
				WriteScreen1();
				if (mScreen2Reached)
					WriteScreen2();
				// This list is empty when nothing is selected, which includes OK before screen 3
				// and OK after Back.
				mParam.SampleIDs = SelectedIds();
				WriteOptions();
				// Next reads the browser data; OK before screen 3 reads it for these choices
				if (mScreen != 3)
					mDataSet = mBSTier.GetBrowserData();
			}
			// This runs even when there is no param.
			InitDerivedBrowserParam();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl = new TabControl();
			this.tabBrowse = new TabPage();
			this.tabOptions = new TabPage();
			this.btnBack = new Button();
			this.btnNext = new Button();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.lblMonitorNotice = new Label();
			this.pnlScreen1 = new Panel();
			this.lblInstruct1 = new Label();
			this.grpDates = new GroupBox();
			this.rbToday = new RadioButton();
			this.rbLastDays = new RadioButton();
			this.rbLastWeeks = new RadioButton();
			this.rbRange = new RadioButton();
			this.nudDays = new NumericUpDown();
			this.nudWeeks = new NumericUpDown();
			this.lblDays = new Label();
			this.lblWeeks = new Label();
			this.dtpFrom = new DateTimePicker();
			this.lblTo = new Label();
			this.dtpTo = new DateTimePicker();
			this.grpTypes = new GroupBox();
			this.chkUnknowns = new CheckBox();
			this.chkCalStandards = new CheckBox();
			this.chkReslopeStandards = new CheckBox();
			this.chkQCs = new CheckBox();
			this.chkBlanks = new CheckBox();
			this.chkRecoveries = new CheckBox();
			this.chkSpikes = new CheckBox();
			this.chkDuplicates = new CheckBox();
			this.chkRinse = new CheckBox();
			this.lblMode = new Label();
			this.cboMode = new ComboBox();
			this.lblActive = new Label();
			this.cboActive = new ComboBox();
			this.pnlScreen2 = new Panel();
			this.lblInstruct2 = new Label();
			this.lblFolders = new Label();
			this.clbFolders = new CheckedListBox();
			this.lblUsers = new Label();
			this.clbUsers = new CheckedListBox();
			this.lblInstruments = new Label();
			this.clbInstruments = new CheckedListBox();
			this.lblMethods = new Label();
			this.clbMethods = new CheckedListBox();
			this.lblSequences = new Label();
			this.clbSequences = new CheckedListBox();
			this.lblElements = new Label();
			this.clbElements = new CheckedListBox();
			this.pnlScreen3 = new Panel();
			this.lblInstruct3 = new Label();
			this.dgvSamples = new DataGridView();
			this.chkGetElements = new CheckBox();
			this.chkGetRepeats = new CheckBox();
			this.chkGetMethodData = new CheckBox();
			this.chkGetAllSampleInfo = new CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.nudDays)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWeeks)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvSamples)).BeginInit();
			this.tabControl.SuspendLayout();
			this.tabBrowse.SuspendLayout();
			this.tabOptions.SuspendLayout();
			this.pnlScreen1.SuspendLayout();
			this.grpDates.SuspendLayout();
			this.grpTypes.SuspendLayout();
			this.pnlScreen2.SuspendLayout();
			this.pnlScreen3.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabBrowse);
			this.tabControl.Controls.Add(this.tabOptions);
			this.tabControl.Location = new Point(8, 8);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new Size(752, 418);
			// 
			// tabBrowse
			// 
			this.tabBrowse.Controls.Add(this.pnlScreen1);
			this.tabBrowse.Controls.Add(this.pnlScreen2);
			this.tabBrowse.Controls.Add(this.pnlScreen3);
			this.tabBrowse.Name = "tabBrowse";
			this.tabBrowse.Text = "Browse";
			// 
			// pnlScreen1
			// 
			this.pnlScreen1.Controls.Add(this.lblInstruct1);
			this.pnlScreen1.Controls.Add(this.grpDates);
			this.pnlScreen1.Controls.Add(this.grpTypes);
			this.pnlScreen1.Controls.Add(this.lblMode);
			this.pnlScreen1.Controls.Add(this.cboMode);
			this.pnlScreen1.Controls.Add(this.lblActive);
			this.pnlScreen1.Controls.Add(this.cboActive);
			this.pnlScreen1.Dock = DockStyle.Fill;
			this.pnlScreen1.Name = "pnlScreen1";
			// 
			// lblInstruct1
			// 
			this.lblInstruct1.Location = new Point(8, 8);
			this.lblInstruct1.Name = "lblInstruct1";
			this.lblInstruct1.Size = new Size(720, 20);
			this.lblInstruct1.Text = "Step 1 of 3: choose the samples by acquire date, type, mode and active state, then click Next.";
			// 
			// grpDates
			// 
			this.grpDates.Controls.Add(this.rbToday);
			this.grpDates.Controls.Add(this.rbLastDays);
			this.grpDates.Controls.Add(this.nudDays);
			this.grpDates.Controls.Add(this.lblDays);
			this.grpDates.Controls.Add(this.rbLastWeeks);
			this.grpDates.Controls.Add(this.nudWeeks);
			this.grpDates.Controls.Add(this.lblWeeks);
			this.grpDates.Controls.Add(this.rbRange);
			this.grpDates.Controls.Add(this.dtpFrom);
			this.grpDates.Controls.Add(this.lblTo);
			this.grpDates.Controls.Add(this.dtpTo);
			this.grpDates.Location = new Point(8, 36);
			this.grpDates.Name = "grpDates";
			this.grpDates.Size = new Size(356, 156);
			this.grpDates.Text = "Acquired";
			// 
			// rbToday
			// 
			this.rbToday.Location = new Point(12, 22);
			this.rbToday.Name = "rbToday";
			this.rbToday.Size = new Size(120, 24);
			this.rbToday.Text = "Today";
			// 
			// rbLastDays
			// 
			this.rbLastDays.Location = new Point(12, 54);
			this.rbLastDays.Name = "rbLastDays";
			this.rbLastDays.Size = new Size(64, 24);
			this.rbLastDays.Text = "Last";
			// 
			// nudDays
			// 
			this.nudDays.Location = new Point(80, 56);
			this.nudDays.Maximum = new decimal(3650);
			this.nudDays.Minimum = new decimal(1);
			this.nudDays.Name = "nudDays";
			this.nudDays.Size = new Size(64, 20);
			this.nudDays.Value = new decimal(1);
			// 
			// lblDays
			// 
			this.lblDays.Location = new Point(150, 58);
			this.lblDays.Name = "lblDays";
			this.lblDays.Size = new Size(60, 20);
			this.lblDays.Text = "days";
			// 
			// rbLastWeeks
			// 
			this.rbLastWeeks.Location = new Point(12, 86);
			this.rbLastWeeks.Name = "rbLastWeeks";
			this.rbLastWeeks.Size = new Size(64, 24);
			this.rbLastWeeks.Text = "Last";
			// 
			// nudWeeks
			// 
			this.nudWeeks.Location = new Point(80, 88);
			this.nudWeeks.Maximum = new decimal(520);
			this.nudWeeks.Minimum = new decimal(1);
			this.nudWeeks.Name = "nudWeeks";
			this.nudWeeks.Size = new Size(64, 20);
			this.nudWeeks.Value = new decimal(1);
			// 
			// lblWeeks
			// 
			this.lblWeeks.Location = new Point(150, 90);
			this.lblWeeks.Name = "lblWeeks";
			this.lblWeeks.Size = new Size(60, 20);
			this.lblWeeks.Text = "weeks";
			// 
			// rbRange
			// 
			this.rbRange.Location = new Point(12, 118);
			this.rbRange.Name = "rbRange";
			this.rbRange.Size = new Size(64, 24);
			this.rbRange.Text = "From";
			// 
			// dtpFrom
			// 
			this.dtpFrom.Format = DateTimePickerFormat.Short;
			this.dtpFrom.Location = new Point(80, 120);
			this.dtpFrom.Name = "dtpFrom";
			this.dtpFrom.Size = new Size(112, 20);
			// 
			// lblTo
			// 
			this.lblTo.Location = new Point(200, 122);
			this.lblTo.Name = "lblTo";
			this.lblTo.Size = new Size(28, 20);
			this.lblTo.Text = "to";
			// 
			// dtpTo
			// 
			this.dtpTo.Format = DateTimePickerFormat.Short;
			this.dtpTo.Location = new Point(232, 120);
			this.dtpTo.Name = "dtpTo";
			this.dtpTo.Size = new Size(112, 20);
			// 
			// grpTypes
			// 
			this.grpTypes.Controls.Add(this.chkUnknowns);
			this.grpTypes.Controls.Add(this.chkCalStandards);
			this.grpTypes.Controls.Add(this.chkReslopeStandards);
			this.grpTypes.Controls.Add(this.chkQCs);
			this.grpTypes.Controls.Add(this.chkBlanks);
			this.grpTypes.Controls.Add(this.chkRecoveries);
			this.grpTypes.Controls.Add(this.chkSpikes);
			this.grpTypes.Controls.Add(this.chkDuplicates);
			this.grpTypes.Controls.Add(this.chkRinse);
			this.grpTypes.Location = new Point(376, 36);
			this.grpTypes.Name = "grpTypes";
			this.grpTypes.Size = new Size(352, 156);
			this.grpTypes.Text = "Sample types";
			// 
			// chkUnknowns .. chkRinse: two columns
			// 
			this.chkUnknowns.Location = new Point(12, 22);
			this.chkUnknowns.Name = "chkUnknowns";
			this.chkUnknowns.Size = new Size(160, 24);
			this.chkUnknowns.Text = "Unknowns";
			this.chkCalStandards.Location = new Point(12, 48);
			this.chkCalStandards.Name = "chkCalStandards";
			this.chkCalStandards.Size = new Size(160, 24);
			this.chkCalStandards.Text = "Calibration standards";
			this.chkReslopeStandards.Location = new Point(12, 74);
			this.chkReslopeStandards.Name = "chkReslopeStandards";
			this.chkReslopeStandards.Size = new Size(160, 24);
			this.chkReslopeStandards.Text = "Reslope standards";
			this.chkQCs.Location = new Point(12, 100);
			this.chkQCs.Name = "chkQCs";
			this.chkQCs.Size = new Size(160, 24);
			this.chkQCs.Text = "QCs";
			this.chkBlanks.Location = new Point(12, 126);
			this.chkBlanks.Name = "chkBlanks";
			this.chkBlanks.Size = new Size(160, 24);
			this.chkBlanks.Text = "Blanks";
			this.chkRecoveries.Location = new Point(184, 22);
			this.chkRecoveries.Name = "chkRecoveries";
			this.chkRecoveries.Size = new Size(160, 24);
			this.chkRecoveries.Text = "Recoveries";
			this.chkSpikes.Location = new Point(184, 48);
			this.chkSpikes.Name = "chkSpikes";
			this.chkSpikes.Size = new Size(160, 24);
			this.chkSpikes.Text = "Spikes";
			this.chkDuplicates.Location = new Point(184, 74);
			this.chkDuplicates.Name = "chkDuplicates";
			this.chkDuplicates.Size = new Size(160, 24);
			this.chkDuplicates.Text = "Duplicates";
			this.chkRinse.Location = new Point(184, 100);
			this.chkRinse.Name = "chkRinse";
			this.chkRinse.Size = new Size(160, 24);
			this.chkRinse.Text = "Rinse";
			// 
			// lblMode, cboMode
			// 
			this.lblMode.Location = new Point(8, 210);
			this.lblMode.Name = "lblMode";
			this.lblMode.Size = new Size(88, 20);
			this.lblMode.Text = "Mode:";
			this.cboMode.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cboMode.Location = new Point(100, 206);
			this.cboMode.Name = "cboMode";
			this.cboMode.Size = new Size(200, 21);
			// 
			// lblActive, cboActive
			// 
			this.lblActive.Location = new Point(8, 242);
			this.lblActive.Name = "lblActive";
			this.lblActive.Size = new Size(88, 20);
			this.lblActive.Text = "Active state:";
			this.cboActive.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cboActive.Location = new Point(100, 238);
			this.cboActive.Name = "cboActive";
			this.cboActive.Size = new Size(200, 21);
			// 
			// pnlScreen2
			// 
			this.pnlScreen2.Controls.Add(this.lblInstruct2);
			this.pnlScreen2.Controls.Add(this.lblFolders);
			this.pnlScreen2.Controls.Add(this.clbFolders);
			this.pnlScreen2.Controls.Add(this.lblUsers);
			this.pnlScreen2.Controls.Add(this.clbUsers);
			this.pnlScreen2.Controls.Add(this.lblInstruments);
			this.pnlScreen2.Controls.Add(this.clbInstruments);
			this.pnlScreen2.Controls.Add(this.lblMethods);
			this.pnlScreen2.Controls.Add(this.clbMethods);
			this.pnlScreen2.Controls.Add(this.lblSequences);
			this.pnlScreen2.Controls.Add(this.clbSequences);
			this.pnlScreen2.Controls.Add(this.lblElements);
			this.pnlScreen2.Controls.Add(this.clbElements);
			this.pnlScreen2.Dock = DockStyle.Fill;
			this.pnlScreen2.Name = "pnlScreen2";
			this.pnlScreen2.Visible = false;
			// 
			// lblInstruct2
			// 
			this.lblInstruct2.Location = new Point(8, 8);
			this.lblInstruct2.Name = "lblInstruct2";
			this.lblInstruct2.Size = new Size(720, 20);
			this.lblInstruct2.Text = "Step 2 of 3: narrow the samples by name (nothing checked: no filter), then click Next.";
			// 
			// name lists: three columns, two rows
			// 
			SetupList(this.lblFolders, "lblFolders", "Folders:", this.clbFolders, "clbFolders", 8, 36);
			SetupList(this.lblUsers, "lblUsers", "Users:", this.clbUsers, "clbUsers", 252, 36);
			SetupList(this.lblInstruments, "lblInstruments", "Instruments:", this.clbInstruments, "clbInstruments", 496, 36);
			SetupList(this.lblMethods, "lblMethods", "Methods:", this.clbMethods, "clbMethods", 8, 208);
			SetupList(this.lblSequences, "lblSequences", "Sequences:", this.clbSequences, "clbSequences", 252, 208);
			SetupList(this.lblElements, "lblElements", "Elements (uncheck to leave out):", this.clbElements, "clbElements", 496, 208);
			// 
			// pnlScreen3
			// 
			this.pnlScreen3.Controls.Add(this.lblInstruct3);
			this.pnlScreen3.Controls.Add(this.dgvSamples);
			this.pnlScreen3.Dock = DockStyle.Fill;
			this.pnlScreen3.Name = "pnlScreen3";
			this.pnlScreen3.Visible = false;
			// 
			// lblInstruct3
			// 
			this.lblInstruct3.Location = new Point(8, 8);
			this.lblInstruct3.Name = "lblInstruct3";
			this.lblInstruct3.Size = new Size(720, 20);
			this.lblInstruct3.Text = "Step 3 of 3: select the samples to load (none selected: all listed), then click OK.";
			// 
			// dgvSamples
			// 
			this.dgvSamples.AllowUserToAddRows = false;
			this.dgvSamples.AllowUserToDeleteRows = false;
			this.dgvSamples.Location = new Point(8, 36);
			this.dgvSamples.MultiSelect = true;
			this.dgvSamples.Name = "dgvSamples";
			this.dgvSamples.ReadOnly = true;
			this.dgvSamples.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.dgvSamples.Size = new Size(720, 340);
			// 
			// tabOptions
			// 
			this.tabOptions.Controls.Add(this.chkGetElements);
			this.tabOptions.Controls.Add(this.chkGetRepeats);
			this.tabOptions.Controls.Add(this.chkGetMethodData);
			this.tabOptions.Controls.Add(this.chkGetAllSampleInfo);
			this.tabOptions.Name = "tabOptions";
			this.tabOptions.Text = "Options";
			// 
			// chkGetElements .. chkGetAllSampleInfo
			// 
			this.chkGetElements.Location = new Point(16, 16);
			this.chkGetElements.Name = "chkGetElements";
			this.chkGetElements.Size = new Size(320, 24);
			this.chkGetElements.Text = "Get element results";
			this.chkGetRepeats.Location = new Point(16, 44);
			this.chkGetRepeats.Name = "chkGetRepeats";
			this.chkGetRepeats.Size = new Size(320, 24);
			this.chkGetRepeats.Text = "Get repeats";
			this.chkGetMethodData.Location = new Point(16, 72);
			this.chkGetMethodData.Name = "chkGetMethodData";
			this.chkGetMethodData.Size = new Size(320, 24);
			this.chkGetMethodData.Text = "Get method data";
			this.chkGetAllSampleInfo.Location = new Point(16, 100);
			this.chkGetAllSampleInfo.Name = "chkGetAllSampleInfo";
			this.chkGetAllSampleInfo.Size = new Size(320, 24);
			this.chkGetAllSampleInfo.Text = "Get all sample information";
			// 
			// lblMonitorNotice
			// 
			this.lblMonitorNotice.ForeColor = Color.DarkRed;
			this.lblMonitorNotice.Location = new Point(8, 434);
			this.lblMonitorNotice.Name = "lblMonitorNotice";
			this.lblMonitorNotice.Size = new Size(416, 40);
			this.lblMonitorNotice.Visible = false;
			// 
			// btnBack
			// 
			this.btnBack.Enabled = false;
			this.btnBack.Location = new Point(436, 440);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new Size(75, 25);
			this.btnBack.Text = "< Back";
			this.btnBack.Click += new EventHandler(this.btnBack_Click);
			// 
			// btnNext
			// 
			this.btnNext.Location = new Point(517, 440);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new Size(75, 25);
			this.btnNext.Text = "Next >";
			this.btnNext.Click += new EventHandler(this.btnNext_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new Point(604, 440);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 25);
			this.btnOK.Text = "OK";
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new Point(685, 440);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 25);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			// 
			// SampleBrowserDlg
			// 
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(768, 478);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.lblMonitorNotice);
			this.Controls.Add(this.btnBack);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SampleBrowserDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Sample Browser";
			((System.ComponentModel.ISupportInitialize)(this.nudDays)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWeeks)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvSamples)).EndInit();
			this.tabControl.ResumeLayout(false);
			this.tabBrowse.ResumeLayout(false);
			this.tabOptions.ResumeLayout(false);
			this.pnlScreen1.ResumeLayout(false);
			this.grpDates.ResumeLayout(false);
			this.grpTypes.ResumeLayout(false);
			this.pnlScreen2.ResumeLayout(false);
			this.pnlScreen3.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// A name list of screen 2: its label, and below it the list.
		/// </summary>
		private static void SetupList(Label label, string labelName, string text, CheckedListBox list, string listName, int x, int y)
		{
			label.Location = new Point(x, y);
			label.Name = labelName;
			label.Size = new Size(232, 16);
			label.Text = text;
			// One click toggles a check, instead of the first click only selecting the item.
			list.CheckOnClick = true;
			// The list keeps its exact 150 pixel height instead of snapping to whole items.
			list.IntegralHeight = false;
			list.Location = new Point(x, y + 18);
			list.Name = listName;
			list.Size = new Size(232, 150);
		}
		#endregion

	}
}
