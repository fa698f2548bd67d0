namespace DraroRel.Data
{
	using System.Drawing;
	using System.Windows.Forms;
	using Sherpa.BSTierInterface;
	using Sherpa.SherpaBSTier;

	//THIS CLASS installs some instruction to notify the user that this is just a monitor
	//mode browser and the changes may or may not be accepted.

	public class MonitorBrowserDlg : SampleBrowserDlg
	{
		private IMonitorBrowser	mIMonBrowser = null;
		private bool			mChangeStatus = false;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Parameterless constructor for designer support. It does not enter monitor mode.
		/// </summary>
		public MonitorBrowserDlg()
		{
			InitializeComponent();
		}

		public MonitorBrowserDlg(BSTier bsTier, ISetupParams smplParam, IMonitorBrowser iMonBrowser) : base(bsTier, smplParam)
		{
			mIMonBrowser = iMonBrowser;

			//this is a popup browser using monitor mode
			InitMonitorMode(null);

			//now remove the wizard direction from the 3rd screen
			RemoveWizardInstruct(3);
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

		public bool GetChangeStatus()
		{
			return mChangeStatus;
		}

		/// <summary>
		/// After the base work, an OK result is not applied here. The settings are handed to the
		/// monitor interface and the result is switched to Cancel, so the caller applies nothing.
		/// GetChangeStatus then reports true.
		/// </summary>
		protected override void InitDerivedBrowserParam()
		{
			//Call the base version of this
			base.InitDerivedBrowserParam();

			// Without a monitor interface, an OK result is left as OK and nothing is handed on.
			if(this.DialogResult == DialogResult.OK && mIMonBrowser != null)
			{
				mIMonBrowser.MonitorSaveBrParams(DataSetRef);
				mChangeStatus = true;
				//return the result so nothing happens above
				this.DialogResult = DialogResult.Cancel; 
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(768, 478);
			this.Name = "MonitorBrowserDlg";
			this.Text = "MonitorBrowserDlg";

		}
		#endregion

	}
}
