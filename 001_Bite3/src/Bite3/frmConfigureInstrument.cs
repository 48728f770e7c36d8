using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using Dalleno;

namespace Bite3
{
    /// <summary>
    /// Form that edits the instrument settings held on utility.gobjInfo and can also set the device
    /// clock. Except for the name box, every box is read-only and its value changes only through a
    /// helper object attached in Load that reacts to Up/Down keys. Return in any box advances focus
    /// through TabForward. Nothing is written back until Save and Close; Cancel and Close just
    /// closes.
    /// </summary>
    public class frmConfigureInstrument : System.Windows.Forms.Form
    {
        private Label lblSuspend;
        private MainMenu mainMenu1;
        private MenuItem menuItem1;
        private MenuItem mnuClose;
        private MenuItem mnuCancel;
        private MenuItem menuItem2;
        private Label lblSystemDate;
        private Label lblFriendlyname;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label lblFrequency;
        private TextBox txtFriendlyName;
        private Label lblAuto;
        private TextBox nudYYYY;
        private TextBox nudMMMM;
        private TextBox nudDD;
        private TextBox nudHH;
        private TextBox nudMM;
        private TextBox upSuspend;
        private TextBox upFrequency;
        private TextBox upAuto;
        private Label label10;
        private Label label11;
        private Label lblCTMode;
        private TextBox upCTMode;

