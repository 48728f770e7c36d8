/*
 * Runs a step-by-step calibration on utility.gobjSystem.Calibration from a 250 ms timer. On Load
 * the form resets the calibration, subscribes to the red-button event and queues the first step. A
 * press, Next or Previous sets mTriggerStatus to "T", and the next tick with mBusy false runs
 * PerformCalibration once, passing the form itself, then clears the trigger. Next and Previous
 * first move the calibration state. Cancel, or a true result from PerformCalibration, closes the
 * form with DialogResult.OK. mBusy blocks the menu actions and re-entry while a step runs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Dalleno.Meters.Domain;
using Dalleno.CE.DeviceIO;

namespace Dalleno.CE.BITE3
{
	/// <summary>
	/// Summary description for frmCalibrate.
	/// </summary>
	public class frmCalibrate : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Timer mTimer;
        /// <summary>
        /// Timer interval in milliseconds, so a queued step waits up to about a quarter second
        /// before it runs.
        /// </summary>
        const int	mINTERVAL = 250;
        
        private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuCancel;
        private System.Windows.Forms.MenuItem menuExit;
        public System.Windows.Forms.Label labelAction;
        public System.Windows.Forms.Label labelActionText;
        public System.Windows.Forms.Label labelStatus;
        public System.Windows.Forms.Label labelStatusText;
        public System.Windows.Forms.Label labelData;
        public System.Windows.Forms.TextBox textData;
        public System.Windows.Forms.Label labelTitleText;
        public System.Windows.Forms.Label labelUnitsText;
		public System.Windows.Forms.Label labelNextText;
		public System.Windows.Forms.Label labelCounterText;
        private System.Windows.Forms.MenuItem mnuNext;
        private System.Windows.Forms.MenuItem mnuPrevious;
        public clsANKeypad mobjANKeypad;
        /// <summary>
        /// True while a calibration step runs; the menu handlers and the timer do nothing while it
        /// is set.
        /// </summary>
        public bool mBusy;

		/// <summary>
		/// Empty means no step is pending and "T" means the next tick runs one; because it is only
		/// set when empty, several presses before a tick still give a single step.
		/// </summary>
		private String mTriggerStatus="";

        public frmCalibrate()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Created without an interval and left disabled; Load sets the interval and starts it.
            mTimer = new System.Windows.Forms.Timer();
            mTimer.Tick += new System.EventHandler(ExecTimer);
        }

                /// <summary>
                /// Clean up any resources being used.
                /// </summary>
        protected override void Dispose( bool disposing )
        {
                    base.Dispose( disposing );
                    // Removes the handlers added in the constructor and in Load, so the global
                    // message listener and the timer no longer call into this form.
                    mTimer.Tick -= new System.EventHandler(ExecTimer);
                    utility.gobjMain.mclsMessageListener.ERedButton -= new MessageListener.hRedButton(this.RedButtonPressed);
            mobjANKeypad = null;
        }

                #region Windows Form Designer generated code
                /// <summary>
                /// Required method for Designer support - do not modify
                /// the contents of this method with the code editor.
                /// </summary>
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
            this.BackColor = System.Drawing.Color.White;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmCalibrate_Closing);
            this.Load += new System.EventHandler(this.frmCalibrate_Load);
        }
                #endregion

		private void frmCalibrate_Load(object sender, System.EventArgs e)
		{
            utility.gobjMain.mclsMessageListener.ERedButton += new MessageListener.hRedButton(this.RedButtonPressed);
            mobjANKeypad = new clsANKeypad(true);
            mobjANKeypad.Setup(textData);
            if(mobjANKeypad != null) mobjANKeypad.AlphaMode = false;
            mBusy = false;
            // The reset comes before the first step is queued, so the first tick starts from the
            // reset state.
            utility.gobjSystem.Calibration.ResetCalibration();
            // Queues the first step without waiting for a physical button press.
            RedButtonPressed();
			utility.gobjSystem.ResetActivityTimer();
			this.BringToFront();
            mTimer.Interval = mINTERVAL;
            mTimer.Enabled = true;
		}


        private void menuCancel_Click(object sender, System.EventArgs e)
        {
            if (!this.mBusy)
            {
                this.DialogResult = DialogResult.OK;
                utility.gobjSystem.ResetActivityTimer();
                this.Close();
            }
        }


		/// <summary>
		/// Red-button event handler, also called directly by Load, Next and Previous to queue a
		/// step.
		/// </summary>
		private void RedButtonPressed()
		{
            if (mTriggerStatus == "")
				mTriggerStatus = "T";
		}


		private void ExecStateMachine()
		{
			// A true result ends the sequence and closes the form with OK; false leaves it open
			// for the next trigger.
			if (utility.gobjSystem.Calibration.PerformCalibration(this))
			{
				this.DialogResult = DialogResult.OK;
				utility.gobjSystem.ResetActivityTimer();
				this.Close();
			}
        }


        private void mnuNext_Click(object sender, System.EventArgs e)
        {
            if (!this.mBusy)
            {
                utility.gobjSystem.Calibration.NextState();
                RedButtonPressed();
            }
        }

        private void mnuPrevious_Click(object sender, System.EventArgs e)
        {
            if (!this.mBusy)
            {
                utility.gobjSystem.Calibration.PreviousState();
                RedButtonPressed();
            }
        }

        private void ExecTimer(System.Object myObject, System.EventArgs myEventArgs)
        {
            // Trace: after Next the trigger is "T"; the next tick sets mBusy, runs one step,
            // clears the trigger and then clears mBusy, so Next, Previous and Cancel are ignored
            // until the step returns.
            if (!this.mBusy && (mTriggerStatus == "T"))
			{
                this.mBusy = true;
				ExecStateMachine();
				this.mTriggerStatus="";
                this.mBusy = false;
            }
		}

        private void frmCalibrate_Closing(object sender, CancelEventArgs e)
        {
            // Stopping the timer keeps ticks from running calibration steps while the form closes.
            mTimer.Enabled = false;
        }

    }
}
