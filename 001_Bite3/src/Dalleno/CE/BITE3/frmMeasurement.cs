/*
 * Runs a handheld battery-test screen. It measures either cell and strap impedance with DC volts,
 * or ripple and float currents, and a 250 ms timer drives it through ExecStateMachine. Each tick
 * polls the leadset connection and trigger through clsTest, waits for a trigger, then calls
 * PerformCellTest, PerformStrapTest or PerformCurrentTest. Those methods run auto-gain loops,
 * update the labels and, when mclsStringTest is set, write into its record list. Menu clicks and
 * the red-button event only set flags, which ProcessMenuRequests consumes from inside the state
 * machine, so dialogs, mode switches, saving and closing happen between measurements. User actions
 * and measurements reset a power timer, and CheckPowerTimer turns the device off after the
 * configured idle seconds.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Dalleno.CE.BITE3;
using DeviceIO;
using Microsoft.WindowsCE.Forms;

namespace Dalleno.CE.BITE3
{
	/// <summary>
	/// Summary description for frmMeasurement.
	/// </summary>
	public class frmMeasurement : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Label lblCellStrap;
		private System.Windows.Forms.Label lblRec1;
		private System.Windows.Forms.Label lblRec2;
		private System.Windows.Forms.VScrollBar vScrollBar1;
		private System.Windows.Forms.MainMenu mainMenu1;
		public System.Windows.Forms.MenuItem mnuMain;
		private System.Windows.Forms.MenuItem mnuSave;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.MenuItem mnuComments;
		private System.Windows.Forms.MenuItem mnuSep2;
		private System.Windows.Forms.MenuItem mnuDiscard;
		private System.Windows.Forms.MenuItem mnuSep1;
		private System.Windows.Forms.Label lblCT;
		private System.Windows.Forms.Label lblValue1;
		private System.Windows.Forms.Label lblValue2;
		private System.Windows.Forms.Label lblDescription2;
		private System.Windows.Forms.Label lblDescription3;
		private System.Windows.Forms.Label lblValue3;
		private System.Windows.Forms.Label lblDescription1;
		private System.Windows.Forms.Label lblUnits3;
		private System.Windows.Forms.Label lblUnits2;
		private System.Windows.Forms.Label lblUnits1;
		private System.Windows.Forms.TextBox textValue1;
		private System.Windows.Forms.MenuItem mnuMeasure;
		private System.Windows.Forms.Label lblLowBatt;


		/// <summary>
		/// Timer period in milliseconds. The tick counters below count in these units, so the
		/// 12-tick error hold lasts about 3 seconds, the 40-tick continuous delay about 10 seconds,
		/// and the 8-tick post-current delay about 2 seconds.
		/// </summary>
		private const Int32 mINTERVAL = 250;
		/// <summary>
		/// mINOM and mIDEV bound the accepted test current: fI / mINOM must lie between mINOM and
		/// mIDEV + 1. With both at 0.5, any fI below 0.25 or above 0.75 gives error 4.
		/// </summary>
		private const float mINOM = 0.5F;
		private const float mIDEV = 0.5F;
		/// <summary>
		/// Marks a current value that was not measured. PerformCurrentTest compares against it with
		/// &gt; to tell measured values apart from unset ones.
		/// </summary>
		private const float mBADVALUE = -999;
		/// <summary>
		/// Smallest float-test DC voltage (mMINDCV) and lead voltage (mMINACV) accepted when
		/// deriving currents. Smaller readings leave the value at mBADVALUE, and the result becomes
		/// error 5.
		/// </summary>
		private const float mMINDCV = 0.001F;
		private const float mMINACV = 0.00005F;

		/// <summary>
		/// String test that receives the measurements. When it is null the form measures
		/// standalone: Load removes the record-related menu items, and nothing is stored.
		/// </summary>
		public clsStringTest mclsStringTest;

		private clsANKeypad mobjANKeypad;
		/// <summary>
		/// Test objects created once and reused for every cell, strap and DC measurement.
		/// PerformCurrentTest instead creates and disposes a fresh object in mCurrentTest for each
		/// of its phases.
		/// </summary>
		private clsTest mCellTest;
		private clsTest mStrapTest;
		private clsTest mDCTest;
		private clsTest mCurrentTest;
		private clsTest mCTCellTest;
		private clsTest mCTStrapTest;

		private System.Windows.Forms.Timer mTimer;
		/// <summary>
		/// DateTime ticks of the last activity. CheckPowerTimer ignores the value while it is 0.
		/// </summary>
		private Int64 mlResetTime;

		private string test_Impedance;
		private float test_DcVolts;
		private string test_Test = " ";
		private string test_Temperature = "";
		private string test_Error = " ";
		private float test_Ripple;
		private float test_Float;

		private Int32 testCounter = 1;

		/// <summary>
		/// Step of ExecStateMachine: 0 checks the connection, 1 resets and searches, 2 polls and
		/// measures, 3 shows a result, 4 holds an error, 5 handles a system error, 6 and 7 follow a
		/// current measurement.
		/// </summary>
		private Int32 mExecState;
		/// <summary>
		/// Sub-state used while the port reports "L": 0 searching, 1 waiting for a first trigger, 2
		/// waiting for a confirming trigger. At 3, an "L" port is handled as a strap connection.
		/// </summary>
		private Int32 miTrigState;
		/// <summary>
		/// Trigger latch holding "" or "T". The red button, a CheckTrigger status of "1" or
		/// auto-trigger set it, and it is cleared once a measurement or a state reset consumes it.
		/// </summary>
		private string mTriggerStatus;
		/// <summary>
		/// Re-entrancy guard. It is true for the whole ExecStateMachine pass, so timer ticks that
		/// arrive while a message box or dialog from that pass is pumping messages do not start a
		/// nested pass.
		/// </summary>
		private bool mBusy;

		/// <summary>
		/// True selects impedance mode (cell and strap) and false selects current mode (ripple and
		/// float). A Measure-menu request toggles it.
		/// </summary>
		private bool mbMeasure;
		/// <summary>
		/// mErrCtr times the error hold in state 4, mDlyCtr times continuous re-measuring in state
		/// 3, and mDlyCtr2 times the delay in states 6 and 7. State 1 sets all three back to zero.
		/// </summary>
		private Int32 mErrCtr;
		private Int32 mDlyCtr;
		private Int32 mDlyCtr2;

		/// <summary>
		/// Leadset id from CheckConnection. Only id 1 is polled and re-armed through CheckTrigger.
		/// </summary>
		private Int32 miLeadset;

		/// <summary>
		/// Selects which of the two record rows shows the scroll bar's selected slot: 0 puts it in
		/// lblRec1, 1 puts it in lblRec2.
		/// </summary>
		private Int32 mScrollPos;
		/// <summary>
		/// True when the next measurement overwrites the selected existing record instead of
		/// appending a new one. The row marker then reads "&gt;&gt;&gt;" instead of "&gt;".
		/// </summary>
		private bool mbEdit;
		/// <summary>
		/// True while a cell or strap connection is being handled. The key handlers ignore
		/// navigation and temperature entry during that time.
		/// </summary>
		private bool mbTestRunning;

		/// <summary>
		/// Requests set by the menu handlers. ProcessMenuRequests consumes them, at most one per
		/// call.
		/// </summary>
		private bool mbRequestDiscard;
		private bool mbRequestComments;
		private bool mbRequestCurrent;
		private bool mbRequestSave;
		private bool mbRequestCancel;
		/// <summary>
		/// Set when SaveStringTest returns false, so the Closing handler keeps the temporary
		/// records.
		/// </summary>
		private bool mbSaveFailed;

		/// <summary>
		/// bDisplayMode picks the starting mode: true for impedance, false for current. The timer
		/// is only created here; Load sets its interval and starts it.
		/// </summary>
		public frmMeasurement(bool bDisplayMode)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			mlResetTime = 0;

			mTimer = new System.Windows.Forms.Timer();
			mTimer.Tick += new EventHandler(this.ExecTimer);

			mExecState = 0;
			miTrigState = 0;
			mErrCtr = 0;
			mDlyCtr = 0;
			mDlyCtr2 = 0;
			mTriggerStatus = "";
			mBusy = false;

			mbMeasure = bDisplayMode;

			miLeadset = 0;

			mScrollPos = 0;
			mbEdit = false;
			mbTestRunning = false;

			mbRequestDiscard = false;
			mbRequestComments = false;
			mbRequestCurrent = false;
			mbRequestSave = false;
			mbRequestCancel = false;

			mCellTest = new clsTest(enuTestType.Cell);
			mStrapTest = new clsTest(enuTestType.Strap);
			mDCTest = new clsTest(enuTestType.DC);
			mCTCellTest = new clsTest(enuTestType.CTStrap);
			mCTStrapTest = new clsTest(enuTestType.CTStrap);

			// The red button only latches the trigger flag, and the measurement itself starts on a
			// later timer tick. Dispose removes this subscription again.
			utility.gobjMain.mclsMessageListener.ERedButton += new MessageListener.hRedButton(this.RedButtonDetected);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );

			// Unhooking both handlers stops the shared message listener from keeping a reference
			// to this form and calling into it after disposal.
			mTimer.Tick -= new EventHandler(this.ExecTimer);
			utility.gobjMain.mclsMessageListener.ERedButton -= new MessageListener.hRedButton(this.RedButtonDetected);
		}

		/// <summary>
		/// Lays out the controls for a 320x312 client area. lblLowBatt overlaps the lblRec1/lblRec2
		/// rows, so the code shows either the low-battery banner or the record rows, never both.
		/// </summary>
		private void InitializeComponent()
		{
      this.lblValue1 = new System.Windows.Forms.Label();
      this.lblValue2 = new System.Windows.Forms.Label();
      this.lblDescription2 = new System.Windows.Forms.Label();
      this.lblDescription3 = new System.Windows.Forms.Label();
      this.lblStatus = new System.Windows.Forms.Label();
      this.lblCellStrap = new System.Windows.Forms.Label();
      this.lblRec1 = new System.Windows.Forms.Label();
      this.lblRec2 = new System.Windows.Forms.Label();
      this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
      this.lblValue3 = new System.Windows.Forms.Label();
      this.lblDescription1 = new System.Windows.Forms.Label();
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.mnuMain = new System.Windows.Forms.MenuItem();
      this.mnuDiscard = new System.Windows.Forms.MenuItem();
      this.mnuComments = new System.Windows.Forms.MenuItem();
      this.mnuSep1 = new System.Windows.Forms.MenuItem();
      this.mnuMeasure = new System.Windows.Forms.MenuItem();
      this.mnuSep2 = new System.Windows.Forms.MenuItem();
      this.mnuSave = new System.Windows.Forms.MenuItem();
      this.mnuCancel = new System.Windows.Forms.MenuItem();
      this.lblCT = new System.Windows.Forms.Label();
      this.lblUnits3 = new System.Windows.Forms.Label();
      this.lblUnits2 = new System.Windows.Forms.Label();
      this.lblUnits1 = new System.Windows.Forms.Label();
      this.textValue1 = new System.Windows.Forms.TextBox();
      this.lblLowBatt = new System.Windows.Forms.Label();
      // 
      // lblValue1
      // 
      this.lblValue1.Font = new System.Drawing.Font("Verdana", 18F, System.Drawing.FontStyle.Bold);
      this.lblValue1.Location = new System.Drawing.Point(120, 28);
      this.lblValue1.Size = new System.Drawing.Size(100, 32);
      // 
      // lblValue2
      // 
      this.lblValue2.Font = new System.Drawing.Font("Verdana", 21.75F, System.Drawing.FontStyle.Bold);
      this.lblValue2.Location = new System.Drawing.Point(120, 68);
      this.lblValue2.Size = new System.Drawing.Size(112, 40);
      this.lblValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // lblDescription2
      // 
      this.lblDescription2.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold);
      this.lblDescription2.Location = new System.Drawing.Point(0, 76);
      this.lblDescription2.Size = new System.Drawing.Size(116, 24);
      this.lblDescription2.Text = "Impedance:";
      this.lblDescription2.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // lblDescription3
      // 
      this.lblDescription3.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold);
      this.lblDescription3.Location = new System.Drawing.Point(0, 124);
      this.lblDescription3.Size = new System.Drawing.Size(116, 24);
      this.lblDescription3.Text = "DC Volts:";
      this.lblDescription3.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // lblStatus
      // 
      this.lblStatus.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Regular);
      this.lblStatus.Location = new System.Drawing.Point(4, 212);
      this.lblStatus.Size = new System.Drawing.Size(240, 24);
      this.lblStatus.Text = "No connection";
      // 
      // lblCellStrap
      // 
      this.lblCellStrap.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Regular);
      this.lblCellStrap.Location = new System.Drawing.Point(248, 212);
      this.lblCellStrap.Size = new System.Drawing.Size(68, 24);
      this.lblCellStrap.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // lblRec1
      // 
      this.lblRec1.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
      this.lblRec1.Location = new System.Drawing.Point(6, 168);
      this.lblRec1.Size = new System.Drawing.Size(290, 20);
      // 
      // lblRec2
      // 
      this.lblRec2.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
      this.lblRec2.Location = new System.Drawing.Point(6, 188);
      this.lblRec2.Size = new System.Drawing.Size(290, 20);
      // 
      // vScrollBar1
      // 
      this.vScrollBar1.LargeChange = 1;
      this.vScrollBar1.Location = new System.Drawing.Point(296, 168);
      this.vScrollBar1.Maximum = 1;
      this.vScrollBar1.Size = new System.Drawing.Size(20, 40);
      // 
      // lblValue3
      // 
      this.lblValue3.Font = new System.Drawing.Font("Verdana", 21.75F, System.Drawing.FontStyle.Bold);
      this.lblValue3.Location = new System.Drawing.Point(120, 116);
      this.lblValue3.Size = new System.Drawing.Size(112, 40);
      this.lblValue3.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // lblDescription1
      // 
      this.lblDescription1.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold);
      this.lblDescription1.Location = new System.Drawing.Point(0, 36);
      this.lblDescription1.Size = new System.Drawing.Size(116, 24);
      this.lblDescription1.Text = "Number:";
      this.lblDescription1.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // mainMenu1
      // 
      this.mainMenu1.MenuItems.Add(this.mnuMain);
      // 
      // mnuMain
      // 
      this.mnuMain.MenuItems.Add(this.mnuDiscard);
      this.mnuMain.MenuItems.Add(this.mnuComments);
      this.mnuMain.MenuItems.Add(this.mnuSep1);
      this.mnuMain.MenuItems.Add(this.mnuMeasure);
      this.mnuMain.MenuItems.Add(this.mnuSep2);
      this.mnuMain.MenuItems.Add(this.mnuSave);
      this.mnuMain.MenuItems.Add(this.mnuCancel);
      this.mnuMain.Text = "Measure | New Test";
      // 
      // mnuDiscard
      // 
      this.mnuDiscard.Text = "Discard Measurement";
      this.mnuDiscard.Click += new System.EventHandler(this.mnuDiscard_Click);
      // 
      // mnuComments
      // 
      this.mnuComments.Text = "Comments";
      this.mnuComments.Click += new System.EventHandler(this.mnuComments_Click);
      // 
      // mnuSep1
      // 
      this.mnuSep1.Text = "-";
      // 
      // mnuMeasure
      // 
      this.mnuMeasure.Text = "Measure Current";
      this.mnuMeasure.Click += new System.EventHandler(this.mnuCurrent_Click);
      // 
      // mnuSep2
      // 
      this.mnuSep2.Text = "-";
      // 
      // mnuSave
      // 
      this.mnuSave.Text = "Save and Close";
      this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
      // 
      // mnuCancel
      // 
      this.mnuCancel.Text = "Cancel and Close";
      this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
      // 
      // lblCT
      // 
      this.lblCT.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold);
      this.lblCT.Location = new System.Drawing.Point(260, 28);
      this.lblCT.Size = new System.Drawing.Size(56, 24);
      // 
      // lblUnits3
      // 
      this.lblUnits3.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold);
      this.lblUnits3.Location = new System.Drawing.Point(236, 124);
      this.lblUnits3.Size = new System.Drawing.Size(80, 24);
      this.lblUnits3.Text = "V";
      // 
      // lblUnits2
      // 
      this.lblUnits2.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold);
      this.lblUnits2.Location = new System.Drawing.Point(236, 76);
      this.lblUnits2.Size = new System.Drawing.Size(80, 24);
      this.lblUnits2.Text = "mΩ";
      // 
      // lblUnits1
      // 
      this.lblUnits1.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold);
      this.lblUnits1.Location = new System.Drawing.Point(220, 36);
      this.lblUnits1.Size = new System.Drawing.Size(28, 24);
      this.lblUnits1.Text = "F";
      // 
      // textValue1
      // 
      this.textValue1.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Bold);
      this.textValue1.Location = new System.Drawing.Point(124, 32);
      this.textValue1.Size = new System.Drawing.Size(88, 31);
      this.textValue1.Text = "";
      this.textValue1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textValue1_KeyDown);
      // 
      // lblLowBatt
      // 
      this.lblLowBatt.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold);
      this.lblLowBatt.Location = new System.Drawing.Point(16, 176);
      this.lblLowBatt.Size = new System.Drawing.Size(268, 20);
      this.lblLowBatt.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      // 
      // frmMeasurement
      // 
      this.BackColor = System.Drawing.Color.White;
      this.ControlBox = false;
      this.ClientSize = new System.Drawing.Size(320, 312);
      this.Controls.Add(this.lblLowBatt);
      this.Controls.Add(this.textValue1);
      this.Controls.Add(this.lblUnits1);
      this.Controls.Add(this.lblUnits2);
      this.Controls.Add(this.lblUnits3);
      this.Controls.Add(this.lblCT);
      this.Controls.Add(this.lblDescription1);
      this.Controls.Add(this.lblValue3);
      this.Controls.Add(this.vScrollBar1);
      this.Controls.Add(this.lblRec2);
      this.Controls.Add(this.lblRec1);
      this.Controls.Add(this.lblCellStrap);
      this.Controls.Add(this.lblStatus);
      this.Controls.Add(this.lblDescription3);
      this.Controls.Add(this.lblDescription2);
      this.Controls.Add(this.lblValue2);
      this.Controls.Add(this.lblValue1);
      this.Menu = this.mainMenu1;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Text = "frmMeasurement";
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMeasurement_KeyDown);
      this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMeasurement_Closing);
      this.Load += new System.EventHandler(this.frmMeasurement_Load);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmMeasurement_Paint);
    }

		private void frmMeasurement_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			System.Drawing.Pen myPen = new System.Drawing.Pen(System.Drawing.Color.Black);

			// The horizontal lines at y 166 and 210 frame the two record rows, which sit at y 168
			// and 188. The vertical line at x 246 separates lblStatus from lblCellStrap.
			e.Graphics.DrawLine(myPen, 0, 166, 323, 166);
			e.Graphics.DrawLine(myPen, 0, 210, 323, 210);
			e.Graphics.DrawLine(myPen, 246, 210, 246, 245);
		}

		private void frmMeasurement_Load(object sender, System.EventArgs e)
		{
			// Menu texts go through GetGlobalString so they show in the configured language.
			mnuDiscard.Text = utility.GetGlobalString("Discard Measurement");
			mnuComments.Text = utility.GetGlobalString("Comments");
			// The Measure item offers a switch to the other mode, so its text depends on the
			// starting mode.
			mnuMeasure.Text = mbMeasure ? utility.GetGlobalString("Measure Current") : utility.GetGlobalString("Measure Impedance");
			mnuSave.Text = utility.GetGlobalString("Save and Close");
			mnuCancel.Text = utility.GetGlobalString("Cancel and Close");

			// Attaches the keypad helper to textValue1, which is used for ambient-temperature
			// entry in current mode.
			mobjANKeypad = new clsANKeypad(false);
			mobjANKeypad.Setup(textValue1);

			// Starts with an empty range; UpdateScrollBar later sizes it to the record list.
			vScrollBar1.Minimum = 0;
			vScrollBar1.Maximum = 0;
			vScrollBar1.Value = 0;

			lblRec1.Text = "";
			lblRec2.Text = "";
			lblLowBatt.Text = "";
			lblValue1.Text = "";
			lblValue2.Text = "";
			lblValue3.Text = "";
			lblCellStrap.Text = "";

			mTriggerStatus = "";

			// InitScreen shows or hides controls for the current mode before the status text is
			// set.
			InitScreen();
			lblStatus.Text = utility.GetGlobalString("Initializing...");

			// Without a string test there is nothing to discard, comment on or save, so only
			// Measure and Cancel remain in the menu.
			if (mclsStringTest == null)
			{
				mnuMain.MenuItems.Remove(mnuDiscard);
				mnuMain.MenuItems.Remove(mnuSave);
				mnuMain.MenuItems.Remove(mnuComments);
				mnuMain.MenuItems.Remove(mnuSep1);
			}
			else
			{
				// Shows any records already in the string test and selects the empty slot after
				// the last one.
				UpdateScrollBar();
				// TmpAddRecord receives an empty number here, as it also does after
				// PerformCurrentTest writes string-level values.
				mclsStringTest.TmpAddRecord("");
				// Example: Site "A1" and String "3" give the title "Measure | New Test [A1 | 3]";
				// an empty Site gives "Measure | New Test [3]".
				if (mclsStringTest.Site != "")
					mnuMain.Text += " [" + mclsStringTest.Site + " | " + mclsStringTest.String + "]";
				else
					mnuMain.Text += " [" + mclsStringTest.String + "]";
			}

			this.BringToFront();

			mExecState = 0;

			// Arms the idle timer before the first tick, so idle time counts from when the form
			// loads.
			ResetPowerTimer();
			mTimer.Interval = mINTERVAL;
			mTimer.Enabled = true;
		}

		/// <summary>
		/// Only sets a flag. The cancel runs on a later tick, and only in states 2, 3, 6 or 7,
		/// which call ProcessMenuRequests; during states 4 and 5 it stays pending.
		/// </summary>
		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			ResetPowerTimer();
			mbRequestCancel = true;
		}

		private void mnuSave_Click(object sender, System.EventArgs e)
		{
			ResetPowerTimer();
			mbRequestSave = true;
		}

		/// <summary>
		/// Any key counts as activity for both the system activity timer and this form's power
		/// timer, even when the key is then ignored.
		/// </summary>
		private void frmMeasurement_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			ResetPowerTimer();

			// Navigation is ignored while a test is running and when no string test is attached,
			// because there are no records to move through.
			if ((!mbTestRunning) && (mclsStringTest != null))
			{
				if (mbMeasure)
				{
					// 39->Right Arrow 37->Left Arrow 38->Up Arrow 40->Down Arrow
					switch (e.KeyValue)
					{
						case 38:
							if (!mbEdit)
							{
								// Up moves the marker row and the scroll value separately, each
								// within its own bounds. Example: with 3 records, Value 3 and
								// mScrollPos 1, Up gives mScrollPos 0 and Value 2, so lblRec1
								// shows record 2 with the marker.
								if (mScrollPos > 0)
									mScrollPos--;
								if (vScrollBar1.Value > vScrollBar1.Minimum)
									vScrollBar1.Value -= 1;
							}
							break;
						case 40:
							if (!mbEdit)
							{
								// Down mirrors Up. mScrollPos is capped at 1 and Value at Maximum,
								// the empty slot after the last record.
								if (mScrollPos < 1)
									mScrollPos++;
								if (vScrollBar1.Value < vScrollBar1.Maximum)
									vScrollBar1.Value += 1;
							}
							break;
						case 37:
							// Left always leaves edit mode, so the next measurement is appended.
							mbEdit = false;
							break;
						case 39:
							// Edit mode is entered only on an existing record. Value equal to
							// Maximum is the empty slot after the last record, so Right does
							// nothing there.
							if (vScrollBar1.Value < vScrollBar1.Maximum)
								mbEdit = true;
							break;
					}
					// Redraws both record rows after any arrow key.
					UpdateScrollView();
				}
				else
				{
					// In current mode, Enter moves focus to the temperature box.
					if (e.KeyValue == 13)
						textValue1.Focus();
				}
			}
		}

		/// <summary>
		/// In current mode, Enter stores the typed temperature with its unit in the string test and
		/// updates the temporary record. Focus then returns to the form, so later keys reach
		/// frmMeasurement_KeyDown again.
		/// </summary>
		private void textValue1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			ResetPowerTimer();

			if ((!mbMeasure) && (!mbTestRunning) && (mclsStringTest != null) && (e.KeyValue == 13))
			{
				mclsStringTest.AmbientTemperature = ReadAmbientTemp();
				mclsStringTest.TmpModifyRecord("");
				this.Focus();
			}
		}

		private void frmMeasurement_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Stopping the timer first keeps ticks from running the state machine while the form
			// closes.
			mTimer.Enabled = false;

			mobjANKeypad = null;
			// Temporary records are removed on every close, except after a save that failed.
			if (!mbSaveFailed && clsStringTest.TmpExists()) clsStringTest.TmpDeleteAll();
		}

		private void mnuComments_Click(object sender, System.EventArgs e)
		{
			ResetPowerTimer();
			mbRequestComments = true;
		}

		/// <summary>
		/// Latches a trigger without overwriting an existing latch, so several presses before the
		/// state machine reacts count as one.
		/// </summary>
		public void RedButtonDetected()
		{
			if (mTriggerStatus == "") mTriggerStatus = "T";
		}

		/// <summary>
		/// Runs one step per timer tick. Some states jump into others within the same tick via goto
		/// case: 1 into 2, 2 into 3 after a good measurement, and 3, 6 and 7 back into 1. mBusy
		/// stays true for the whole pass, including any dialog opened on the way.
		/// </summary>
		private void ExecStateMachine()
		{
			mBusy = true;

			switch (mExecState)
			{
				case 0:
					mbTestRunning = false;

					string mstrPort;
					Int32 miId;
					Int32 miCTId;

					string mstrStatus;
					string mstrUpdate;
					lblStatus.Text = utility.GetGlobalString("Checking Leadset...");
					// CheckConnection returns the port letter, leadset id and CT id. A false
					// return, or a failed trigger re-arm for leadset 1, goes to the system-error
					// state 5.
					if (clsTest.CheckConnection(out mstrPort, out miId, out miCTId))
					{
						miLeadset = miId;
						mExecState = 1;
						// Clears any trigger latched before the connection was confirmed, so it
						// cannot start a measurement.
						mTriggerStatus = "";

						if ((miLeadset == 1) && (!clsTest.CheckTrigger(true, out mstrUpdate)))
							mExecState = 5;
					}
					else
						mExecState = 5;
					break;
				case 1:
					// Scanning for leadset
					mbTestRunning = false;

					// Reset on every entry to state 1, so an error hold, a continuous delay or a
					// confirm sequence always restarts from zero.
					miTrigState = 0;
					mErrCtr = 0;
					mDlyCtr = 0;
					mDlyCtr2 = 0;

					lblStatus.Text = utility.GetGlobalString("Searching...");
					clsTest.SetLEDstate(LED.Red);

					// Update battery voltage
					utility.gobjSystem.Toshiba.UpdateVoltsTemp();
					if (utility.gobjSystem.mbLogVT) utility.gobjSystem.Toshiba.LogVoltsTemp();
					// When CheckBatteryVoltage returns true, the low-battery banner replaces the
					// record rows in their shared area. The next UpdateScrollView hides the banner
					// again.
					if (utility.gobjSystem.Toshiba.CheckBatteryVoltage())
					{
						lblRec1.Hide();
						lblRec2.Hide();
						lblLowBatt.Text = "*** " + utility.GetGlobalString("LOW BATTERY") + " ***";
						lblLowBatt.Show();
					}

					// Falls straight into state 2, so the first poll happens in the same tick.
					mExecState = 2;
					goto case 2;
				case 2:
					// Detect leadset
					ProcessMenuRequests();

					// Polls the trigger for leadset 1 only while nothing is latched. A status of
					// "1" latches it, and a failed read goes to state 5 and ends the pass.
					if ((mTriggerStatus != "T") && (miLeadset == 1))
					{
						string mstrStatus1;
						if (clsTest.CheckTrigger(false, out mstrStatus1))
						{
							if (mstrStatus1 == "1")
								mTriggerStatus = "T";
						}
						else
						{
							mExecState = 5;
							break;
						}
					}

					if (clsTest.CheckConnection(out mstrPort, out miId, out miCTId))
					{
						// An id of 0 keeps the previously known leadset.
						if (miId > 0)
							miLeadset = miId;

						// Shows the CT marker whenever CheckConnection reports a nonzero CT id.
						lblCT.Text = ((miCTId == 0) ? "  " : "<CT>");

						// After the confirm sequence (miTrigState 3) an "L" port is handled as a
						// strap, so a strap can be measured while the port still reports "L".
						if ((mstrPort == "L") && (miTrigState == 3))
							mstrPort = "S";

						// bInvalid marks an edit whose selected record type does not match the
						// connection, either a strap record while a cell is connected or the
						// reverse.
						bool bNoise = false;
						bool bInvalid = false;
						switch (mstrPort)
						{
							case "L":
								mbTestRunning = false;

								// Two separate triggers are needed before the strap path is
								// forced. Each pass advances at most one sub-state.
								switch (miTrigState)
								{
									case 0:
										lblCellStrap.Text = "";
										clsTest.SetLEDstate(LED.Red);
										lblStatus.Text = utility.GetGlobalString("Searching...");
										miTrigState++;
										break;
									case 1:
										// The first trigger asks for confirmation and clears the
										// latch, so only a later, separate trigger can move to
										// sub-state 3.
										if (mTriggerStatus == "T")
										{
											lblCellStrap.Text = "";
											clsTest.SetLEDstate(LED.BlinkRed);
											lblStatus.Text = "*** " + utility.GetGlobalString("Confirm Strap") + " ***";
											mTriggerStatus = "";

											if ((miLeadset == 1) && (!clsTest.CheckTrigger(true, out mstrStatus)))
												mExecState = 5;

											miTrigState++;
										}
										break;
									case 2:
										if (mTriggerStatus == "T")
											miTrigState++;
										break;
									case 3:
										break;
									default:
										// Any value outside 0 to 3 restarts the search at
										// sub-state 0.
										miTrigState = 0;
										break;
								}
								break;
							case "C":
								// Connection with a cell. Resetting miTrigState means a later "L"
								// starts the confirm sequence from the beginning.
								mbTestRunning = true;

								miTrigState = 0;

								stDataRecord mclsData;

								lblCellStrap.Text = utility.GetGlobalString("Cell");
								ResetPowerTimer();

								// In impedance mode the old values are cleared as soon as a cell
								// is connected; current mode clears them only when the trigger
								// arrives.
								if (mbMeasure)
								{
									// Clear old measurement before starting new one
									lblValue2.Text = "";
									lblValue3.Text = "";
								}

								// Predict Cell Number for string
								if (mclsStringTest != null)
								{
									// The number is only predicted here for display, and
									// PerformCellTest builds the record again. Example: if the
									// last record is cell 7, the display shows cell 8; in edit
									// mode it shows the selected record's own number.
									mclsData = new stDataRecord();
									mclsData.CellNumber = 1;

									if (mclsStringTest.mcolRecords.Count > 0)
									{
										if (mbEdit)
										{
											// Modify cell number on current record
											stDataRecord mclsData1 = (stDataRecord)(mclsStringTest.mcolRecords[vScrollBar1.Value]);
											// A strap record selected for editing while a cell is
											// connected cannot take a cell measurement.
											if (mclsData1.IsStrap)
												bInvalid = true;
											else
											{
												mclsData.CellNumber = mclsData1.CellNumber;
												lblValue1.Text = mclsData.Number;
											}
										}
										else
										{
											// Add new cell number
											stDataRecord mclsData2 = (stDataRecord)(mclsStringTest.mcolRecords[mclsStringTest.mcolRecords.Count - 1]);
											mclsData.CellNumber = mclsData2.CellNumber + 1;
											lblValue1.Text = mclsData.Number;
										}
									}
								}

								if (!bInvalid)
								{
									utility.LogError("AuotC", mstrPort + " " + miTrigState.ToString());

									// With auto-trigger configured, the latch is forced, so
									// measuring starts as soon as the cell is connected.
									if (utility.gobjInfo.AutoTrigger > 0)
										mTriggerStatus = "T";

									if (mTriggerStatus == "T")
									{
										if (!mbMeasure)
										{
											lblValue2.Text = "";
											lblValue3.Text = "";
										}

										lblStatus.Text = utility.GetGlobalString("Measuring...");

										// A result of 0 moves to state 3. Any nonzero code shows
										// its message and is held in state 4. Codes 1 and 4 both
										// show out-of-range, and 6 comes from the CT current
										// checks in PerformCellTest.
										if (mbMeasure)
										{
											clsTest.SetLEDstate(LED.Yellow);
											Int32 miResult = PerformCellTest(miCTId, out bNoise);
											if (miResult == 0)
											{
												clsTest.SetLEDstate(LED.Green);
												lblStatus.Text = (bNoise ? utility.GetGlobalString("Noise Detected") : utility.GetGlobalString("Done"));
												mExecState = 3;
											}
											else
											{
												clsTest.SetLEDstate(LED.BlinkRed);
												switch (miResult)
												{
													case 1:
														lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
														break;
													case 2:
														lblStatus.Text = utility.GetGlobalString("ERR: Excess Noise");
														break;
													case 3:
														lblStatus.Text = utility.GetGlobalString("ERR: Test Failed");
														break;
													case 4:
														lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
														break;
													case 6:
														lblStatus.Text = utility.GetGlobalString("ERR: Invalid Mode");
														break;
													default:
														lblStatus.Text = utility.GetGlobalString("ERR: Unknown Error");
														break;
												}
												mExecState = 4;
											}
										}
										else
										{
											// In current mode, a cell connection is rejected
											// because currents are measured only across a strap.
											clsTest.SetLEDstate(LED.BlinkRed);
											lblStatus.Text = utility.GetGlobalString("ERR: Must Use Strap");
											mExecState = 4;
										}

										// The trigger is re-armed after each triggered
										// measurement. On failure the break leaves the port switch
										// before the latch is cleared, and state 5 follows.
										if ((miLeadset == 1) && (!clsTest.CheckTrigger(true, out mstrStatus)))
										{
											mExecState = 5;
											break;
										}

										// Consumes the latch so the same trigger cannot start a
										// second measurement.
										mTriggerStatus = "";
									}
									else
									{
										// Stays in state 2 and polls again on the next tick.
										clsTest.SetLEDstate(LED.BlinkYellow);
										lblStatus.Text = utility.GetGlobalString("Waiting for Trigger...");
									}
								}
								else
								{
									// Reached only when bInvalid was set by an edit whose record
									// type does not match the connection.
									clsTest.SetLEDstate(LED.BlinkRed);
									lblStatus.Text = utility.GetGlobalString("ERR: Invalid Test Type");
									mExecState = 4;
								}
								break;
							case "S":
								// Connection with a strap. This follows the cell path, except that
								// current mode runs PerformCurrentTest instead of rejecting the
								// connection.
								mbTestRunning = true;

								miTrigState = 0;

								stDataRecord mclsStrap;

								lblCellStrap.Text = utility.GetGlobalString("Strap");
								ResetPowerTimer();

								if (mbMeasure)
								{
									// Clear old measurement before starting new one
									lblValue2.Text = "";
									lblValue3.Text = "";
								}

								// Predict Strap Number for string
								if (mclsStringTest != null)
								{
									// A new strap keeps the last record's cell number and gets
									// IncrementStrap of its strap number. With no records the
									// prediction stays at strap "A".
									mclsStrap = new stDataRecord();
									mclsStrap.StrapNumber = "A";

									if (mclsStringTest.mcolRecords.Count > 0)
									{
										if (mbEdit)
										{
											// Modify strap number on current record
											stDataRecord mclsStrap1 = (stDataRecord)(mclsStringTest.mcolRecords[vScrollBar1.Value]);
											// Editing a strap connection is allowed only on a
											// record that is itself a strap.
											if (mclsStrap1.IsStrap)
											{
												mclsStrap.CellNumber = mclsStrap1.CellNumber;
												mclsStrap.StrapNumber = mclsStrap1.StrapNumber;
												lblValue1.Text = mclsStrap.Number;
											}
											else
												bInvalid = true;
										}
										else
										{
											stDataRecord mclsStrap2 = (stDataRecord)(mclsStringTest.mcolRecords[mclsStringTest.mcolRecords.Count - 1]);
											mclsStrap.CellNumber = mclsStrap2.CellNumber;
											mclsStrap.StrapNumber = stDataRecord.IncrementStrap(mclsStrap2.StrapNumber);
											lblValue1.Text = mclsStrap.Number;
										}
									}
								}

								if (!bInvalid)
								{
									utility.LogError("AuotC", mstrPort + " " + miTrigState.ToString());

									if (utility.gobjInfo.AutoTrigger > 0)
										mTriggerStatus = "T";

									if (mTriggerStatus == "T")
									{
										if (!mbMeasure)
										{
											lblValue2.Text = "";
											lblValue3.Text = "";
										}

										lblStatus.Text = utility.GetGlobalString("Measuring...");

										if (mbMeasure)
										{
											clsTest.SetLEDstate(LED.Yellow);
											Int32 miResult = PerformStrapTest(miCTId, out bNoise);
											if (miResult == 0)
											{
												clsTest.SetLEDstate(LED.Green);
												lblStatus.Text = (bNoise ? utility.GetGlobalString("Noise Detected") : utility.GetGlobalString("Done"));
												mExecState = 3;
											}
											else
											{
												clsTest.SetLEDstate(LED.BlinkRed);
												switch (miResult)
												{
													case 1:
														lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
														break;
													case 2:
														lblStatus.Text = utility.GetGlobalString("ERR: Excess Noise");
														break;
													case 3:
														lblStatus.Text = utility.GetGlobalString("ERR: Test Failed");
														break;
													case 4:
														lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
														break;
													default:
														lblStatus.Text = utility.GetGlobalString("ERR: Unknown Error");
														break;
												}
												mExecState = 4;
											}
										}
										else
										{
											// In current mode, the strap connection runs the
											// three-phase current measurement.
											clsTest.SetLEDstate(LED.Yellow);
											Int32 miResult = PerformCurrentTest(miCTId, out bNoise);
											if (miResult == 0)
											{
												clsTest.SetLEDstate(LED.Green);
												lblStatus.Text = (bNoise ? utility.GetGlobalString("Noise Detected") : utility.GetGlobalString("Done"));
												// With a string test, success goes to state 6, which
												// switches to impedance mode after a short delay.
												// Without one it stays in state 3 and shows the
												// currents.
												if (mclsStringTest != null)
													mExecState = 6;
												else
													mExecState = 3;
											}
											else
											{
												clsTest.SetLEDstate(LED.BlinkRed);
												switch (miResult)
												{
													case 1:
														lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
														break;
													case 2:
														lblStatus.Text = utility.GetGlobalString("ERR: Excess Noise");
														break;
													case 3:
														lblStatus.Text = utility.GetGlobalString("ERR: Test Failed");
														break;
													case 4:
														lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
														break;
													// Code 5 comes from PerformCurrentTest when ripple
													// or float current could not be derived.
													case 5:
														lblStatus.Text = utility.GetGlobalString("Low Signal Levels");
														break;
													default:
														lblStatus.Text = utility.GetGlobalString("ERR: Unknown Error");
														break;
												}
												// A failed current measurement goes to state 7,
												// which asks whether to continue to impedance
												// measurement.
												mExecState = 7;
											}
										}

										if ((miLeadset == 1) && (!clsTest.CheckTrigger(true, out mstrStatus)))
										{
											mExecState = 5;
											break;
										}

										mTriggerStatus = "";
									}
									else
									{
										clsTest.SetLEDstate(LED.BlinkYellow);
										lblStatus.Text = utility.GetGlobalString("Waiting for Trigger...");
									}
								}
								else
								{
									clsTest.SetLEDstate(LED.BlinkRed);
									lblStatus.Text = utility.GetGlobalString("ERR: Invalid Test Type");
									mExecState = 4;
								}
								break;
							case "R":
								// Reverse Polarity
								clsTest.SetLEDstate(LED.BlinkRed);
								lblStatus.Text = utility.GetGlobalString("ERR: Reverse Polarity");
								// Resetting the power timer keeps the device on while the fault is
								// shown; state 4 clears the fault after its hold time.
								ResetPowerTimer();
								mExecState = 4;
								break;
							case "O":
								// Over Voltage
								clsTest.SetLEDstate(LED.BlinkRed);
								lblStatus.Text = utility.GetGlobalString("ERR: Over Voltage");
								ResetPowerTimer();
								mExecState = 4;
								break;
							case "E":
								// Internal Failure
								clsTest.SetLEDstate(LED.BlinkRed);
								lblStatus.Text = utility.GetGlobalString("ERR: Internal Failure");
								ResetPowerTimer();
								mExecState = 4;
								break;
						}
					}
					else
					{
						// Losing the connection during polling is treated as a system error.
						mExecState = 5;
					}

					// A successful measurement enters state 3 in the same tick, so the result
					// checks start at once.
					if (mExecState == 3)
					{
						ResetPowerTimer();
						goto case 3;
					}
					break;
				case 3:
					// Menu requests are processed while the result is shown, so saving or
					// discarding works here.
					mbTestRunning = false;
					ProcessMenuRequests();

					// Measurement successful
					if (clsTest.CheckConnection(out mstrPort, out miId, out miCTId))
					{
						if (miId > 0)
							miLeadset = miId;

						lblCT.Text = ((miCTId == 0) ? "  " : utility.GetGlobalString("<CT>"));

						// The result stays on screen until the leads report "L" again, which
						// restarts searching in state 1.
						if (mstrPort == "L")
						{
							mExecState = 1;
							goto case 1;
						}

						// In continuous mode the reading repeats every 40 ticks, about 10 seconds,
						// while the connection stays on the same cell or strap. mDlyCtr restarts
						// from zero in state 1.
						if (utility.gobjSystem.mbContinuous)
						{
							if (++mDlyCtr >= 40)
							{
								mExecState = 1;
								goto case 1;
							}
						}
					}
					else
					{
						mExecState = 5;
						break;
					}

					// A trigger latched while the result is shown, for example by the red button,
					// starts a new measurement through state 1.
					if (mTriggerStatus == "T")
					{
						mExecState = 1;
						goto case 1;
					}

					// For leadset 1 the hardware trigger is polled directly. A read failure goes
					// to state 5 on the next tick.
					if (miLeadset == 1)
					{
						if (clsTest.CheckTrigger(false, out mstrStatus))
						{
							if (mstrStatus == "1")
							{
								mTriggerStatus = "T";
								mExecState = 1;
								goto case 1;
							}
						}
						else
							mExecState = 5;
					}
					break;
				case 4:
					mbTestRunning = false;

					lblCellStrap.Text = "";

					// Holds the error on screen for 12 ticks, about 3 seconds, then searches again
					// with the latch cleared.
					if (++mErrCtr >= 3 * 4)
					{
						// Clear error after short delay
						mExecState = 1;
						mTriggerStatus = "";
					}
					break;
				case 5:
					// System Error
					mbTestRunning = false;

					// The dashes show that no value is valid while the system error lasts.
					lblValue1.Text = "";
					lblValue2.Text = "---";
					lblValue3.Text = "---";
					lblCellStrap.Text = "";
					lblStatus.Text = utility.GetGlobalString("SYSTEM ERROR");

					// ResetToshiba is retried on every tick. Menu requests are not processed in
					// this state, so they wait until the reset succeeds and state 0 runs.
					if (utility.gobjSystem.ResetToshiba())
						mExecState = 0;
					break;
				case 6:
					// Entered after a successful current measurement with a string test attached.
					mbTestRunning = false;

					ProcessMenuRequests();

					// Waits 8 ticks, about 2 seconds, so the currents stay visible before the
					// screen changes.
					if (++mDlyCtr2 >= 2 * 4)
					{
						// ProcessMenuRequests consumes this flag in state 2, reached through goto
						// case 1. It toggles to impedance mode, rebuilds the screen and sets state
						// 0.
						mbRequestCurrent = true;
						mTriggerStatus = "";
						mExecState = 1;

						goto case 1;
					}
					else
						break;
				case 7:
					// Entered after a failed current measurement. mDlyCtr2 was reset in state 1,
					// so the delay again lasts 8 ticks.
					mbTestRunning = false;

					ProcessMenuRequests();

					if (++mDlyCtr2 >= 2 * 4)
					{
						// The prompt defaults to No. Yes switches to impedance mode as state 6
						// does; No keeps current mode and searches again from state 1 on the next
						// tick.
						if (MessageBox.Show(utility.GetGlobalString("Float current and/or ripple current could not be measured.") + " " +
							utility.GetGlobalString("Continue to impedance measurement?"),
							utility.gobjInfo.Product,
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Question,
							MessageBoxDefaultButton.Button2) == DialogResult.Yes)
						{
							mbRequestCurrent = true;
							mTriggerStatus = "";
							mExecState = 1;

							goto case 1;
						}
						else
						{
							mbRequestCurrent = false;
							mTriggerStatus = "";
							mExecState = 1;
						}
					}
					break;
			}

			mBusy = false;
		}

		/// <summary>
		/// Skips the tick while a pass is still running, so ticks that arrive during a modal dialog
		/// are dropped instead of nesting.
		/// </summary>
		private void ExecTimer(Object myObject, EventArgs myEventArgs)
		{
			if (!mBusy)
				ExecStateMachine();
		}

		/// <summary>
		/// Measures DC volts, then impedance, using one of three current paths chosen by the CT id
		/// and CTMode. It returns 0 or an error code: 3 for a failed test, a positive gain status,
		/// 4 for current out of range, or 6 from the CT checks. With a string test, it stores the
		/// record even when the measurement failed.
		/// </summary>
		private Int32 PerformCellTest(Int32 iCTId, out bool bNoise)
		{
			float fV, fI, mfV, mfI;
			float mfDCVolts = 0.0F;
			Int32 miErr = 0;
			bNoise = false;

			lblDescription3.Show();
			lblValue3.Show();
			lblUnits3.Show();

			bool bRepeat = false;
			bool bReverse = false;

			Int32 miStatus = 0;
			Int32 iSI = 0;
			Int32 iSV = 0;
			Int32 iTestSI = 0;
			Int32 iTestSV = 0;

			Int32 miStatusI = 0;
			Int32 miStatusV = 0;

			// Auto-gain loop: each DoTest is followed by a gain update that reports a wanted
			// change in iTestSI. The loop repeats until no change is wanted, a gain update reports
			// a positive status, or DoTest fails.
			do
			{
				if (bRepeat = mDCTest.DoTest(false, out fI, out mfV, out fV))
				{
					miStatus = mDCTest.UpdateGainDC(bReverse, out iTestSI);
					if (iSI == 0) iSI = iTestSI;
					// iSI keeps the first nonzero direction. Example: the first pass asks for +1
					// and a later pass asks for -1, so bReverse is set and passed to every further
					// UpdateGainDC call.
					if (((iSI == -1) && (iTestSI == +1)) || ((iSI == +1) && (iTestSI == -1)))
						bReverse = true;
				}
			} while (((iTestSI != 0) && (miStatus == 0)) && (bRepeat));

			// bRepeat false means the last DoTest failed, which gives error 3; otherwise a
			// positive gain status becomes the error.
			if (!bRepeat)
				miErr = 3;
			else if (miStatus > 0)
				miErr = miStatus;

			if (miErr == 0)
			{
				// The DC reading is saved here because the cell test below writes fV again.
				mfDCVolts = fV;
				lblValue3.Text = utility.FormatNumber(mfDCVolts, enuUnits.None, true);

				// A CT id of 0 means no CT is attached, so impedance uses the test current fI from
				// the cell test.
				if (iCTId == 0)
				{
					bRepeat = false;
					bReverse = false;
					bool bReverse2 = false;
					iSI = 0;
					iSV = 0;
					iTestSI = 0;
					iTestSV = 0;
					miStatusI = 0;
					miStatusV = 0;

					do
					{
						if (bRepeat = mCellTest.DoTest(false, out fI, out mfV, out fV))
						{
							// Current and voltage gains are adjusted independently, each with its
							// own first direction and reverse flag. The loop continues while
							// either one wants a change.
							miStatusI = mCellTest.UpdateGainI(bReverse, out iTestSI);
							miStatusV = mCellTest.UpdateGainV(bReverse2, out iTestSV);

							if (iSI == 0) iSI = iTestSI;
							if (iSV == 0) iSV = iTestSV;
							if (((iSI == -1) && (iTestSI == +1)) || ((iSI == +1) && (iTestSI == -1)))
								bReverse = true;
							if (((iSV == -1) && (iTestSV == +1)) || ((iSV == +1) && (iTestSV == -1)))
								bReverse2 = true;
						}
					} while (((iTestSI != 0) || (iTestSV != 0)) && (miStatusI == 0) && (miStatusV == 0) && (bRepeat));

					// Checked in order: a DoTest failure, then the current gain status, then the
					// voltage gain status, then the current range bound by mINOM and mIDEV.
					if (!bRepeat)
						miErr = 3;
					else if (miStatusI > 0)
						miErr = miStatusI;
					else if (miStatusV > 0)
						miErr = miStatusV;
					else if ((fI / mINOM < mINOM) || (fI / mINOM > mIDEV + 1))
						miErr = 4;

					bNoise = mCellTest.IsNoisePresent();
				}
				else if (utility.gobjInfo.CTMode == 0) // CTM Type I Pre-measurement
				{
					bRepeat = false;
					bReverse = false;
					bool bReverse2 = false;
					bool bReverse3 = false;
					iSI = 0;
					iSV = 0;
					Int32 iSCT = 0;
					iTestSI = 0;
					iTestSV = 0;
					Int32 iTestSCT = 0;
					miStatusI = 0;
					miStatusV = 0;

					Int32 iStatusCT = 0;

					do
					{
						// Passing true to DoTest makes the fourth output the CT current, mfI, in
						// place of the voltage used on the non-CT path.
						if (bRepeat = mCellTest.DoTest(true, out fI, out mfV, out mfI))
						{
							miStatusI = mCellTest.UpdateGainI(bReverse, out iTestSI);
							miStatusV = mCellTest.UpdateGainV(bReverse2, out iTestSV);
							iStatusCT = mCellTest.UpdateGainCT(bReverse3, out iTestSCT);

							if (iSI == 0) iSI = iTestSI;
							if (iSV == 0) iSV = iTestSV;
							if (iSCT == 0) iSCT = iTestSCT;
							if (((iSI == -1) && (iTestSI == +1)) || ((iSI == +1) && (iTestSI == -1)))
								bReverse = true;
							if (((iSV == -1) && (iTestSV == +1)) || ((iSV == +1) && (iTestSV == -1)))
								bReverse2 = true;
							if (((iSCT == -1) && (iTestSCT == +1)) || ((iSCT == +1) && (iTestSCT == -1)))
								bReverse3 = true;
						}
					} while (((iTestSI != 0) || (iTestSV != 0) || (iTestSCT != 0)) && (miStatusI == 0) && (miStatusV == 0) && (iStatusCT == 0) && (bRepeat));

					if (!bRepeat)
						miErr = 3;
					else if (miStatusI > 0)
						miErr = miStatusI;
					else if (miStatusV > 0)
						miErr = miStatusV;
					else if (iStatusCT > 0)
						miErr = iStatusCT;
					else if ((fI / mINOM < mINOM) || (fI / mINOM > mIDEV + 1))
						miErr = 4;

					// The CT current is subtracted from the test current, and the difference
					// becomes the impedance divisor. A negative difference gives error 6, shown as
					// "Invalid Mode".
					fI -= mfI;

					// Noise is checked only when no error has been found on this path.
					if (miErr == 0)
						if (fI < 0)
							miErr = 6;
						else
							bNoise = mCellTest.IsNoisePresent();
				}
				else // CTM Type II
				{
					bRepeat = false;
					bReverse = false;
					bool bReverse2 = false;
					iSV = 0;
					Int32 iSCT = 0;
					iTestSV = 0;
					Int32 iTestSCT = 0;
					miStatusV = 0;

					Int32 iStatusCT = 0;

					do
					{
						// This path uses mCTCellTest and does not apply the mINOM range check.
						if (bRepeat = mCTCellTest.DoTest(true, out fI, out mfV, out mfI))
						{
							miStatusV = mCTCellTest.UpdateGainV(bReverse, out iTestSV);
							iStatusCT = mCTCellTest.UpdateGainCT(bReverse2, out iTestSCT);

							if (iSV == 0) iSV = iTestSV;
							if (iSCT == 0) iSCT = iTestSCT;
							if (((iSV == -1) && (iTestSV == +1)) || ((iSV == +1) && (iTestSV == -1)))
								bReverse = true;
							if (((iSCT == -1) && (iTestSCT == +1)) || ((iSCT == +1) && (iTestSCT == -1)))
								bReverse2 = true;
						}
					} while (((iTestSV != 0) || (iTestSCT != 0)) && (miStatusV == 0) && (iStatusCT == 0) && (bRepeat));

					if (!bRepeat)
						miErr = 3;
					else if (miStatusV > 0)
						miErr = miStatusV;
					else if (iStatusCT > 0)
						miErr = iStatusCT;

					// Update measured current level
					fI = mfI;

					// fI now holds the CT current. A reading below 0.1 gives error 6.
					if ((miErr == 0) && (fI < 0.1F))
						miErr = 6;
				}
			}
			else
			{
				// If the DC phase failed, the impedance phase is skipped; mfDCVolts stays 0, and
				// both values show dashes.
				lblValue2.Text = "---";
				lblValue3.Text = "---";
			}

			// Impedance is mfV / fI * 1000. Example: mfV 0.002 and fI 0.5 give 4.
			if (miErr == 0)
				lblValue2.Text = utility.FormatNumber((mfV / fI) * 1000, enuUnits.None, true);
			else
				lblValue2.Text = "---";

			// Save measurement
			if (mclsStringTest != null)
			{
				stDataRecord mclsData;
				// In edit mode the selected record at index vScrollBar1.Value is updated in place
				// and keeps its numbers. Otherwise a new record is appended with the next cell
				// number.
				if (mbEdit)
				{
					mclsData = (stDataRecord)(mclsStringTest.mcolRecords[vScrollBar1.Value]);
					mclsData.DCVolts = mfDCVolts;
					mclsData.Frequency = mCellTest.mTestParams.Freq0;
					if (miErr == 0)
						mclsData.Impedance = ((mfV / fI) * 1000);
					else
						mclsData.Impedance = 65532; // Error value
				}
				else
				{
					mclsData = new stDataRecord();

					mclsData.CellNumber = 1;
					mclsData.StrapNumber = "";

					// Example: if the last record's CellNumber is 7, the new record's CellNumber
					// is 8; with an empty list it is 1.
					if (mclsStringTest.mcolRecords.Count > 0)
					{
						stDataRecord mclsData2 = (stDataRecord)(mclsStringTest.mcolRecords[mclsStringTest.mcolRecords.Count - 1]);
						mclsData.CellNumber = mclsData2.CellNumber + 1;
					}

					mclsData.DCVolts = mfDCVolts;
					mclsData.Frequency = mCellTest.mTestParams.Freq0;
					if (miErr == 0)
						mclsData.Impedance = ((mfV / fI) * 1000);
					else
						mclsData.Impedance = 65532; // Error value

					mclsStringTest.mcolRecords.Add(mclsData);
				}

				// After an append, UpdateScrollBar selects the empty slot after the new record, so
				// the next measurement appends again.
				lblValue1.Text = mclsData.Number;
				mclsStringTest.TmpAddRecord(mclsData.Number);
				UpdateScrollBar();
			}

			return miErr;
		}

		/// <summary>
		/// Measures strap resistance with either the plain strap test or a CT-based test. It
		/// returns 0 or the same error codes as PerformCellTest, except 6, and stores a strap
		/// record when a string test is attached.
		/// </summary>
		private Int32 PerformStrapTest(Int32 iCTId, out bool bNoise)
		{
			float fV, fI, mfV, mfI;
			Int32 miErr = 0;
			bNoise = false;

			// Straps have no DC-volts value, so that row is hidden; PerformCellTest shows it
			// again.
			lblDescription3.Hide();
			lblValue3.Hide();
			lblUnits3.Hide();

			bool bRepeat = false;
			bool bReverse = false;
			bool bReverse2 = false;

			Int32 iSI = 0;
			Int32 iSV = 0;
			Int32 iTestSI = 0;
			Int32 iTestSV = 0;

			Int32 miStatusI = 0;
			Int32 miStatusV = 0;

			// CTMode 0, like having no CT, uses the plain strap test. Only other CT modes take the
			// current from the CT.
			if ((iCTId == 0) || (utility.gobjInfo.CTMode == 0))
			{
				do
				{
					if (bRepeat = mStrapTest.DoTest(false, out fI, out mfV, out fV))
					{
						miStatusI = mStrapTest.UpdateGainI(bReverse, out iTestSI);
						miStatusV = mStrapTest.UpdateGainV(bReverse2, out iTestSV);
						if (iSI == 0) iSI = iTestSI;
						if (iSV == 0) iSV = iTestSV;
						if (((iSI == -1) && (iTestSI == +1)) || ((iSI == +1) && (iTestSI == -1)))
							bReverse = true;
						if (((iSV == -1) && (iTestSV == +1)) || ((iSV == +1) && (iTestSV == -1)))
							bReverse2 = true;
					}
				} while (((iTestSI != 0) || (iTestSV != 0)) && (miStatusI == 0) && (miStatusV == 0) && (bRepeat));

				if (!bRepeat)
					miErr = 3;
				else if (miStatusI > 0)
					miErr = miStatusI;
				else if (miStatusV > 0)
					miErr = miStatusV;
				else if ((fI / mINOM < mINOM) || (fI / mINOM > mIDEV + 1))
					miErr = 4;

				// Noise is checked even when the test failed.
				bNoise = mStrapTest.IsNoisePresent();
			}
			else // CTM Type I/II
			{
				do
				{
					if (bRepeat = mCTStrapTest.DoTest(true, out fI, out mfV, out mfI))
					{
						// UpdateGainCT's status and direction go into the current-gain variables,
						// so the loop condition and error order treat the CT gain like the current
						// gain.
						miStatusV = mCTStrapTest.UpdateGainV(bReverse, out iTestSV);
						miStatusI = mCTStrapTest.UpdateGainCT(bReverse2, out iTestSI);
						if (iSV == 0) iSV = iTestSV;
						if (iSI == 0) iSI = iTestSI;
						if (((iSV == -1) && (iTestSV == +1)) || ((iSV == +1) && (iTestSV == -1)))
							bReverse = true;
						if (((iSI == -1) && (iTestSI == +1)) || ((iSI == +1) && (iTestSI == -1)))
							bReverse2 = true;
					}
				} while (((iTestSI != 0) || (iTestSV != 0)) && (miStatusI == 0) && (miStatusV == 0) && (bRepeat));

				if (!bRepeat)
					miErr = 3;
				else if (miStatusV > 0)
					miErr = miStatusV;
				else if (miStatusI > 0)
					miErr = miStatusI;

				// CT current replaces the test current as the resistance divisor; no range check
				// is applied on this path.
				fI = mfI;
			}

			// Example: mfV 0.0005 and fI 0.5 give 0.5.
			if (miErr == 0)
				lblValue2.Text = utility.FormatNumber((mfV / fI) * 1000, enuUnits.None, true);
			else
				lblValue2.Text = "---";

			// Save strap resistance
			if (mclsStringTest != null)
			{				
				stDataRecord mclsData;
				// In edit mode the selected strap record is updated in place. Otherwise a new
				// record follows the last one, as predicted in the state machine.
				if (mbEdit)
				{
					mclsData = (stDataRecord)(mclsStringTest.mcolRecords[vScrollBar1.Value]);
					mclsData.Frequency = mCellTest.mTestParams.Freq0;
					if (miErr == 0)
						mclsData.StrapResistance = ((mfV / fI) * 1000);
					else
						mclsData.StrapResistance = 65532; // Error value
				}
				else
				{
					mclsData = new stDataRecord();

					// With an empty list, a strap record gets cell number 0 and strap "A".
					mclsData.CellNumber = 0;
					mclsData.StrapNumber = "A";

					if (mclsStringTest.mcolRecords.Count > 0)
					{
						stDataRecord mclsData2 = (stDataRecord)(mclsStringTest.mcolRecords[mclsStringTest.mcolRecords.Count - 1]);
						mclsData.CellNumber = mclsData2.CellNumber;
						mclsData.StrapNumber = stDataRecord.IncrementStrap(mclsData2.StrapNumber);
					}

					mclsData.Frequency = mCellTest.mTestParams.Freq0;
					if (miErr == 0)
						mclsData.StrapResistance = ((mfV / fI) * 1000);
					else
						mclsData.StrapResistance = 65532; // Error value

					mclsStringTest.mcolRecords.Add(mclsData);
				}

				lblValue1.Text = mclsData.Number;
				mclsStringTest.TmpAddRecord(mclsData.Number);
				UpdateScrollBar();
			}

			return miErr;
		}

		private void mnuDiscard_Click(object sender, System.EventArgs e)
		{
			ResetPowerTimer();
			mbRequestDiscard = true;
		}

		private void mnuCurrent_Click(object sender, System.EventArgs e)
		{
			ResetPowerTimer();
			mbRequestCurrent = true;
		}

		/// <summary>
		/// Runs three phases, each with its own clsTest object. A lead phase gives a direct CT
		/// current or a lead voltage, a strap phase gives the mRippleI ratio, and a float phase
		/// gives a DC voltage. Float current is fV / mRippleI. Ripple current is the measured CT
		/// current, or mLeadV / mRippleI without a CT. It returns the last nonzero phase error, or
		/// 5 when either current could not be derived.
		/// </summary>
		private Int32 PerformCurrentTest(Int32 iCTId, out bool bNoise)
		{
			float fV = 0.0F;
			float fI = 0.0F;
			float mfV = 0.0F;
			float mfI = 0.0F;
			// All four values start at mBADVALUE so the final checks can tell which phases
			// produced a result.
			float mRippleI = mBADVALUE;
			float mFloatI = mBADVALUE;
			float mLeadI = mBADVALUE;
			float mLeadV = mBADVALUE;
			Int32 miErr;
			bool bRepeat;
			bool bReverse;
			Int32 miStatus;
			Int32 iSI, iSV, iTestSI, iTestSV;
			Int32 miStatusI, miStatusV;
			Int32 miErr2 = 0;
			bNoise = false;

			lblStatus.Text = utility.GetGlobalString("Measuring...");

			miErr = 0;
			bRepeat = false;
			bReverse = false;
			iSI = 0;
			iTestSI = 0;
			miStatus = 0;

			// Without a CT, the lead phase gives a voltage; with a CT, it gives a current
			// directly.
			if (iCTId == 0)
			{
				mCurrentTest = new clsTest(enuTestType.Lead);

				do
				{
					if (bRepeat = mCurrentTest.DoTest(false, out fI, out mfV, out mfI))
					{
						miStatus = mCurrentTest.UpdateGainV(bReverse, out iTestSI);
						if (iSI == 0) iSI = iTestSI;
						if (((iSI == -1) && (iTestSI == +1)) || ((iSI == +1) && (iTestSI == -1)))
							bReverse = true;
					}
				} while (((iTestSI != 0) && (miStatus == 0)) && (bRepeat));

				if (!bRepeat)
					miErr = 3;
				else if (miStatus > 0)
					miErr = miStatus;

				// miErr2 keeps the code of the most recent failed phase. Later phases and the
				// final checks can overwrite it.
				if (miErr > 0)
					miErr2 = miErr;

				// Each phase disposes its test object before the next one is created in the same
				// field.
				mCurrentTest.Dispose();
				mCurrentTest = null;

				// Only a successful phase sets mLeadV or mLeadI; otherwise it stays at mBADVALUE.
				if (miErr == 0)
					mLeadV = mfV;
			}
			else // CTM Type I/II
			{
				mCurrentTest = new clsTest(enuTestType.CTLead);

				do
				{
					if (bRepeat = mCurrentTest.DoTest(true, out fI, out mfV, out mfI))
					{
						miStatus = mCurrentTest.UpdateGainCT(bReverse, out iTestSI);
						if (iSI == 0) iSI = iTestSI;
						if (((iSI == -1) && (iTestSI == +1)) || ((iSI == +1) && (iTestSI == -1)))
							bReverse = true;
					}
				} while (((iTestSI != 0) && (miStatus == 0)) && (bRepeat));

				if (!bRepeat)
					miErr = 3;
				else if (miStatus > 0)
					miErr = miStatus;

				if (miErr > 0)
					miErr2 = miErr;

				mCurrentTest.Dispose();
				mCurrentTest = null;

				if (miErr == 0)
					mLeadI = mfI;
			}

			// Every gain-loop variable is reset so the strap phase starts without directions left
			// over from the lead phase.
			miErr = 0;
			bRepeat = false;
			bReverse = false;
			bool bReverse2 = false;
			iSI = 0;
			iSV = 0;
			iTestSI = 0;
			iTestSV = 0;
			miStatusI = 0;
			miStatusV = 0;

			if (iCTId == 0)
			{
				mCurrentTest = new clsTest(enuTestType.Strap);

				do
				{
					if (bRepeat = mCurrentTest.DoTest(false, out fI, out mfV, out fV))
					{
						miStatusI = mCurrentTest.UpdateGainI(bReverse, out iTestSI);
						miStatusV = mCurrentTest.UpdateGainV(bReverse2, out iTestSV);
						if (iSI == 0) iSI = iTestSI;
						if (iSV == 0) iSV = iTestSV;
						if (((iSI == -1) && (iTestSI == +1)) || ((iSI == +1) && (iTestSI == -1)))
							bReverse = true;
						if (((iSV == -1) && (iTestSV == +1)) || ((iSV == +1) && (iTestSV == -1)))
							bReverse2 = true;
					}
				} while (((iTestSI != 0) || (iTestSV != 0)) && (miStatusI == 0) && (miStatusV == 0) && (bRepeat));

				if (!bRepeat)
					miErr = 3;
				else if (miStatusI > 0)
					miErr = miStatusI;
				else if (miStatusV > 0)
					miErr = miStatusV;
				else if ((fI / mINOM < mINOM) || (fI / mINOM > mIDEV + 1))
					miErr = 4;

				if (miErr > 0)
					miErr2 = miErr;

				bNoise = mCurrentTest.IsNoisePresent();

				mCurrentTest.Dispose();
				mCurrentTest = null;

				// mRippleI is the voltage-to-current ratio, set only when fI is positive. Example:
				// mfV 0.001 and fI 0.5 give 0.002.
				if ((miErr == 0) && (fI > 0))
					mRippleI = (mfV / fI);
			}
			else // CTM Type I/II
			{
				mCurrentTest = new clsTest(enuTestType.CTStrap);

				do
				{
					if (bRepeat = mCurrentTest.DoTest(true, out fI, out mfV, out mfI))
					{
						miStatusV = mCurrentTest.UpdateGainV(bReverse, out iTestSV);
						miStatusI = mCurrentTest.UpdateGainCT(bReverse2, out iTestSI);
						if (iSV == 0) iSV = iTestSV;
						if (iSI == 0) iSI = iTestSI;
						if (((iSV == -1) && (iTestSV == +1)) || ((iSV == +1) && (iTestSV == -1)))
							bReverse = true;
						if (((iSI == -1) && (iTestSI == +1)) || ((iSI == +1) && (iTestSI == -1)))
							bReverse2 = true;
					}
				} while (((iTestSI != 0) || (iTestSV != 0)) && (miStatusI == 0) && (miStatusV == 0) && (bRepeat));

				if (!bRepeat)
					miErr = 3;
				else if (miStatusV > 0)
					miErr = miStatusV;
				else if (miStatusI > 0)
					miErr = miStatusI;

				if (miErr > 0)
					miErr2 = miErr;

				mCurrentTest.Dispose();
				mCurrentTest = null;

				// With a CT, the ratio divides by the CT current mfI instead.
				if ((miErr == 0) && (mfI > 0))
					mRippleI = (mfV / mfI);
			}

			miErr = 0;
			bRepeat = false;
			bReverse = false;
			iSI = 0;
			iTestSI = 0;
			miStatus = 0;

			// The float phase uses a DC gain loop like the DC phase of PerformCellTest.
			mCurrentTest = new clsTest(enuTestType.Float);

			do
			{
				if (bRepeat = mCurrentTest.DoTest(false, out fI, out mfV, out fV))
				{
					miStatus = mCurrentTest.UpdateGainDC(bReverse, out iTestSI);
					if (iSI == 0) iSI = iTestSI;
					if (((iSI == -1) && (iTestSI == +1)) || ((iSI == +1) && (iTestSI == -1)))
						bReverse = true;
				}
			} while (((iTestSI != 0) && (miStatus == 0)) && (bRepeat));

			if (!bRepeat)
				miErr = 3;
			else if (miStatus > 0)
				miErr = miStatus;

			if (miErr > 0)
				miErr2 = miErr;

			mCurrentTest.Dispose();
			mCurrentTest = null;

			// Example: fV 0.004 and mRippleI 0.002 give a float current of 2. An fV below mMINDCV
			// leaves it unmeasured.
			if ((miErr == 0) && (mRippleI > 0) && (fV >= mMINDCV))
				mFloatI = (fV / mRippleI);

			// A directly measured CT current takes priority over the derived value. Negative
			// results are clamped to 0 before display and storage.
			if (mLeadI > mBADVALUE)
			{
				if (mLeadI < 0)
					mLeadI = 0;
				lblValue2.Text = utility.FormatNumberCurrent(mLeadI);
				if (mclsStringTest != null)
					mclsStringTest.RippleCurrent = mLeadI;
			}
			else if ((mLeadV > mBADVALUE) && (mRippleI > 0) && (mLeadV >= mMINACV))
			{
				// Example: mLeadV 0.01 and mRippleI 0.002 give a ripple current of 5.
				mLeadI = (mLeadV / mRippleI);
				if (mLeadI < 0)
					mLeadI = 0;
				lblValue2.Text = utility.FormatNumberCurrent(mLeadI);
				if (mclsStringTest != null)
					mclsStringTest.RippleCurrent = mLeadI;
			}
			else
			{
				// Neither source was usable, so no ripple current is stored and the result becomes
				// code 5.
				lblValue2.Text = "---";
				miErr2 = 5;
			}

			if (mFloatI > mBADVALUE)
			{
				if (mFloatI < 0)
					mFloatI = 0;
				lblValue3.Text = utility.FormatNumberCurrent(mFloatI);
				if (mclsStringTest != null)
					mclsStringTest.FloatCurrent = mFloatI;
			}
			else
			{
				lblValue3.Text = "---";
				miErr2 = 5;
			}

			// TmpAddRecord receives an empty number after the string-level currents are written.
			if (mclsStringTest != null)
				mclsStringTest.TmpAddRecord("");

			return miErr2;
		}

		/// <summary>
		/// Shows one of two layouts. Impedance mode has number, impedance, DC volts and the record
		/// rows; current mode has air temperature, ripple and float in Amps, and no record rows.
		/// </summary>
		private void InitScreen()
		{
			lblLowBatt.Hide();

			if (mbMeasure)
			{
				lblDescription2.Text = utility.GetGlobalString("Impedance:");
				lblDescription3.Text = utility.GetGlobalString("DC Volts:");
				textValue1.Hide();
				lblValue2.Text = "";
				lblValue3.Text = "";
				lblUnits1.Hide();
				// Rebuilds the lblUnits2 text, because the current-mode layout replaces it with
				// "Amps".
				lblUnits2.Text = "m" + Convert.ToChar(0x03A9);
				lblUnits3.Text = utility.GetGlobalString("V");
				lblStatus.Text = "";
				lblCellStrap.Text = "";

				// When measuring standalone, there is no record number to show.
				if (mclsStringTest == null)
					lblDescription1.Hide();
				else
				{
					lblDescription1.Text = utility.GetGlobalString("Number:");
					lblValue1.Show();
					lblValue1.Text = "";
					lblRec1.Show();
					lblRec2.Show();
					vScrollBar1.Show();
				}
			}
			else
			{
				lblDescription2.Text = utility.GetGlobalString("Ripple:");
				lblDescription3.Show();
				lblDescription3.Text = utility.GetGlobalString("Float:");
				lblValue1.Hide();
				lblUnits2.Text = utility.GetGlobalString("Amps");
				lblValue3.Show();
				lblUnits3.Show();
				lblUnits3.Text = utility.GetGlobalString("Amps");
				lblRec1.Hide();
				lblRec2.Hide();
				vScrollBar1.Hide();
				lblStatus.Text = "";
				lblCellStrap.Text = "";

				// With a string test, current mode shows the stored temperature without its unit
				// and the stored ripple and float currents; standalone it starts blank.
				if (mclsStringTest == null)
				{
					lblValue2.Text = "";
					lblValue3.Text = "";
				}
				else
				{
					lblDescription1.Text = utility.GetGlobalString("Air Temp:");
					textValue1.Show();
					textValue1.Text = GetAmbientTemp();
					textValue1.Focus();
					lblUnits1.Show();
					lblUnits1.Text = (string)(utility.gobjInfo.mcolTempUnitsItems[utility.gobjInfo.Temperature]);
					lblValue2.Text = utility.FormatNumber(mclsStringTest.RippleCurrent, enuUnits.None, true);
					lblValue3.Text = utility.FormatNumber(mclsStringTest.FloatCurrent, enuUnits.None, true);
				}
			}
		}

		/// <summary>
		/// Maximum is set to the record count, one past the last index, so the extra slot stands
		/// for "append".
		/// </summary>
		private void UpdateScrollBar()
		{
			if (mclsStringTest != null)
			{
				vScrollBar1.Minimum = 0;
				vScrollBar1.Maximum = mclsStringTest.mcolRecords.Count;
				if (!mbEdit)
				{
					// Example: with 4 records, Value becomes 4, the empty slot. mScrollPos 1 puts
					// that slot in the second row, below record 3.
					vScrollBar1.Value = mclsStringTest.mcolRecords.Count; // Select last measurement
					mScrollPos = ((mclsStringTest.mcolRecords.Count > 0) ? 1 : 0);
				}
				UpdateScrollView();
			}
		}

		/// <summary>
		/// Returns the trimmed text, with the lblUnits1 text appended only when it is a nonempty
		/// valid number. Example: "25" becomes "25F".
		/// </summary>
		private string ReadAmbientTemp()
		{
			string mstrStatus = textValue1.Text.Trim();

			// Invalid text is returned unchanged and without a unit.
			if (utility.IsValidNumber(mstrStatus) && (mstrStatus != ""))
				mstrStatus += lblUnits1.Text;

			return mstrStatus;
		}

		/// <summary>
		/// Returns the stored temperature with its last character removed. Example: "25F" becomes
		/// "25". An empty value stays empty.
		/// </summary>
		private string GetAmbientTemp()
		{
			string mstrStatus = mclsStringTest.AmbientTemperature;

			/* Strip units */
			if (mstrStatus != "")
				mstrStatus = mstrStatus.Remove(mstrStatus.Length - 1, 1);

			return mstrStatus;
		}

		/// <summary>
		/// Fills the two record rows around the selected slot and puts the "&gt;" or "&gt;&gt;&gt;"
		/// marker on the row chosen by mScrollPos. A slot equal to Maximum shows only the marker. A
		/// "!" or "!!" from GetWarningFlag precedes each number.
		/// </summary>
		private void UpdateScrollView()
		{
			if (mclsStringTest != null)
			{
				lblLowBatt.Hide();
				lblRec1.Show();
				lblRec2.Show();

				// ">>>" marks edit mode and ">" marks append mode.
				string mstrStatus = (mbEdit ? ">>>" : ">");

				if (mclsStringTest.mcolRecords.Count == 0)
				{
					lblRec1.Text = mstrStatus;
					lblRec2.Text = "";
				}
				else
				{
					stDataRecord mclsData;
					string mstrWarn1, mstrWarn2;

					// With mScrollPos 0, the selected slot is on top and the next record, if any,
					// is below it.
					if (mScrollPos == 0)
					{
						if (vScrollBar1.Value < vScrollBar1.Maximum)
						{
							mclsData = (stDataRecord)(mclsStringTest.mcolRecords[vScrollBar1.Value]);
							mstrWarn1 = GetWarningFlag(vScrollBar1.Value);
							if (mclsData.IsStrap)
								lblRec1.Text = mstrStatus + mstrWarn1 + '\t' + mclsData.Number + "\t\t" + utility.FormatNumberEx(mclsData.StrapResistance, enuUnits.None, true);
							else
								lblRec1.Text = mstrStatus + mstrWarn1 + '\t' + mclsData.Number + "\t" + utility.FormatNumberEx(mclsData.Impedance, enuUnits.None, true) + "\t\t" + utility.FormatNumberEx(mclsData.DCVolts, enuUnits.None, true);
						}
						else
							lblRec1.Text = mstrStatus;

						// Maximum - 1 is the last index, so the second row stays empty when the
						// selection is the last record or the empty slot.
						if (vScrollBar1.Value < vScrollBar1.Maximum - 1)
						{
							mclsData = (stDataRecord)(mclsStringTest.mcolRecords[vScrollBar1.Value + 1]);
							mstrWarn2 = GetWarningFlag(vScrollBar1.Value + 1);
							if (mclsData.IsStrap)
								lblRec2.Text = "  " + mstrWarn2 + '\t' + mclsData.Number + "\t\t" + utility.FormatNumberEx(mclsData.StrapResistance, enuUnits.None, true);
							else
								lblRec2.Text = "  " + mstrWarn2 + '\t' + mclsData.Number + "\t" + utility.FormatNumberEx(mclsData.Impedance, enuUnits.None, true) + "\t\t" + utility.FormatNumberEx(mclsData.DCVolts, enuUnits.None, true);
						}
						else
							lblRec2.Text = "";
					}
					else
					{
						// With mScrollPos 1, the record before the selection is on top and the
						// selection is below it. Example: 3 records and Value 3 show record 2
						// above a marker-only row.
						mclsData = (stDataRecord)(mclsStringTest.mcolRecords[vScrollBar1.Value - 1]);
						mstrWarn2 = GetWarningFlag(vScrollBar1.Value - 1);
						if (mclsData.IsStrap)
							lblRec1.Text = "  " + mstrWarn2 + '\t' + mclsData.Number + "\t\t" + utility.FormatNumberEx(mclsData.StrapResistance, enuUnits.None, true);
						else
							lblRec1.Text = "  " + mstrWarn2 + '\t' + mclsData.Number + "\t" + utility.FormatNumberEx(mclsData.Impedance, enuUnits.None, true) + "\t\t" + utility.FormatNumberEx(mclsData.DCVolts, enuUnits.None, true);

						if (vScrollBar1.Value < vScrollBar1.Maximum)
						{
							mclsData = (stDataRecord)(mclsStringTest.mcolRecords[vScrollBar1.Value]);
							mstrWarn2 = GetWarningFlag(vScrollBar1.Value);
							if (mclsData.IsStrap)
								lblRec2.Text = mstrStatus + mstrWarn2 + '\t' + mclsData.Number + "\t\t" + utility.FormatNumberEx(mclsData.StrapResistance, enuUnits.None, true);
							else
								lblRec2.Text = mstrStatus + mstrWarn2 + '\t' + mclsData.Number + "\t" + utility.FormatNumberEx(mclsData.Impedance, enuUnits.None, true) + "\t\t" + utility.FormatNumberEx(mclsData.DCVolts, enuUnits.None, true);
						}
						else
							lblRec2.Text = mstrStatus;
					}
				}
			}
		}

		/// <summary>
		/// Handles at most one pending request per call, in this priority: discard, comments, mode
		/// switch, save, cancel; the others wait for later calls. It is called only from states 2,
		/// 3, 6 and 7, and it checks the power timer first.
		/// </summary>
		private void ProcessMenuRequests()
		{
			// Checking the power timer here means idle power-off also happens only in states 2, 3,
			// 6 and 7.
			CheckPowerTimer();

			if (mbRequestDiscard)
			{
				mbRequestDiscard = false;

				if (mbMeasure)
				{
					if (mbEdit)
						MessageBox.Show(utility.GetGlobalString("Invalid Operation"));
					else
					{
						// Only the last record can be discarded, and not while in edit mode. The
						// Discard item exists only when a string test is attached.
						Int32 miCurrRow = (mclsStringTest.mcolRecords.Count - 1);
						if (miCurrRow < 0)
							MessageBox.Show(utility.GetGlobalString("No measurements available."));
						else
						{
							stDataRecord mclsData = (stDataRecord)(mclsStringTest.mcolRecords[miCurrRow]);
							if (MessageBox.Show(
								utility.GetGlobalString("Are you sure you want to discard measurement") + " " + mclsData.Number + "?",
								utility.gobjInfo.Product,
								MessageBoxButtons.YesNo,
								MessageBoxIcon.Question,
								MessageBoxDefaultButton.Button2) == DialogResult.Yes)
							{
								// The temporary store is updated using the same index before the
								// record leaves the list.
								mclsStringTest.TmpDeleteRecord(miCurrRow);
								mclsStringTest.mcolRecords.RemoveAt(miCurrRow);
								UpdateScrollBar();
							}
						}
					}
				}
				else
				{
					if (MessageBox.Show(
						utility.GetGlobalString("Are you sure you want to discard the current measurements?"),
						utility.gobjInfo.Product,
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Question,
						MessageBoxDefaultButton.Button2) == DialogResult.Yes)
					{
						// In current mode, discard clears the string-level temperature and
						// currents instead of a record.
						mclsStringTest.AmbientTemperature = "";
						mclsStringTest.RippleCurrent = 0.0F;
						mclsStringTest.FloatCurrent = 0.0F;
					}
					textValue1.Focus();
				}
			}
			else if (mbRequestComments)
			{
				mbRequestComments = false;

				// The comments dialog is modal and keeps mBusy set, so no timer pass runs while it
				// is open.
				frmComments mfrm = new frmComments();
				mfrm.mnuMain.Text = utility.MenuTitle("Test", "Comments");
				mfrm.mclsStringTest = mclsStringTest;
				mfrm.ShowDialog();
				mfrm = null;
			}
			else if (mbRequestCurrent)
			{
				mbRequestCurrent = false;

				if (mbMeasure)
					mnuMeasure.Text = utility.GetGlobalString("Measure Impedance");
				else
					mnuMeasure.Text = utility.GetGlobalString("Measure Current");

				// Switching mode rebuilds the screen and restarts at state 0, which checks the
				// connection again.
				mbMeasure = !mbMeasure;

				InitScreen();

				mExecState = 0;
			}
			else if (mbRequestSave)
			{
				mbRequestSave = false;

				lblStatus.Text = utility.GetGlobalString("Saving...");
				// Refresh paints the status text at once, because the save that follows runs on
				// the same thread before the next repaint.
				lblStatus.Refresh();

				if (mclsStringTest != null)
				{
					// Temporary records are deleted only after a successful save. A failure sets
					// mbSaveFailed so the Closing handler keeps them.
					if (mclsStringTest.SaveStringTest(false))
					{
						if (clsStringTest.TmpExists())
							clsStringTest.TmpDeleteAll();
					}
					else
						mbSaveFailed = true;
				}

				// The form closes whether or not the save succeeded; Closing then stops the timer.
				this.Close();
			}
			else if (mbRequestCancel)
			{
				mbRequestCancel = false;

				lblStatus.Text = utility.GetGlobalString("Canceling...");
				lblStatus.Refresh();

				// Cancel string test
				if (clsStringTest.TmpExists())
					clsStringTest.TmpDeleteAll();

				// Cancel deletes the temporary records and closes without saving.
				this.Close();
			}
		}

		/// <summary>
		/// Returns "!!" or "!" for a cell record whose impedance reaches the fail or warning band
		/// around the baseline. Straps, records with no baseline set, and indexes past the end get
		/// "".
		/// </summary>
		private string GetWarningFlag(Int32 iRecord)
		{
			string mstrStatus = "";

			if ((mclsStringTest != null) && (iRecord < mclsStringTest.mcolRecords.Count))
			{
				stDataRecord mclsData = (stDataRecord)mclsStringTest.mcolRecords[iRecord];
				if (!mclsData.IsStrap)
					if (mclsStringTest.Baseline != 0.0F)
					{
						// Example: a baseline of 10 with WarnPerc 20 and FailPerc 40 gives warning
						// bounds 8 and 12 and fail bounds 6 and 14.
						float mWarn2 = mclsStringTest.Baseline * (1 + (mclsStringTest.WarnPerc / 100F));
						float mWarn1 = mclsStringTest.Baseline * (1 - (mclsStringTest.WarnPerc / 100F));
						float mFail2 = mclsStringTest.Baseline * (1 + (mclsStringTest.FailPerc / 100F));
						float mFail1 = mclsStringTest.Baseline * (1 - (mclsStringTest.FailPerc / 100F));

						// Fail is checked first, so with those bounds an impedance of 15 gives
						// "!!", 13 gives "!", and 9 gives "".
						if ((mclsData.Impedance >= mFail2) || (mclsData.Impedance <= mFail1))
							mstrStatus = "!!";
						else if ((mclsData.Impedance >= mWarn2) || (mclsData.Impedance <= mWarn1))
							mstrStatus = "!";
					}
			}

			return mstrStatus;
		}

		/// <summary>
		/// Stores the current DateTime ticks as the start of the idle period.
		/// </summary>
		private void ResetPowerTimer()
		{
			mlResetTime = DateTime.Now.Ticks;
		}

		/// <summary>
		/// The idle limit in seconds comes from the suspend-items collection, indexed by the
		/// configured SuspendSeconds setting. A limit of 0, or a timer that is not armed, disables
		/// power-off.
		/// </summary>
		private void CheckPowerTimer()
		{
			Int64 miOffsetTime = Convert.ToInt64(utility.gobjInfo.mcolSuspendItems[utility.gobjInfo.SuspendSeconds]);

			// Example: with a 60-second limit, the device powers off on the first check 60 or more
			// seconds after the last reset.
			if ((miOffsetTime > 0) && (mlResetTime > 0))
				if (((DateTime.Now.Ticks - mlResetTime) / TimeSpan.TicksPerSecond) >= miOffsetTime)
					utility.gobjSystem.PowerOff();
		}
	}
}
