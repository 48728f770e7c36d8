/*
 * Runs a timer-driven leadset impedance check. A 250 ms Windows Forms timer steps a small state
 * machine that arms on a red button press, measures through clsTest on every tick while armed, and
 * shows errors for a fixed pause before resuming. The red button handler and the Close menu item
 * only set flags (mTriggerStatus, mbRequestExit), and the state machine acts on them on a later
 * tick. Communication failures lead to a state that keeps calling the system reset until it
 * succeeds, then starts over and waits for a new press.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Bite3
{
    public class frmAdjustLeadset : System.Windows.Forms.Form
    {
        /// <summary>
        /// Tick period. The error pause in state 3 counts 12 of these ticks, about 3 seconds.
        /// </summary>
        private const int		mINTERVAL		= 250;			// 1/4 second
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.Label lblUnits;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.MenuItem mnuExit;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label lblInstructions;
        private System.Windows.Forms.Timer mTimer;
        /// <summary>
        /// Measurement object reused for every reading. PerformTest overwrites its parameters
        /// before each DoTest.
        /// </summary>
        private clsTest mStrapTest;
        /// <summary>
        /// Current step of the state machine: 0 reset, 1 wait to start, 2 measuring, 3 error pause,
        /// 4 hardware reset.
        /// </summary>
        private int mExecState;
        /// <summary>
        /// Either empty or "T". The red button sets it, and the state machine clears it when it
        /// acts on it.
        /// </summary>
        private string mTriggerStatus;
        private bool mBusy;
        private bool mbRequestExit;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.MenuItem mnuClose;
        /// <summary>
        /// Counts ticks spent in the error pause and returns to 0 when the pause ends.
        /// </summary>
        private int mErrCtr;

        public frmAdjustLeadset()
        {
            InitializeComponent();
            this.mTimer = new System.Windows.Forms.Timer();
            this.mTimer.Tick += new System.EventHandler(this.ExecTimer);
            this.mExecState = 0;
            this.mTriggerStatus = "";
            this.mBusy = false;
            this.mbRequestExit = false;
            this.mErrCtr = 0;
            this.mStrapTest = new clsTest(3);
            // Subscribed here and removed in Dispose. Presses made before the first tick are
            // dropped, because state 0 clears the trigger.
            utility.gobjMain.mclsMessageListener.ERedButton += new MessageListener.hRedButton(this.RedButtonDetected);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // ensure the timer event handler has been detached. 
            this.mTimer.Tick -= new System.EventHandler(this.ExecTimer);
            utility.gobjMain.mclsMessageListener.ERedButton -= new MessageListener.hRedButton(RedButtonDetected);
        }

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
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(320, 389);
            this.ControlBox = false;
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblInstructions);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblUnits);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.lblName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Text = "frmAdjustLeadset";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmAdjustLeadset_Closing);
            this.Load += new System.EventHandler(this.frmAdjustLeadset_Load);
        }

        private void frmAdjustLeadset_Load(object sender, System.EventArgs e)
        {
            this.mTriggerStatus = "";
            // Replaces the designer's placeholder unit text at load.
            this.lblUnits.Text = "m" + Convert.ToChar(937);
            this.BringToFront();
            this.Focus();
            // Load always restarts at state 0, which clears any pending trigger and sets the LED
            // to red before waiting.
            this.mExecState = 0;

            this.mTimer.Interval = mINTERVAL;
            this.mTimer.Enabled = true;
        }

        private void frmAdjustLeadset_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            mTimer.Enabled = false;
        }

        /// <summary>
        /// Only latches the press. A second press before the state machine consumes the first is
        /// absorbed, so rapid presses count once.
        /// </summary>
        public void RedButtonDetected()
        {
            if(this.mTriggerStatus == "")
                this.mTriggerStatus = "T";
        }

        /// <summary>
        /// Runs one step per tick. mBusy is cleared only at the end, and ExecTimer skips ticks
        /// while it is set.
        /// </summary>
        private void ExecStateMachine()
        {
            mBusy = true;     // prevent re-entrancy
            string s;
            int a, d;
            int ret;
            switch(mExecState)
            {
                case 0:			// reset hardware, Red button awaiting
                    mTriggerStatus = "";
                    clsTest.SetLEDstate(LED.Red);
                    mExecState = 1;
                    break;
                case 1:			// Red button awaiting
                    // Close requests are acted on only in states 1 and 2. In the pause and reset
                    // states they wait until the machine comes back here.
                    ProcessMenuRequests();
                    if(mTriggerStatus == "T")
                    {
                        mTriggerStatus = "";
                        lblInstructions.Text = "<< Press Red Button to Stop >>";
                        clsTest.SetLEDstate(LED.Green);
                        mExecState = 2;
                    }
                    break;
                case 2:     // awaiting Red button to stop
                    ProcessMenuRequests();
                    // A second press stops measuring and returns to waiting. The break skips the
                    // connection check for this tick.
                    if(mTriggerStatus == "T")
                    {
                        mTriggerStatus = "";
                        lblInstructions.Text = "<< Press Red Button to Start >>";
                        clsTest.SetLEDstate(LED.Red);
                        mExecState = 1;
                        break;
                    }
                    // While armed, every tick checks the connection. A true return carries a
                    // status letter in s; the a and d outputs are not used here.
                    if(clsTest.CheckConnection(out s, out a, out d))
                    {
                        switch(s)
                        {
                            case "L":
                                // no measurement, button still enabled
                                break;
                            // Only status "S" takes a reading. A failed reading shows "---",
                            // blinks the LED red and enters the pause, after which measuring
                            // resumes in state 2.
                            case "S":
                                ret = PerformTest();
                                if(ret == 0)
                                    break;
                                // measurement failed: show result, wait and continue
                                clsTest.SetLEDstate(LED.BlinkRed);
                                lblStatus.Text = "Repeat Measurement";
                                mExecState = 3;
                                break;
                            // "C", "R" and "O" all give the same strap message, and "E" differs
                            // only in its text. Unknown letters are ignored and measuring
                            // continues on the next tick.
                            case "C":
                                // error: go wait and then back to start
                                // show result
                                clsTest.SetLEDstate(LED.BlinkRed);
                                lblStatus.Text = "ERR: Must Use Strap";
                                mExecState = 3;
                                break;
                            case "R":
                                // error: go wait and then back to start
                                // show result
                                clsTest.SetLEDstate(LED.BlinkRed);
                                lblStatus.Text = "ERR: Must Use Strap";
                                mExecState = 3;
                                break;
                            case "O":
                                // error: go wait and then back to start
                                // show result
                                clsTest.SetLEDstate(LED.BlinkRed);
                                lblStatus.Text = "ERR: Must Use Strap";
                                mExecState = 3;
                                break;
                            case "E":
                                // error: go wait and then back to start
                                // show result
                                clsTest.SetLEDstate(LED.BlinkRed);
                                lblStatus.Text = "ERR: Internal Failure";
                                mExecState = 3;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // error comm: go wait and then restart comm link
                        // show result
                        clsTest.SetLEDstate(LED.BlinkRed);
                        // A false return means the link itself failed, so state 4 resets the
                        // hardware instead of pausing.
                        lblStatus.Text = "SYSTEM ERROR";
                        mExecState = 4;
                    }
                    break;
                case 3:			// wait a bit, just quick so acquisitions can continue
                    mErrCtr = mErrCtr + 1;
                    // At 12 ticks of 250 ms (about 3 s) the message is cleared and measuring
                    // resumes without a new button press.
                    if(mErrCtr >= 12)
                    {
                        lblStatus.Text = "";
                        mErrCtr = 0;
                        mExecState = 2;
                    }
                    break;
                case 4:			// reset and restart Toshiba, go back to start
                    // Retried on every tick until the reset returns true, and the error text stays
                    // until then. State 0 then requires a new start press.
                    if(true == utility.gobjSystem.ResetToshiba())
                    {
                        lblStatus.Text = "";
                        mExecState = 0;
                    }
                    break;
            }
            mBusy = false;
        }

        private void ExecTimer(System.Object myObject, System.EventArgs myEventArgs)
        {
            // Skips the tick while a step is still running.
            if(! mBusy)
            {
                ExecStateMachine();
            }
        }

        /// <summary>
        /// Returns 0 on success and 3 on failure. The caller treats any nonzero value as a failed
        /// measurement.
        /// </summary>
        private int PerformTest()
        {
            float Current, Res, Volts;
            int ErrLev = 0;
            mStrapTest.mTestParams.Isource = 2;                   // test current: high
            mStrapTest.mTestParams.VGainIndex = 5;                // target maximum: -6V
            mStrapTest.mTestParams.IGainIndex = 0;
            mStrapTest.mTestParams.Offset = (float)0.81;          // offset to use while resistance is measured
            bool ok = mStrapTest.DoTest(false, out Current, out Res, out Volts);
            // The displayed value is Res / Current scaled by 1000. For example, Res 0.05 and
            // Current 2 give 25 before formatting.
            if(ok)
                lblValue.Text = utility.FormatNumber((Res / Current) * 1000, enuUnits.None, true);
            else
            {
                lblValue.Text = "---";
                ErrLev = 3;
            }
            return ErrLev;
        }

        /// <summary>
        /// Closing from here runs inside a timer tick, so the Closing handler stops the timer from
        /// within a step.
        /// </summary>
        private void ProcessMenuRequests()
        {
            if (mbRequestExit)
            {
                mbRequestExit = false;
                this.Close();
            }
        }

        private void mnuClose_Click(object sender, System.EventArgs e)
        {
            // Only flags the request. The actual Close happens on a later tick in state 1 or 2.
            mbRequestExit = true;
        }
    }
}