        /// <summary>
        /// Set true by the TextChanged handlers of the five date boxes. mnuClose_Click calls
        /// SetLocalTime only when it is true.
        /// </summary>
        private bool mblnDateChanged = false;
        /// <summary>
        /// Position in the ring walked by TabForward: 0 is the name box, 1 to 4 are the four choice
        /// boxes, and 5 to 9 run from year to minute. Only TabForward changes it, so it records the
        /// last box reached by pressing Return.
        /// </summary>
        private int mintCurrentTab = 0;
        /// <summary>
        /// Attached to the name box in Load and set back to null in the Closing handler.
        /// </summary>
        private clsANKeypad mobjANKeypad = null;
        /// <summary>
        /// Each numeric helper keeps its own int value. mnuClose_Click reads the date from these
        /// helpers, never by parsing the box text.
        /// </summary>
        private clsNumericCtrl mctrlYYYY = null;
        private clsNumericCtrl mctrlMMMM = null;
        private clsNumericCtrl mctrlDD = null;
        private clsNumericCtrl mctrlHH = null;
        private clsNumericCtrl mctrlMM = null;
        /// <summary>
        /// Choice helpers for the four domain boxes. GetValue on each gives the value that Save and
        /// Close stores on gobjInfo.
        /// </summary>
        private clsDomainCtrl mctrlSuspend = null;
        private clsDomainCtrl mctrlFrequency = null;
        private clsDomainCtrl mctrlAuto = null;
        private clsDomainCtrl mctrlCTMode = null;
        
        
        /// <summary>
        /// Only builds the controls. All helper setup and every read of gobjInfo wait for Load.
        /// </summary>
        public frmConfigureInstrument()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblSuspend = new System.Windows.Forms.Label();
            this.lblSystemDate = new System.Windows.Forms.Label();
            this.lblFriendlyname = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mnuClose = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtFriendlyName = new System.Windows.Forms.TextBox();
            this.lblFrequency = new System.Windows.Forms.Label();
            this.lblAuto = new System.Windows.Forms.Label();
            this.nudYYYY = new System.Windows.Forms.TextBox();
            this.nudMMMM = new System.Windows.Forms.TextBox();
            this.nudDD = new System.Windows.Forms.TextBox();
            this.nudHH = new System.Windows.Forms.TextBox();
            this.nudMM = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.upSuspend = new System.Windows.Forms.TextBox();
            this.upFrequency = new System.Windows.Forms.TextBox();
            this.upAuto = new System.Windows.Forms.TextBox();
            this.lblCTMode = new System.Windows.Forms.Label();
            this.upCTMode = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lblSuspend
            // 
            this.lblSuspend.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.lblSuspend.Location = new System.Drawing.Point(12, 63);
            this.lblSuspend.Name = "lblSuspend";
            this.lblSuspend.Size = new System.Drawing.Size(104, 15);
            this.lblSuspend.Text = "Auto Off:";
            // 
            // lblSystemDate
            // 
            this.lblSystemDate.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.lblSystemDate.Location = new System.Drawing.Point(12, 176);
            this.lblSystemDate.Name = "lblSystemDate";
            this.lblSystemDate.Size = new System.Drawing.Size(304, 20);
            this.lblSystemDate.Text = "System Time [yyyy/mm/dd hh:mm]:";
            // 
            // lblFriendlyname
            // 
            this.lblFriendlyname.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.lblFriendlyname.Location = new System.Drawing.Point(12, 36);
            this.lblFriendlyname.Name = "lblFriendlyname";
            this.lblFriendlyname.Size = new System.Drawing.Size(156, 15);
            this.lblFriendlyname.Text = "Instrument Name:";
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            // 
            // menuItem1
            // 
            this.menuItem1.MenuItems.Add(this.mnuClose);
            this.menuItem1.MenuItems.Add(this.menuItem2);
            this.menuItem1.MenuItems.Add(this.mnuCancel);
            this.menuItem1.Text = "Configure | Instrument";
            // 
            // mnuClose
            // 
            this.mnuClose.Text = "Save and Close";
            this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "-";
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "Cancel and Close";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.label1.Location = new System.Drawing.Point(72, 200);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(12, 20);
            this.label1.Text = "/";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.label2.Location = new System.Drawing.Point(132, 200);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(12, 20);
            this.label2.Text = "/";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.label3.Location = new System.Drawing.Point(248, 200);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(12, 20);
            this.label3.Text = ":";
            // 
            // txtFriendlyName
            // 
            this.txtFriendlyName.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.txtFriendlyName.Location = new System.Drawing.Point(168, 32);
            this.txtFriendlyName.MaxLength = 15;
            this.txtFriendlyName.Name = "txtFriendlyName";
            this.txtFriendlyName.Size = new System.Drawing.Size(140, 21);
            this.txtFriendlyName.TabIndex = 14;
            this.txtFriendlyName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtFriendlyName_KeyDown);
            // 
            // lblFrequency
            // 
            this.lblFrequency.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.lblFrequency.Location = new System.Drawing.Point(12, 92);
            this.lblFrequency.Name = "lblFrequency";
            this.lblFrequency.Size = new System.Drawing.Size(152, 15);
            this.lblFrequency.Text = "Line Frequency:";
            // 
            // lblAuto
            // 
            this.lblAuto.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.lblAuto.Location = new System.Drawing.Point(12, 120);
            this.lblAuto.Name = "lblAuto";
            this.lblAuto.Size = new System.Drawing.Size(116, 15);
            this.lblAuto.Text = "Auto Measure:";
            // 
            // nudYYYY
            // 
            this.nudYYYY.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.nudYYYY.Location = new System.Drawing.Point(8, 196);
            this.nudYYYY.Name = "nudYYYY";
            this.nudYYYY.ReadOnly = true;
            this.nudYYYY.Size = new System.Drawing.Size(48, 21);
            this.nudYYYY.TabIndex = 11;
            this.nudYYYY.TextChanged += new System.EventHandler(this.nudYYYY_TextChanged);
            this.nudYYYY.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudYYYY_KeyDown);
            // 
            // nudMMMM
            // 
            this.nudMMMM.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.nudMMMM.Location = new System.Drawing.Point(84, 196);
            this.nudMMMM.Name = "nudMMMM";
            this.nudMMMM.ReadOnly = true;
            this.nudMMMM.Size = new System.Drawing.Size(32, 21);
            this.nudMMMM.TabIndex = 10;
            this.nudMMMM.TextChanged += new System.EventHandler(this.nudMMMM_TextChanged);
            this.nudMMMM.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudMMMM_KeyDown);
            // 
            // nudDD
            // 
            this.nudDD.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.nudDD.Location = new System.Drawing.Point(144, 196);
            this.nudDD.Name = "nudDD";
            this.nudDD.ReadOnly = true;
            this.nudDD.Size = new System.Drawing.Size(32, 21);
            this.nudDD.TabIndex = 9;
            this.nudDD.TextChanged += new System.EventHandler(this.nudDD_TextChanged);
            this.nudDD.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudDD_KeyDown);
            // 
            // nudHH
            // 
            this.nudHH.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.nudHH.Location = new System.Drawing.Point(200, 196);
            this.nudHH.Name = "nudHH";
            this.nudHH.ReadOnly = true;
            this.nudHH.Size = new System.Drawing.Size(32, 21);
            this.nudHH.TabIndex = 8;
            this.nudHH.TextChanged += new System.EventHandler(this.nudHH_TextChanged);
            this.nudHH.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudHH_KeyDown);
            // 
            // nudMM
            // 
            this.nudMM.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.nudMM.Location = new System.Drawing.Point(260, 196);
            this.nudMM.Name = "nudMM";
            this.nudMM.ReadOnly = true;
            this.nudMM.Size = new System.Drawing.Size(32, 21);
            this.nudMM.TabIndex = 7;
            this.nudMM.TextChanged += new System.EventHandler(this.nudMM_TextChanged);
            this.nudMM.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudMM_KeyDown);
            // 
            // label10
            // 
            this.label10.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.label10.Location = new System.Drawing.Point(196, 60);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(92, 20);
            this.label10.Text = "seconds";
            // 
            // label11
            // 
            this.label11.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.label11.Location = new System.Drawing.Point(244, 92);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(52, 20);
            this.label11.Text = "Hz";
            // 
            // upSuspend
            // 
            this.upSuspend.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.upSuspend.Location = new System.Drawing.Point(116, 60);
            this.upSuspend.Name = "upSuspend";
            this.upSuspend.ReadOnly = true;
            this.upSuspend.Size = new System.Drawing.Size(56, 21);
            this.upSuspend.TabIndex = 4;
            this.upSuspend.KeyDown += new System.Windows.Forms.KeyEventHandler(this.upSuspend_KeyDown);
            // 
            // upFrequency
            // 
            this.upFrequency.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.upFrequency.Location = new System.Drawing.Point(164, 88);
            this.upFrequency.Name = "upFrequency";
            this.upFrequency.ReadOnly = true;
            this.upFrequency.Size = new System.Drawing.Size(56, 21);
            this.upFrequency.TabIndex = 3;
            this.upFrequency.KeyDown += new System.Windows.Forms.KeyEventHandler(this.upFrequency_KeyDown);
            // 
            // upAuto
            // 
            this.upAuto.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.upAuto.Location = new System.Drawing.Point(128, 116);
            this.upAuto.Name = "upAuto";
            this.upAuto.ReadOnly = true;
            this.upAuto.Size = new System.Drawing.Size(68, 21);
            this.upAuto.TabIndex = 2;
            this.upAuto.KeyDown += new System.Windows.Forms.KeyEventHandler(this.upAuto_KeyDown);
            // 
            // lblCTMode
            // 
            this.lblCTMode.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.lblCTMode.Location = new System.Drawing.Point(12, 148);
            this.lblCTMode.Name = "lblCTMode";
            this.lblCTMode.Size = new System.Drawing.Size(84, 15);
            this.lblCTMode.Text = "CT Mode:";
            // 
            // upCTMode
            // 
            this.upCTMode.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.upCTMode.Location = new System.Drawing.Point(96, 144);
            this.upCTMode.Name = "upCTMode";
            this.upCTMode.ReadOnly = true;
            this.upCTMode.Size = new System.Drawing.Size(136, 21);
            this.upCTMode.TabIndex = 0;
            this.upCTMode.KeyDown += new System.Windows.Forms.KeyEventHandler(this.upCTMode_KeyDown);
            // 
            // frmConfigureInstrument
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(320, 348);
            this.ControlBox = false;
            this.Controls.Add(this.upCTMode);
            this.Controls.Add(this.lblCTMode);
            this.Controls.Add(this.upAuto);
            this.Controls.Add(this.upFrequency);
            this.Controls.Add(this.upSuspend);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.nudMM);
            this.Controls.Add(this.nudHH);
            this.Controls.Add(this.nudDD);
            this.Controls.Add(this.nudMMMM);
            this.Controls.Add(this.nudYYYY);
            this.Controls.Add(this.lblAuto);
            this.Controls.Add(this.lblFrequency);
            this.Controls.Add(this.txtFriendlyName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblFriendlyname);
            this.Controls.Add(this.lblSystemDate);
            this.Controls.Add(this.lblSuspend);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "frmConfigureInstrument";
            this.Text = "frmConfigureInstrument";
            this.Load += new System.EventHandler(this.frmConfigureInstrument_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmConfigureInstrument_Paint);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmConfigureInstrument_Closing);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Fills the form in a fixed order: localized captions, date helpers seeded from
        /// DateTime.Now, choice helpers seeded from gobjInfo, menu captions, then the stored name.
        /// Any exception is logged and focus still goes to the name box, so every step after the
        /// failing one is left undone.
        /// </summary>
        private void frmConfigureInstrument_Load(object sender, EventArgs e)
        {
            try
            {
                lblFriendlyname.Text = utility.GetGlobalString("Instrument Name:");
                lblSuspend.Text = utility.GetGlobalString("Auto Off:");
                lblFrequency.Text = utility.GetGlobalString("Line Frequency:");
                lblAuto.Text = utility.GetGlobalString("Auto Measure:");
                lblCTMode.Text = utility.GetGlobalString("CT Mode:");
                lblSystemDate.Text = utility.GetGlobalString("System Time [yyyy/mm/dd hh:mm]:");
                label10.Text = utility.GetGlobalString("seconds");
                label11.Text = utility.GetGlobalString("Hz");

                mblnDateChanged = false;
                mintCurrentTab = 0;
                mobjANKeypad = new clsANKeypad(true);
                mobjANKeypad.Setup(txtFriendlyName);

                // These ranges clamp Up/Down stepping: year 2000 to 2099, month 1 to 12, day 1 to
                // 31, hour 0 to 23, minute 0 to 59. Each Setup writes the current value into its
                // box.
                mctrlYYYY = new clsNumericCtrl();
                mctrlYYYY.Setup(nudYYYY, DateTime.Now.Year, 2000, 2099);
                mctrlMMMM = new clsNumericCtrl();
                mctrlMMMM.Setup(nudMMMM, DateTime.Now.Month, 1, 12);
                mctrlDD = new clsNumericCtrl();
                mctrlDD.Setup(nudDD, DateTime.Now.Day, 1, 31);
                mctrlHH = new clsNumericCtrl();
                mctrlHH.Setup(nudHH, DateTime.Now.Hour, 0, 23);
                mctrlMM = new clsNumericCtrl();
                mctrlMM.Setup(nudMM, DateTime.Now.Minute, 0, 59);
                // Cleared again once the date boxes are filled, so only later edits set it.
                mblnDateChanged = false;

                // The suspend and frequency lists are used as gobjInfo holds them; only the stored
                // current value is passed in.
                mctrlSuspend = new clsDomainCtrl();
                mctrlSuspend.Setup(upSuspend, utility.gobjInfo.SuspendSeconds, utility.gobjInfo.mcolSuspendItems);
                mctrlFrequency = new clsDomainCtrl();
                mctrlFrequency.Setup(upFrequency, utility.gobjInfo.Frequency, utility.gobjInfo.mcolFrequencyItems);
                // The Auto and CT Mode lists are cleared and refilled with localized strings on
                // every load. They therefore hold exactly two entries each time, in the current
                // language, before the stored AutoTrigger and CTMode values are matched against
                // them.
                utility.gobjInfo.mcolAutoItems.Clear();
                utility.gobjInfo.mcolAutoItems.Add(utility.GetGlobalString("Off"));
                utility.gobjInfo.mcolAutoItems.Add(utility.GetGlobalString("On"));
                mctrlAuto = new clsDomainCtrl();
                mctrlAuto.Setup(upAuto, utility.gobjInfo.AutoTrigger, utility.gobjInfo.mcolAutoItems);
                utility.gobjInfo.mcolCTModeItems.Clear();
                utility.gobjInfo.mcolCTModeItems.Add(utility.GetGlobalString("Escape Current"));
                utility.gobjInfo.mcolCTModeItems.Add(utility.GetGlobalString("Impedance"));
                mctrlCTMode = new clsDomainCtrl();
                mctrlCTMode.Setup(upCTMode, utility.gobjInfo.CTMode, utility.gobjInfo.mcolCTModeItems);

                // The top menu caption is built by utility.MenuTitle from its two parts. The two
                // item captions are localized like the labels.
                this.menuItem1.Text = utility.MenuTitle("Configure", "Instrument");
                this.mnuClose.Text = utility.GetGlobalString("Save and Close");
                this.mnuCancel.Text = utility.GetGlobalString("Cancel and Close");

                // The name is filled last; the designer limits its box to 15 characters. Focusing
                // it matches mintCurrentTab at 0, so the first Return moves to the Auto Off box.
                txtFriendlyName.Text = utility.gobjInfo.FriendlyName;
                txtFriendlyName.Focus();

                // Almost every handler on this form resets the activity timer, so any key press or
                // menu choice here counts as user activity.
                utility.gobjSystem.ResetActivityTimer();
                this.BringToFront();
            }
            catch(Exception z)
            {
                utility.LogError("frmConfigureInstrument_Load", z.Message);
                txtFriendlyName.Focus();
            }
        }

        /// <summary>
        /// Draws decorations on the form surface next to each helper-driven box. The static Draw
        /// methods work only from each box's Location and Size, so moving a box in the designer
        /// moves its decoration with it.
        /// </summary>
        private void frmConfigureInstrument_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // A new black pen is created for each paint and shared by all nine Draw calls.
                Pen pPen = new Pen(System.Drawing.Color.Black);

                clsDomainCtrl.Draw(upSuspend, e.Graphics, pPen);
                clsDomainCtrl.Draw(upFrequency, e.Graphics, pPen);
                clsDomainCtrl.Draw(upAuto, e.Graphics, pPen);
                clsDomainCtrl.Draw(upCTMode, e.Graphics, pPen);
                clsNumericCtrl.Draw(nudYYYY, e.Graphics, pPen);
                clsNumericCtrl.Draw(nudMMMM, e.Graphics, pPen);
                clsNumericCtrl.Draw(nudDD, e.Graphics, pPen);
                clsNumericCtrl.Draw(nudHH, e.Graphics, pPen);
                clsNumericCtrl.Draw(nudMM, e.Graphics, pPen);
                return;
            }
            catch(Exception z)
            {
                utility.LogError("frmConfigureInstrument_Paint", z.Message);
            }
        }

        /// <summary>
        /// Copies the name and the four helper values into gobjInfo, then calls Backup, Save and
        /// SetCultureInfo in that order. The clock is set only if a date box changed. Close sits
        /// after the try block, so the form closes even when saving throws; the error is only
        /// logged.
        /// </summary>
        private void mnuClose_Click(object sender, EventArgs e)
        {
            try
            {
                utility.gobjInfo.FriendlyName = txtFriendlyName.Text;
                utility.gobjInfo.SuspendSeconds = mctrlSuspend.GetValue();
                utility.gobjInfo.Frequency = mctrlFrequency.GetValue();
                utility.gobjInfo.AutoTrigger = mctrlAuto.GetValue();
                utility.gobjInfo.CTMode = mctrlCTMode.GetValue();
                utility.gobjInfo.Backup();
                utility.gobjInfo.Save();
                utility.SetCultureInfo();

                // Example: stepping the minute box from 14 to 15 sets the flag, and SetLocalTime
                // then gets the five helper values with seconds at 0. If it fails, the
                // GetLastError code is logged and the settings already saved stay saved.
                if(mblnDateChanged)
                {
                    // The fields are UInt16. The helper values stay inside the ranges given in
                    // Load, so the casts fit.
                    CEAPI._SYSTEMTIME info = new CEAPI._SYSTEMTIME();
                    info.wYear = (UInt16)mctrlYYYY.GetValue();
                    info.wMonth = (UInt16)mctrlMMMM.GetValue();
                    info.wDay = (UInt16)mctrlDD.GetValue();
                    info.wHour = (UInt16)mctrlHH.GetValue();
                    info.wMinute = (UInt16)mctrlMM.GetValue();
                    info.wSecond = 0;
                    info.wMilliseconds = 0;
                    info.wDayOfWeek = 0;

                    if(CEAPI.SetLocalTime(info) == false)
                    {
                        utility.LogError("frmConfigureInstrument.SetDateTime", CEAPI.GetLastError().ToString());
                    }
                }

                utility.LogUserAction("Instrument", "Changing instrument configuration");
                utility.gobjSystem.ResetActivityTimer();                
            }
            catch(Exception z)
            {
                utility.LogError("frmConfigureInstrument.btnOK_Click", z.Message);
            }
            Close();            
        }

        /// <summary>
        /// Leaves gobjInfo settings and the clock untouched. Load has still rebuilt the Auto and CT
        /// Mode lists on gobjInfo.
        /// </summary>
        private void mnuCancel_Click(object sender, EventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            Close();
        }

        /// <summary>
        /// Moves focus to the next box in a fixed ring and stores that box's index. From 9, the
        /// minute box, it wraps back to the name box at 0. Example: with the ring at 0, Return
        /// focuses upSuspend and stores 1. An index outside 0 to 9 matches no case, and nothing
        /// happens.
        /// </summary>
        private void TabForward()
        {
            switch(mintCurrentTab)
            {
                case 0:
                    upSuspend.Focus();
                    mintCurrentTab = 1;
                    break;

                case 1:
                    upFrequency.Focus();
                    mintCurrentTab = 2;
                    break;

                case 2:
                    upAuto.Focus();
                    mintCurrentTab = 3;
                    break;

                case 3:
                    upCTMode.Focus();
                    mintCurrentTab = 4;
                    break;

                case 4:
                    nudYYYY.Focus();
                    mintCurrentTab = 5;
                    break;

                case 5:
                    nudMMMM.Focus();
                    mintCurrentTab = 6;
                    break;

                case 6:
                    nudDD.Focus();
                    mintCurrentTab = 7;
                    break;

                case 7:
                    nudHH.Focus();
                    mintCurrentTab = 8;
                    break;

                case 8:
                    nudMM.Focus();
                    mintCurrentTab = 9;
                    break;

                case 9:
                    txtFriendlyName.Focus();
                    mintCurrentTab = 0;
                    break;
            }
        }

        /// <summary>
        /// Runs for both menu choices, since both end in Close. It drops the keypad reference and
        /// resets the activity timer.
        /// </summary>
        private void frmConfigureInstrument_Closing(object sender, CancelEventArgs e)
        {
            mobjANKeypad = null;
            utility.gobjSystem.ResetActivityTimer();            
        }

        /// <summary>
        /// Any text change marks the date to be written on save. This includes the text that
        /// clsNumericCtrl writes when Up or Down is pressed.
        /// </summary>
        private void nudYYYY_TextChanged(object sender, System.EventArgs e)
        {
            mblnDateChanged = true;
        }

        private void nudMMMM_TextChanged(object sender, System.EventArgs e)
        {
            mblnDateChanged = true;
        }

        private void nudDD_TextChanged(object sender, System.EventArgs e)
        {
            mblnDateChanged = true;
        }

        private void nudHH_TextChanged(object sender, System.EventArgs e)
        {
            mblnDateChanged = true;
        }

        private void nudMM_TextChanged(object sender, System.EventArgs e)
        {
            mblnDateChanged = true;
        }

        /// <summary>
        /// Return advances from the stored ring index, not from the box that raised the event. This
        /// handler and the key handlers after it differ only in the control they are wired to.
        /// </summary>
        private void txtFriendlyName_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            if(e.KeyCode == Keys.Return)
            {
                TabForward();
            }
        }

        private void upSuspend_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();            
            if(e.KeyCode == Keys.Return)
            {
                TabForward();
            }
        }

        private void upFrequency_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();            
            if(e.KeyCode == Keys.Return)
            {
                TabForward();
            }
        }

        private void upAuto_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();            
            if(e.KeyCode == Keys.Return)
            {
                TabForward();
            }
        }

        private void upCTMode_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();            
            if(e.KeyCode == Keys.Return)
            {
                TabForward();
            }
        }

        private void nudYYYY_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            if(e.KeyCode == Keys.Return)
            {
                TabForward();
            }

        }

        private void nudMMMM_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            if(e.KeyCode == Keys.Return)
            {
                TabForward();
            }
        }

        private void nudDD_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            if(e.KeyCode == Keys.Return)
            {
                TabForward();
            }
        
        }

        private void nudHH_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            if(e.KeyCode == Keys.Return)
            {
                TabForward();
            }
        }

        private void nudMM_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            if(e.KeyCode == Keys.Return)
            {
                TabForward();
            }
        }
    }

    /// <summary>
    /// Keeps an int clamped to a minimum and maximum for one text box. It steps the value by one on
    /// Up or Down and writes it back as text. The value lives in this object, so GetValue returns
    /// it without parsing the box.
    /// </summary>
    public class clsNumericCtrl
    {
        private int miMin;
        private int miMax;
        private int miVal;

        public clsNumericCtrl()
        {
            miMin = 0;
            miMax = 0;
            miVal = 0;
        }

        /// <summary>
        /// The starting value is shown and stored as given, without being checked against the
        /// range. The handler added here runs alongside the form's own KeyDown handler on the same
        /// box.
        /// </summary>
        public void Setup(TextBox sender, int iVal, int iMin, int iMax)
        {
            miMin = iMin;
            miMax = iMax;
            miVal = iVal;
            try
            {
                sender.KeyDown += new KeyEventHandler(this.KeyDown);
                sender.Text = miVal.ToString();

                return;
            }
            catch(Exception z)
            {
                utility.LogError("clsNumericCtrl.Setup", z.Message);
            }
        }

        public int GetValue() { return miVal; }

        /// <summary>
        /// The clamp runs after the step. Example: at 2099, Up raises the value to 2100, which is
        /// clamped back to 2099; at month 1, Down clamps back to 1. Keys other than Up and Down are
        /// ignored here.
        /// </summary>
        private void KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if(e.KeyCode == Keys.Up)
                {
                    miVal++;
                    if(miVal > miMax)
                    {
                        miVal = miMax;
                    }
                    ((TextBox)sender).Text = miVal.ToString();
                }
                else if(e.KeyCode == Keys.Down)
                {
                    miVal--;
                    if(miVal < miMin)
                    {
                        miVal = miMin;
                    }
                    ((TextBox)sender).Text = miVal.ToString();
                }
            }
            catch(Exception z)
            {
                utility.LogError("clsNumericCtrl.KeyDown", z.Message);
            }
        }

        /// <summary>
        /// Draws a 15-by-21 outline against the right edge of the box, split at Y+11, with a small
        /// up triangle in the upper cell and a down triangle in the lower cell. Example: nudYYYY at
        /// (8,196) with width 48 gives an outline from x 56 to 71 and y 196 to 217, in form
        /// coordinates.
        /// </summary>
        public static void Draw(TextBox txtBox, Graphics gGraphics, Pen pPen)
        {
            Point oPoint = txtBox.Location;
            int X = oPoint.X + txtBox.Size.Width;
            int Y = txtBox.Location.Y;

            gGraphics.DrawLine(pPen, X, Y, X + 15, Y);
            gGraphics.DrawLine(pPen, X + 15, Y, X + 15, Y + 21);
            gGraphics.DrawLine(pPen, X + 15, Y + 21, X, Y + 21);
            gGraphics.DrawLine(pPen, X, Y + 21, X, Y);

            gGraphics.DrawLine(pPen, X, Y + 11, X + 15, Y + 11);
            gGraphics.DrawLine(pPen, X + 7, Y + 6, X + 8, Y + 6);
            gGraphics.DrawLine(pPen, X + 6, Y + 7, X + 9, Y + 7);
            gGraphics.DrawLine(pPen, X + 5, Y + 8, X + 10, Y + 8);
            gGraphics.DrawLine(pPen, X + 5, Y + 14, X + 10, Y + 14);
            gGraphics.DrawLine(pPen, X + 6, Y + 15, X + 9, Y + 15);
            gGraphics.DrawLine(pPen, X + 7, Y + 16, X + 8, Y + 16);
        }
    }

    /// <summary>
    /// Message window that stores its handle and a message id in the registry and registers an
    /// interrupt against the same handle. When those message ids arrive in WndProc, it raises
    /// ERedButton or EPowerOff.
    /// </summary>
    public class MessageListener : Microsoft.WindowsCE.Forms.MessageWindow
    {
        /// <summary>
        /// The IRQ number and the two message ids are handed out in the constructor. The two
        /// message ids are then compared against m.Msg in WndProc.
        /// </summary>
        private const int mintPowerDownIRQ = 6;
        private const int mintRedbutton = 30000;
        private const int mintPoweroff = 30005;

        public delegate void hRedButton();
        public delegate void hPowerOff();
        public event hRedButton ERedButton;
        public event hPowerOff EPowerOff;

        /// <summary>
        /// The two try blocks are independent, so a registry failure is logged and the interrupt is
        /// still set up. REDBUTTONID is written only after HWND was written successfully, and the
        /// key is closed after either outcome.
        /// </summary>
        public MessageListener()
        {
            try 
            {
                int hRegKey = CEAPI.OpenKey(CEAPI.RootKey.HKEY_LOCAL_MACHINE, "Dalleno");
                if(hRegKey != 0)
                {
                    if(CEAPI.SetValueInteger(hRegKey, "HWND", (int)this.Hwnd) == false)
                    {
                        utility.LogError("MessageListener.CTor", "Failed to set HWND");
                    }
                    else if(CEAPI.SetValueInteger(hRegKey, "REDBUTTONID", mintRedbutton) == false)
                    {
                        utility.LogError("MessageListener.CTor", "Failed to set REDBUTTONID");
                    }

                    CEAPI.RegCloseKey((uint)hRegKey);
                }
                else
                {
                    utility.LogError("MessageListener.CTor", "Failed to open registry key");
                }
            }
            catch(Exception z)
            {
                utility.LogError("MessageListener.CTor1", z.Message);
            }

            try
            {
                CEAPI.SetupShutDownInterrupt(mintPowerDownIRQ, this.Hwnd, mintPoweroff);
            }
            catch(Exception z)
            {
                utility.LogError("MessageListener.CTor2", z.Message);
            }
        }

        /// <summary>
        /// Base handling runs first, then the message id selects the event to raise. The null
        /// checks let the listener run with no subscribers, and exceptions from handlers are logged
        /// here instead of propagating.
        /// </summary>
        protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
        {
            try
            {
                base.WndProc(ref m);

                switch(m.Msg)
                {
                    case mintRedbutton:
                        if(ERedButton != null)
                        {
                            ERedButton();
                        }
                        break;

                    case mintPoweroff:
                        if(EPowerOff != null)
                        {
                            EPowerOff();
                        }
                        break;
                }
            }
            catch(Exception z)
            {
                utility.LogError("MessageListener.WndProc", z.Message);
            }
        }
    }
}
