/*
 * Shows a measured value from repeated tests as a timer-driven state machine. Each 250 ms tick
 * advances ExecStateMachine one step, unless the previous step is still running. A red-button
 * event from the shared message listener only sets a trigger flag, which the states consume to
 * toggle between waiting and measuring, and the LED follows the state. While measuring, each tick
 * checks the connection type and runs one test; an error is shown for three seconds before
 * measuring resumes. Menu Close only sets a request flag, and the close happens inside the state
 * machine.
 */
namespace Dalleno.CE.BITE3
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Threading;
	using System.Windows.Forms;
	using Dalleno.CE;

	public class frmAdjustLeadset : System.Windows.Forms.Form
	{
		/// <summary>
		/// Tick period in milliseconds. State 3's 12-tick error hold therefore lasts 12 × 250 =
		/// 3000 ms.
		/// </summary>
		private const int mINTERVAL = (int)250;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Label lblValue;
		private System.Windows.Forms.Label lblUnits;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label lblInstructions;

		private System.Windows.Forms.Timer mTimer;

		private clsTest mStrapTest;
		/// <summary>
		/// 0 sets up; 1 waits for start; 2 measures; 3 holds an error message; 4 resets the
		/// hardware interface after a failed connection check.
		/// </summary>
		private int mExecState;
		/// <summary>
		/// "" means no pending press; "T" marks a red-button press the state machine has not yet
		/// consumed.
		/// </summary>
		private string mTriggerStatus;
		/// <summary>
		/// True for the whole of ExecStateMachine, so a tick arriving meanwhile is skipped instead
		/// of re-entering.
		/// </summary>
		private bool mBusy;
		private bool mbRequestExit;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.MenuItem mnuClose;
		private int mErrCtr;

		public frmAdjustLeadset()
		{	
			InitializeComponent();

			mTimer = new System.Windows.Forms.Timer();
			mTimer.Tick += new System.EventHandler(ExecTimer);

			mExecState = 0;
			mTriggerStatus = "";
			mBusy = false;
			mbRequestExit= false;
			mErrCtr = 0;

			mStrapTest = new clsTest(3);

			// Removed again in Dispose, so the listener stops calling into this form once it is
			// disposed.
			utility.gobjMain.mclsMessageListener.ERedButton += new MessageListener.hRedButton(RedButtonDetected);
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);

			mTimer.Tick -= new System.EventHandler(ExecTimer);

			utility.gobjMain.mclsMessageListener.ERedButton -= new MessageListener.hRedButton(RedButtonDetected);
		}
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.mnuClose = new System.Windows.Forms.MenuItem();
			this.lblName = new System.Windows.Forms.Label();
			this.lblValue = new System.Windows.Forms.Label();
			this.lblUnits = new System.Windows.Forms.Label();
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblInstructions = new System.Windows.Forms.Label();
			this.lblStatus = new System.Windows.Forms.Label();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnuExit);
			// 
			// mnuExit
			// 
			this.mnuExit.MenuItems.Add(this.mnuClose);
			this.mnuExit.Text = "Exit";
			// 
			// mnuClose
			// 
			this.mnuClose.Text = "Close";
			this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);
			// 
			// lblName
			// 
			this.lblName.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold);
			this.lblName.Location = new System.Drawing.Point(4, 76);
			this.lblName.Size = new System.Drawing.Size(116, 24);
			this.lblName.Text = "Impedance:";
			this.lblName.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// lblValue
			// 
			this.lblValue.Font = new System.Drawing.Font("Verdana", 21.75F, System.Drawing.FontStyle.Bold);
			this.lblValue.Location = new System.Drawing.Point(124, 68);
			this.lblValue.Size = new System.Drawing.Size(116, 40);
			this.lblValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// lblUnits
			// 
			this.lblUnits.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold);
			this.lblUnits.Location = new System.Drawing.Point(244, 76);
			this.lblUnits.Size = new System.Drawing.Size(68, 24);
			this.lblUnits.Text = "mO";
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(64, 32);
			this.lblTitle.Size = new System.Drawing.Size(192, 20);
			this.lblTitle.Text = "Adjust Leadset";
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblInstructions
			// 
			this.lblInstructions.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
			this.lblInstructions.Location = new System.Drawing.Point(8, 128);
			this.lblInstructions.Size = new System.Drawing.Size(304, 20);
			this.lblInstructions.Text = "<< Press Red Button to Start >>";
			this.lblInstructions.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblStatus
			// 
			this.lblStatus.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
			this.lblStatus.Location = new System.Drawing.Point(24, 164);
			this.lblStatus.Size = new System.Drawing.Size(260, 20);
			// 
			// frmAdjustLeadset
			// 
			this.ControlBox = false;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ClientSize = new System.Drawing.Size(320, 389);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmAdjustLeadset_Closing);
			this.Load += new System.EventHandler(this.frmAdjustLeadset_Load);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.lblUnits);
			this.Controls.Add(this.lblValue);
			this.Controls.Add(this.lblName);
			this.Menu = this.mainMenu1;
			this.BackColor = System.Drawing.Color.White;
			this.Text = "frmAdjustLeadset";
		}
		#endregion
		private void frmAdjustLeadset_Load(object sender, System.EventArgs e)
		{
			mTriggerStatus = "";
			lblUnits.Text = "m" + Convert.ToChar(0x03A9);
			BringToFront();
			Focus();

			mExecState = 0;
			mTimer.Interval = mINTERVAL;
			mTimer.Enabled = true;
		}

		private void frmAdjustLeadset_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Stops further ticks so no state step runs while the form closes.
			mTimer.Enabled = false;			
		}

		public void RedButtonDetected()
		{
            // Only the first press is kept until it is consumed, so several presses between ticks
            // count as one.
            if (mTriggerStatus == "")
				mTriggerStatus = "T";
		}
		private void ExecStateMachine()
		{
			int iRes;
			string sReason;
			int i1;
			int i2;

			mBusy = true;

			switch(mExecState)
			{
				case 0:
					// Idle - wait for start test trigger
					mTriggerStatus = "";
					clsTest.SetLEDstate(LED.Red);
					mExecState = 1;
					break;
				case 1:
					// wait for start
					ProcessMenuRequests();
					// A pending press starts measuring. Close requests are handled only in states
					// 1 and 2, so a close asked for during an error hold or a reset waits until
					// the machine returns to one of them.
					if (mTriggerStatus == "T")
					{
						mTriggerStatus = "";
						lblInstructions.Text = "<< Press Red Button to Stop >>";
						clsTest.SetLEDstate(LED.Green);
						mExecState = 2;
					}
					break;
				case 2:
					// busy executing test
					ProcessMenuRequests();
					if (mTriggerStatus == "T")
					{
						// cancel
						mTriggerStatus = "";
						lblInstructions.Text = "<< Press Red Button to Start >>";
						clsTest.SetLEDstate(LED.Red);
						mExecState = 1;
					}
					else
					{
						// A false result sends the machine to state 4 to reset the interface.
						// Otherwise only "S" runs a test, the other listed codes show an error,
						// and an unlisted code leaves the state at 2 to check again on the next
						// tick.
						if (clsTest.CheckConnection(out sReason, out i1, out i2))
						{
							switch (sReason)
							{
								case "S":
									iRes = PerformTest();
									if (iRes != 0)
									{
										clsTest.SetLEDstate(LED.BlinkRed);
										lblStatus.Text = "ERR: Test Failed";
										mExecState = 3;
									}
									break;
								case "C":
									clsTest.SetLEDstate(LED.BlinkRed);
									lblStatus.Text = "ERR: Must Use Strap";
									mExecState = 3;
									break;
								case "R":
									clsTest.SetLEDstate(LED.BlinkRed);
									lblStatus.Text = "ERR: Must Use Strap";
									mExecState = 3;
									break;
								case "O":
									clsTest.SetLEDstate(LED.BlinkRed);
									lblStatus.Text = "ERR: Must Use Strap";
									mExecState = 3;
									break;
								case "E":
									clsTest.SetLEDstate(LED.BlinkRed);
									lblStatus.Text = "ERR: Internal Failure";
									mExecState = 3;
									break;
							}
						}
						else
						{
							clsTest.SetLEDstate(LED.BlinkRed);
							lblStatus.Text = "SYSTEM ERROR";
							mExecState = 4;
						}
					}
					break;
				// The pre-increment counts the current tick, so on the twelfth tick in this state
				// the message clears, the counter resets and measuring resumes.
				case 3:
					// Test fail, timeout 3 secs
					if (++mErrCtr >= 12)
					{
						lblStatus.Text = "";
						mErrCtr = 0;
						mExecState = 2;
					}
					break;
				// The reset is retried every tick until it succeeds. The machine then restarts at
				// state 0, which drops any pending press and sets the LED red.
				case 4:
					// Reset the Toshiba interface
					if (utility.gobjSystem.ResetToshiba())
					{
						lblStatus.Text = "";
						mExecState = 0;
					}
					break;
			}

			mBusy = false;
		}
		private void ExecTimer(object myObject, System.EventArgs myEventArgs)
		{
			if (!mBusy)
				ExecStateMachine();
		}
		private int PerformTest()
		{
			int iResult = 0;
			float fTime;
			float fVal;
			float fTemp;

			// set up test parameters
			mStrapTest.mTestParams.Isource = 2;
			mStrapTest.mTestParams.VGainIndex = 5;
			mStrapTest.mTestParams.IGainIndex = 0;
			mStrapTest.mTestParams.Offset = 0.81F;

			// The shown value is fVal / fTime × 1000; for example, fVal 0.5 and fTime 2 give 250.
			// A failed test shows "---" and returns 3, and the caller treats any nonzero result as
			// an error.
			if (mStrapTest.DoTest(false, out fTime, out fVal, out fTemp))
				lblValue.Text = utility.FormatNumber((fVal / fTime * 1000), enuUnits.None, true);
			else
			{
				lblValue.Text = "---";
				iResult = 3;
			}

			return iResult;
		}
		private void ProcessMenuRequests()
		{
			// Consumes the flag set by mnuClose_Click. It is cleared before Close so it cannot
			// trigger again.
			if (mbRequestExit)
			{
				mbRequestExit = false;
				Close();
			}
		}
		private void mnuClose_Click(object sender, System.EventArgs e)
		{
			mbRequestExit = true;
		}
	}
}
