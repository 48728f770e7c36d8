/*
 * Shows a read-only status screen with battery-pack voltage, the leadset and CT connection, and,
 * in factory mode, the internal temperature. InitializeComponent lays out the menu and labels with
 * the temperature rows hidden. The Load handler then shows those rows if FactoryMode is true,
 * replaces the captions with strings from utility.GetGlobalString, and fills the values from the
 * Toshiba volts/temp read and clsTest.CheckConnection. Where either call returns false, its values
 * show "---". The Close menu item and the Enter key both reset the shared activity timer before
 * closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Bite3 
{	
	public class frmSystemStatus : System.Windows.Forms.Form
	{
		#region " Windows Form Designer generated code "

		public frmSystemStatus()
		{
			//This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuClose;

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		private System.Windows.Forms.Label lblTemperature;
		private System.Windows.Forms.Label lblTempValue;
		private System.Windows.Forms.Label lblTempUnits;
		private System.Windows.Forms.Label lblBattV;
		private System.Windows.Forms.Label lblBattValue;
		private System.Windows.Forms.Label lblBattUnits;
		private System.Windows.Forms.Label lblInternal;
		private System.Windows.Forms.Label lblVoltage;
		private System.Windows.Forms.Label lblLeadset;
		private System.Windows.Forms.Label lblCT;
		private System.Windows.Forms.Label lblLeadValue;
		private System.Windows.Forms.Label lblCTValue;
		private System.Windows.Forms.MenuItem mnuMain;

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuMain = new System.Windows.Forms.MenuItem();
			this.mnuClose = new System.Windows.Forms.MenuItem();
			this.lblTemperature = new System.Windows.Forms.Label();
			this.lblTempValue = new System.Windows.Forms.Label();
			this.lblTempUnits = new System.Windows.Forms.Label();
			this.lblBattV = new System.Windows.Forms.Label();
			this.lblBattValue = new System.Windows.Forms.Label();
			this.lblBattUnits = new System.Windows.Forms.Label();
			this.lblInternal = new System.Windows.Forms.Label();
			this.lblVoltage = new System.Windows.Forms.Label();
			this.lblLeadset = new System.Windows.Forms.Label();
			this.lblCT = new System.Windows.Forms.Label();
			this.lblLeadValue = new System.Windows.Forms.Label();
			this.lblCTValue = new System.Windows.Forms.Label();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnuMain);
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.mnuClose);
			this.mnuMain.Text = "System | Status";
			// 
			// mnuClose
			// 
			this.mnuClose.Text = "Close";
			this.mnuClose.Click += new EventHandler(this.mnuClose_Click);
			// 
			// lblTemperature
			// 
			this.lblTemperature.Font = new System.Drawing.Font("Verdana", 11.25F, FontStyle.Regular);
			this.lblTemperature.Location = new System.Drawing.Point(8, 160);
			this.lblTemperature.Size = new System.Drawing.Size(124, 20);
			this.lblTemperature.Text = "Temperature:";
			this.lblTemperature.TextAlign = ContentAlignment.MiddleLeft;
			this.lblTemperature.Visible = false;
			// 
			// lblTempValue
			// 
			this.lblTempValue.Font = new System.Drawing.Font("Verdana", 18F, FontStyle.Bold);
			this.lblTempValue.Location = new System.Drawing.Point(136, 152);
			this.lblTempValue.Size = new System.Drawing.Size(88, 29);
			this.lblTempValue.TextAlign = ContentAlignment.MiddleLeft;
			this.lblTempValue.Visible = false;
			// 
			// lblTempUnits
			// 
			this.lblTempUnits.Font = new System.Drawing.Font("Verdana", 12F, FontStyle.Bold);
			this.lblTempUnits.Location = new System.Drawing.Point(228, 156);
			this.lblTempUnits.Size = new System.Drawing.Size(28, 20);
			this.lblTempUnits.Visible = false;
			// 
			// lblBattV
			// 
			this.lblBattV.Font = new System.Drawing.Font("Verdana", 11.25F, FontStyle.Regular);
			this.lblBattV.Location = new System.Drawing.Point(8, 28);
			this.lblBattV.Size = new System.Drawing.Size(124, 20);
			this.lblBattV.Text = "Battery Pack";
			this.lblBattV.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// lblBattValue
			// 
			this.lblBattValue.Font = new System.Drawing.Font("Verdana", 18F, FontStyle.Bold);
			this.lblBattValue.Location = new System.Drawing.Point(136, 40);
			this.lblBattValue.Size = new System.Drawing.Size(88, 29);
			this.lblBattValue.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// lblBattUnits
			// 
			this.lblBattUnits.Font = new System.Drawing.Font("Verdana", 12F, FontStyle.Bold);
			this.lblBattUnits.Location = new System.Drawing.Point(228, 44);
			this.lblBattUnits.Size = new System.Drawing.Size(28, 20);
			// 
			// lblInternal
			// 
			this.lblInternal.Font = new System.Drawing.Font("Verdana", 11.25F, FontStyle.Regular);
			this.lblInternal.Location = new System.Drawing.Point(8, 140);
			this.lblInternal.Size = new System.Drawing.Size(124, 20);
			this.lblInternal.Text = "Internal";
			this.lblInternal.TextAlign = ContentAlignment.MiddleLeft;
			this.lblInternal.Visible = false;
			// 
			// lblVoltage
			// 
			this.lblVoltage.Font = new System.Drawing.Font("Verdana", 11.25F, FontStyle.Regular);
			this.lblVoltage.Location = new System.Drawing.Point(8, 48);
			this.lblVoltage.Size = new System.Drawing.Size(124, 20);
			this.lblVoltage.Text = "Voltage:";
			this.lblVoltage.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// lblLeadset
			// 
			this.lblLeadset.Font = new System.Drawing.Font("Verdana", 11.25F, FontStyle.Regular);
			this.lblLeadset.Location = new System.Drawing.Point(8, 80);
			this.lblLeadset.Size = new System.Drawing.Size(124, 20);
			this.lblLeadset.Text = "Leadset:";
			this.lblLeadset.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// lblCT
			// 
			this.lblCT.Font = new System.Drawing.Font("Verdana", 11.25F, FontStyle.Regular);
			this.lblCT.Location = new System.Drawing.Point(8, 112);
			this.lblCT.Size = new System.Drawing.Size(124, 20);
			this.lblCT.Text = "CT:";
			this.lblCT.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// lblLeadValue
			// 
			this.lblLeadValue.Font = new System.Drawing.Font("Verdana", 12F, FontStyle.Bold);
			this.lblLeadValue.Location = new System.Drawing.Point(136, 80);
			this.lblLeadValue.Size = new System.Drawing.Size(176, 20);
			// 
			// lblCTValue
			// 
			this.lblCTValue.Font = new System.Drawing.Font("Verdana", 12F, FontStyle.Bold);
			this.lblCTValue.Location = new System.Drawing.Point(136, 112);
			this.lblCTValue.Size = new System.Drawing.Size(176, 20);
			// 
			// frmSystemStatus
			// 
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(320, 330);
			this.Controls.Add(this.lblCTValue);
			this.Controls.Add(this.lblLeadValue);
			this.Controls.Add(this.lblCT);
			this.Controls.Add(this.lblLeadset);
			this.Controls.Add(this.lblVoltage);
			this.Controls.Add(this.lblInternal);
			this.Controls.Add(this.lblBattUnits);
			this.Controls.Add(this.lblBattValue);
			this.Controls.Add(this.lblBattV);
			this.Controls.Add(this.lblTempUnits);
			this.Controls.Add(this.lblTempValue);
			this.Controls.Add(this.lblTemperature);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ControlBox = false;
			this.Text = "frmSystemStatus";
			this.Load += new EventHandler(this.frmSystemStatus_Load);
			this.KeyDown += new KeyEventHandler(this.frmSystemStatus_KeyDown);
		}

		#endregion
		private void mnuClose_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			this.Close();
		}

		private void frmSystemStatus_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
            // Every key press resets the activity timer, but only Enter closes the form.
            if (e.KeyCode == Keys.Enter)
				this.Close();
		}

		private void frmSystemStatus_Load(object sender, System.EventArgs e)
		{			

			try
			{
				
				// The temperature value is still read and formatted when factory mode is off; it
				// just stays in hidden labels.
				if (utility.gobjInfo.FactoryMode == true)
				{
					lblInternal.Visible = true;
					lblTemperature.Visible = true;
					lblTempValue.Visible = true;
					lblTempUnits.Visible = true;					
				}

				//populate screen
				mnuMain.Text = utility.MenuTitle("System", "Status");
				mnuClose.Text = utility.GetGlobalString("Close");
				lblInternal.Text = utility.GetGlobalString("Internal");
				lblTemperature.Text = utility.GetGlobalString("Temperature:");
				lblBattV.Text = utility.GetGlobalString("Battery Pack");
				lblVoltage.Text = utility.GetGlobalString("Voltage:");
				lblLeadset.Text = utility.GetGlobalString("Leadset:");
				lblCT.Text = utility.GetGlobalString("CT:");

				float volts, temp;
				// ReadVoltsTemp is only called after UpdateVoltsTemp returns true, so a failed
				// update leaves both readings as "---" instead of reading stale values.
				if (utility.gobjSystem.Toshiba.UpdateVoltsTemp() == true)
				{
					utility.gobjSystem.Toshiba.ReadVoltsTemp(out volts, out temp);
					lblBattValue.Text = utility.FormatNumber(volts, enuUnits.None, true);
					lblBattUnits.Text = "V";
					
					// gobjInfo.Temperature is used as an index into mcolTempUnitsItems; any entry
					// other than "C" is treated as Fahrenheit.
					if ((string) utility.gobjInfo.mcolTempUnitsItems[utility.gobjInfo.Temperature] == "C")
						lblTempUnits.Text = "C";
					else
					{
						lblTempUnits.Text = "F";
						// The reading is converted from Celsius only in the Fahrenheit branch, so
						// the raw value is taken as Celsius.
						temp = utility.ConvertTempUnits("C", "F", temp);
					}
					lblTempValue.Text = utility.FormatNumber(temp, enuUnits.None, true);
				}
				else
				{
					lblBattValue.Text = "---";
					lblTempValue.Text = "---";
				}

				string strSerial;
				int conn, ct;
				// A ct of 0 shows "none" and any nonzero value shows "Standard".
				if (clsTest.CheckConnection(out strSerial, out conn, out ct) == true)
				{
					//ct
					if (ct == 0)
						lblCTValue.Text = utility.GetGlobalString("none");
					else
						lblCTValue.Text = utility.GetGlobalString("Standard");         
					//conn
					switch (conn)
					{
						// Connection codes 2 and 3, and any code outside 0, 1, 4, 5 and 6, fall to
						// "unknown".
						case 0:
						lblLeadValue.Text = utility.GetGlobalString("none");
							break;
						case 1:
							lblLeadValue.Text = utility.GetGlobalString("Dual Point");
							break;
						case 4:
							lblLeadValue.Text = utility.GetGlobalString("Amp/Burndy");
							break;
						case 5:
							lblLeadValue.Text = utility.GetGlobalString("Quick Disconnect");
							break;
						case 6:
							lblLeadValue.Text = utility.GetGlobalString("Kelvin Clips");
							break;
						default:
							lblLeadValue.Text = utility.GetGlobalString("unknown");
							break;
					}
				}
				else
				{
					lblLeadValue.Text = "---";
					lblCTValue.Text = "---";
				}

				//Bring to Front
				this.BringToFront();

				//reset activity timer
				utility.gobjSystem.ResetActivityTimer();
			}
			catch (Exception exc)
			{
				// An exception stops filling partway, so later labels keep their designer text and
				// the activity timer is not reset.
				utility.LogError("frmSystemStatus._Load",exc.Message);
			}			
		}	

	
	
	}//END CLASS DEFINITION frmSystemStatus
}
