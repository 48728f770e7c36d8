/*
 * Hosts a step-by-step calibration driven by utility.gobjSystem.Calibration. Each red button
 * press, Next or Previous sets a trigger. The 250 ms timer then runs one PerformCalibration step,
 * passing this form so the step can update its public labels and data box. Load resets the
 * calibration and sets the trigger itself, so the first step runs on the first tick without a
 * press. The form closes with DialogResult.OK when a step reports completion, or on Cancel and
 * Close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Bite3;

namespace Bite3
{
	public class frmCalibrate : System.Windows.Forms.Form
	{
        private const int		mINTERVAL		= 250;			// 1/4 second
        private System.Windows.Forms.MainMenu	mainMenu1;
        private System.Windows.Forms.MenuItem	menuCancel;
        private System.Windows.Forms.MenuItem	menuExit;
        public System.Windows.Forms.Label		labelAction;
        public System.Windows.Forms.Label		labelActionText;
        public System.Windows.Forms.Label		labelStatus;
        public System.Windows.Forms.Label		labelStatusText;
        public System.Windows.Forms.Label		labelData;
        public System.Windows.Forms.TextBox		textData;
        public System.Windows.Forms.Label		labelTitleText;
        public System.Windows.Forms.Label		labelUnitsText;
        public System.Windows.Forms.Label		labelNextText;
        public System.Windows.Forms.Label		labelCounterText;
        private System.Windows.Forms.MenuItem	mnuNext;
        private System.Windows.Forms.MenuItem	mnuPrevious;
        /// <summary>
        /// Numeric keypad bound to textData at load and cleared in Dispose.
        /// </summary>
        public clsANKeypad						mobjANKeypad;
        /// <summary>
        /// Public, and set for the duration of each calibration step. The menu handlers ignore
        /// clicks while it is true.
        /// </summary>
        public bool								mBusy;
        private System.Windows.Forms.Timer		mTimer;
        private string							mTriggerStatus;		// blank or "T"

		public frmCalibrate()
		{
			InitializeComponent();

            mTriggerStatus="";
			// create timer control but do not start it yet.
            mTimer = new System.Windows.Forms.Timer();
            this.mTimer.Tick += new System.EventHandler(this.ExecTimer);
		}

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // ensure the timer event handler has been detached. 
            this.mTimer.Tick -= new System.EventHandler(this.ExecTimer);
            
            // detach red button handler for this form/thread.
            utility.gobjMain.mclsMessageListener.ERedButton -= new MessageListener.hRedButton(RedButtonPressed);
            this.mobjANKeypad = null;
        }

		private void InitializeComponent()
		{
            this.labelTitleText = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuExit = new System.Windows.Forms.MenuItem();
            this.mnuNext = new System.Windows.Forms.MenuItem();
            this.mnuPrevious = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.labelAction = new System.Windows.Forms.Label();
            this.labelActionText = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelStatusText = new System.Windows.Forms.Label();
            this.labelData = new System.Windows.Forms.Label();
            this.textData = new System.Windows.Forms.TextBox();
            this.labelUnitsText = new System.Windows.Forms.Label();
            this.labelNextText = new System.Windows.Forms.Label();
            this.labelCounterText = new System.Windows.Forms.Label();
            // 
            // labelTitleText
            // 
            this.labelTitleText.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold);
            this.labelTitleText.Location = new System.Drawing.Point(64, 28);
            this.labelTitleText.Size = new System.Drawing.Size(184, 20);
            this.labelTitleText.Text = "BITE3 Calibration";
            this.labelTitleText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuExit);
            // 
            // menuExit
            // 
            this.menuExit.MenuItems.Add(this.mnuNext);
            this.menuExit.MenuItems.Add(this.mnuPrevious);
            this.menuExit.MenuItems.Add(this.menuCancel);
            this.menuExit.Text = "Exit";
            // 
            // mnuNext
            // 
            this.mnuNext.Text = "Next";
            this.mnuNext.Click += new System.EventHandler(this.mnuNext_Click);
            // 
            // mnuPrevious
            // 
            this.mnuPrevious.Text = "Previous";
            this.mnuPrevious.Click += new System.EventHandler(this.mnuPrevious_Click);
            // 
            // menuCancel
            // 
            this.menuCancel.Text = "Cancel and Close";
            this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
            // 
            // labelAction
            // 
            this.labelAction.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.labelAction.Location = new System.Drawing.Point(12, 84);
            this.labelAction.Size = new System.Drawing.Size(48, 20);
            this.labelAction.Text = "Action:";
            // 
            // labelActionText
            // 
            this.labelActionText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.labelActionText.Location = new System.Drawing.Point(60, 84);
            this.labelActionText.Size = new System.Drawing.Size(248, 64);
            // 
            // labelStatus
            // 
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.labelStatus.Location = new System.Drawing.Point(12, 56);
            this.labelStatus.Size = new System.Drawing.Size(48, 20);
            this.labelStatus.Text = "Status:";
            // 
            // labelStatusText
            // 
            this.labelStatusText.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelStatusText.Location = new System.Drawing.Point(60, 56);
            this.labelStatusText.Size = new System.Drawing.Size(248, 20);
            // 
            // labelData
            // 
            this.labelData.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.labelData.Location = new System.Drawing.Point(12, 156);
            this.labelData.Size = new System.Drawing.Size(44, 20);
            this.labelData.Text = "Data:";
            // 
            // textData
            // 
            this.textData.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.textData.Location = new System.Drawing.Point(56, 152);
            this.textData.Size = new System.Drawing.Size(76, 22);
            this.textData.Text = "";
            // 
            // labelUnitsText
            // 
            this.labelUnitsText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.labelUnitsText.Location = new System.Drawing.Point(136, 156);
            this.labelUnitsText.Size = new System.Drawing.Size(72, 20);
            // 
            // labelNextText
            // 
            this.labelNextText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.labelNextText.Location = new System.Drawing.Point(12, 196);
            this.labelNextText.Size = new System.Drawing.Size(296, 20);
            this.labelNextText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labelCounterText
            // 
            this.labelCounterText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.labelCounterText.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelCounterText.Location = new System.Drawing.Point(280, 28);
            this.labelCounterText.Size = new System.Drawing.Size(28, 20);
            this.labelCounterText.Text = "1";
            this.labelCounterText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // frmCalibrate
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(320, 358);
            this.ControlBox = false;
            this.Controls.Add(this.labelCounterText);
            this.Controls.Add(this.labelNextText);
            this.Controls.Add(this.labelUnitsText);
            this.Controls.Add(this.textData);
            this.Controls.Add(this.labelData);
            this.Controls.Add(this.labelStatusText);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.labelActionText);
            this.Controls.Add(this.labelAction);
            this.Controls.Add(this.labelTitleText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Text = "frmCalibrate";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmCalibrate_Closing);
            this.Load += new System.EventHandler(this.frmCalibrate_Load);
        }


        /// <summary>
        /// The red button handler is attached here and detached in Dispose, so presses reach this
        /// form only between load and disposal.
        /// </summary>
        private void frmCalibrate_Load(object sender, System.EventArgs e)
        {
            // establish the Red button event handler
            utility.gobjMain.mclsMessageListener.ERedButton += new MessageListener.hRedButton(this.RedButtonPressed);

            mobjANKeypad = new clsANKeypad(true);
            mobjANKeypad.Setup(textData);
            if(mobjANKeypad != null)
                this.mobjANKeypad.AlphaMode=false;

            mBusy = false;
            // Calibration restarts from its first state each time the form loads, and the trigger
            // set just after runs that state on the first tick.
            utility.gobjSystem.Calibration.ResetCalibration();
            this.RedButtonPressed();

            utility.gobjSystem.ResetActivityTimer();
            this.BringToFront();

            this.mTimer.Interval = mINTERVAL;
            this.mTimer.Enabled = true;
        }

        private void menuCancel_Click(object sender, System.EventArgs e)
        {
            if(! mBusy)
            {
                // Cancel returns DialogResult.OK, the same value ExecStateMachine sets on
                // completion.
                this.DialogResult= DialogResult.OK;
                utility.gobjSystem.ResetActivityTimer();
                Close();
            }
        }

        private void RedButtonPressed()
        {
            // avoid trigger status to be blank, which would cancel ExecStateMachine run
            if(mTriggerStatus=="")
                mTriggerStatus="T";
        }

        private void ExecStateMachine()
        {
            // PerformCalibration returns true when the calibration has finished, and that closes
            // the form.
            if (utility.gobjSystem.Calibration.PerformCalibration(this))
            {
                this.DialogResult= DialogResult.OK;
                utility.gobjSystem.ResetActivityTimer();
                Close();
            }
        }

        private void mnuNext_Click(object sender, System.EventArgs e)
        {
            if(! mBusy)
            {
                // Moves the calibration state first, then sets the trigger so the new state runs
                // on the next tick.
                utility.gobjSystem.Calibration.NextState();
                RedButtonPressed();
            }
        }

        private void mnuPrevious_Click(object sender, System.EventArgs e)
        {
            if(! mBusy)
            {
                utility.gobjSystem.Calibration.PreviousState();
                RedButtonPressed();
            }
        }

        private void ExecTimer(System.Object myObject, System.EventArgs myEventArgs)
        {
            if(! mBusy)
            {
                // A step runs only when a trigger is pending. Clearing the trigger afterwards
                // drops any press made during the step, since RedButtonPressed leaves an existing
                // "T" alone.
                if(mTriggerStatus=="T") 
                {
                    mBusy = true;
                    ExecStateMachine();
                    mTriggerStatus = "";
                    mBusy = false;
                }
            }
        }

        private void frmCalibrate_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            mTimer.Enabled=false;
        }
	}
}
