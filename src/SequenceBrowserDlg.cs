/*
 * Lets the user narrow a list of sequences by creation date and by method, then returns the chosen
 * rows' ids and four fetch options through the SequenceBrowserParam passed in. The constructor
 * copies the param into the controls while mLoading blocks the change handlers, and OnLoad lifts
 * the block and runs the first query. A date change writes dates and methods into the param, asks
 * the BSTier for browser data, rebuilds the method list and binds the grid. A method check only
 * rebinds the grid.
 */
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

	//THIS CLASS is the sequence browser: dates and methods choose the sequences listed, the
	//selected rows become the SequenceBrowserParam's ids. It edits the param in place.

	public class SequenceBrowserDlg : Form, IBSTierSetup
	{
		private BSTier					mBSTier = null;
		private SequenceBrowserParam	mParam = null;
		/// <summary>
		/// True from construction until OnLoad, and again while FillMethods refills the list; while
		/// set, DatesChanged and clbMethods_ItemCheck return at once, so values set by code never
		/// query the BSTier.
		/// </summary>
		private bool					mLoading = true;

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
		private Label lblMethods;
		private CheckedListBox clbMethods;
		private GroupBox grpOptions;
		private CheckBox chkGetElements;
		private CheckBox chkGetRepeats;
		private CheckBox chkGetMethodData;
		private CheckBox chkGetAllSampleInfo;
		private Label lblSequences;
		private DataGridView dgvSequences;
		private Button btnOK;
		private Button btnCancel;

		private System.ComponentModel.Container components = null;

		public SequenceBrowserDlg(BSTier bsTier, ISetupParams setupParams)
		{
			InitializeComponent();
			mBSTier = bsTier;
			mParam = (SequenceBrowserParam)setupParams;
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

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The first query runs here, once, after every control holds the param's values; the
			// changes made while loading were all swallowed by mLoading.
			mLoading = false;
			DatesChanged();
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// the grid selects its first row when it first shows: nothing is selected until the user does
			dgvSequences.ClearSelection();
		}

		#region Param in and out

		private void LoadFromParam()
		{
			if (mParam.DateSelectType == DateTimeParams.DaysSelect)
				rbLastDays.Checked = true;
			else if (mParam.DateSelectType == DateTimeParams.WeeksSelect)
				rbLastWeeks.Checked = true;
			else if (mParam.DateSelectType == DateTimeParams.RangeSelect)
				rbRange.Checked = true;
			else
				rbToday.Checked = true;
			// NumericUpDown throws when Value is set outside Minimum..Maximum, so saved counts are
			// clamped first: a DaysSelected of 0 loads as 1, and 5000 loads as 3650.
			nudDays.Value = Math.Min(nudDays.Maximum, Math.Max(nudDays.Minimum, mParam.DaysSelected));
			nudWeeks.Value = Math.Min(nudWeeks.Maximum, Math.Max(nudWeeks.Minimum, mParam.WeeksSelected));
			dtpFrom.Value = mParam.StartDate.Date;
			dtpTo.Value = mParam.EndDate.Date;

			// the param's methods start checked; the first load keeps those still listed
			if (mParam.MethodList != null)
			{
				foreach (object name in mParam.MethodList)
				{
					clbMethods.Items.Add(name.ToString(), true);
				}
			}

			chkGetElements.Checked = mParam.GetElements;
			chkGetRepeats.Checked = mParam.GetRepeats;
			chkGetMethodData.Checked = mParam.GetMethodData;
			chkGetAllSampleInfo.Checked = mParam.GetAllSampleInfo;
			// Setting Checked raises CheckedChanged only on a change, and the box starts
			// unchecked, so a GetElements of false would skip the handler; this call disables the
			// repeats box and clears a saved GetRepeats of true.
			chkGetElements_CheckedChanged(chkGetElements, EventArgs.Empty);
		}

		private void WriteDates()
		{
			if (rbLastDays.Checked)
				mParam.DateSelectType = DateTimeParams.DaysSelect;
			else if (rbLastWeeks.Checked)
				mParam.DateSelectType = DateTimeParams.WeeksSelect;
			else if (rbRange.Checked)
				mParam.DateSelectType = DateTimeParams.RangeSelect;
			else
				mParam.DateSelectType = DateTimeParams.TodaySelect;
			mParam.DaysSelected = (int)nudDays.Value;
			mParam.WeeksSelected = (int)nudWeeks.Value;

			DateTimeParams dates = new DateTimeParams();
			// The stored StartDate and EndDate are what BackwardCompInit derives from the select
			// type, both counts and both pickers, not the picker values themselves.
			dates.BackwardCompInit(mParam.DateSelectType, mParam.DaysSelected, mParam.WeeksSelected, dtpFrom.Value, dtpTo.Value);
			mParam.StartDate = dates.StartDate;
			mParam.EndDate = dates.EndDate;
		}

		private ArrayList CheckedMethods()
		{
			ArrayList names = new ArrayList();
			foreach (object item in clbMethods.CheckedItems)
			{
				names.Add(item.ToString());
			}
			return names;
		}

		#endregion

		#region Browser data

		/// <summary>
		/// GetBrowserData for the param as it stands; null after showing a failure.
		/// </summary>
		private DataSet RunBrowserData()
		{
			try
			{
				// GetBrowserData takes no argument, so each caller writes the dates and methods
				// into mParam before calling this.
				return mBSTier.GetBrowserData();
			}
			catch (BSTierException ex)
			{
				string text = ex.Message;
				if (ex.InnerException != null)
					text += Environment.NewLine + ex.InnerException.Message;
				MessageBox.Show(this, text, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
		}

		/// <summary>
		/// Lists the methods of the dates: names still listed keep their checks.
		/// </summary>
		private void FillMethods(DataSet ds)
		{
			ArrayList isChecked = CheckedMethods();
			DataTable table = ds.Tables["Method"];
			// Keeps any ItemCheck raised while the list is refilled from starting a query of its
			// own.
			mLoading = true;
			clbMethods.BeginUpdate();
			clbMethods.Items.Clear();
			if (table != null && table.Columns.Contains("Method"))
			{
				foreach (DataRow row in table.Rows)
				{
					string name = row["Method"].ToString();
					// Null names and repeats are skipped, and an item is checked only if it was
					// checked before: with A and C checked and rows A, B, A, the list becomes A
					// checked and B unchecked, and C is gone.
					if (row["Method"] != DBNull.Value && !clbMethods.Items.Contains(name))
						clbMethods.Items.Add(name, isChecked.Contains(name));
				}
			}
			clbMethods.EndUpdate();
			mLoading = false;
		}

		private void BindSequences(DataSet ds)
		{
			// A DataSet without a Sequences table binds null and empties the grid; each rebind
			// drops the user's selection, so OK stays disabled until rows are picked again.
			dgvSequences.DataSource = ds.Tables["Sequences"];
			dgvSequences.ClearSelection();
			btnOK.Enabled = dgvSequences.SelectedRows.Count > 0;
		}

		/// <summary>
		/// New dates: the methods are listed again, then the sequences.
		/// </summary>
		private void DatesChanged()
		{
			if (mLoading || mParam == null)
				return;
			WriteDates();
			mParam.MethodList = CheckedMethods();
			DataSet ds = RunBrowserData();
			if (ds == null)
				return;
			FillMethods(ds);
			// a checked method no longer listed: its filter goes too
			ArrayList methods = CheckedMethods();
			// The first query used the methods checked under the old dates. FillMethods can only
			// keep or drop those checks, never add one, so a smaller count means a filter method
			// vanished: with A and C checked and only A listed, the count falls from 2 to 1 and
			// the sequences are fetched again for A alone.
			if (methods.Count != mParam.MethodList.Count)
			{
				mParam.MethodList = methods;
				ds = RunBrowserData();
				if (ds == null)
					return;
			}
			BindSequences(ds);
		}

		#endregion

		#region Event handlers

		private void Dates_Changed(object sender, EventArgs e)
		{
			// a radio button that lost its check, or a value of a choice not taken, changes nothing
			if ((sender == rbToday || sender == rbLastDays || sender == rbLastWeeks || sender == rbRange) && !((RadioButton)sender).Checked)
				return;
			if ((sender == nudDays && !rbLastDays.Checked) || (sender == nudWeeks && !rbLastWeeks.Checked) ||
				((sender == dtpFrom || sender == dtpTo) && !rbRange.Checked))
				return;
			// A switch from Today to Last days raises CheckedChanged on both buttons, but only
			// rbLastDays gets here, so a switch queries once.
			DatesChanged();
		}

		private void clbMethods_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			if (mLoading)
				return;
			// the item's new state is not set yet: take it from the event
			ArrayList names = new ArrayList();
			for (int i = 0; i < clbMethods.Items.Count; i++)
			{
				bool on = (i == e.Index) ? e.NewValue == CheckState.Checked : clbMethods.GetItemChecked(i);
				if (on)
					names.Add(clbMethods.Items[i].ToString());
			}
			// The dates are written again, so the param sent with the new methods carries the
			// dates shown.
			WriteDates();
			mParam.MethodList = names;
			DataSet ds = RunBrowserData();
			if (ds != null)
				BindSequences(ds);
		}

		private void chkGetElements_CheckedChanged(object sender, EventArgs e)
		{
			// the repeats are read under the element lines, so only with them
			if (!chkGetElements.Checked)
				chkGetRepeats.Checked = false;
			chkGetRepeats.Enabled = chkGetElements.Checked;
		}

		private void dgvSequences_SelectionChanged(object sender, EventArgs e)
		{
			btnOK.Enabled = dgvSequences.SelectedRows.Count > 0;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// the sequence tiers read SampleIDs as sequence ids
			ArrayList ids = new ArrayList();
			foreach (DataGridViewRow row in dgvSequences.SelectedRows)
			{
				DataRowView item = row.DataBoundItem as DataRowView;
				if (item != null && item.Row.Table.Columns.Contains("Id"))
					ids.Add(item["Id"]);
			}
			ids.Sort();
			WriteDates();
			mParam.MethodList = CheckedMethods();
			mParam.SampleIDs = ids;
			// The four options reach mParam only here, so Cancel leaves them as loaded; the dates
			// and methods were already written into mParam by each query, and Cancel does not
			// restore those.
			mParam.GetElements = chkGetElements.Checked;
			mParam.GetRepeats = chkGetRepeats.Checked;
			mParam.GetMethodData = chkGetMethodData.Checked;
			mParam.GetAllSampleInfo = chkGetAllSampleInfo.Checked;
			this.DialogResult = DialogResult.OK;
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
			this.lblMethods = new Label();
			this.clbMethods = new CheckedListBox();
			this.grpOptions = new GroupBox();
			this.chkGetElements = new CheckBox();
			this.chkGetRepeats = new CheckBox();
			this.chkGetMethodData = new CheckBox();
			this.chkGetAllSampleInfo = new CheckBox();
			this.lblSequences = new Label();
			this.dgvSequences = new DataGridView();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			((System.ComponentModel.ISupportInitialize)(this.nudDays)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWeeks)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvSequences)).BeginInit();
			this.grpDates.SuspendLayout();
			this.grpOptions.SuspendLayout();
			this.SuspendLayout();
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
			this.grpDates.Location = new Point(8, 8);
			this.grpDates.Name = "grpDates";
			this.grpDates.Size = new Size(264, 164);
			this.grpDates.Text = "Created";
			// 
			// rbToday .. dtpTo
			// 
			this.rbToday.Location = new Point(12, 20);
			this.rbToday.Name = "rbToday";
			this.rbToday.Size = new Size(120, 24);
			this.rbToday.Text = "Today";
			this.rbToday.CheckedChanged += new EventHandler(this.Dates_Changed);
			this.rbLastDays.Location = new Point(12, 48);
			this.rbLastDays.Name = "rbLastDays";
			this.rbLastDays.Size = new Size(64, 24);
			this.rbLastDays.Text = "Last";
			this.rbLastDays.CheckedChanged += new EventHandler(this.Dates_Changed);
			this.nudDays.Location = new Point(80, 50);
			this.nudDays.Maximum = new decimal(3650);
			this.nudDays.Minimum = new decimal(1);
			this.nudDays.Name = "nudDays";
			this.nudDays.Size = new Size(64, 20);
			this.nudDays.Value = new decimal(1);
			this.nudDays.ValueChanged += new EventHandler(this.Dates_Changed);
			this.lblDays.Location = new Point(150, 52);
			this.lblDays.Name = "lblDays";
			this.lblDays.Size = new Size(60, 20);
			this.lblDays.Text = "days";
			this.rbLastWeeks.Location = new Point(12, 76);
			this.rbLastWeeks.Name = "rbLastWeeks";
			this.rbLastWeeks.Size = new Size(64, 24);
			this.rbLastWeeks.Text = "Last";
			this.rbLastWeeks.CheckedChanged += new EventHandler(this.Dates_Changed);
			this.nudWeeks.Location = new Point(80, 78);
			this.nudWeeks.Maximum = new decimal(520);
			this.nudWeeks.Minimum = new decimal(1);
			this.nudWeeks.Name = "nudWeeks";
			this.nudWeeks.Size = new Size(64, 20);
			this.nudWeeks.Value = new decimal(1);
			this.nudWeeks.ValueChanged += new EventHandler(this.Dates_Changed);
			this.lblWeeks.Location = new Point(150, 80);
			this.lblWeeks.Name = "lblWeeks";
			this.lblWeeks.Size = new Size(60, 20);
			this.lblWeeks.Text = "weeks";
			this.rbRange.Location = new Point(12, 104);
			this.rbRange.Name = "rbRange";
			this.rbRange.Size = new Size(64, 24);
			this.rbRange.Text = "From";
			this.rbRange.CheckedChanged += new EventHandler(this.Dates_Changed);
			this.dtpFrom.Format = DateTimePickerFormat.Short;
			this.dtpFrom.Location = new Point(80, 106);
			this.dtpFrom.Name = "dtpFrom";
			this.dtpFrom.Size = new Size(120, 20);
			this.dtpFrom.ValueChanged += new EventHandler(this.Dates_Changed);
			this.lblTo.Location = new Point(28, 136);
			this.lblTo.Name = "lblTo";
			this.lblTo.Size = new Size(48, 20);
			this.lblTo.Text = "to";
			this.dtpTo.Format = DateTimePickerFormat.Short;
			this.dtpTo.Location = new Point(80, 134);
			this.dtpTo.Name = "dtpTo";
			this.dtpTo.Size = new Size(120, 20);
			this.dtpTo.ValueChanged += new EventHandler(this.Dates_Changed);
			// 
			// lblMethods
			// 
			this.lblMethods.Location = new Point(8, 180);
			this.lblMethods.Name = "lblMethods";
			this.lblMethods.Size = new Size(264, 16);
			this.lblMethods.Text = "Methods (nothing checked: all):";
			// 
			// clbMethods
			// 
			this.clbMethods.CheckOnClick = true;
			this.clbMethods.IntegralHeight = false;
			this.clbMethods.Location = new Point(8, 198);
			this.clbMethods.Name = "clbMethods";
			this.clbMethods.Size = new Size(264, 160);
			this.clbMethods.ItemCheck += new ItemCheckEventHandler(this.clbMethods_ItemCheck);
			// 
			// grpOptions
			// 
			this.grpOptions.Controls.Add(this.chkGetElements);
			this.grpOptions.Controls.Add(this.chkGetRepeats);
			this.grpOptions.Controls.Add(this.chkGetMethodData);
			this.grpOptions.Controls.Add(this.chkGetAllSampleInfo);
			this.grpOptions.Location = new Point(8, 366);
			this.grpOptions.Name = "grpOptions";
			this.grpOptions.Size = new Size(264, 102);
			this.grpOptions.Text = "Options";
			// 
			// chkGetElements .. chkGetAllSampleInfo
			// 
			this.chkGetElements.Location = new Point(12, 18);
			this.chkGetElements.Name = "chkGetElements";
			this.chkGetElements.Size = new Size(240, 20);
			this.chkGetElements.Text = "Get element results";
			this.chkGetElements.CheckedChanged += new EventHandler(this.chkGetElements_CheckedChanged);
			this.chkGetRepeats.Location = new Point(12, 38);
			this.chkGetRepeats.Name = "chkGetRepeats";
			this.chkGetRepeats.Size = new Size(240, 20);
			this.chkGetRepeats.Text = "Get repeats";
			this.chkGetMethodData.Location = new Point(12, 58);
			this.chkGetMethodData.Name = "chkGetMethodData";
			this.chkGetMethodData.Size = new Size(240, 20);
			this.chkGetMethodData.Text = "Get method data";
			this.chkGetAllSampleInfo.Location = new Point(12, 78);
			this.chkGetAllSampleInfo.Name = "chkGetAllSampleInfo";
			this.chkGetAllSampleInfo.Size = new Size(240, 20);
			this.chkGetAllSampleInfo.Text = "Get all sample information";
			// 
			// lblSequences
			// 
			this.lblSequences.Location = new Point(284, 8);
			this.lblSequences.Name = "lblSequences";
			this.lblSequences.Size = new Size(468, 16);
			this.lblSequences.Text = "Sequences (select one or more):";
			// 
			// dgvSequences
			// 
			this.dgvSequences.AllowUserToAddRows = false;
			this.dgvSequences.AllowUserToDeleteRows = false;
			this.dgvSequences.Location = new Point(284, 26);
			this.dgvSequences.MultiSelect = true;
			this.dgvSequences.Name = "dgvSequences";
			this.dgvSequences.ReadOnly = true;
			this.dgvSequences.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.dgvSequences.Size = new Size(468, 400);
			this.dgvSequences.SelectionChanged += new EventHandler(this.dgvSequences_SelectionChanged);
			// 
			// btnOK
			// 
			this.btnOK.Enabled = false;
			this.btnOK.Location = new Point(596, 440);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 25);
			this.btnOK.Text = "OK";
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new Point(677, 440);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 25);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			// 
			// SequenceBrowserDlg
			// 
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(760, 476);
			this.Controls.Add(this.grpDates);
			this.Controls.Add(this.lblMethods);
			this.Controls.Add(this.clbMethods);
			this.Controls.Add(this.grpOptions);
			this.Controls.Add(this.lblSequences);
			this.Controls.Add(this.dgvSequences);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SequenceBrowserDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Sequence Browser";
			((System.ComponentModel.ISupportInitialize)(this.nudDays)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWeeks)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvSequences)).EndInit();
			this.grpDates.ResumeLayout(false);
			this.grpOptions.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

	}
}
