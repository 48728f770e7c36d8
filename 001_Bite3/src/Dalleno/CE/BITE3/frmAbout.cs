/*
 * Shows a borderless About screen whose labels are filled at load time from the shared
 * utility.gobjInfo object. Menu texts and format strings are passed through
 * utility.GetGlobalString first. mintNumberOfTests must be set by the caller before the form
 * loads, because it is only read there for the storage line. Closing through the menu or the Enter
 * key resets the shared activity timer before the form closes.
 */
namespace Dalleno.CE.BITE3
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Dalleno.CE;

	public class frmAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblSerial;
		private System.Windows.Forms.Label lblStorage;
		private System.Windows.Forms.Label lblHeader2;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem mnuClose;
		private System.Windows.Forms.Label lblBattery;
		private System.Windows.Forms.Label lblCurrentDate;
		/// <summary>
		/// Test count shown in the storage line. It is read only once, in the Load handler, so set
		/// it before showing the form.
		/// </summary>
		public int mintNumberOfTests;

		public frmAbout()
		{
			InitializeComponent();
		}


		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.lblCopyright = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblSerial = new System.Windows.Forms.Label();
			this.lblStorage = new System.Windows.Forms.Label();
			this.lblHeader2 = new System.Windows.Forms.Label();
			this.lblCurrentDate = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.mnuClose = new System.Windows.Forms.MenuItem();
			this.lblBattery = new System.Windows.Forms.Label();
			// 
			// lblCopyright
			// 
			this.lblCopyright.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblCopyright.Location = new System.Drawing.Point(5, 220);
			this.lblCopyright.Size = new System.Drawing.Size(310, 16);
			this.lblCopyright.Text = "© MMV Dalleno.";
			this.lblCopyright.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblVersion
			// 
			this.lblVersion.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular);
			this.lblVersion.Location = new System.Drawing.Point(8, 68);
			this.lblVersion.Size = new System.Drawing.Size(304, 20);
			this.lblVersion.Text = "Version:";
			// 
			// lblSerial
			// 
			this.lblSerial.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular);
			this.lblSerial.Location = new System.Drawing.Point(8, 96);
			this.lblSerial.Size = new System.Drawing.Size(304, 20);
			this.lblSerial.Text = "Serial number:";
			// 
			// lblStorage
			// 
			this.lblStorage.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular);
			this.lblStorage.Location = new System.Drawing.Point(8, 124);
			this.lblStorage.Size = new System.Drawing.Size(304, 20);
			this.lblStorage.Text = "Storage Space:";
			// 
			// lblHeader2
			// 
			this.lblHeader2.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Bold);
			this.lblHeader2.Location = new System.Drawing.Point(4, 28);
			this.lblHeader2.Size = new System.Drawing.Size(312, 28);
			this.lblHeader2.Text = "BITE 3";
			this.lblHeader2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblCurrentDate
			// 
			this.lblCurrentDate.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular);
			this.lblCurrentDate.Location = new System.Drawing.Point(8, 180);
			this.lblCurrentDate.Size = new System.Drawing.Size(304, 20);
			this.lblCurrentDate.Text = "Current date:";
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			// 
			// menuItem1
			// 
			this.menuItem1.MenuItems.Add(this.mnuClose);
			this.menuItem1.Text = "System | About";
			// 
			// mnuClose
			// 
			this.mnuClose.Text = "Close";
			this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);
			// 
			// lblBattery
			// 
			this.lblBattery.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular);
			this.lblBattery.Location = new System.Drawing.Point(8, 152);
			this.lblBattery.Size = new System.Drawing.Size(304, 20);
			this.lblBattery.Text = "Battery remaining:";
			// 
			// frmAbout
			// 
			this.ControlBox = false;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ClientSize = new System.Drawing.Size(320, 332);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Load += new System.EventHandler(this.frmAbout_Load);
			this.Controls.Add(this.lblBattery);
			this.Controls.Add(this.lblCurrentDate);
			this.Controls.Add(this.lblHeader2);
			this.Controls.Add(this.lblStorage);
			this.Controls.Add(this.lblSerial);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblCopyright);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmAbout_KeyDown);
			this.Menu = this.mainMenu1;
			this.BackColor = System.Drawing.Color.White;
			this.Text = "frmAbout";
		}


		private void frmAbout_Load(object sender, System.EventArgs e)
		{
			try
			{
				menuItem1.Text = utility.MenuTitle("System", "About");
				mnuClose.Text = utility.GetGlobalString("Close");

				// Refreshed before any gobjInfo value is read, so storage, battery and serial
				// figures reflect the moment the form opens.
				utility.gobjInfo.Refresh("", false);

				lblCopyright.Text = utility.gobjInfo.CopyrightF;
				if (utility.gobjInfo.FriendlyName.Trim().Length > 0)
					lblHeader2.Text = utility.gobjInfo.FriendlyName.Trim() + " " + utility.gobjInfo.Product;
				else
					lblHeader2.Text = utility.gobjInfo.Product;

				// Factory mode shows three version values joined by "|" in place of the localised
				// instrument version line.
				if (utility.gobjInfo.FactoryMode)
					lblVersion.Text = "v:" + utility.gobjInfo.AppVersion
						+ "|" + utility.gobjSystem.Toshiba.FWVersion
						+ "|" + utility.gobjInfo.NKBinVersion;
				else 
					lblVersion.Text = string.Format(utility.GetGlobalString("Version: {0}"),
						utility.gobjInfo.InstrVersion);

				lblSerial.Text = string.Format(utility.GetGlobalString("Serial number: {0}"),
					utility.gobjInfo.SerialNumber);
				lblStorage.Text = string.Format(utility.GetGlobalString("Storage space: {0}% ({1} tests)"),
					utility.gobjInfo.StorageRemainingPerc,
					mintNumberOfTests);
				lblBattery.Text = string.Format(utility.GetGlobalString("Battery level: {0}%"),
					utility.gobjInfo.BatteryRemainingPerc);

				// The date uses the pattern stored in mcolDateFormatItems under the selected
				// DateFormat key, and the time is always appended as 24-hour HH:mm, for example
				// "... 14:05".
				lblCurrentDate.Text = string.Format(utility.GetGlobalString("Current date: {0}"),
					DateTime.Now.ToString((string)utility.gobjInfo.mcolDateFormatItems[utility.gobjInfo.DateFormat]))
					+ " " + DateTime.Now.ToString("HH:mm");

				BringToFront();

				utility.gobjSystem.ResetActivityTimer();
			}
			catch (System.Exception ex)
			{
				// On failure, the labels not yet reached keep their designer text, and the error
				// is only logged.
				utility.LogError("frmAbout._Load", ex.Message);
				return;
			}
		}

		private void mnuClose_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			Close();
		}

		private void frmAbout_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == Keys.Enter)
				Close();
		}

	}
}
