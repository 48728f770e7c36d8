/************************************************************************/
/*																		*/
/*	frmMeasurement.cs													*/
/*																		*/
/*	BITE3 Battery Impedance Test Equipment - CFW	    				*/
/*																		*/
/************************************************************************/

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Bite3
{
	/// <summary>
	/// Runs the measurement screen: a 250 ms timer calls ExecStateMachine, which polls the lead set
	/// and trigger, runs cell and strap impedance tests or ripple and float current tests, and
	/// shows the results. When a string test object is attached through mclsStringTest, each
	/// reading is appended to its record list or replaces the record under the edit cursor, and the
	/// Tmp* calls keep a temporary copy in step. The two record rows and the scroll bar act as a
	/// cursor for choosing a record to measure again. Menu clicks only set request flags, which
	/// ProcessMenuRequests handles between state machine steps; Save, Cancel or the power-off timer
	/// end the session.
	/// </summary>
	public class frmMeasurement : System.Windows.Forms.Form
	{
        #region Constants

        /// <summary>
        /// Each state machine step runs once per tick, so tick counts convert to time at this rate:
        /// 12 ticks in the error state is 3 seconds, 40 ticks of idle cleanup is 10 seconds, and 8
        /// ticks before a mode switch is 2 seconds.
        /// </summary>
        private const int mINTERVAL = 250;              // main timer interval

        /// <summary>
        /// Impedance and AC current readings are accepted only when amps / mINOM lies between 0.5
        /// and 1.5, that is when the measured test current is between 0.25 A and 0.75 A; outside
        /// that range the test returns error 4.
        /// </summary>
        private const float mINOM   = 0.5f;             // ideal current value for impedance test
        private const float mIDEV   = 0.5f;             // initial value for impedance measurements

        /// <summary>
        /// PerformCurrentTest starts its derived values at this sentinel and later tests them with
        /// "&gt; mBADVALUE" to tell a measured value from one that was never set; a reading clamped
        /// to 0 still counts as measured.
        /// </summary>
        private const float mBADVALUE = -999f;          // non-measurement value
        /// <summary>
        /// Float current is derived only when the DC reading is at least this value; below it the
        /// float value stays at mBADVALUE, the field shows --- and error 5 is returned.
        /// </summary>
        private const float mMINDCV   = 0.001f;         // minimum dc voltage for derived current measurements
        /// <summary>
        /// Ripple current is derived from a ripple voltage only when that voltage is at least this
        /// value and no direct ripple reading exists; otherwise the ripple field shows --- and
        /// error 5 is returned.
        /// </summary>
        private const float mMINACV   = 5.0E-05f;       // minimum ac voltage for derived current measurements

        #endregion

        #region Controls

        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblCellStrap;
        private System.Windows.Forms.Label lblRec1;
        private System.Windows.Forms.Label lblRec2;
        /// <summary>
        /// Its Value is the record cursor: indices 0 to Count-1 select existing records, and Value
        /// equal to Maximum, which UpdateScrollBar keeps at the record count, is the empty slot
        /// where the next new record goes.
        /// </summary>
        private System.Windows.Forms.VScrollBar vScrollBar1;
        private System.Windows.Forms.MainMenu mainMenu1;
        /// <summary>
        /// Public so a caller can set the title before the form loads; Load only replaces the text
        /// with the localized default when it still holds the designer text, and then appends the
        /// site and string names.
        /// </summary>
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
        /// <summary>
        /// Placed over the lblValue1 area and shown only in current mode with a string test, where
        /// it takes the air temperature; Enter in it stores the value through textValue1_KeyDown.
        /// </summary>
        private System.Windows.Forms.TextBox textValue1;
        private System.Windows.Forms.MenuItem mnuMeasure;
		/// <summary>
		/// Occupies the same area as lblRec1 and lblRec2; state 1 hides the record rows and shows
		/// this warning, and the next UpdateScrollView hides it again and brings the rows back.
		/// </summary>
		private System.Windows.Forms.Label lblLowBatt;


        #endregion

        #region Variables

        // Test variables
        public clsStringTest mclsStringTest;            // String Test object
        /// <summary>
        /// Keypad helper created in Load and bound to textValue1 for alphanumeric entry; Closing
        /// drops the reference.
        /// </summary>
        private clsANKeypad mobjANKeypad;

        // Test objects
        private clsTest mCellTest;
        /// <summary>
        /// Like mCellTest, mStrapTest and mDCTest are built once in the constructor and reused for
        /// every cell, strap and DC test while the form is open.
        /// </summary>
        private clsTest mStrapTest;
        private clsTest mDCTest;
        /// <summary>
        /// Created fresh for each phase of PerformCurrentTest with a different constructor
        /// argument, then disposed and set back to null before the next phase, so it is null
        /// between current tests.
        /// </summary>
        private clsTest mCurrentTest;
        /// <summary>
        /// Both objects are built with the same constructor argument as the CT phase of the AC
        /// current test; mCTCellTest serves cells and mCTStrapTest straps when a CT id is reported
        /// and CTMode is not 0.
        /// </summary>
        private clsTest mCTCellTest;
        private clsTest mCTStrapTest;

        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so each state machine step can
        /// update controls directly.
        /// </summary>
        private System.Windows.Forms.Timer mTimer;      // timer used to drive state machine

        /// <summary>
        /// Time of the last activity or test in DateTime ticks (100 ns units); 0 means not yet set,
        /// which CheckPowerTimer treats as never expiring. Load sets it, and key presses, menu
        /// clicks and tests refresh it.
        /// </summary>
        private long mlResetTime;

        // state machine control
        private int mExecState;
        /// <summary>
        /// Strap confirmation counter used while only leads read "L": 0 goes to 1 on the next tick,
        /// 1 goes to 2 on a trigger press and shows Confirm Strap, 2 goes to 3 on a second press,
        /// and state 2 then treats "L" as a strap connection "S".
        /// </summary>
        private int miTrigState;
        /// <summary>
        /// Holds either an empty string or "T"; "T" means a trigger press is pending, set by the
        /// red button event, by polling CheckTrigger or by AutoTrigger, and cleared once a test or
        /// a confirmation step has used it.
        /// </summary>
        private string mTriggerStatus;

        /// <summary>
        /// Guards against re-entry: a step can show a message box or the comments dialog, whose
        /// modal loop keeps dispatching timer ticks, and ExecTimer ignores every tick that arrives
        /// while this is true.
        /// </summary>
        private bool mBusy;                             // TRUE when execStateMachine is running
        /// <summary>
        /// True for impedance mode with cells and straps, false for ripple and float current mode;
        /// it starts from the constructor argument and ProcessMenuRequests flips it whenever a mode
        /// switch is requested.
        /// </summary>
        private bool mbMeasure;                         // initial measure mode: imped or current

        /// <summary>
        /// Cleared in state 1 and counted in state 4, which returns to state 1 once it reaches 12
        /// ticks.
        /// </summary>
        private int mErrCtr;                            // error counter to help keep error display long enough for the 
                                                        // user to see it in blinking state 
        private int mDlyCtr;                            // delay counter, used when the mode is continuous and the unit
                                                        // is connected to a battery but no press the trigger

        private int mDlyCtr2;                           // extra delay counter in case current cannot be measured

        /// <summary>
        /// Last non-zero lead set id from CheckConnection; only the value 1 makes the state machine
        /// poll and re-arm the trigger through CheckTrigger, and any false return from those calls
        /// sends it to state 5.
        /// </summary>
        private int miLeadset;

        // scroll business
        private int mScrollPos;
        /// <summary>
        /// True when the cursor sits on an existing record and the next reading replaces it instead
        /// of appending; Right enters it only when vScrollBar1.Value is below Maximum, and Left
        /// leaves it. mScrollPos above is 0 when the cursor is on lblRec1 and 1 when it is on
        /// lblRec2.
        /// </summary>
        private bool mbEdit;

        // used to know when a test has started for delaying the messaging
        private bool mbTestRunning;

        /// <summary>
        /// Menu handlers only set these flags; ProcessMenuRequests clears and acts on one of them
        /// per call, so a request waits until the state machine reaches a state that calls it (2,
        /// 3, 6 or 7).
        /// </summary>
        private bool mbRequestDiscard;
        private bool mbRequestComments;
        private bool mbRequestCurrent;
        private bool mbRequestSave;
        private bool mbRequestCancel;

        private string test_Test = " "; 
        private string test_Temperature = "";
        private string test_Error = " ";

        private string test_Impedance;
        private float test_DcVolts;
        private float test_Ripple;
        private float test_Float;

        private int testCounter = 1;

		#endregion

		/// <summary>
		/// bDisplayMode picks the starting mode: true shows impedance, false shows ripple and float
		/// current. The timer is wired here but only started at the end of Load, and the red button
		/// subscription is removed again in Dispose.
		/// </summary>
		public frmMeasurement(bool bDisplayMode)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// initialize variables
			this.mlResetTime = 0;

			// initialize test state machine
			this.mTimer = new System.Windows.Forms.Timer();
			this.mTimer.Tick += new EventHandler(this.ExecTimer);

			this.mExecState = 0;
			this.miTrigState = 0;
			this.mErrCtr = 0;
			this.mDlyCtr = 0;
            this.mDlyCtr2 = 0;
			this.mTriggerStatus = "";

			this.mBusy = false;

			this.mbMeasure = bDisplayMode;

			this.miLeadset = 0;

			this.mScrollPos = 0;
			this.mbEdit = false;
			this.mbTestRunning = false;

            this.mbRequestDiscard = false;
            this.mbRequestComments = false;
            this.mbRequestCurrent = false;
            this.mbRequestSave = false;
            this.mbRequestCancel = false;

            this.mCellTest = new clsTest(0);
            this.mStrapTest = new clsTest(1);
            this.mDCTest = new clsTest(2);

            this.mCTCellTest = new clsTest(8);
            this.mCTStrapTest = new clsTest(8);

            // The handler stays attached until Dispose, so a red button press at any time while
            // the form exists leaves a pending "T" for the state machine.
            utility.gobjMain.mclsMessageListener.ERedButton += new MessageListener.hRedButton(this.RedButtonDetected);
		}

        /// <summary>
        /// Detaches the timer and red button handlers after the base disposal; removal works with
        /// freshly created delegates because delegates compare equal when they name the same method
        /// on the same instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            this.mTimer.Tick -= new EventHandler(this.ExecTimer);
            utility.gobjMain.mclsMessageListener.ERedButton -= new MessageListener.hRedButton(this.RedButtonDetected);
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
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
            this.lblUnits2.Text = "mO";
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
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(320, 312);
            this.ControlBox = false;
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
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMeasurement_KeyDown);
            this.Menu = this.mainMenu1;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "frmMeasurement";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMeasurement_Closing);
            this.Load += new System.EventHandler(this.frmMeasurement_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmMeasurement_Paint);
        }

		#endregion

        /// <summary>
        /// Draws the separators: one just above the record rows at y 168, one above the status row
        /// at y 212, and a vertical one at x 246 between lblStatus and lblCellStrap.
        /// </summary>
        private void frmMeasurement_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Pen ObjPen = new Pen(Color.Black);
            e.Graphics.DrawLine(ObjPen, 0, 166, 323, 166);
            e.Graphics.DrawLine(ObjPen, 0, 210, 323, 210);
            e.Graphics.DrawLine(ObjPen, 246, 210, 246, 245);
        }

        /// <summary>
        /// Order matters here: menu texts are localized, labels cleared, InitScreen lays out the
        /// mode, menu items that need a string test are removed, and only then is the state machine
        /// reset to state 0 and the timer started, so no tick runs against a half-prepared screen.
        /// </summary>
        private void frmMeasurement_Load(object sender, System.EventArgs e)
        {
            // Only replaces the title when it still holds the designer text, so a title set by the
            // caller before showing the form is kept; the site and string names are appended
            // further down in either case.
            if (this.mnuMain.Text == "Measure | New Test") this.mnuMain.Text = utility.GetGlobalString("Measure") + " | " + utility.GetGlobalString("New Test");

            mnuDiscard.Text = utility.GetGlobalString("Discard Measurement");
            mnuComments.Text = utility.GetGlobalString("Comments");
            // The item offers the other mode: in impedance mode it reads Measure Current, in
            // current mode Measure Impedance; ProcessMenuRequests swaps the text each time the
            // mode flips.
            mnuMeasure.Text = mbMeasure ? utility.GetGlobalString("Measure Current") : utility.GetGlobalString("Measure Impedance");
            mnuSave.Text = utility.GetGlobalString("Save and Close");
            mnuCancel.Text = utility.GetGlobalString("Cancel and Close");

            // setup edit box for alpanumeric entry
            mobjANKeypad = new clsANKeypad(false);
            mobjANKeypad.Setup(textValue1);

            // Maximum starts at 0 so the bar holds only the new-record slot; UpdateScrollBar
            // raises it to the record count when a string test is attached.
            this.vScrollBar1.Minimum = 0;
            this.vScrollBar1.Maximum = 0;
            this.vScrollBar1.Value = 0;

            this.lblRec1.Text = "";
            this.lblRec2.Text = "";
            this.lblLowBatt.Text = "";

            this.lblValue1.Text = "";
            this.lblValue2.Text = "";
            this.lblValue3.Text = "";

            this.lblCellStrap.Text = "";
            this.mTriggerStatus = "";

            InitScreen();

            // InitScreen clears lblStatus in both modes, so the Initializing text must be set
            // after it.
            lblStatus.Text = utility.GetGlobalString("Initializing...");

            // Without a string test the readings are only displayed, so Discard, Comments, Save
            // and the first separator are removed, leaving the mode switch, the second separator
            // and Cancel.
            if (this.mclsStringTest == null)
            {
                // no string has been selected, clear out menu items
                this.mnuMain.MenuItems.Remove(this.mnuDiscard);
                this.mnuMain.MenuItems.Remove(this.mnuSave);
                this.mnuMain.MenuItems.Remove(this.mnuComments);
                this.mnuMain.MenuItems.Remove(this.mnuSep1);
            }
            else
            {
                UpdateScrollBar();

                // Calls TmpAddRecord with an empty record number, the same call PerformCurrentTest
                // makes after storing ripple and float current on the string test.
                mclsStringTest.TmpAddRecord("");

                if (mclsStringTest.Site != "")
                    this.mnuMain.Text = mnuMain.Text + " [" + mclsStringTest.Site + " | " + this.mclsStringTest.String + "]";
                else
                    this.mnuMain.Text = this.mnuMain.Text + " [" + this.mclsStringTest.String + "]";
            }

            this.BringToFront();

            // The lead set check always starts the session, whatever state an earlier run left.
            this.mExecState = 0;

            // Must happen before the timer starts: CheckPowerTimer ignores a zero reset time, and
            // from here the suspend period counts from the form opening.
            ResetPowerTimer();

            this.mTimer.Interval = mINTERVAL;
            this.mTimer.Enabled = true;
        }

        /// <summary>
        /// Like the other menu handlers this only raises a request flag; the close happens later in
        /// ProcessMenuRequests, between state machine steps.
        /// </summary>
        private void mnuCancel_Click(object sender, System.EventArgs e)
        {
            ResetPowerTimer();
            this.mbRequestCancel = true;
        }

        /// <summary>
        /// Save is deferred the same way; when SaveStringTest fails the form stays open with its
        /// readings.
        /// </summary>
        private void mnuSave_Click(object sender, System.EventArgs e)
        {
            ResetPowerTimer();
            this.mbRequestSave = true;
        }

        /// <summary>
        /// Every key counts as activity for both the system timer and this form's power timer.
        /// Navigation is ignored while a test is running or when no string test is attached; in
        /// impedance mode the arrows move the record cursor, and in current mode Enter moves focus
        /// to the temperature box.
        /// </summary>
        private void frmMeasurement_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            ResetPowerTimer();

            if (!mbTestRunning && this.mclsStringTest != null)
            {
                if (mbMeasure)
                {
                    switch (e.KeyValue)
                    {
                        case (int)Keys.Up:

                            // While editing, Up and Down are ignored so the record chosen for
                            // re-measurement cannot change; Left has to end edit mode first.
                            if (!this.mbEdit)
                            {
                                // find next edit location
                                if (mScrollPos > 0)
                                    mScrollPos--;

                                // mScrollPos moves the cursor between the two rows while Value
                                // moves it through the records. Example: with 3 records the cursor
                                // starts at Value 3 on row 1; one Up gives Value 2 on row 0,
                                // showing record index 2 on the top row and an empty bottom row.
                                if (vScrollBar1.Value > vScrollBar1.Minimum)
                                    vScrollBar1.Value--;
                            }

                            break;

                        case (int)Keys.Down:

                            if (!this.mbEdit)
                            {
                                // find next edit location
                                if (this.mScrollPos < 1)
                                    this.mScrollPos++;

                                // Value stops at Maximum, the new-record slot, so Down never moves
                                // the cursor past the end of the list.
                                if (vScrollBar1.Value < vScrollBar1.Maximum)
                                    vScrollBar1.Value++;
                            }

                            break;

                        case (int)Keys.Left:
                            mbEdit = false;
                            break;

                        case (int)Keys.Right:
                            // Edit mode is only entered on an existing record; with Value equal to
                            // Maximum the cursor is on the new-record slot and Right does nothing.
                            if (vScrollBar1.Value < vScrollBar1.Maximum)
                                mbEdit = true;

                            break;

                    }

                    // Redraws both rows after any key, so the cursor marker switches between > and
                    // >>> as edit mode changes.
                    UpdateScrollView();
                }
                else
                {
                    // In current mode the only key handled here is Enter, which puts focus in
                    // textValue1 so the air temperature can be typed.
                    if (e.KeyValue == (int)Keys.Enter)
                    {
                        this.textValue1.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Enter in the temperature box stores the entry, with the unit suffix added by
        /// ReadAmbientTemp, on the string test and in its temporary copy, then returns focus to the
        /// form so arrow keys and Enter reach frmMeasurement_KeyDown again. Any exception is logged
        /// and not raised.
        /// </summary>
        private void textValue1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                utility.gobjSystem.ResetActivityTimer();
                ResetPowerTimer();

                if (!mbMeasure
                   && !this.mbTestRunning
                   && this.mclsStringTest != null
                   && e.KeyValue == (int)Keys.Enter)
                {
                    this.mclsStringTest.AmbientTemperature = this.ReadAmbientTemp();
                    this.mclsStringTest.TmpModifyRecord("");
                    this.Focus();
                }
            }
            catch (Exception exc)
            {
                utility.LogError("frmMeasurements - txtValue1_Keydown", exc.Message);
            }
        }

        /// <summary>
        /// Stops the timer before anything else so no state machine step runs while the form
        /// closes; the temporary records are deleted on every close, whether it came from Save,
        /// Cancel or elsewhere.
        /// </summary>
        private void frmMeasurement_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // turn timer off
            try
            {
                this.mTimer.Enabled = false;

                this.mobjANKeypad = null;

                if (clsStringTest.TmpExists())
                    clsStringTest.TmpDeleteAll();
            }
            catch (Exception ex)
            {
                utility.LogError("frmMeasurements - closing", ex.Message);
            }
        }

        private void mnuComments_Click(object sender, System.EventArgs e)
        {
            ResetPowerTimer();
            this.mbRequestComments = true;
        }

        /// <summary>
        /// Raised through the message listener; it only leaves a pending trigger, which state 2 or
        /// 3 uses on a later tick. Since mTriggerStatus is only ever empty or "T", the check simply
        /// keeps an existing press.
        /// </summary>
        public void RedButtonDetected()
        {
            if (mTriggerStatus == "")
                mTriggerStatus = "T";
        }

        /// <summary>
        /// One step of the test state machine per tick. States: 0 checks the lead set, 1 resets
        /// counters and checks battery, 2 waits for a connection and trigger and runs the test, 3
        /// holds the result, 4 holds an error, 5 handles a system error, 6 and 7 pause after a
        /// current test before switching modes. A state that sets bRepeat runs the next state
        /// within the same tick.
        /// </summary>
        private void ExecStateMachine()
        {
            this.mBusy = true;

            string sLeadset;
            int iLeadset;

            string sTrigger;
            int iCTId;

            int iResult;

            stDataRecord newRecord;
            stDataRecord lastRecord;
            stDataRecord editRecord;

            bool bEdited;

            bool bNoise;

            bool bRepeat;                               // TRUE when the next state runs within the same tick

            do
            {
                bRepeat = false;

                switch (this.mExecState)
                {
                    // State 0: a failed connection check, or a failed CheckTrigger on lead set 1,
                    // goes to state 5; success stores the lead set id, drops any stale trigger
                    // press and moves to state 1 on the next tick.
                    case 0: // checking leadset
                        this.mbTestRunning = false;

                        lblStatus.Text = utility.GetGlobalString("Checking Leadset...");

                        if (clsTest.CheckConnection(out sLeadset, out iLeadset, out iCTId))
                        {
                            this.miLeadset = iLeadset;
                            this.mExecState = 1;
                            this.mTriggerStatus = "";

                            // Only lead set 1 has its trigger handled through CheckTrigger; the
                            // call with true runs here once after connection, and a false return
                            // goes to state 5.
                            if (this.miLeadset == 1)
                            {
                                if (!clsTest.CheckTrigger(true, out sTrigger))
                                    mExecState = 5;
                            }
                        }
                        else
                        {
                            this.mExecState = 5;
                        }

                        break;

                    // State 1 clears the strap confirmation, error and delay counters so each test
                    // cycle starts fresh, sets the LED red and checks battery; it then falls
                    // straight into state 2 within the same tick.
                    case 1: // resetting state machine

                        this.mbTestRunning = false;
                        miTrigState = 0;
                        this.mErrCtr = 0;
                        this.mDlyCtr = 0;
                        this.mDlyCtr2 = 0;

                        lblStatus.Text = utility.GetGlobalString("Searching...");
                        clsTest.SetLEDstate(LED.Red);

                        // check battery voltage
                        utility.gobjSystem.Toshiba.UpdateVoltsTemp();

                        if (utility.gobjSystem.mbLogVT)
                            utility.gobjSystem.Toshiba.LogVoltsTemp();

                        // A low battery replaces the record rows with the warning label;
                        // UpdateScrollView hides the warning again the next time the rows are
                        // redrawn.
                        if (utility.gobjSystem.Toshiba.CheckBatteryVoltage())
                        {
                            lblRec1.Hide();
                            lblRec2.Hide();

                            lblLowBatt.Text = "*** " + utility.GetGlobalString("LOW BATTERY") + " ***";
                            lblLowBatt.Show();
                        }

                        this.mExecState = 2;
                        bRepeat = true;

                        break;

                    // State 2 runs every tick until something is connected: pending menu requests
                    // are handled first, then the trigger is polled, then the connection type
                    // decides between stepping the strap confirmation, running a cell or strap
                    // test, or showing an error.
                    case 2: // searching for user

                        // ProcessMenuRequests can set mExecState to 0 or close the form; the rest
                        // of this case still runs in the same step and can assign a different
                        // state.
                        ProcessMenuRequests();

                        // Polls the trigger only when no press is pending and lead set 1 is
                        // attached; a reading of "1" records the press, and a failed poll goes to
                        // state 5 before the connection is checked.
                        if (this.mTriggerStatus != "T"
                            && this.miLeadset == 1)
                        {
                            if (clsTest.CheckTrigger(false, out sTrigger))
                            {
                                if (sTrigger == "1")
                                    this.mTriggerStatus = "T";
                            }
                            else
                            {
                                mExecState = 5;
                                break;
                            }
                        }

                        if (clsTest.CheckConnection(out sLeadset, out iLeadset, out iCTId))
                        {
                            // A zero lead set id keeps the previous value, so miLeadset only
                            // changes when a non-zero id is reported.
                            if (iLeadset > 0)
                                this.miLeadset = iLeadset;

                            this.lblCT.Text = (iCTId == 0 ? "  " : "<CT>");

                            // confirm strapping
                            if (sLeadset == "L" 
                                && this.miTrigState == 3)
                            {
                                sLeadset = "S";
                            }

                            // Set when the record under the edit cursor is the other kind (a strap
                            // for a cell test, a cell for a strap test), which turns the test into
                            // an Invalid Test Type error instead of a measurement.
                            bEdited = false;

                            switch (sLeadset)
                            {
                                case "L": // leads are connected

                                    this.mbTestRunning = false;

                                    // Each tick with leads only advances the confirmation at most
                                    // one step; cases 1 and 2 wait for a pending press, and the
                                    // default case returns to 0.
                                    switch (miTrigState)
                                    {
                                        case 0:
                                            this.lblCellStrap.Text = "";

                                            clsTest.SetLEDstate(LED.Red);
                                            this.lblStatus.Text = utility.GetGlobalString("Searching...");

                                            this.miTrigState++; 
                                            break;

                                        case 1:
                                            if (this.mTriggerStatus != "T")
                                                break;

                                            this.lblCellStrap.Text = "";

                                            clsTest.SetLEDstate(LED.BlinkRed);
                                            this.lblStatus.Text = "*** " + utility.GetGlobalString("Confirm Strap") + " ***";

                                            // The press that started confirmation is used up here,
                                            // so reaching case 3 needs a second, separate press.
                                            this.mTriggerStatus = "";

                                            if (this.miLeadset == 1)
                                            {
                                                if (!clsTest.CheckTrigger(true, out sTrigger))
                                                    mExecState = 5;
                                            }

                                            this.miTrigState++; 
                                            break;

                                        case 2:
                                            if (this.mTriggerStatus != "T")
                                                break;

                                            this.miTrigState++; 
                                            break;

                                        default:

                                            this.miTrigState = 0;
                                            break;
                                    }

                                    break;

                                // Cell test. The record number is computed here only for display;
                                // PerformCellTest works it out again when it stores the reading.
                                // Example: if the last record has cell number 12 and edit mode is
                                // off, lblValue1 shows the Number of a record with cell number 13.
                                case "C": // cell test

                                    this.mbTestRunning = true;
                                    this.miTrigState = 0;

                                    this.lblCellStrap.Text = utility.GetGlobalString("Cell");
                                    // Runs on every tick spent in this case, so the suspend timer
                                    // cannot expire while a cell stays connected waiting for the
                                    // trigger.
                                    ResetPowerTimer();

                                    if (this.mbMeasure)
                                    {
                                        this.lblValue2.Text = "";
                                        this.lblValue3.Text = "";
                                    }

                                    if (this.mclsStringTest != null)
                                    {
                                        newRecord = new stDataRecord();
                                        newRecord.CellNumber = 1;

                                        // With no records the new record stays cell 1; in edit
                                        // mode the cell number comes from the record under the
                                        // cursor, otherwise it is one past the last record's cell
                                        // number, also when that last record is a strap.
                                        if (this.mclsStringTest.mcolRecords.Count > 0)
                                        {
                                            if (mbEdit)
                                            {
                                                editRecord = (stDataRecord)this.mclsStringTest.mcolRecords[vScrollBar1.Value];

                                                if (!editRecord.IsStrap)
                                                {
                                                    newRecord.CellNumber = editRecord.CellNumber;
                                                    this.lblValue1.Text = newRecord.Number;
                                                }
                                                else
                                                    bEdited = true;
                                            }
                                            else
                                            {
                                                lastRecord = (stDataRecord)this.mclsStringTest.mcolRecords[this.mclsStringTest.mcolRecords.Count - 1];
                                                newRecord.CellNumber = lastRecord.CellNumber + 1;
                                                this.lblValue1.Text = newRecord.Number;
                                            }
                                        }
                                    }

                                    // perform test
                                    if (!bEdited)
                                    {
                                        // AutoTrigger above 0 starts the test as soon as a cell is
                                        // detected, without waiting for a press.
                                        if (utility.gobjInfo.AutoTrigger > 0)
                                            this.mTriggerStatus = "T";

                                        if (this.mTriggerStatus == "T")
                                        {
                                            if (!this.mbMeasure)
                                            {
                                                this.lblValue2.Text = "";
                                                this.lblValue3.Text = "";
                                            }

                                            this.lblStatus.Text = utility.GetGlobalString("Measuring...");

                                            // Impedance mode runs the cell test; in current mode a
                                            // cell connection is rejected with Must Use Strap,
                                            // since current is measured only through the strap
                                            // case.
                                            if (this.mbMeasure)
                                            {
                                                clsTest.SetLEDstate(LED.Yellow);
                                                iResult = PerformCellTest(iCTId, out bNoise);

                                                // Result 0 goes to state 3, which runs within this
                                                // same tick; any other code shows its text and goes
                                                // to state 4. Code 3 is a failed DoTest, 4 the test
                                                // current range check, 6 the CT checks, and other
                                                // positive values come from the gain updates; 1 and
                                                // 4 share the Out of Range text.
                                                if (iResult == 0)
                                                {
                                                    clsTest.SetLEDstate(LED.Green);
                                                    this.lblStatus.Text = (bNoise ? utility.GetGlobalString("Noise Detected") : utility.GetGlobalString("Done"));
                                                    this.mExecState = 3;
                                                }
                                                else
                                                {
                                                    clsTest.SetLEDstate(LED.BlinkRed);

                                                    switch (iResult)
                                                    {
                                                        case 1:
                                                            lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
                                                            break;

                                                        case 2:
                                                            this.lblStatus.Text = utility.GetGlobalString("ERR: Excess Noise");
                                                            break;

                                                        case 3:
                                                            this.lblStatus.Text = utility.GetGlobalString("Repeat Measurement");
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

                                                    this.mExecState = 4;
                                                }
                                            }
                                            else
                                            { 
                                                // current measurement
                                                clsTest.SetLEDstate(LED.BlinkRed);
                                                this.lblStatus.Text = utility.GetGlobalString("ERR: Must Use Strap");

                                                this.mExecState = 4;
                                            }

                                            // After a test the trigger is re-armed on lead set 1,
                                            // with a failure going to state 5; otherwise the
                                            // pending press is cleared so it cannot start another
                                            // test.
                                            if (this.miLeadset == 1 && !clsTest.CheckTrigger(true, out sTrigger))
                                                mExecState = 5;
                                            else
                                                this.mTriggerStatus = "";
                                        }
                                        else
                                        {
                                            // Without a press the state stays 2 and the next tick
                                            // checks again, with the LED blinking yellow
                                            // meanwhile.
                                            clsTest.SetLEDstate(LED.BlinkYellow);
                                            this.lblStatus.Text = utility.GetGlobalString("Waiting for Trigger...");
                                        }
                                    }
                                    else
                                    {   
                                        // edited cell, but it was a strap and not appropriate for editing
                                        clsTest.SetLEDstate(LED.BlinkRed);
                                        this.lblStatus.Text = utility.GetGlobalString("ERR: Invalid Test Type");

                                        this.mExecState = 4;
                                    }

                                    break;

                                // Strap test, following the cell case; in current mode a strap
                                // connection runs PerformCurrentTest instead. A new strap keeps
                                // the last record's cell number and takes the next strap number
                                // from stDataRecord.IncrementStrap, starting at A when there are
                                // no records.
                                case "S": // strap test

                                    this.mbTestRunning = true;
                                    this.miTrigState = 0;

                                    this.lblCellStrap.Text = utility.GetGlobalString("Strap");
                                    ResetPowerTimer();

                                    // if this is a measurement, clear the previous value
                                    // this is being done because the strap test will show up faster than the
                                    // cell test, this basically acts like a local timer
                                    if (this.mbMeasure)
                                    {
                                        this.lblValue2.Text = "";
                                        this.lblValue3.Text = "";
                                    }

                                    if (this.mclsStringTest != null)
                                    {
                                        newRecord = new stDataRecord();
                                        newRecord.StrapNumber = "A";

                                        if (this.mclsStringTest.mcolRecords.Count > 0)
                                        {
                                            if (this.mbEdit)
                                            {
                                                editRecord = (stDataRecord)this.mclsStringTest.mcolRecords[vScrollBar1.Value];

                                                if (editRecord.IsStrap)
                                                {
                                                    newRecord.CellNumber = editRecord.CellNumber;
                                                    newRecord.StrapNumber = editRecord.StrapNumber;
                                                    this.lblValue1.Text = newRecord.Number;
                                                }
                                                else
                                                    bEdited = true;
                                            }
                                            else
                                            {
                                                lastRecord = (stDataRecord)this.mclsStringTest.mcolRecords[this.mclsStringTest.mcolRecords.Count - 1];
                                                newRecord.CellNumber = lastRecord.CellNumber;
                                                newRecord.StrapNumber = stDataRecord.IncrementStrap(lastRecord.StrapNumber);
                                                this.lblValue1.Text = newRecord.Number;
                                            }
                                        }
                                    }

                                    // perform test
                                    if (!bEdited)
                                    {
                                        if (utility.gobjInfo.AutoTrigger > 0)
                                            this.mTriggerStatus = "T";

                                        if (this.mTriggerStatus == "T")
                                        {
                                            if (!this.mbMeasure)
                                            {
                                                this.lblValue2.Text = "";
                                                this.lblValue3.Text = "";
                                            }

                                            this.lblStatus.Text = utility.GetGlobalString("Measuring...");

                                            if (this.mbMeasure)
                                            {   // impedance
                                                clsTest.SetLEDstate(LED.Yellow);

                                                iResult = PerformStrapTest(iCTId, out bNoise);

                                                if (iResult == 0)
                                                {
                                                    clsTest.SetLEDstate(LED.Green);
                                                    this.lblStatus.Text = (bNoise ? utility.GetGlobalString("Noise Detected") : utility.GetGlobalString("Done"));
                                                    this.mExecState = 3;
                                                }
                                                else
                                                {
                                                    clsTest.SetLEDstate(LED.BlinkRed);

                                                    switch (iResult)
                                                    {
                                                        case 1:
                                                            lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
                                                            break;

                                                        case 2:
                                                            this.lblStatus.Text = utility.GetGlobalString("ERR: Excess Noise");
                                                            break;

                                                        case 3:
                                                            this.lblStatus.Text = utility.GetGlobalString("Repeat Measurement");
                                                            break;

                                                        case 4:
                                                            lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
                                                            break;

                                                        default:
                                                            lblStatus.Text = utility.GetGlobalString("ERR: Unknown Error");
                                                            break;
                                                    }

                                                    this.mExecState = 4;
                                                }
                                            }
                                            else
                                            {   // current
                                                clsTest.SetLEDstate(LED.Yellow);

                                                iResult = PerformCurrentTest(iCTId, out bNoise);

                                                if (iResult == 0)
                                                {
                                                    clsTest.SetLEDstate(LED.Green);
                                                    this.lblStatus.Text = (bNoise ? utility.GetGlobalString("Noise Detected") : utility.GetGlobalString("Done"));

                                                    // A good current reading with a string test goes to
                                                    // state 6, which switches to impedance mode after 8
                                                    // ticks; without a string test it goes to cleanup
                                                    // like an impedance result. A failure goes to state
                                                    // 7 instead of 4, and code 5 there is the Low Signal
                                                    // Levels result from PerformCurrentTest.
                                                    if (this.mclsStringTest != null)
                                                        this.mExecState = 6;
                                                    else
                                                        this.mExecState = 3;
                                                }
                                                else
                                                {
                                                    clsTest.SetLEDstate(LED.BlinkRed);

                                                    switch (iResult)
                                                    {
                                                        case 1:
                                                            lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
                                                            break;

                                                        case 2:
                                                            this.lblStatus.Text = utility.GetGlobalString("ERR: Excess Noise");
                                                            break;

                                                        case 3:
                                                            this.lblStatus.Text = utility.GetGlobalString("Repeat Measurement");
                                                            break;

                                                        case 4:
                                                            lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
                                                            break;

                                                        case 5:
                                                            lblStatus.Text = utility.GetGlobalString("Low Signal Levels");
                                                            break;

                                                        default:
                                                            lblStatus.Text = utility.GetGlobalString("ERR: Unknown Error");
                                                            break;
                                                    }

                                                    this.mExecState = 7;
                                                }
                                            }

                                            if (this.miLeadset == 1)
                                            {
                                                if (!clsTest.CheckTrigger(true, out sTrigger))
                                                    mExecState = 5;
                                                else
                                                    this.mTriggerStatus = "";
                                            }
                                            else
                                                this.mTriggerStatus = "";
                                        }
                                        else
                                        {
                                            clsTest.SetLEDstate(LED.BlinkYellow);
                                            this.lblStatus.Text = utility.GetGlobalString("Waiting for Trigger...");
                                        }
                                    }
                                    else
                                    {   // edited strap, but it was a cell and not approprirate for editing
                                        clsTest.SetLEDstate(LED.BlinkRed);
                                        this.lblStatus.Text = utility.GetGlobalString("ERR: Invalid Test Type");

                                        this.mExecState = 4;
                                    }

                                    break;

                                // Reverse polarity, over voltage and internal failure readings all
                                // go to state 4 and are shown for 12 ticks before the search
                                // restarts.
                                case "R": // reverse polarity
                                    clsTest.SetLEDstate(LED.BlinkRed);
                                    this.lblStatus.Text = utility.GetGlobalString("ERR: Reverse Polarity");
                                    ResetPowerTimer();
                                    this.mExecState = 4;
                                    break;

                                case "O": // over voltage
                                    clsTest.SetLEDstate(LED.BlinkRed);
                                    this.lblStatus.Text = utility.GetGlobalString("ERR: Over Voltage");
                                    ResetPowerTimer();
                                    this.mExecState = 4;
                                    break;

                                case "E": // internal failure
                                    clsTest.SetLEDstate(LED.BlinkRed);
                                    this.lblStatus.Text = utility.GetGlobalString("ERR: Internal Failure");
                                    ResetPowerTimer();
                                    this.mExecState = 4;
                                    break;
                            }
                        }
                        else
                        {   // error occurred, abort test
                            this.mExecState = 5;
                        }

                        // a successful test continues with the cleanup right away
                        if (this.mExecState == 3)
                        {
                            // Only a successful test reaches state 3 here; the power timer
                            // restarts so the suspend period counts from the result, and cleanup
                            // runs within the same tick.
                            ResetPowerTimer();
                            bRepeat = true;
                        }

                        break;

                    // Holds the result on screen. It returns to state 1 when only leads remain
                    // connected, after 40 ticks in continuous mode, or on a trigger press; a
                    // failed connection check or trigger poll goes to state 5.
                    case 3: // cleanup

                        this.mbTestRunning = false;

                        ProcessMenuRequests();

                        if (clsTest.CheckConnection(out sLeadset, out iLeadset, out iCTId))
                        {
                            if (iLeadset > 0)
                                this.miLeadset = iLeadset;

                            this.lblCT.Text = (iCTId == 0 ? "  " : utility.GetGlobalString("<CT>"));

                            // only the leads are connected: start over
                            if (sLeadset == "L")
                            {
                                this.mExecState = 1;
                                bRepeat = true;
                                break;
                            }

                            if (utility.gobjSystem.mbContinuous) // only in cont. meas mode
                            {
                                // mDlyCtr counts ticks spent here and is cleared in state 1; at 40
                                // ticks continuous mode restarts the search through state 1 while
                                // the same connection is still present.
                                if (++this.mDlyCtr >= 40) // return to detect new connection?
                                {
                                    this.mExecState = 1; // true: reset
                                    bRepeat = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            this.mExecState = 5;
                            break;
                        }

                        // go back to reset if trigger pressed and unit is still in leadset
                        if (this.mTriggerStatus == "T")
                        {
                            // The pending press is not cleared: state 1 leaves mTriggerStatus at
                            // "T", so state 2 starts the next test on this same press if a cell or
                            // strap is still connected.
                            this.mExecState = 1;
                            bRepeat = true;
                        }
                        else if (this.miLeadset == 1) 
                        {
                            // On lead set 1 a new press is polled here as in state 2; a false
                            // return from CheckTrigger goes to state 5.
                            if (clsTest.CheckTrigger(false, out sTrigger))
                            {
                                if (sTrigger == "1")
                                {
                                    this.mTriggerStatus = "T";
                                    this.mExecState = 1;
                                    bRepeat = true;
                                }
                            }
                            else // else module disconnected
                            {
                                this.mExecState = 5;
                            }
                        }

                        break;

                    // Clears the cell/strap label and keeps the error text for 12 ticks, then
                    // returns to state 1 and drops any press made meanwhile so it cannot start a
                    // test.
                    case 4: // display error

                        this.mbTestRunning = false;
                        this.lblCellStrap.Text = "";

                        if (++mErrCtr < 12)
                            break;

                        this.mExecState = 1;
                        this.mTriggerStatus = "";

                        break;

                    // System error: readings are blanked and the reset call on utility.gobjSystem
                    // is repeated every tick until it returns true, after which the lead set check
                    // starts again.
                    case 5:

                        this.mbTestRunning = false;

                        this.lblValue1.Text = "";
                        this.lblValue2.Text = "---";
                        this.lblValue3.Text = "---";
                        this.lblCellStrap.Text = "";
                        this.lblStatus.Text = utility.GetGlobalString("SYSTEM ERROR");

                        if (utility.gobjSystem.ResetToshiba())
                            this.mExecState = 0;

                        break;

                    // Holds the current result for 8 ticks, still handling menu requests, then
                    // raises the mode switch request; states 1 and 2 run in the same tick, and
                    // ProcessMenuRequests in state 2 flips to impedance mode unless a discard or
                    // comments request is pending first.
                    case 6: // measure float current

                        this.mbTestRunning = false;

                        ProcessMenuRequests();

                        if (++mDlyCtr2 >= 8)
                        {
                            this.mbRequestCurrent = true;
                            this.mTriggerStatus = "";
                            this.mExecState = 1;
                            bRepeat = true;
                        }

                        break;

                    // After 8 ticks asks whether to continue to impedance mode; Yes raises the
                    // mode switch as state 6 does, No stays in current mode and returns to state 1
                    // on the next tick. mBusy stays set while the message box is open, so ticks
                    // meanwhile are skipped.
                    case 7:

                        this.mbTestRunning = false;

                        ProcessMenuRequests();

                        if (++mDlyCtr2 >= 8)
                        {
                            // Button2 is No, so pressing Enter alone keeps current mode.
                            if (MessageBox.Show(utility.GetGlobalString("Float current and/or ripple current could not be measured.") + " " + utility.GetGlobalString("Continue to impedance measurement?"),
                                                utility.gobjInfo.Product,
                                                MessageBoxButtons.YesNo,
                                                MessageBoxIcon.Question,
                                                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                            {
                                this.mbRequestCurrent = true;
                                this.mTriggerStatus = "";
                                this.mExecState = 1;
                                bRepeat = true;
                            }
                            else
                            {
                                this.mbRequestCurrent = false;
                                this.mTriggerStatus = "";
                                this.mExecState = 1;
                            }
                        }

                        break;

                }
            } while (bRepeat);

            this.mBusy = false;
        }

        /// <summary>
        /// Runs one state machine step per tick unless the previous step is still in progress.
        /// </summary>
        private void ExecTimer(Object myObject, EventArgs myEventArgs)
        {
            if (!this.mBusy)
                ExecStateMachine();
        }

        /// <summary>
        /// Measures one cell: a DC voltage test first, then an AC impedance test through one of
        /// three paths chosen by the CT id and CTMode. Returns 0 or an error code and reports noise
        /// through bNoise. With a string test the reading is stored even on failure, as a new
        /// record or over the record under the edit cursor, with 65532 as the impedance on failure.
        /// </summary>
        private int PerformCellTest(int iCTId,
                                    out bool bNoise)
        {
            float amps;
            float acVolts;
            float volts;

            float dcVolts = 0f;

            int error = 0;

            bNoise = false;

            // The DC volts row is shown for cells; PerformStrapTest hides it.
            this.lblDescription3.Show();
            this.lblValue3.Show();
            this.lblUnits3.Show();

            bool bTest = false;
            bool bRetryGoodGain = false;

            bool bReverse = false;
            bool bRetryCT = false;

            int dcPrev = 0;
            int iPrev = 0;
            int ctPrev = 0;

            int dcRes = 0;
            int iRes = 0;
            int ctRes = 0;

            int dcResult = 0;
            int iResult = 0;
            int ctResult = 0;

            // do dc first to make sure there are no problems
            do
            {
                // Each pass runs the test and lets UpdateGainDC adjust the gain; dcRes 0 means no
                // further change and a positive dcResult is an error, either ending the loop, as
                // does a failed DoTest. dcPrev keeps the first non-zero direction, and once a
                // later pass points the other way, for example -1 then +1, bRetryGoodGain is
                // passed as true.
                if (bTest = mDCTest.DoTest(false, out amps, out acVolts, out volts))
                {
                    dcResult = mDCTest.UpdateGainDC(bRetryGoodGain,
                                                    out dcRes);

                    if (dcPrev == 0) dcPrev = dcRes;

                    if ((dcPrev == -1 && dcRes == 1)
                       || (dcPrev == 1 && dcRes == -1))
                    {   // earlier test result was opposite

                        bRetryGoodGain = true;
                    }
                }

            } while (bTest && (dcRes != 0 && dcResult == 0));

            // A failed DoTest gives 3, otherwise a positive gain result is returned as it is; when
            // the DC step fails the impedance test is skipped and both value fields show ---.
            if (!bTest)
                error = 3;
            else if (dcResult > 0)
                error = dcResult;

            if (error == 0)
            {
                dcVolts = volts;

                lblValue3.Text = utility.FormatNumber(dcVolts,
                                                      enuUnits.None,
                                                      true);

                // No CT id: the cell test runs without CT input (DoTest false) and adjusts its
                // current and voltage gains together, each with its own direction tracking as in
                // the DC loop.
                if (iCTId == 0)
                {
                    bTest = false;
                    bRetryGoodGain = false;
                    bReverse = false;

                    dcPrev = 0;
                    iPrev = 0;

                    dcRes = 0;
                    iRes = 0;

                    iResult = 0;
                    dcResult = 0;

                    // actually do the ac impedance test
                    do
                    {
                        if (bTest = mCellTest.DoTest(false, out amps, out acVolts, out volts))
                        {
                            dcResult = mCellTest.UpdateGainI(bRetryGoodGain, out dcRes);
                            iResult = mCellTest.UpdateGainV(bReverse, out iRes);

                            if (dcPrev == 0) dcPrev = dcRes;
                            if (iPrev == 0) iPrev = iRes;

                            if ((dcPrev == -1 && dcRes == 1) || (dcPrev == 1 && dcRes == -1))
                            { // earlier test result was opposite
                                bRetryGoodGain = true;
                            }

                            if ((iPrev == -1 && iRes == 1) || (iPrev == 1 && iRes == -1))
                            { // earlier test result was opposite
                                bReverse = true;
                            }
                        }

                        // The explicit break stops as soon as both gains have settled; the while
                        // condition alone would keep looping on settled gains that report no
                        // error.
                        if (!bTest || (dcRes == 0 && iRes == 0)) break;

                    } while (dcResult == 0 && iResult == 0);

                    // The test current must lie between 0.25 A and 0.75 A; for example 0.2 A gives
                    // a ratio of 0.4 and error 4. Noise is checked even when an error was found,
                    // but the caller only reports it on success.
                    if (!bTest) error = 3;
                    else if (dcResult > 0) error = dcResult;
                    else if (iResult > 0) error = iResult;
                    else if (amps / mINOM < 0.5f || amps / mINOM > 1.5f)
                        error = 4;

                    bNoise = mCellTest.IsNoisePresent();
                }
                else if (utility.gobjInfo.CTMode == 0)
                {
                    bTest = false;
                    bRetryGoodGain = false;
                    bReverse = false;
                    bRetryCT = false;

                    dcPrev = 0;
                    iPrev = 0;
                    ctPrev = 0;

                    dcRes = 0;
                    iRes = 0;
                    ctRes = 0;

                    iResult = 0;
                    dcResult = 0;
                    ctResult = 0;

                    // actually do the ac impedance test
                    do
                    {
                        if (bTest = mCellTest.DoTest(true, out amps, out acVolts, out volts))
                        {
                            dcResult = mCellTest.UpdateGainI(bRetryGoodGain, out dcRes);
                            iResult = mCellTest.UpdateGainV(bReverse, out iRes);
                            ctResult = mCellTest.UpdateGainCT(bRetryCT, out ctRes);

                            if (dcPrev == 0) dcPrev = dcRes;
                            if (iPrev == 0) iPrev = iRes;
                            if (ctPrev == 0) ctPrev = ctRes;

                            if ((dcPrev == -1 && dcRes == 1) || (dcPrev == 1 && dcRes == -1))
                            { // earlier test result was opposite
                                bRetryGoodGain = true;
                            }

                            if ((iPrev == -1 && iRes == 1) || (iPrev == 1 && iRes == -1))
                            { // earlier test result was opposite
                                bReverse = true;
                            }

                            if ((ctPrev == -1 && ctRes == 1) || (ctPrev == 1 && ctRes == -1))
                            { // earlier test result was opposite
                                bRetryCT = true;
                            }
                        }

                        if (!bTest || (dcRes == 0 && iRes == 0 && ctRes == 0)) break;

                    } while (dcResult == 0 && iResult == 0 && ctResult == 0);

                    if (!bTest) error = 3;
                    else if (dcResult > 0) error = dcResult;
                    else if (iResult > 0) error = iResult;
                    else if (ctResult > 0) error = ctResult;
                    else if (amps / mINOM < 0.5f || amps / mINOM > 1.5f)
                        error = 4;

                    // In this path the volts value returned with CT input is subtracted from amps
                    // before the impedance is computed; with no other error a negative difference
                    // gives error 6. Example: amps 0.5 and volts 0.1 leave 0.4 as the divisor.
                    amps -= volts;

                    if (error == 0)
                    {
                        if (amps < 0)
                            error = 6;	// invalid
                        else
                            bNoise = mCellTest.IsNoisePresent();
                    }
                }
                else
                {
                    // Other CTMode values use mCTCellTest, which settles its voltage and CT gains;
                    // its volts value becomes the divisor and, with no other error, a value below
                    // 0.1 gives error 6. No 0.25 to 0.75 A range check applies in this path.
                    bTest = false;
                    bRetryGoodGain = false;
                    bReverse = false;

                    dcPrev = 0;
                    iPrev = 0;

                    dcRes = 0;
                    iRes = 0;

                    iResult = 0;
                    dcResult = 0;

                    // actually do the ac impedance test
                    do
                    {
                        if (bTest = mCTCellTest.DoTest(true, out amps, out acVolts, out volts))
                        {
                            dcResult = mCTCellTest.UpdateGainV(bRetryGoodGain, out dcRes);
                            iResult = mCTCellTest.UpdateGainCT(bReverse, out iRes);

                            if (dcPrev == 0) dcPrev = dcRes;
                            if (iPrev == 0) iPrev = iRes;

                            if ((dcPrev == -1 && dcRes == 1) || (dcPrev == 1 && dcRes == -1))
                            { // earlier test result was opposite
                                bRetryGoodGain = true;
                            }

                            if ((iPrev == -1 && iRes == 1) || (iPrev == 1 && iRes == -1))
                            { // earlier test result was opposite
                                bReverse = true;
                            }
                        }

                        if (!bTest || (dcRes == 0 && iRes == 0)) break;

                    } while (dcResult == 0 && iResult == 0);

                    if (!bTest) error = 3;
                    else if (dcResult > 0) error = dcResult;
                    else if (iResult > 0) error = iResult;

                    amps = volts;

                    if (error == 0 && amps < 0.1f) error = 6;
                }
            }
            else
            {
                this.lblValue2.Text = "---";
                this.lblValue3.Text = "---";
            }

            if (error == 0)
            {
                // Impedance in milliohms is acVolts / amps * 1000; for example 0.0005 V over 0.5 A
                // gives 1.0.
                this.lblValue2.Text = utility.FormatNumber(((acVolts / amps) * 1000f),
                                                           enuUnits.None,
                                                           true);
            }
            else
                this.lblValue2.Text = "---";

            if (this.mclsStringTest != null)
            {
                stDataRecord newRecord;

                // In edit mode the record taken from the list at vScrollBar1.Value gets the new DC
                // voltage, frequency and impedance and no record is added; otherwise a record is
                // appended with the next cell number. A failed DC step leaves DCVolts at 0.
                if (mbEdit)
                {
                    newRecord = (stDataRecord)this.mclsStringTest.mcolRecords[vScrollBar1.Value];
                    newRecord.DCVolts = dcVolts;
                    // The frequency always comes from mCellTest's parameters, also when a CT path
                    // ran the test.
                    newRecord.Frequency = this.mCellTest.mTestParams.Freq0;

                    if (error == 0)
                        newRecord.Impedance = (acVolts / amps) * 1000f;
                    else
                        newRecord.Impedance = 65532f;
                }
                else
                {
                    newRecord = new stDataRecord();
                    newRecord.CellNumber = 1;
                    newRecord.StrapNumber = "";

                    if (this.mclsStringTest.mcolRecords.Count > 0)
                    {
                        stDataRecord lastRecord = (stDataRecord)this.mclsStringTest.mcolRecords[this.mclsStringTest.mcolRecords.Count - 1];
                        newRecord.CellNumber = lastRecord.CellNumber + 1;
                    }

                    newRecord.DCVolts = dcVolts;
                    newRecord.Frequency = this.mCellTest.mTestParams.Freq0;

                    if (error == 0)
                        newRecord.Impedance = (acVolts / amps) * 1000f;
                    else
                        newRecord.Impedance = 65532f;

                    this.mclsStringTest.mcolRecords.Add(newRecord);
                }

                this.lblValue1.Text = newRecord.Number;
                // The temporary copy gets the record's number, and UpdateScrollBar moves the
                // cursor past the new record unless edit mode is on.
                this.mclsStringTest.TmpAddRecord(newRecord.Number);

                UpdateScrollBar();
            }

            return error;
        }

		/// <summary>
		/// Measures a strap's resistance with the DC volts row hidden. Without a CT id, or when
		/// CTMode is 0, mStrapTest runs without CT input and the 0.25 to 0.75 A range check
		/// applies; otherwise mCTStrapTest runs with CT input, its volts value becomes the divisor
		/// and there is no range check. The milliohm result goes to StrapResistance, 65532 on
		/// failure.
		/// </summary>
		private int PerformStrapTest(int iCTId,
                                    out bool bNoise)
        {
            float amps;
            float acVolts;
            float volts;

            int error = 0;

            bNoise = false;

            lblDescription3.Hide();
            lblValue3.Hide();
            lblUnits3.Hide();

            bool bTest = false;
            bool bRetryGoodGain = false;

            bool bReverse = false;

            int dcPrev = 0;
            int iPrev = 0;

            int dcRes = 0;
            int iRes = 0;

            int dcResult = 0;
            int iResult = 0;

            if (iCTId == 0 || utility.gobjInfo.CTMode == 0)
            {
                do
                {
                    if (bTest = mStrapTest.DoTest(false, out amps, out acVolts, out volts))
                    {
                        dcResult = mStrapTest.UpdateGainI(bRetryGoodGain, out dcRes);
                        iResult = mStrapTest.UpdateGainV(bReverse, out iRes);

                        if (dcPrev == 0) dcPrev = dcRes;
                        if (iPrev == 0) iPrev = iRes;

                        if ((dcPrev == -1 && dcRes == 1)
                           || (dcPrev == 1 && dcRes == -1))
                        {   // earlier test result was opposite
                            bRetryGoodGain = true;
                        }

                        if ((iPrev == -1 && iRes == 1)
                           || (iPrev == 1 && iRes == -1))
                        {   // earlier test result was opposite
                            bReverse = true;
                        }
                    }

                    // Same stopping rule as the cell test: both gains settled, a failed DoTest, or
                    // through the while condition a positive gain error.
                    if (!bTest || (dcRes == 0 && iRes == 0)) break;

                } while (dcResult == 0 && iResult == 0);

                if (!bTest) error = 3;
                else if (dcResult > 0) error = dcResult;
                else if (iResult > 0) error = iResult;
                else if (amps / mINOM < 0.5f || amps / mINOM > 1.5f)
                    error = 4;

                bNoise = mStrapTest.IsNoisePresent();
            }
            else
            {
                do
                {
                    if (bTest = mCTStrapTest.DoTest(true, out amps, out acVolts, out volts))
                    {
                        dcResult = mCTStrapTest.UpdateGainV(bRetryGoodGain, out dcRes);
                        iResult = mCTStrapTest.UpdateGainCT(bReverse, out iRes);

                        if (dcPrev == 0) dcPrev = dcRes;
                        if (iPrev == 0) iPrev = iRes;

                        if ((dcPrev == -1 && dcRes == 1)
                           || (dcPrev == 1 && dcRes == -1))
                        {   // earlier test result was opposite
                            bRetryGoodGain = true;
                        }

                        if ((iPrev == -1 && iRes == 1)
                           || (iPrev == 1 && iRes == -1))
                        {   // earlier test result was opposite
                            bReverse = true;
                        }
                    }

                    if (!bTest || (dcRes == 0 && iRes == 0)) break;

                } while (dcResult == 0 && iResult == 0);

                if (!bTest) error = 3;
                else if (dcResult > 0) error = dcResult;
                else if (iResult > 0) error = iResult;

                // amps takes the volts value here, so the result below is acVolts / volts * 1000
                // in this branch.
                amps = volts;
            }

            if (error == 0)
            {
                this.lblValue2.Text = utility.FormatNumber(((acVolts / amps) * 1000f),
                                                           enuUnits.None,
                                                           true);
            }
            else
                this.lblValue2.Text = "---";

            if (this.mclsStringTest != null)
            {
                stDataRecord newRecord;

                // Edit mode overwrites the frequency and StrapResistance of the record under the
                // cursor; its other fields keep their values.
                if (mbEdit)
                {
                    newRecord = (stDataRecord)this.mclsStringTest.mcolRecords[vScrollBar1.Value];
                    newRecord.Frequency = this.mCellTest.mTestParams.Freq0;

                    if (error == 0)
                        newRecord.StrapResistance = (acVolts / amps) * 1000f;
                    else
                        newRecord.StrapResistance = 65532f;
                }
                else
                {
                    newRecord = new stDataRecord();
                    // A strap with no records before it gets cell number 0 and strap number A;
                    // after existing records it takes the last record's cell number and the next
                    // strap number, so straps measured after cell 5 carry cell number 5.
                    newRecord.CellNumber = 0;
                    newRecord.StrapNumber = "A";

                    if (this.mclsStringTest.mcolRecords.Count > 0)
                    {
                        stDataRecord lastRecord = (stDataRecord)this.mclsStringTest.mcolRecords[this.mclsStringTest.mcolRecords.Count - 1];
                        newRecord.CellNumber = lastRecord.CellNumber;
                        newRecord.StrapNumber = stDataRecord.IncrementStrap(lastRecord.StrapNumber);
                    }

                    newRecord.Frequency = this.mCellTest.mTestParams.Freq0;

                    if (error == 0)
                        newRecord.StrapResistance = (acVolts / amps) * 1000f;
                    else
                        newRecord.StrapResistance = 65532f;

                    this.mclsStringTest.mcolRecords.Add(newRecord);
                }

                this.lblValue1.Text = newRecord.Number;
                this.mclsStringTest.TmpAddRecord(newRecord.Number);

                UpdateScrollBar();
            }

            return error;
        }

        private void mnuDiscard_Click(object sender, System.EventArgs e)
        {
            ResetPowerTimer();
            this.mbRequestDiscard = true;
        }

        /// <summary>
        /// Raises the mode switch handled in ProcessMenuRequests; states 6 and 7 raise the same
        /// flag to switch modes after a current test.
        /// </summary>
        private void mnuCurrent_Click(object sender, System.EventArgs e)
        {
            ResetPowerTimer();
            this.mbRequestCurrent = true;
        }

        /// <summary>
        /// Measures ripple and float current in three phases, each with its own clsTest object that
        /// is disposed afterwards: a ripple test, an AC test giving the scale factor idev, and a DC
        /// test. Float current is the DC reading divided by idev; ripple is read directly with a CT
        /// id, otherwise derived from rippleVolts / idev. The returned code is the last error
        /// assigned, and 5 when either value could not be produced.
        /// </summary>
        private int PerformCurrentTest(int iCTId,
                                        out bool bNoise)
        {
            float amps = 0;
            float acVolts = 0;
            float volts = 0;

            float idev = mBADVALUE;
            float dcVolts = mBADVALUE;
            float ripple = mBADVALUE;
            float rippleVolts = mBADVALUE;

            int error = 0;

            bNoise = false;

            int dcError;
            int iError;

            lblStatus.Text = utility.GetGlobalString("Measuring...");

            // get ripple
            dcError = 0;

            bool bTest = false;
            bool bRetryGoodGain = false;

            bool bReverse = false;

            int dcPrev = 0;
            int iPrev = 0;

            int iRes = 0;
            int dcRes = 0;

            int iResult = 0;
            int dcResult = 0;

            // Ripple phase without CT: only the voltage gain is settled, and the AC voltage is
            // kept as rippleVolts for later division by idev. The loop ends when the gain settles,
            // on a gain error, or when DoTest fails.
            if (iCTId == 0)
            {
                mCurrentTest = new clsTest(4);

                do
                {
                    if (bTest = mCurrentTest.DoTest(false, out amps, out acVolts, out volts))
                    {
                        iResult = mCurrentTest.UpdateGainV(bRetryGoodGain, out iRes);

                        if (iPrev == 0) iPrev = iRes;

                        if ((iPrev == -1 && iRes == 1)
                           || (iPrev == 1 && iRes == -1))
                        {   // earlier test result was opposite
                            bRetryGoodGain = true;
                        }
                    }

                } while (bTest && (iRes != 0 && iResult == 0));

                if (!bTest)
                    dcError = 3;
                else if (iResult > 0)
                    dcError = iResult;

                if (dcError > 0)
                    error = dcError;

                mCurrentTest.Dispose();
                mCurrentTest = null;

                if (dcError == 0)
                    rippleVolts = acVolts;
            }
            else
            {
                // Ripple phase with CT: the CT gain is settled and the volts value is taken
                // directly as the ripple current.
                mCurrentTest = new clsTest(5);

                do
                {
                    if (bTest = mCurrentTest.DoTest(true, out amps, out acVolts, out volts))
                    {
                        iResult = mCurrentTest.UpdateGainCT(bRetryGoodGain, out iRes);

                        if (iPrev == 0) iPrev = iRes;

                        if ((iPrev == -1 && iRes == 1)
                           || (iPrev == 1 && iRes == -1))
                        {   // earlier test result was opposite
                            bRetryGoodGain = true;
                        }
                    }

                } while (bTest && (iRes != 0 && iResult == 0));

                if (!bTest)
                    dcError = 3;
                else if (iResult > 0)
                    dcError = iResult;

                if (dcError > 0)
                    error = dcError;

                mCurrentTest.Dispose();
                mCurrentTest = null;

                if (dcError == 0)
                    ripple = volts;
            }

            // get ac i
            iError = 0;

            // Each phase resets the retry flags and direction trackers so a swing seen in one
            // phase does not carry into the next.
            bTest = false;
            bRetryGoodGain = false;
            bReverse = false;

            dcPrev = 0;
            iPrev = 0;

            iRes = 0;
            dcRes = 0;

            dcResult = 0;
            iResult = 0;

            // AC phase without CT: idev = acVolts / amps, for example 0.001 V at 0.5 A gives
            // 0.002. It is set only with no error and positive amps; otherwise it stays at
            // mBADVALUE and the values derived from it below cannot be computed.
            if (iCTId == 0)
            {
                mCurrentTest = new clsTest(1);

                do
                {
                    if (bTest = mCurrentTest.DoTest(false, out amps, out acVolts, out volts))
                    {
                        iResult = mCurrentTest.UpdateGainI(bRetryGoodGain, out iRes);
                        dcResult = mCurrentTest.UpdateGainV(bReverse, out dcRes);

                        if (iPrev == 0) iPrev = iRes;
                        if (dcPrev == 0) dcPrev = dcRes;

                        if ((iPrev == -1 && iRes == 1)
                           || (iPrev == 1 && iRes == -1))
                        {   // earlier test result was opposite
                            bRetryGoodGain = true;
                        }

                        if ((dcPrev == -1 && dcRes == 1)
                           || (dcPrev == 1 && dcRes == -1))
                        {   // earlier test result was opposite
                            bReverse = true;
                        }
                    }

                    if (!bTest || (iRes == 0 && dcRes == 0)) break;

                } while (iResult == 0 && dcResult == 0);

                if (!bTest)
                    iError = 3;
                else if (iResult > 0)
                    iError = iResult;
                else if (dcResult > 0)
                    iError = dcResult;
                else if (amps / mINOM < 0.5f || amps / mINOM > 1.5f)
                    iError = 4;

                if (iError > 0)
                    error = iError;

                // bNoise is set only from this phase of the no-CT path.
                bNoise = mCurrentTest.IsNoisePresent();

                mCurrentTest.Dispose();
                mCurrentTest = null;

                if (iError == 0 && amps > 0)
                {
                    idev = acVolts / amps;
                }
            }
            else
            {
                // AC phase with CT: the voltage and CT gains settle together, and idev = acVolts /
                // volts when volts is positive.
                mCurrentTest = new clsTest(8);

                do
                {
                    if (bTest = mCurrentTest.DoTest(true, out amps, out acVolts, out volts))
                    {
                        iResult = mCurrentTest.UpdateGainV(bRetryGoodGain, out iRes);
                        dcResult = mCurrentTest.UpdateGainCT(bReverse, out dcRes);

                        if (iPrev == 0) iPrev = iRes;
                        if (dcPrev == 0) dcPrev = dcRes;

                        if ((iPrev == -1 && iRes == 1)
                           || (iPrev == 1 && iRes == -1))
                        {   // earlier test result was opposite
                            bRetryGoodGain = true;
                        }

                        if ((dcPrev == -1 && dcRes == 1)
                           || (dcPrev == 1 && dcRes == -1))
                        {   // earlier test result was opposite
                            bReverse = true;
                        }
                    }

                    if (!bTest || (iRes == 0 && dcRes == 0)) break;

                } while (iResult == 0 && dcResult == 0);

                if (!bTest)
                    iError = 3;
                else if (iResult > 0)
                    iError = iResult;
                else if (dcResult > 0)
                    iError = dcResult;

                if (iError > 0)
                    error = iError;

                mCurrentTest.Dispose();
                mCurrentTest = null;

                if (iError == 0 && volts > 0)
                {
                    idev = acVolts / volts;
                }
            }

            // now do dc i

            dcError = 0;
            bTest = false;
            bRetryGoodGain = false;

            dcPrev = 0;
            dcRes = 0;

            dcResult = 0;

            // DC phase, run the same way for both CT cases: the DC gain is settled as in the cell
            // test's DC step.
            mCurrentTest = new clsTest(6);

            do
            {
                if (bTest = mCurrentTest.DoTest(false, out amps, out acVolts, out volts))
                {
                    dcResult = mCurrentTest.UpdateGainDC(bRetryGoodGain, out dcRes);

                    if (dcPrev == 0) dcPrev = dcRes;

                    if ((dcPrev == -1 && dcRes == 1)
                       || (dcPrev == 1 && dcRes == -1))
                    {   // earlier test result was opposite
                        bRetryGoodGain = true;
                    }
                }

            } while (bTest && (dcRes != 0 && dcResult == 0));

            if (!bTest)
                dcError = 3;
            else if (dcResult > 0)
                dcError = dcResult;

            if (dcError > 0)
                error = dcError;

            mCurrentTest.Dispose();
            mCurrentTest = null;

            // Float current = DC volts / idev, only after a clean DC phase, with a positive idev
            // and at least mMINDCV volts. Example: 0.01 V with idev 0.002 gives 5 A, while 0.0005
            // V is below the minimum and leaves the value unset.
            if (dcError == 0 && idev > 0 && volts >= mMINDCV)
                dcVolts = volts / idev;

            // get final values
            if (ripple > mBADVALUE)
            {
                // Ripple from the CT path is used directly, with negative readings clamped to 0;
                // otherwise it is derived as rippleVolts / idev, for example 0.0004 V / 0.002 =
                // 0.2 A, which needs rippleVolts of at least mMINACV.
                if (ripple < 0) ripple = 0f;

                this.lblValue2.Text = utility.FormatNumberCurrent(ripple);

                if (this.mclsStringTest != null)
                    this.mclsStringTest.RippleCurrent = ripple;
            }
            else if (rippleVolts > mBADVALUE && idev > 0 && rippleVolts >= mMINACV)
            {
                ripple = rippleVolts / idev;

                if (ripple < 0) ripple = 0f;

                this.lblValue2.Text = utility.FormatNumberCurrent(ripple);

                if (this.mclsStringTest != null)
                    this.mclsStringTest.RippleCurrent = ripple;
            }
            else
            {
                this.lblValue2.Text = "---";
                // Error 5 replaces any earlier phase error, so the caller shows Low Signal Levels.
                error = 5;
            }

            // dcVolts holds the derived float current in amps at this point, not a voltage.
            if (dcVolts > mBADVALUE)
            {
                if (dcVolts < 0) dcVolts = 0f;

                lblValue3.Text = utility.FormatNumberCurrent(dcVolts);

                if (this.mclsStringTest != null)
                    this.mclsStringTest.FloatCurrent = dcVolts;
            }
            else
            {
                this.lblValue3.Text = "---";
                error = 5;
            }

            // The temporary copy is updated with an empty record number, since these readings are
            // stored on the string test and not on a record.
            if (this.mclsStringTest != null)
            {
                this.mclsStringTest.TmpAddRecord("");
            }

            return error;
        }

        /// <summary>
        /// Lays out the shared labels for the current mode. Impedance mode shows Number, Impedance
        /// in milliohms and DC Volts, with record rows and scroll bar only when a string test
        /// exists. Current mode relabels the rows as Ripple and Float in amps, hides the record
        /// rows, and with a string test shows the temperature box and the stored ripple and float
        /// values.
        /// </summary>
        private void InitScreen()
        {
            this.lblLowBatt.Hide();

            // set screens
            if (mbMeasure)
            {   // initialize for measurement

                lblDescription2.Text = utility.GetGlobalString("Impedance:");
                lblDescription3.Text = utility.GetGlobalString("DC Volts:");

                textValue1.Hide();
                lblValue2.Text = "";
                lblValue3.Text = "";

                lblUnits1.Hide();
                lblUnits2.Text = "m" + Convert.ToChar(937); // milli ohms
                lblUnits3.Text = utility.GetGlobalString("V");

                lblStatus.Text = "";
                lblCellStrap.Text = "";

                // Without a string test there is no record number, so the Number caption is
                // hidden.
                if (this.mclsStringTest == null)
                {
                    this.lblDescription1.Hide();
                }
                else
                {
                    lblDescription1.Text = utility.GetGlobalString("Number:");
                    this.lblValue1.Show();
                    this.lblValue1.Text = "";

                    this.lblRec1.Show();
                    this.lblRec2.Show();
                    this.vScrollBar1.Show();
                }
            }
            else
            {
                lblDescription2.Text = utility.GetGlobalString("Ripple:");

                this.lblDescription3.Show();
                lblDescription3.Text = utility.GetGlobalString("Float:");

                this.lblValue1.Hide();
                lblUnits2.Text = utility.GetGlobalString("Amps");

                this.lblValue3.Show();
                this.lblUnits3.Show();
                lblUnits3.Text = utility.GetGlobalString("Amps");

                this.lblRec1.Hide();
                this.lblRec2.Hide();
                this.vScrollBar1.Hide();
 
                lblStatus.Text = "";
                lblCellStrap.Text = "";

                if (this.mclsStringTest == null)
                {
                    this.lblValue2.Text = "";
                    this.lblValue3.Text = "";
                }
                else
                {
                    lblDescription1.Text = utility.GetGlobalString("Air Temp:");

                    this.textValue1.Show();
                    // Shows the stored temperature without its last character, the unit that
                    // ReadAmbientTemp appended; lblUnits1 takes the unit text from the configured
                    // temperature setting.
                    this.textValue1.Text = this.GetAmbientTemp();
                    this.textValue1.Focus();

                    this.lblUnits1.Show();
                    this.lblUnits1.Text = (string)utility.gobjInfo.mcolTempUnitsItems[utility.gobjInfo.Temperature];

                    this.lblValue2.Text = utility.FormatNumber(this.mclsStringTest.RippleCurrent,
                                                               enuUnits.None,
                                                               true);

                    this.lblValue3.Text = utility.FormatNumber(this.mclsStringTest.FloatCurrent,
                                                               enuUnits.None,
                                                               true);
                }
            }
        }

        /// <summary>
        /// Sets the scroll range to 0 through the record count, where the last position is the
        /// new-record slot. Outside edit mode it moves the cursor to that slot and onto the lower
        /// row when records exist, so the last record shows on the upper row; in edit mode the
        /// cursor stays on the record being measured again.
        /// </summary>
        private void UpdateScrollBar()
        {
            if (this.mclsStringTest != null)
            {
                this.vScrollBar1.Minimum = 0;
                this.vScrollBar1.Maximum = this.mclsStringTest.mcolRecords.Count;

                if (!this.mbEdit)
                {
                    this.vScrollBar1.Value = this.mclsStringTest.mcolRecords.Count;
                    this.mScrollPos = (this.mclsStringTest.mcolRecords.Count > 0 ? 1 : 0);
                }

                this.UpdateScrollView();
            }
        }

        /// <summary>
        /// Returns the trimmed entry with the unit text appended when it is a non-empty valid
        /// number, for example "25" with unit F gives "25F"; text that is not a valid number comes
        /// back trimmed and without a unit.
        /// </summary>
        private string ReadAmbientTemp()
        {
            string sTemp = this.textValue1.Text.Trim();

            if (utility.IsValidNumber(sTemp))
            {
                if (sTemp != "")
                    sTemp += this.lblUnits1.Text;
            }

            return sTemp;
        }

        /// <summary>
        /// Reverses ReadAmbientTemp for a one-character unit by removing the last character, so
        /// "25F" gives "25"; an empty value stays empty.
        /// </summary>
        private string GetAmbientTemp()
        {
            string sTemp = this.mclsStringTest.AmbientTemperature;

            if (sTemp != "")
                sTemp = sTemp.Remove(sTemp.Length - 1, 1);

            return sTemp;
        }

        /// <summary>
        /// Draws two consecutive records around the cursor. With mScrollPos 0 the cursor row is the
        /// top one, showing the record at Value with the next record below; with mScrollPos 1 the
        /// top row shows the record before Value and the cursor is on the bottom row. A cursor on
        /// the new-record slot shows only its marker.
        /// </summary>
        private void UpdateScrollView()
        {
            if (this.mclsStringTest != null)
            {
                // Redrawing hides the low battery warning that state 1 may have placed over these
                // rows.
                this.lblLowBatt.Hide();
                this.lblRec1.Show();
                this.lblRec2.Show();

                string sEdit = (this.mbEdit ? ">>>" : ">");

                // With no records only the cursor marker is shown, on the top row.
                if (this.mclsStringTest.mcolRecords.Count == 0)
                {
                    this.lblRec1.Text = sEdit;
                    this.lblRec2.Text = "";
                }
                else
                {
                    stDataRecord recordItem;
                    string sWarn;

                    if (mScrollPos == 0)
                    {
                        if (vScrollBar1.Value < vScrollBar1.Maximum)
                        {
                            recordItem = (stDataRecord)this.mclsStringTest.mcolRecords[vScrollBar1.Value];
                            sWarn = GetWarningFlag(vScrollBar1.Value);

                            // Straps show number and strap resistance; cells show number,
                            // impedance and DC volts, each row after its warning flag.
                            if (recordItem.IsStrap)
                                lblRec1.Text = sEdit + sWarn + "\t"
                                             + recordItem.Number + "\t\t"
                                             + utility.FormatNumberEx(recordItem.StrapResistance,
                                                                      enuUnits.None,
                                                                      true);
                            else
                                lblRec1.Text = sEdit + sWarn + "\t"
                                             + recordItem.Number + "\t"
                                             + utility.FormatNumberEx(recordItem.Impedance,
                                                                      enuUnits.None,
                                                                      true) + "\t\t"
																	  + utility.FormatNumberEx(recordItem.DCVolts,
                                                                      enuUnits.None,
                                                                      true);
                        }
                        else
                        {
                            lblRec1.Text = sEdit;
                        }

                        if (vScrollBar1.Value < vScrollBar1.Maximum - 1)
                        {
                            recordItem = (stDataRecord)this.mclsStringTest.mcolRecords[vScrollBar1.Value + 1];
                            sWarn = GetWarningFlag(vScrollBar1.Value + 1);

                            if (recordItem.IsStrap)
                                lblRec2.Text = "  " + sWarn + "\t"
                                             + recordItem.Number + "\t\t"
                                             + utility.FormatNumberEx(recordItem.StrapResistance,
                                                                      enuUnits.None,
                                                                      true);
                            else
                                lblRec2.Text = "  " + sWarn + "\t"
                                             + recordItem.Number + "\t"
                                             + utility.FormatNumberEx(recordItem.Impedance,
                                                                      enuUnits.None,
                                                                      true) + "\t\t"
																	  + utility.FormatNumberEx(recordItem.DCVolts,
                                                                      enuUnits.None,
                                                                      true);
                        }
                        else
                        {
                            this.lblRec2.Text = "";
                        }
                    }
                    else
                    {
                        // Row 1 cursor: the record just before Value fills the top row without a
                        // marker.
                        recordItem = (stDataRecord)this.mclsStringTest.mcolRecords[vScrollBar1.Value - 1];
                        sWarn = GetWarningFlag(vScrollBar1.Value - 1);

                        if (recordItem.IsStrap)
                            lblRec1.Text = "  " + sWarn + "\t"
                                         + recordItem.Number + "\t\t"
                                         + utility.FormatNumberEx(recordItem.StrapResistance,
                                                                  enuUnits.None,
                                                                  true);
                        else
                            lblRec1.Text = "  " + sWarn + "\t"
                                         + recordItem.Number + "\t"
                                         + utility.FormatNumberEx(recordItem.Impedance,
                                                                  enuUnits.None,
                                                                  true) + "\t\t"
																  + utility.FormatNumberEx(recordItem.DCVolts,
                                                                  enuUnits.None,
                                                                  true);

                        if (vScrollBar1.Value < vScrollBar1.Maximum)
                        {
                            recordItem = (stDataRecord)this.mclsStringTest.mcolRecords[vScrollBar1.Value];
                            sWarn = GetWarningFlag(vScrollBar1.Value);

                            if (recordItem.IsStrap)
                                lblRec2.Text = sEdit + sWarn + "\t"
                                             + recordItem.Number + "\t\t"
                                             + utility.FormatNumberEx(recordItem.StrapResistance,
                                                                      enuUnits.None,
                                                                      true);
                            else
                                lblRec2.Text = sEdit + sWarn + "\t"
                                             + recordItem.Number + "\t"
                                             + utility.FormatNumberEx(recordItem.Impedance,
                                                                      enuUnits.None,
                                                                      true) + "\t\t"
																	  + utility.FormatNumberEx(recordItem.DCVolts,
                                                                      enuUnits.None,
                                                                      true);
                        }
                        else
                        {
                            this.lblRec2.Text = sEdit;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the power timer, then handles at most one pending request per call in a fixed
        /// order: discard, comments, mode switch, save, cancel; the others stay set for a later
        /// call. Exceptions are logged and not raised, so the state machine step continues.
        /// </summary>
        private void ProcessMenuRequests()
        {
            DialogResult result;
            try
            {
                // CheckPowerTimer runs only from here, so the suspend check happens only in states
                // 2, 3, 6 and 7.
                CheckPowerTimer();

                if (this.mbRequestDiscard)
                {
                    this.mbRequestDiscard = false;

                    // In impedance mode only the newest record can be discarded, and not while
                    // editing; the temporary copy is deleted at iPos before the list entry is
                    // removed, while iPos still names that record in the list.
                    if (mbMeasure)
                    {
                        if (mbEdit)
                        {
                            MessageBox.Show(utility.GetGlobalString("Invalid Operation"));
                        }
                        else
                        {
                            int iPos = (this.mclsStringTest.mcolRecords.Count - 1);

                            if (iPos >= 0)
                            {
                                stDataRecord recordItem;
                                recordItem = (stDataRecord)this.mclsStringTest.mcolRecords[iPos];

                                // Button2 is No, so pressing Enter alone keeps the record.
                                result = MessageBox.Show(utility.GetGlobalString("Are you sure you want to discard measurement") + " " + recordItem.Number + "?",
                                                         utility.gobjInfo.Product,
                                                         MessageBoxButtons.YesNo,
                                                         MessageBoxIcon.Question,
                                                         MessageBoxDefaultButton.Button2);

                                if (result == DialogResult.Yes)
                                {
                                    this.mclsStringTest.TmpDeleteRecord(iPos);
                                    this.mclsStringTest.mcolRecords.RemoveAt(iPos);
                                    UpdateScrollBar();
                                }
                            }
                            else
                                MessageBox.Show(utility.GetGlobalString("No measurements available."));
                        }
                    }
                    else
                    {
                        // In current mode a Yes clears the temperature and both currents on the
                        // string test, and focus returns to the temperature box either way.
                        result = MessageBox.Show(utility.GetGlobalString("Are you sure you want to discard the current measurements?"),
                                                 utility.gobjInfo.Product,
                                                 MessageBoxButtons.YesNo,
                                                 MessageBoxIcon.Question,
                                                 MessageBoxDefaultButton.Button2);

                        if (result == DialogResult.Yes)
                        {
                            this.mclsStringTest.AmbientTemperature = "";
                            this.mclsStringTest.RippleCurrent = 0f;
                            this.mclsStringTest.FloatCurrent = 0f;
                        }

                        this.textValue1.Focus();
                    }
                }
                else if (this.mbRequestComments)
                {
                    this.mbRequestComments = false;

                    // The comments dialog is modal and works on the same string test object; mBusy
                    // stays set while it is open, so the state machine pauses until it closes.
                    frmComments objComments = new frmComments();
                    objComments.mnuMain.Text = utility.MenuTitle("Test", "Comments");
                    objComments.mclsStringTest = this.mclsStringTest;
                    objComments.ShowDialog();
                    objComments.Dispose();
                    objComments = null;
                }
                else if (this.mbRequestCurrent)
                {
                    // Flips between impedance and current mode, relabels the menu item to offer
                    // the other mode, rebuilds the screen and restarts from the lead set check.
                    this.mbRequestCurrent = false;
                    if (mbMeasure)
                        mnuMeasure.Text = utility.GetGlobalString("Measure Impedance");
                    else
                        mnuMeasure.Text = utility.GetGlobalString("Measure Current");

                    this.mbMeasure = !this.mbMeasure;
                    InitScreen();
                    this.mExecState = 0;
                }
                else if (this.mbRequestSave)
                {
                    this.mbRequestSave = false;

                    lblStatus.Text = utility.GetGlobalString("Saving...");
                    lblStatus.Refresh();

                    if (this.mclsStringTest != null)
                    {
                        // The temporary records are only deleted when the save succeeds. The form
                        // only closes after a successful save, so the readings are kept otherwise.
                        if (this.mclsStringTest.SaveStringTest(false))
                        {
                            if (clsStringTest.TmpExists())
                                clsStringTest.TmpDeleteAll();
                        }
                        else
                            return;
                    }

                    // Closing the form from inside the state machine raises Closing, which stops
                    // the timer and deletes any temporary records still present.
                    this.Close();
                }
                else if (this.mbRequestCancel)
                {
                    this.mbRequestCancel = false;

                    lblStatus.Text = utility.GetGlobalString("Canceling...");
                    lblStatus.Refresh();

                    // Cancel deletes the temporary records without saving anything, then closes.
                    if (clsStringTest.TmpExists())
                        clsStringTest.TmpDeleteAll();

                    this.Close();
                }
            }
            catch (Exception ex)
            {
                utility.LogError("frmMeasurements - processMenuRequests", ex.Message);
            }
        }

        /// <summary>
        /// Flags a cell impedance against the string's baseline: "!!" at or beyond the fail
        /// percentage on either side, "!" at or beyond the warn percentage, otherwise empty.
        /// Example: baseline 1.0, WarnPerc 10 and FailPerc 20 give warn limits 0.9 and 1.1 and fail
        /// limits 0.8 and 1.2, so 1.15 gets "!", 1.25 and a failed 65532 get "!!". Straps, a zero
        /// baseline and indexes past the list get no flag.
        /// </summary>
        private string GetWarningFlag(int iRecord)
        {
            string sWarn = "";

            if (this.mclsStringTest != null)
            {
                if (iRecord < this.mclsStringTest.mcolRecords.Count)
                {
                    stDataRecord recordItem = (stDataRecord)this.mclsStringTest.mcolRecords[iRecord];

                    if (recordItem.IsStrap == false)
                    {
                        if (this.mclsStringTest.Baseline != 0f)
                        {
                            float UThreshW = this.mclsStringTest.Baseline * (1f + (this.mclsStringTest.WarnPerc / 100f));
                            float LThreshW = this.mclsStringTest.Baseline * (1f - (this.mclsStringTest.WarnPerc / 100f));

                            float UThreshF = this.mclsStringTest.Baseline * (1f + (this.mclsStringTest.FailPerc / 100f));
                            float LThreshF = this.mclsStringTest.Baseline * (1f - (this.mclsStringTest.FailPerc / 100f));

                            if (recordItem.Impedance >= UThreshF || recordItem.Impedance <= LThreshF)
                                sWarn = "!!";
                            else if (recordItem.Impedance >= UThreshW || recordItem.Impedance <= LThreshW)
                                sWarn = "!";
                        }
                    }
                }
            }

            return sWarn;
        }

        /// <summary>
        /// Stores the current time in ticks; CheckPowerTimer measures idle time from this moment.
        /// </summary>
        private void ResetPowerTimer()
        {
            this.mlResetTime = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Looks up the suspend period in seconds from the configured choice, where 0 disables it.
        /// Ticks are 100 ns, so dividing the difference by 10,000,000 gives whole seconds: with a
        /// period of 300, a reset time 300 or more seconds old powers the unit off.
        /// </summary>
        private void CheckPowerTimer()
        {
            long lSuspendSeconds = Convert.ToInt64(utility.gobjInfo.mcolSuspendItems[utility.gobjInfo.SuspendSeconds]);

            if (lSuspendSeconds > 0 && this.mlResetTime > 0)
            {
                if ((System.DateTime.Now.Ticks - this.mlResetTime) / 10000000 >= lSuspendSeconds)
                    utility.gobjSystem.PowerOff();
            }
        }
    }
}
