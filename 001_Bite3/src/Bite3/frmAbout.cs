/*
 * Shows a borderless information screen for the instrument. On load it refreshes utility.gobjInfo
 * and fills the labels with the header name, version, serial number, storage, battery and current
 * date and time. In factory mode only, it also shows the IP address. Captions pass through
 * utility.GetGlobalString, so translated format strings keep their {0} placeholders. The Close
 * menu item or the Return key closes the form, and loading, closing and key presses all reset the
 * system activity timer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Bite3
{
	/// <summary>
	/// Summary description for About.
	/// </summary>
	public class frmAbout : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblSerial;
        private System.Windows.Forms.Label lblStorage;
        private System.Windows.Forms.Label lblHeader2;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem mnuClose;
        /// <summary>
        /// Test count shown in the storage line. The caller must set it before the form loads,
        /// because only the Load handler reads it; left unset, it shows 0.
        /// </summary>
        public int mintNumberOfTests;
        private System.Windows.Forms.Label lblBattery;
        private System.Windows.Forms.Label lblCurrentDate;
        private System.Windows.Forms.Label lblIPAdd;

		public frmAbout()
		{
			InitializeComponent();
		}

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

		private void InitializeComponent()
		{
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblSerial = new System.Windows.Forms.Label();
            this.lblStorage = new System.Windows.Forms.Label();
            this.lblHeader2 = new System.Windows.Forms.Label();
            this.lblCurrentDate = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mnuClose = new System.Windows.Forms.MenuItem();
            this.lblBattery = new System.Windows.Forms.Label();
            this.lblIPAdd = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblVersion
            // 
            this.lblVersion.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular);
            this.lblVersion.Location = new System.Drawing.Point(8, 68);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(304, 20);
            this.lblVersion.Text = "Version:";
            // 
            // lblSerial
            // 
            this.lblSerial.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular);
            this.lblSerial.Location = new System.Drawing.Point(8, 96);
            this.lblSerial.Name = "lblSerial";
            this.lblSerial.Size = new System.Drawing.Size(304, 20);
            this.lblSerial.Text = "Serial number:";
            // 
            // lblStorage
            // 
            this.lblStorage.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular);
            this.lblStorage.Location = new System.Drawing.Point(8, 124);
            this.lblStorage.Name = "lblStorage";
            this.lblStorage.Size = new System.Drawing.Size(304, 20);
            this.lblStorage.Text = "Storage Space:";
            // 
            // lblHeader2
            // 
            this.lblHeader2.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Bold);
            this.lblHeader2.Location = new System.Drawing.Point(4, 28);
            this.lblHeader2.Name = "lblHeader2";
            this.lblHeader2.Size = new System.Drawing.Size(312, 28);
            this.lblHeader2.Text = "BITE 3";
            this.lblHeader2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblCurrentDate
            // 
            this.lblCurrentDate.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular);
            this.lblCurrentDate.Location = new System.Drawing.Point(8, 180);
            this.lblCurrentDate.Name = "lblCurrentDate";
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
            this.lblBattery.Name = "lblBattery";
            this.lblBattery.Size = new System.Drawing.Size(304, 20);
            this.lblBattery.Text = "Battery remaining:";
            // 
            // lblIPAdd
            // 
            this.lblIPAdd.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular);
            this.lblIPAdd.Location = new System.Drawing.Point(8, 209);
            this.lblIPAdd.Name = "lblIPAdd";
            this.lblIPAdd.Size = new System.Drawing.Size(304, 20);
            this.lblIPAdd.Text = "IP Address:";
            this.lblIPAdd.Visible = false;
            // 
            // frmAbout
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(320, 332);
            this.ControlBox = false;
            this.Controls.Add(this.lblIPAdd);
            this.Controls.Add(this.lblBattery);
            this.Controls.Add(this.lblCurrentDate);
            this.Controls.Add(this.lblHeader2);
            this.Controls.Add(this.lblStorage);
            this.Controls.Add(this.lblSerial);
            this.Controls.Add(this.lblVersion);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "frmAbout";
            this.Text = "frmAbout";
            this.Load += new System.EventHandler(this.frmAbout_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmAbout_KeyDown);
            this.ResumeLayout(false);
		}

		private void frmAbout_Load(object sender, System.EventArgs e)
		{
			try
			{
                this.menuItem1.Text = utility.MenuTitle("System", "About");
                this.mnuClose.Text = utility.GetGlobalString("Close");

                utility.gobjInfo.Refresh("", false);						// refresh date before date of birth read (init)
                // A name that is blank after trimming falls back to the product alone. Otherwise
                // the trimmed name and the product are joined by one space.
                if(utility.gobjInfo.FriendlyName.Trim().Length>0)
                    this.lblHeader2.Text = utility.gobjInfo.FriendlyName.Trim()+" "+utility.gobjInfo.Product;
                else
                    this.lblHeader2.Text = utility.gobjInfo.Product;
                // Factory mode puts the application, firmware and image versions on one line,
                // separated by '|'. Other modes show only the instrument version through the
                // translated format.
                if(utility.gobjInfo.FactoryMode)
                    this.lblVersion.Text = "v:"+utility.gobjInfo.AppVersion+"|"+utility.gobjSystem.Toshiba.FWVersion+"|"+
                        utility.gobjInfo.NKBinVersion;
                else
                    this.lblVersion.Text = String.Format(utility.GetGlobalString("Version: {0}"), utility.gobjInfo.InstrVersion);
                this.lblSerial.Text = String.Format(utility.GetGlobalString("Serial number: {0}"), utility.gobjInfo.SerialNumber);

                this.lblStorage.Text = String.Format(utility.GetGlobalString("Storage space: {0}% ({1} tests)"), utility.gobjInfo.StorageRemainingPerc, this.mintNumberOfTests);

                this.lblBattery.Text = String.Format(utility.GetGlobalString("Battery level: {0}%"), utility.gobjInfo.BatteryRemainingPerc);
                // The date part uses the format string stored in mcolDateFormatItems under the
                // current DateFormat key. The time is always appended in 24-hour HH:mm form, so
                // the line ends in something like " 14:05".
                this.lblCurrentDate.Text = String.Format(utility.GetGlobalString("Current date: {0}"),
                    System.DateTime.Now.ToString((string)utility.gobjInfo.mcolDateFormatItems[utility.gobjInfo.DateFormat])) +
                    " " + System.DateTime.Now.ToString("HH:mm");

                // Outside factory mode the IP label stays hidden. In factory mode the address is
                // looked up for the network name read from the registry under "Ident", "Name".
                if(utility.gobjInfo.FactoryMode)
                {
                    this.lblIPAdd.Visible = true;
                    string LanName = utility.ReadRegistry("Ident", "Name");
                    this.lblIPAdd.Text = utility.GetGlobalString("IP Address") + ": " + utility.zzsmGetIPAddress(LanName);
                }
                else
                    this.lblIPAdd.Visible = false;
                this.BringToFront();
                utility.gobjSystem.ResetActivityTimer();
            }
			catch(Exception ex)
			{
				// Any failure is logged and swallowed. The form stays open with whichever labels
				// were filled before the exception.
				utility.LogError("frmAbout._Load",  ex.Message);
			}
		}

		private void mnuClose_Click(object sender, System.EventArgs e)
		{		
            utility.gobjSystem.ResetActivityTimer();
			this.Close();
		}

		private void frmAbout_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            utility.gobjSystem.ResetActivityTimer();
            // Every key resets the activity timer, but only Return closes the form.
            if(e.KeyCode == System.Windows.Forms.Keys.Return)
    			this.Close();
		}
	}
}
