/*
 * Startup and the main menu screen for a Windows CE instrument application. Main shows a splash
 * form, builds this form and runs it; the constructor swaps in a pending version file, initializes
 * the shared utility state and communications, subscribes to listener events, hides the
 * factory-only System items, and fills the welcome screen. Almost every menu handler follows one
 * pattern: optionally show the status panel, disable or close external comms, create a child form,
 * hide this form, block in ShowDialog, then in finally show this form again and re-enable or
 * prepare comms. State shared with other forms lives in static utility fields such as gobjSystem
 * and gobjInfo. While the black status panel is visible, the keypad is disabled and arrow keys are
 * ignored.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Xml.Serialization;
using Microsoft.WindowsCE.Forms;
using Dalleno.CE.BITE3;
using auDevice;

namespace Dalleno.CE.BITE3
{
	public class frmMain : System.Windows.Forms.Form
	{
        private System.Windows.Forms.MainMenu mnuMenu;
        private System.Windows.Forms.Label lblHeader1;
        private System.Windows.Forms.Label lblHeader2;
        private System.Windows.Forms.MenuItem mnuMeasure;
        private System.Windows.Forms.MenuItem mnuMeasureNewTest;
        private System.Windows.Forms.MenuItem mnuAnalyze;
        private System.Windows.Forms.MenuItem mnuAnalyze2;
        private System.Windows.Forms.MenuItem mnuConfigure;
        private System.Windows.Forms.MenuItem mnuConfigureInstrument;
        private System.Windows.Forms.MenuItem mnuSystem;
        private System.Windows.Forms.MenuItem mnuSystemAbout;
        private System.Windows.Forms.MenuItem mnuSystemDelete;
        private System.Windows.Forms.MenuItem mnuSystemFactory;
        private System.Windows.Forms.MenuItem mnuMeasureAppendTest;
        /// <summary>
        /// The constructor subscribes this listener's ERedButton and EPowerOff events to static
        /// utility handlers, and frmMain_Closing drops the reference.
        /// </summary>
        public MessageListener mclsMessageListener;
        private System.Windows.Forms.TextBox txtSystemStatus;
        private System.Windows.Forms.Label lblDalleno;
        private System.Windows.Forms.MenuItem mnuConfigureStrings;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem mnuQuickTest;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem mnuSep;
        private System.Windows.Forms.MenuItem mnuSystemDebug;
        private System.Windows.Forms.MenuItem mnuSystemCalibration;
        private System.Windows.Forms.MenuItem mnuSystemASCII;
        private System.Windows.Forms.MenuItem mnuSystemLogDebug;
        private System.Windows.Forms.MenuItem mnuSystemLogFiles;
        private System.Windows.Forms.MenuItem mnuSystemPassThrough;
        private System.Windows.Forms.MenuItem mnuSystemPowerOff;
        private System.Windows.Forms.Panel pnlInfo;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblCopyright;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.MenuItem mnuSystemLogView;
        private System.Windows.Forms.MenuItem mnuSystemLogDelete;
        /// <summary>
        /// Time the status panel was last shown or updated; DisplayStatus sets it on every call and
        /// CheckStatusExpire measures the 15-second expiry from it.
        /// </summary>
        private DateTime mdatStatusDisplay;
        private System.Windows.Forms.MenuItem mnuSystemStatus;
        private System.Windows.Forms.MenuItem mnuConfigureDisplay;
        private System.Windows.Forms.MenuItem mnuLogVT;
        private System.Windows.Forms.MenuItem mnuContinuous;
        private System.Windows.Forms.MenuItem mnuLogTest;
        private System.Windows.Forms.MenuItem mnuCalibrationCalibrate;
        private System.Windows.Forms.MenuItem mnuCalibrationDelete;
        private System.Windows.Forms.MenuItem mnuSystemInit;
        private System.Windows.Forms.MenuItem mnuSystemInitAll;
        private System.Windows.Forms.MenuItem mnuCalibrationAdjust;
        private System.Windows.Forms.MenuItem mnuSpectrumAnalyzer;
        private System.Windows.Forms.MenuItem mnuSystemInitBoot;
        private System.Windows.Forms.MenuItem mnuLogData;
        private System.Windows.Forms.MenuItem mnuLogTestAll;
			
        /// <summary>
        /// The order matters: the version file is swapped before utility.Initialize, comms start
        /// before the listener events are wired, and the welcome screen is filled only after keypad
        /// and backlight are switched on. The DoEvents calls between slow steps let pending window
        /// messages, such as the splash screen's repaint, be handled while the constructor is still
        /// running.
        /// </summary>
        public frmMain()
		{
            this.InitializeComponent();
            this.mdatStatusDisplay = System.DateTime.Now;
            fileAttribtues();
            utility.Initialize();
            utility.SendStatusToPort("Global Init");
            Application.DoEvents();
            utility.gobjSystem.IniComms();
            Application.DoEvents();
            this.mclsMessageListener = new MessageListener();
            // If the listener is null, no red-button or power-off handlers are attached and
            // startup goes on without them.
            if (this.mclsMessageListener != null)
            {
                this.mclsMessageListener.ERedButton += new MessageListener.hRedButton(utility.CERedButton);
                this.mclsMessageListener.EPowerOff += new MessageListener.hPowerOff(utility.CEPowerOff);
            }
            Application.DoEvents();
            // Removing these items puts the System menu in non-factory mode;
            // mnuSystemFactory_Click adds the same items back after a correct password. The empty
            // catch lets startup continue if a removal throws.
            try
            {
                this.mnuSystem.MenuItems.Remove(this.mnuSep);
                this.mnuSystem.MenuItems.Remove(this.mnuSystemCalibration);
                this.mnuSystem.MenuItems.Remove(this.mnuSystemDebug);
                this.mnuSystem.MenuItems.Remove(this.menuItem5);
                this.mnuSystem.MenuItems.Remove(this.mnuSystemInit);
                this.mnuSystem.MenuItems.Remove(this.mnuSystemLogFiles);
                this.mnuSystem.MenuItems.Remove(this.mnuSystemPowerOff);
            }
            catch
            {
            }
            utility.gobjSystem.KeypadControl(true);
            utility.gobjSystem.BacklightControl(true);
            this.UpdateWelcomeScreen();
            Application.DoEvents();
            // A FatalError recorded during initialization is kept; any other state becomes Idle
            // once the screen is ready.
            if (utility.gobjInfo.SystemState != enuSystemState.FatalError) utility.gobjInfo.SystemState = enuSystemState.Idle;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// No resources of its own are released here; only the base form's Dispose runs.
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.mnuMenu = new System.Windows.Forms.MainMenu();
            this.mnuMeasure = new System.Windows.Forms.MenuItem();
            this.mnuMeasureNewTest = new System.Windows.Forms.MenuItem();
            this.mnuMeasureAppendTest = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mnuQuickTest = new System.Windows.Forms.MenuItem();
            this.mnuSpectrumAnalyzer = new System.Windows.Forms.MenuItem();
            this.mnuAnalyze = new System.Windows.Forms.MenuItem();
            this.mnuAnalyze2 = new System.Windows.Forms.MenuItem();
            this.mnuConfigure = new System.Windows.Forms.MenuItem();
            this.mnuConfigureInstrument = new System.Windows.Forms.MenuItem();
            this.mnuConfigureStrings = new System.Windows.Forms.MenuItem();
            this.mnuConfigureDisplay = new System.Windows.Forms.MenuItem();
            this.mnuSystem = new System.Windows.Forms.MenuItem();
            this.mnuSystemAbout = new System.Windows.Forms.MenuItem();
            this.mnuSystemDelete = new System.Windows.Forms.MenuItem();
            this.mnuSystemStatus = new System.Windows.Forms.MenuItem();
            this.mnuSystemFactory = new System.Windows.Forms.MenuItem();
            this.mnuSep = new System.Windows.Forms.MenuItem();
            this.mnuSystemCalibration = new System.Windows.Forms.MenuItem();
            this.mnuCalibrationCalibrate = new System.Windows.Forms.MenuItem();
            this.mnuCalibrationAdjust = new System.Windows.Forms.MenuItem();
            this.mnuCalibrationDelete = new System.Windows.Forms.MenuItem();
            this.mnuSystemDebug = new System.Windows.Forms.MenuItem();
            this.mnuSystemASCII = new System.Windows.Forms.MenuItem();
            this.mnuSystemLogDebug = new System.Windows.Forms.MenuItem();
            this.mnuSystemPassThrough = new System.Windows.Forms.MenuItem();
            this.mnuContinuous = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.mnuSystemLogFiles = new System.Windows.Forms.MenuItem();
            this.mnuSystemLogView = new System.Windows.Forms.MenuItem();
            this.mnuSystemLogDelete = new System.Windows.Forms.MenuItem();
            this.mnuLogVT = new System.Windows.Forms.MenuItem();
            this.mnuLogTest = new System.Windows.Forms.MenuItem();
            this.mnuLogData = new System.Windows.Forms.MenuItem();
            this.mnuLogTestAll = new System.Windows.Forms.MenuItem();
            this.mnuSystemPowerOff = new System.Windows.Forms.MenuItem();
            this.mnuSystemInit = new System.Windows.Forms.MenuItem();
            this.mnuSystemInitAll = new System.Windows.Forms.MenuItem();
            this.mnuSystemInitBoot = new System.Windows.Forms.MenuItem();
            this.lblCopyright = new System.Windows.Forms.Label();
            this.lblHeader1 = new System.Windows.Forms.Label();
            this.lblHeader2 = new System.Windows.Forms.Label();
            this.txtSystemStatus = new System.Windows.Forms.TextBox();
            this.lblDalleno = new System.Windows.Forms.Label();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuMeasure);
            this.mnuMenu.MenuItems.Add(this.mnuAnalyze);
            this.mnuMenu.MenuItems.Add(this.mnuConfigure);
            this.mnuMenu.MenuItems.Add(this.mnuSystem);
            // 
            // mnuMeasure
            // 
            this.mnuMeasure.MenuItems.Add(this.mnuMeasureNewTest);
            this.mnuMeasure.MenuItems.Add(this.mnuMeasureAppendTest);
            this.mnuMeasure.MenuItems.Add(this.menuItem1);
            this.mnuMeasure.MenuItems.Add(this.mnuQuickTest);
            this.mnuMeasure.MenuItems.Add(this.mnuSpectrumAnalyzer);
            this.mnuMeasure.Text = "Measure   ";
            // 
            // mnuMeasureNewTest
            // 
            this.mnuMeasureNewTest.Text = "New Test";
            this.mnuMeasureNewTest.Click += new System.EventHandler(this.mnuMeasureNewTest_Click);
            // 
            // mnuMeasureAppendTest
            // 
            this.mnuMeasureAppendTest.Text = "Append to Test";
            this.mnuMeasureAppendTest.Click += new System.EventHandler(this.mnuMeasureAppendTest_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "-";
            // 
            // mnuQuickTest
            // 
            this.mnuQuickTest.Text = "Quick Test";
            this.mnuQuickTest.Click += new System.EventHandler(this.mnuQuickTest_Click);
            // 
            // mnuSpectrumAnalyzer
            // 
            this.mnuSpectrumAnalyzer.Text = "Spectrum Analyzer";
            this.mnuSpectrumAnalyzer.Click += new System.EventHandler(this.mnuSpectrumAnalyzer_Click);
            // 
            // mnuAnalyze
            // 
            this.mnuAnalyze.MenuItems.Add(this.mnuAnalyze2);
            this.mnuAnalyze.Text = "Analyze  ";
            // 
            // mnuAnalyze2
            // 
            this.mnuAnalyze2.Text = "Analyze";
            this.mnuAnalyze2.Click += new System.EventHandler(this.mnuAnalyze2_Click);
            // 
            // mnuConfigure
            // 
            this.mnuConfigure.MenuItems.Add(this.mnuConfigureInstrument);
            this.mnuConfigure.MenuItems.Add(this.mnuConfigureStrings);
            this.mnuConfigure.MenuItems.Add(this.mnuConfigureDisplay);
            this.mnuConfigure.Text = "Configure   ";
            // 
            // mnuConfigureInstrument
            // 
            this.mnuConfigureInstrument.Text = "Instrument";
            this.mnuConfigureInstrument.Click += new System.EventHandler(this.mnuConfigureInstrument_Click);
            // 
            // mnuConfigureStrings
            // 
            this.mnuConfigureStrings.Text = "Sites/Strings";
            this.mnuConfigureStrings.Click += new System.EventHandler(this.mnuConfigureStrings_Click);
            // 
            // mnuConfigureDisplay
            // 
            this.mnuConfigureDisplay.Text = "Display";
            this.mnuConfigureDisplay.Click += new System.EventHandler(this.mnuConfigureDisplay_Click);
            // 
            // mnuSystem
            // 
            this.mnuSystem.MenuItems.Add(this.mnuSystemAbout);
            this.mnuSystem.MenuItems.Add(this.mnuSystemDelete);
            this.mnuSystem.MenuItems.Add(this.mnuSystemStatus);
            this.mnuSystem.MenuItems.Add(this.mnuSystemFactory);
            this.mnuSystem.MenuItems.Add(this.mnuSep);
            this.mnuSystem.MenuItems.Add(this.mnuSystemCalibration);
            this.mnuSystem.MenuItems.Add(this.mnuSystemDebug);
            this.mnuSystem.MenuItems.Add(this.menuItem5);
            this.mnuSystem.MenuItems.Add(this.mnuSystemLogFiles);
            this.mnuSystem.MenuItems.Add(this.mnuSystemPowerOff);
            this.mnuSystem.MenuItems.Add(this.mnuSystemInit);
            this.mnuSystem.Text = "System  ";
            // 
            // mnuSystemAbout
            // 
            this.mnuSystemAbout.Text = "About";
            this.mnuSystemAbout.Click += new System.EventHandler(this.mnuSystemAbout_Click);
            // 
            // mnuSystemDelete
            // 
            this.mnuSystemDelete.Text = "Delete Tests";
            this.mnuSystemDelete.Click += new System.EventHandler(this.mnuSystemDelete_Click);
            // 
            // mnuSystemStatus
            // 
            this.mnuSystemStatus.Text = "Status";
            this.mnuSystemStatus.Click += new System.EventHandler(this.mnuSystemStatus_Click);
            // 
            // mnuSystemFactory
            // 
            this.mnuSystemFactory.Text = "Factory";
            this.mnuSystemFactory.Click += new System.EventHandler(this.mnuSystemFactory_Click);
            // 
            // mnuSep
            // 
            this.mnuSep.Text = "-";
            // 
            // mnuSystemCalibration
            // 
            this.mnuSystemCalibration.MenuItems.Add(this.mnuCalibrationCalibrate);
            this.mnuSystemCalibration.MenuItems.Add(this.mnuCalibrationAdjust);
            this.mnuSystemCalibration.MenuItems.Add(this.mnuCalibrationDelete);
            this.mnuSystemCalibration.Text = "Calibration";
            // 
            // mnuCalibrationCalibrate
            // 
            this.mnuCalibrationCalibrate.Text = "Calibrate";
            this.mnuCalibrationCalibrate.Click += new System.EventHandler(this.mnuCalibrationCalibrate_Click);
            // 
            // mnuCalibrationAdjust
            // 
            this.mnuCalibrationAdjust.Text = "Adjust Leadset";
            this.mnuCalibrationAdjust.Click += new System.EventHandler(this.mnuCalibrationAdjust_Click);
            // 
            // mnuCalibrationDelete
            // 
            this.mnuCalibrationDelete.Text = "Delete";
            this.mnuCalibrationDelete.Click += new System.EventHandler(this.mnuCalibrationDelete_Click);
            // 
            // mnuSystemDebug
            // 
            this.mnuSystemDebug.MenuItems.Add(this.mnuSystemASCII);
            this.mnuSystemDebug.MenuItems.Add(this.mnuSystemLogDebug);
            this.mnuSystemDebug.MenuItems.Add(this.mnuSystemPassThrough);
            this.mnuSystemDebug.MenuItems.Add(this.mnuContinuous);
            this.mnuSystemDebug.Text = "Debug";
            // 
            // mnuSystemASCII
            // 
            this.mnuSystemASCII.Text = "ASCII Encoding";
            this.mnuSystemASCII.Click += new System.EventHandler(this.mnuSystemASCII_Click);
            // 
            // mnuSystemLogDebug
            // 
            this.mnuSystemLogDebug.Text = "Log Debug Info";
            this.mnuSystemLogDebug.Click += new System.EventHandler(this.mnuSystemLogDebug_Click);
            // 
            // mnuSystemPassThrough
            // 
            this.mnuSystemPassThrough.Text = "PassThrough Mode";
            this.mnuSystemPassThrough.Click += new System.EventHandler(this.mnuSystemPassThrough_Click);
            // 
            // mnuContinuous
            // 
            this.mnuContinuous.Text = "Continuous Test";
            this.mnuContinuous.Click += new System.EventHandler(this.mnuContinuous_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Text = "Run Test";
            this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
            // 
            // mnuSystemLogFiles
            // 
            this.mnuSystemLogFiles.MenuItems.Add(this.mnuSystemLogView);
            this.mnuSystemLogFiles.MenuItems.Add(this.mnuSystemLogDelete);
            this.mnuSystemLogFiles.MenuItems.Add(this.mnuLogVT);
            this.mnuSystemLogFiles.MenuItems.Add(this.mnuLogTest);
            this.mnuSystemLogFiles.MenuItems.Add(this.mnuLogData);
            this.mnuSystemLogFiles.MenuItems.Add(this.mnuLogTestAll);
            this.mnuSystemLogFiles.Text = "Log Files";
            // 
            // mnuSystemLogView
            // 
            this.mnuSystemLogView.Text = "View";
            this.mnuSystemLogView.Click += new System.EventHandler(this.mnuSystemLogView_Click);
            // 
            // mnuSystemLogDelete
            // 
            this.mnuSystemLogDelete.Text = "Delete";
            this.mnuSystemLogDelete.Click += new System.EventHandler(this.mnuSystemLogDelete_Click);
            // 
            // mnuLogVT
            // 
            this.mnuLogVT.Text = "Log V, T";
            this.mnuLogVT.Click += new System.EventHandler(this.mnuLogVT_Click);
            // 
            // mnuLogTest
            // 
            this.mnuLogTest.Text = "Log Test";
            this.mnuLogTest.Click += new System.EventHandler(this.mnuLogTest_Click);
            // 
            // mnuLogData
            // 
            this.mnuLogData.Text = "Log Data";
            this.mnuLogData.Click += new System.EventHandler(this.mnuLogData_Click);
            // 
            // mnuLogTestAll
            // 
            this.mnuLogTestAll.Text = "Log Test All";
            this.mnuLogTestAll.Click += new System.EventHandler(this.mnuLogTestAll_Click);
            // 
            // mnuSystemPowerOff
            // 
            this.mnuSystemPowerOff.Text = "Power Off";
            this.mnuSystemPowerOff.Click += new System.EventHandler(this.mnuSystemPowerOff_Click);
            // 
            // mnuSystemInit
            // 
            this.mnuSystemInit.MenuItems.Add(this.mnuSystemInitAll);
            this.mnuSystemInit.MenuItems.Add(this.mnuSystemInitBoot);
            this.mnuSystemInit.Text = "Initialize";
            // 
            // mnuSystemInitAll
            // 
            this.mnuSystemInitAll.Text = "All";
            this.mnuSystemInitAll.Click += new System.EventHandler(this.mnuSystemInitAll_Click);
            // 
            // mnuSystemInitBoot
            // 
            this.mnuSystemInitBoot.Text = "Boot Load";
            this.mnuSystemInitBoot.Click += new System.EventHandler(this.mnuSystemInitBoot_Click);
            // 
            // lblCopyright
            // 
            this.lblCopyright.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular);
            this.lblCopyright.Location = new System.Drawing.Point(6, 224);
            this.lblCopyright.Size = new System.Drawing.Size(270, 16);
            this.lblCopyright.Text = "[copyright statement]";
            // 
            // lblHeader1
            // 
            this.lblHeader1.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Bold);
            this.lblHeader1.Location = new System.Drawing.Point(4, 32);
            this.lblHeader1.Size = new System.Drawing.Size(312, 28);
            this.lblHeader1.Text = "BITE 3";
            this.lblHeader1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblHeader2
            // 
            this.lblHeader2.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.lblHeader2.Location = new System.Drawing.Point(2, 64);
            this.lblHeader2.Size = new System.Drawing.Size(316, 20);
            this.lblHeader2.Text = "BATTERY IMPEDANCE TEST EQUIPMENT";
            this.lblHeader2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // txtSystemStatus
            // 
            this.txtSystemStatus.AcceptsReturn = true;
            this.txtSystemStatus.AcceptsTab = true;
            this.txtSystemStatus.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.txtSystemStatus.Location = new System.Drawing.Point(4, 148);
            this.txtSystemStatus.Multiline = true;
            this.txtSystemStatus.Size = new System.Drawing.Size(312, 72);
            this.txtSystemStatus.Text = "";
            // 
            // lblDalleno
            // 
            this.lblDalleno.Font = new System.Drawing.Font("DallenoSymbol", 36F, System.Drawing.FontStyle.Regular);
            this.lblDalleno.Location = new System.Drawing.Point(22, 84);
            this.lblDalleno.Size = new System.Drawing.Size(276, 60);
            this.lblDalleno.Text = "M";
            this.lblDalleno.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pnlInfo
            // 
            this.pnlInfo.BackColor = System.Drawing.Color.Black;
            this.pnlInfo.Controls.Add(this.lblStatus);
            this.pnlInfo.Location = new System.Drawing.Point(0, 28);
            this.pnlInfo.Size = new System.Drawing.Size(320, 192);
            this.pnlInfo.Visible = false;
            // 
            // lblStatus
            // 
            this.lblStatus.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Regular);
            this.lblStatus.ForeColor = System.Drawing.Color.White;
            this.lblStatus.Location = new System.Drawing.Point(18, 73);
            this.lblStatus.Size = new System.Drawing.Size(284, 46);
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;

            // 
            // frmMain
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(320, 358);
            this.ControlBox = false;
            this.Controls.Add(this.pnlInfo);
            this.Controls.Add(this.lblDalleno);
            this.Controls.Add(this.txtSystemStatus);
            this.Controls.Add(this.lblHeader1);
            this.Controls.Add(this.lblHeader2);
            this.Controls.Add(this.lblCopyright);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular);
            this.MaximizeBox = false;
            this.Menu = this.mnuMenu;
            this.MinimizeBox = false;
            this.Text = "bite3";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.GotFocus += new System.EventHandler(this.frmMain_GotFocus);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.LostFocus += new System.EventHandler(this.frmMain_LostFocus);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmMain_Paint);

        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main()
        {
            // The splash form is shown and painted before frmMain is constructed, so it stays
            // visible through the constructor's initialization; frmMain_Load closes it.
            utility.gfrmSplash = new frmSplash();
            utility.gfrmSplash.Show();
            utility.gfrmSplash.Refresh();
            utility.gobjMain = new frmMain();
            // Application.Run blocks until the main form closes. Child forms are opened from here
            // as modal dialogs.
            Application.Run(utility.gobjMain);
        }

        /// <summary>
        ///  The BITE3/version.xml is set to read-write.  This is a fix so that the
        /// unit can download and save a new BITE3/version file.
        /// </summary>
        private void fileAttribtues()
        {
            // When version1.xml exists, version.xml has its attributes reset to Normal so a
            // read-only copy can be deleted, then version1.xml is copied in its place and removed.
            // Any exception stops the remaining steps and is logged. Because version1.xml is
            // deleted last, a failed copy leaves it in place, and the next start tries the swap
            // again.
            try
            {
                System.IO.FileInfo odel = new System.IO.FileInfo(@"\Hard Disk\BITE3\version1.xml"); // source
                if (odel.Exists)
                {
                    System.IO.FileInfo ofile = new System.IO.FileInfo(@"\Hard Disk\BITE3\version.xml"); // destination
                    ofile.Attributes = System.IO.FileAttributes.Normal;
                    ofile.Delete();
                    odel.CopyTo(@"\Hard Disk\BITE3\version.xml");
                    odel.Delete();
                }
            }
            catch (Exception ex)
            {
                utility.LogError(ex.Message.ToString(), "Restart");
            }
        }

        private void frmMain_Load(object sender, System.EventArgs e)
        {
            // The null guard covers a Load that runs when the shared system object was not
            // created.
            if (utility.gobjSystem != null) utility.gobjSystem.ResetActivityTimer();
            this.pnlInfo.Visible = false;
            // The panel is put back at the position set in InitializeComponent, just below the top
            // of the client area.
            this.pnlInfo.Location = new System.Drawing.Point(0, 28); 

            // Close the splash screen
            if (utility.gfrmSplash != null)
            {
                utility.gfrmSplash.Close();
                utility.gfrmSplash = null;
            }

            try
            {
                // Frees memory once the splash form is closed, before a test may be loaded below.
                System.GC.Collect();
            }
            catch { }

            // Set up menu option variables
            this.mnuLogVT.Checked = utility.gobjSystem.mbLogVT;
            // The check marks mirror the boolean flags on gobjSystem; each toggle handler below
            // flips the flag and copies it back, so the flag is what holds the value.
            this.mnuContinuous.Checked = utility.gobjSystem.mbContinuous;
            this.mnuLogTest.Checked = utility.gobjSystem.mbLogTest;
            this.mnuLogData.Checked = utility.gobjSystem.mbLogData;
            this.mnuLogTestAll.Checked = utility.gobjSystem.mbLogTestAll;

            // If a temporary test file is present at startup, the measurement form opens at once,
            // titled "Continue with Test", on the test loaded from Data\tmp\tmp.xml.
            if (clsStringTest.TmpExists())
            {
                try
                {
                    // mbMeasureMode stays true only while the measurement dialog is open; the
                    // finally block clears it even if loading the test throws.
                    utility.gobjSystem.mbMeasureMode = true;
                    if (utility.gobjSystem != null) utility.gobjSystem.DisableExternalComms();
                    frmMeasurement frmMeas = new frmMeasurement(true);
                    frmMeas.mnuMain.Text = utility.MenuTitle("Measure", "Continue with Test");
                    // The status message covers the time spent loading the test file. It is
                    // cleared before this form is hidden so it does not reappear when the form is
                    // shown again.
                    this.DisplayStatus(utility.GetGlobalString("Loading Test Data..."), true);
                    frmMeas.mclsStringTest = new clsStringTest(utility.gobjInfo.Location + @"\Data\tmp\tmp.xml");
                    this.DisplayStatus("", true);
                    this.Hide();
                    frmMeas.ShowDialog();
                    frmMeas = null;
                }
                finally
                {
                    // The finally block restores this form, external comms and measure mode
                    // whether the dialog closed normally or an exception escaped. The exception
                    // itself still propagates out of Load.
                    this.Show();
                    if (utility.gobjSystem != null) utility.gobjSystem.EnableExternalComms();
                    System.GC.Collect();
                    utility.gobjSystem.mbMeasureMode = false;
                }
            }
        }
        /// <summary>
        /// Hide a status message once it has been displayed for 15 seconds
        /// </summary>
        public void CheckStatusExpire()
        {
            // Ticks are 100-nanosecond units, so dividing by 10,000,000 gives whole elapsed
            // seconds, truncated. For example, 15.9 s is 159,000,000 ticks, which gives 15 and
            // hides the panel; 14.99 s gives 14 and leaves it shown. Hiding the panel re-enables
            // the keypad.
            if (this.pnlInfo.Visible)
                if ((System.DateTime.Now.Ticks - this.mdatStatusDisplay.Ticks) / 10000000 >= 15)
                {
                    this.pnlInfo.Visible = false;
                    utility.gobjSystem.KeypadControl(!this.pnlInfo.Visible);
                }
        }
        /// <summary>
        /// Show or hide a status message
        /// </summary>
        /// <param name="pstrText"></param>
        /// <param name="pblnOverride">Override an existing message</param>
        public void DisplayStatus(string pstrText, bool pblnOverride)
        {
            try
            {
                // The activity timer and the display timestamp are reset on every call, including
                // calls that hide the panel. An update to an already visible message therefore
                // restarts the 15-second expiry.
                utility.gobjSystem.ResetActivityTimer();
                this.mdatStatusDisplay = System.DateTime.Now;
                // An empty string always hides the panel and re-enables the keypad, whatever
                // pblnOverride says.
                if (pstrText == "")
                {
                    this.pnlInfo.Visible = false;
                    utility.gobjSystem.KeypadControl(!this.pnlInfo.Visible);
                    return;
                }
                // A new message is set before the panel becomes visible. Refresh paints it at
                // once, because callers go straight on to slow work on this same thread. The
                // keypad is then disabled while the panel covers the screen.
                if (!this.pnlInfo.Visible)
                {
                    this.lblStatus.Text = pstrText;
                    this.pnlInfo.Visible = true;
                    this.Refresh();
                    utility.gobjSystem.KeypadControl(!this.pnlInfo.Visible);
                }
                else
                {
                    // When a message is already showing, it is replaced only if pblnOverride is
                    // true and the text differs. There is no Refresh here, so the new text appears
                    // at the next repaint.
                    if (pblnOverride && (this.lblStatus.Text != pstrText))
                        this.lblStatus.Text = pstrText;
                }
            }
            catch (System.Exception ex)
            {
                // Failures are logged and not rethrown, so a status message never stops the
                // caller.
                utility.LogError("frmMain.DisplayStatus", ex.Message);
            }
        }

        /// <summary>
        /// Initializes the main menu
        /// </summary>
        public void UpdateWelcomeScreen()
        {
            // Every menu caption is looked up again through GetGlobalString, so a change of
            // language or strings shows after this runs. Top-level captions also get padding from
            // AddWhiteSpace, keyed per menu, to space out the menu bar.
            try
            {
                this.mnuSystemFactory.Text = utility.GetGlobalString("Factory");
                this.mnuSystemDelete.Text = utility.GetGlobalString("Delete Tests");
                this.mnuSystemAbout.Text = utility.GetGlobalString("About");
                this.mnuSystemStatus.Text = utility.GetGlobalString("Status");
                this.mnuSystem.Text = utility.GetGlobalString("System") + utility.AddWhiteSpace("MainMenuSystem");
                this.mnuConfigureStrings.Text = utility.GetGlobalString("Strings");
                this.mnuConfigureInstrument.Text = utility.GetGlobalString("Instrument");
                this.mnuConfigureDisplay.Text = utility.GetGlobalString("Display");
                this.mnuConfigure.Text = utility.GetGlobalString("Configure") + utility.AddWhiteSpace("MainMenuConfigure");
                this.mnuAnalyze2.Text = utility.GetGlobalString("Analyze");
                this.mnuSpectrumAnalyzer.Text = utility.GetGlobalString("Spectrum Analyzer");
                this.mnuAnalyze.Text = utility.GetGlobalString("Analyze") + utility.AddWhiteSpace("MainMenuAnalyze");
                this.mnuQuickTest.Text = utility.GetGlobalString("Quick Test");
                this.mnuMeasureAppendTest.Text = utility.GetGlobalString("Append to Test");
                this.mnuMeasureNewTest.Text = utility.GetGlobalString("New Test");
                this.mnuMeasure.Text = utility.GetGlobalString("Measure") + utility.AddWhiteSpace("MainMenuMeasure");
                this.lblCopyright.Text = utility.gobjInfo.CopyrightF;

                // The friendly name is trimmed and placed before the product name. For example, "
                // Bay 2 " with product "BITE 3" gives "Bay 2 BITE 3". A blank or all-space name
                // leaves the product name alone.
                if (utility.gobjInfo.FriendlyName.Trim().Length > 0)
                    this.lblHeader1.Text = utility.gobjInfo.FriendlyName.Trim() + " " + utility.gobjInfo.Product;
                else
                    this.lblHeader1.Text = utility.gobjInfo.Product;

                this.lblHeader2.Text = utility.gobjInfo.DescriptionF;

                this.txtSystemStatus.Text = "";

                // There are two layouts. With status messages, the labels sit at 32, 64 and 84 and
                // the message box is shown at 148. With none, the labels move down to 48, 92 and
                // 148 and the box is hidden.
                if (utility.gobjInfo.StatusMessages.Count > 0)
                {
                    this.lblHeader1.Top = 32;
                    this.lblHeader2.Top = 64;
                    this.lblDalleno.Top = 84;
                    this.txtSystemStatus.Top = 148;
                    this.txtSystemStatus.Visible = true;
                    stStatusMessages stmMsg;
                    // Two passes list errors (severity 50 and above) before warnings (below 50),
                    // whatever their order in the list. For example, [warning 10, error 60] prints
                    // the "Error:" line first and the "Warning:" line second. Each message text is
                    // translated as well as its prefix.
                    for (int i = 0; i < utility.gobjInfo.StatusMessages.Count; i++)
                    {
                        stmMsg = (stStatusMessages)utility.gobjInfo.StatusMessages[i];
                        if (stmMsg.Severity >= 50)
                            this.txtSystemStatus.Text = this.txtSystemStatus.Text + utility.GetGlobalString("Error") + ": " + utility.GetGlobalString(stmMsg.Message) + "\r\n";
                    }
                    for (int i = 0; i < utility.gobjInfo.StatusMessages.Count; i++)
                    {
                        stmMsg = (stStatusMessages)utility.gobjInfo.StatusMessages[i];
                        if (stmMsg.Severity < 50)
                            this.txtSystemStatus.Text = this.txtSystemStatus.Text + utility.GetGlobalString("Warning") + ": " + utility.GetGlobalString(stmMsg.Message) + "\r\n";
                    }
                }
                else
                {
                    this.lblHeader1.Top = 48;
                    this.lblHeader2.Top = 92;
                    this.lblDalleno.Top = 148;
                    this.txtSystemStatus.Visible = false;
                }
                // Set encoding display
                this.mnuSystemASCII.Checked = utility.gobjInfo.COMEncoding == "ASCII";

                // The constructor calls this before the form is visible, so the repaint is forced
                // only when the form is on screen.
                if (this.Visible) this.Refresh();
                // This rectangle (x 276–316, y 223–239) covers the battery gauge drawn in
                // frmMain_Paint, so the gauge is redrawn.
                this.Invalidate(new System.Drawing.Rectangle(276, 223, 40, 16));
            }
            catch (Exception e)
            {
                utility.LogError("frmMain.UpdateWelcomeScreen", e.Message);
            }
        }

        /// <summary>
        /// The About form gets the current test count from the shared string configuration before
        /// it is shown. The finally block restores this form and comms even if the dialog throws.
        /// </summary>
        private void mnuSystemAbout_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.DisplayStatus(utility.GetGlobalString("Checking instrument..."), true);
                if (utility.gobjSystem != null) utility.gobjSystem.DisableExternalComms();
                frmAbout frmMain = new frmAbout();
                frmMain.mintNumberOfTests = utility.gobjConfigStrings.NumberOfTests;
                this.DisplayStatus("", true);
                this.Hide();
                frmMain.ShowDialog();
                frmMain = null;
            }
            finally
            {
                this.Show();
                if (utility.gobjSystem != null) utility.gobjSystem.EnableExternalComms();
            }
        }

        /// <summary>
        /// UpdateWelcomeScreen runs only after a normal return from the dialog, so changed names or
        /// strings show on the main screen. It sits inside try, so an exception skips it.
        /// </summary>
        private void mnuConfigureInstrument_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.DisplayStatus(utility.GetGlobalString("Loading Instrument Configuration..."), true);
                if (utility.gobjSystem != null) utility.gobjSystem.DisableExternalComms();
                frmConfigureInstrument frm = new frmConfigureInstrument();
                this.DisplayStatus("", true);
                this.Hide();
                frm.ShowDialog();
                frm = null;
                this.UpdateWelcomeScreen();
            }
            finally
            {
                this.Show();
                if (utility.gobjSystem != null) utility.gobjSystem.EnableExternalComms();
            }
        }

        /// <summary>
        /// No status message is shown here. SetupSelect must run before ShowDialog so the selection
        /// form opens in new-test mode, and memory is collected once it closes.
        /// </summary>
        private void mnuMeasureNewTest_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (utility.gobjSystem != null) utility.gobjSystem.DisableExternalComms();
                frmSelectString frmMain = new frmSelectString();
                frmMain.mnuMain.Text = utility.MenuTitle("Measure", "New Test");
                frmMain.SetupSelect();
                this.Hide();
                frmMain.ShowDialog();
                frmMain = null;
            }
            finally
            {
                this.Show();
                if (utility.gobjSystem != null) utility.gobjSystem.EnableExternalComms();
                System.GC.Collect();
            }
        }

        /// <summary>
        /// The LED is switched off before and after the quick test. The measurement form runs with
        /// no string test attached, and measure mode is set only for the time the dialog is open.
        /// </summary>
        private void mnuQuickTest_Click(object sender, System.EventArgs e)
        {
            try
            {
                utility.gobjSystem.mbMeasureMode = true;
                if (utility.gobjSystem != null) utility.gobjSystem.DisableExternalComms();
                clsTest.SetLEDstate(LED.Off);
                frmMeasurement frmMeas = new frmMeasurement(true);
                frmMeas.mnuMain.Text = utility.MenuTitle("Measure", "Quick Test");
                frmMeas.mclsStringTest = null;
                this.Hide();
                frmMeas.ShowDialog();
                frmMeas = null;
            }
            finally
            {
                this.Show();
                clsTest.SetLEDstate(LED.Off);
                if (utility.gobjSystem != null)  utility.gobjSystem.EnableExternalComms();
                System.GC.Collect();
                utility.gobjSystem.mbMeasureMode = false;
            }
        }

        /// <summary>
        /// SetupSelectAppend and then LoadTests prepare the test list before the dialog opens, in
        /// the same order the delete and analyze handlers use.
        /// </summary>
        private void mnuMeasureAppendTest_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (utility.gobjSystem != null) utility.gobjSystem.DisableExternalComms();
                frmSelectTest frmMain = new frmSelectTest();
                frmMain.mnuMain.Text = utility.MenuTitle("Measure", "Append to Test");
                frmMain.SetupSelectAppend();
                frmMain.LoadTests();
                this.Hide();
                frmMain.ShowDialog();
                frmMain = null;
            }
            finally
            {
                this.Show();
                if (utility.gobjSystem != null) utility.gobjSystem.EnableExternalComms();
                System.GC.Collect();
            }
        }

        /// <summary>
        /// For test only for now
        /// </summary>
        private void menuItem5_Click(object sender, System.EventArgs e)
        {
            // Runs a band-pass filter test on a clsTest built with the value 7, then reports that
            // the waveforms were saved. The OK/Cancel result is not read, and the test object is
            // disposed afterwards.
            clsTest obtest = new clsTest((byte)7);
            obtest.TestBandPassFilter();
            MessageBox.Show("Test Waveforms Saved", utility.gobjInfo.Product,
            MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            obtest.Dispose();
            obtest = null;
        }

        /// <summary>
        /// The same selection form as Append, set to delete mode. The "Loading tests..." message
        /// stays up while LoadTests reads the test list.
        /// </summary>
        private void mnuSystemDelete_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.DisplayStatus(utility.GetGlobalString("Loading tests..."), true);
                if (utility.gobjSystem != null) utility.gobjSystem.DisableExternalComms();
                frmSelectTest frmMain = new frmSelectTest();
                frmMain.mnuMain.Text = utility.MenuTitle("System", "Delete Tests");
                frmMain.SetupDelete();
                frmMain.LoadTests();
                this.DisplayStatus("", true);
                this.Hide();
                frmMain.ShowDialog();
                frmMain = null;
            }
            finally
            {
                this.Show();
                if (utility.gobjSystem != null) utility.gobjSystem.EnableExternalComms();
                System.GC.Collect();
            }
        }

        /// <summary>
        /// The string selection form opens in new/modify/delete mode. UpdateWelcomeScreen runs
        /// afterwards so edited strings appear in the menus.
        /// </summary>
        private void mnuConfigureStrings_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.DisplayStatus(utility.GetGlobalString("Loading Strings..."), true);
                if (utility.gobjSystem != null) utility.gobjSystem.DisableExternalComms();
                frmSelectString frmMain = new frmSelectString();
                frmMain.mnuMain.Text = utility.MenuTitle("Configure", "Strings");
                frmMain.SetupNewModifyDelete();
                this.DisplayStatus("", true);
                this.Hide();
                frmMain.ShowDialog();
                frmMain = null;
                this.UpdateWelcomeScreen();
            }
            finally
            {
                this.Show();
                if (utility.gobjSystem != null) utility.gobjSystem.EnableExternalComms();
            }
        }

        /// <summary>
        /// Any focus change counts as activity and restarts the activity timer.
        /// </summary>
        private void frmMain_LostFocus(object sender, System.EventArgs e)
        {
            if (utility.gobjSystem != null) utility.gobjSystem.ResetActivityTimer();
        }

        private void frmMain_GotFocus(object sender, System.EventArgs e)
        {
            if (utility.gobjSystem != null) utility.gobjSystem.ResetActivityTimer();
        }

        /// <summary>
        /// Draws a battery gauge: a 35×14 outline at (276,224), a 4×6 terminal tip at (311,228),
        /// and a fill whose width is percent × 35 / 100 in integer math. For example, 50% gives
        /// 1750/100 = 17 px, 100% gives the full 35 px, and 2% gives 70/100 = 0 px, an empty
        /// outline.
        /// </summary>
        private void frmMain_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                if (e.Graphics == null) return;
                System.Drawing.Pen mypen = new Pen(Color.Black);
                SolidBrush mybrush = new SolidBrush(Color.Black);
                e.Graphics.DrawRectangle(mypen, 276, 224, 35, 14);
                e.Graphics.FillRectangle(mybrush, 311, 228, 4, 6);
                int intW = utility.gobjInfo.BatteryRemainingPerc * 35 / 100;
                e.Graphics.FillRectangle(mybrush, 276, 224, intW, 14);
            }
            catch (System.Exception ex)
            {
                utility.LogError("frmMain.Paint", ex.Message);
            }
        }

        /// <summary>
        /// Acts as a toggle. If factory mode is on, the factory-only items are removed again; if it
        /// is off, a password dialog must return Yes before they are appended to the end of the
        /// System menu in a fixed order. The resulting check state is then saved through UpdateInfo
        /// in every case, including after a wrong password, when it stays false.
        /// </summary>
        private void mnuSystemFactory_Click(object sender, System.EventArgs e)
        {
            if (this.mnuSystemFactory.Checked)
            {
                this.mnuSystemFactory.Checked = false;
                this.mnuSystem.MenuItems.Remove(this.mnuSep);
                this.mnuSystem.MenuItems.Remove(this.mnuSystemCalibration);
                this.mnuSystem.MenuItems.Remove(this.mnuSystemDebug);
                this.mnuSystem.MenuItems.Remove(this.menuItem5);
                this.mnuSystem.MenuItems.Remove(this.mnuSystemInit);
                this.mnuSystem.MenuItems.Remove(this.mnuSystemLogFiles);
                this.mnuSystem.MenuItems.Remove(this.mnuSystemPowerOff);
            }
            else
            {
                frmPassword frmMain = new frmPassword();
                utility.CenterForm(frmMain);
                if (frmMain.ShowDialog() == DialogResult.Yes)
                {
                    this.mnuSystemFactory.Checked = true;
                    this.mnuSystem.MenuItems.Add(this.mnuSep);
                    this.mnuSystem.MenuItems.Add(this.mnuSystemCalibration);
                    this.mnuSystem.MenuItems.Add(this.mnuSystemDebug);
                    this.mnuSystem.MenuItems.Add(this.menuItem5);
                    this.mnuSystem.MenuItems.Add(this.mnuSystemInit);
                    this.mnuSystem.MenuItems.Add(this.mnuSystemLogFiles);
                    this.mnuSystem.MenuItems.Add(this.mnuSystemPowerOff);
                }
                else
                MessageBox.Show(utility.GetGlobalString("Incorrect password."), utility.gobjInfo.Product,
                    MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
            utility.gobjInfo.FactoryMode = this.mnuSystemFactory.Checked;
            utility.gobjInfo.UpdateInfo();
        }

        /// <summary>
        /// Unlike most handlers, this one closes external comms before the dialog and calls
        /// PrepareExternalComms afterwards, instead of disabling and enabling them.
        /// </summary>
        private void mnuAnalyze2_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.DisplayStatus(utility.GetGlobalString("Loading tests..."), true);
                if (utility.gobjSystem != null) utility.gobjSystem.CloseExternalComms();
                frmSelectTest frmMain = new frmSelectTest();
                frmMain.mnuMain.Text = utility.MenuTitle("Analyze", "Select Test");
                frmMain.SetupSelectAnalyze();
                frmMain.LoadTests();
                this.DisplayStatus("", true);
                this.Hide();
                frmMain.ShowDialog();
                frmMain = null;
            }
            finally
            {
                this.Show();
                if (utility.gobjSystem != null) utility.gobjSystem.PrepareExternalComms();
                System.GC.Collect();
            }
        }

        /// <summary>
        /// The check mark is flipped first, and its new state is passed on to switch PC interface
        /// debugging.
        /// </summary>
        private void mnuSystemLogDebug_Click(object sender, System.EventArgs e)
        {
            this.mnuSystemLogDebug.Checked = !this.mnuSystemLogDebug.Checked;
            utility.gobjSystem.PCInterfaceDebug(this.mnuSystemLogDebug.Checked);
        }

        /// <summary>
        /// The check mark decides the COM encoding: checked sets "ASCII", unchecked sets "UTF8".
        /// UpdateWelcomeScreen sets the mark back from the stored encoding.
        /// </summary>
        private void mnuSystemASCII_Click(object sender, System.EventArgs e)
        {
            mnuSystemASCII.Checked = !mnuSystemASCII.Checked;
            if (mnuSystemASCII.Checked)
                utility.gobjInfo.COMEncoding = "ASCII";
            else
                utility.gobjInfo.COMEncoding = "UTF8";
        }

        /// <summary>
        /// Switching on keeps the check mark only if PassThroughModeOn returns true. If it returns
        /// false, the mark is cleared and the next line calls PassThroughModeOff. Switching off
        /// always calls PassThroughModeOff.
        /// </summary>
        private void mnuSystemPassThrough_Click(object sender, System.EventArgs e)
        {
            mnuSystemPassThrough.Checked = !mnuSystemPassThrough.Checked;
            if (mnuSystemPassThrough.Checked) mnuSystemPassThrough.Checked = utility.gobjSystem.PassThroughModeOn();
            if (!mnuSystemPassThrough.Checked) utility.gobjSystem.PassThroughModeOff();
        }

        /// <summary>
        /// Powers off through the shared system object; this item appears only in factory mode.
        /// </summary>
        private void mnuSystemPowerOff_Click(object sender, System.EventArgs e)
        {
            utility.gobjSystem.PowerOff();
        }

        /// <summary>
        /// Every key press counts as activity. While the status panel is showing, keys are
        /// otherwise ignored. An arrow key sends a synthetic press and release of the Menu (Alt)
        /// key through keybd_event, where 0x2 is the key-up flag.
        /// </summary>
        private void frmMain_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            if (this.pnlInfo.Visible) return;
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right ||
                e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                CEAPI.keybd_event((byte)Keys.Menu, 0, 0, 0);
                CEAPI.keybd_event((byte)Keys.Menu, 0, 0x2, 0);
            }
        }

        /// <summary>
        /// Reads the log file content and then sends the log file to the port, in that order.
        /// </summary>
        private void mnuSystemLogView_Click(object sender, System.EventArgs e)
        {
            utility.GetLogFileContent(true);
            utility.SendLogFileToPort();
        }

        /// <summary>
        /// The confirmation defaults to No (Button2), so pressing Enter does not delete the logs.
        /// </summary>
        private void mnuSystemLogDelete_Click(object sender, System.EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to delete the log files?", utility.gobjInfo.Product,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                utility.DeleteLogFiles();
                MessageBox.Show(utility.GetGlobalString("Done"));
            }
        }

        /// <summary>
        /// Drops the listener reference when the form closes; the event subscriptions made in the
        /// constructor are not removed here.
        /// </summary>
        private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                this.mclsMessageListener = null;
            }
            catch (Exception ex)
            {
                utility.LogError("frmMain.Closing", ex.Message);
            } 
        }

        /// <summary>
        /// The same pattern as Instrument: the welcome screen is refreshed after the display
        /// settings dialog returns normally.
        /// </summary>
        private void mnuConfigureDisplay_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.DisplayStatus(utility.GetGlobalString("Loading Display Configuration..."), true);
                if (utility.gobjSystem != null) utility.gobjSystem.DisableExternalComms();
                frmConfigureDisplay frm = new frmConfigureDisplay();
                this.DisplayStatus("", true);
                this.Hide();
                frm.ShowDialog();
                frm = null;
                this.UpdateWelcomeScreen();
            }
            finally
            {
                this.Show();
                if (utility.gobjSystem != null) utility.gobjSystem.EnableExternalComms();
            }
        }

        /// <summary>
        /// The status message covers the time spent building frmSystemStatus; no welcome-screen
        /// update follows.
        /// </summary>
        private void mnuSystemStatus_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.DisplayStatus(utility.GetGlobalString("Retrieving Status..."), true);
                if (utility.gobjSystem != null) utility.gobjSystem.DisableExternalComms();
                frmSystemStatus frm = new frmSystemStatus();
                this.DisplayStatus("", true);
                this.Hide();
                frm.ShowDialog();
                frm = null;
            }
            finally
            {
                this.Show();
                if (utility.gobjSystem != null) utility.gobjSystem.EnableExternalComms();
            }
        }

        /// <summary>
        /// The flag on gobjSystem holds the value and the check mark is copied from it, matching
        /// the set-up in frmMain_Load.
        /// </summary>
        private void mnuLogVT_Click(object sender, System.EventArgs e)
        {
            utility.gobjSystem.mbLogVT = !utility.gobjSystem.mbLogVT;
            this.mnuLogVT.Checked = utility.gobjSystem.mbLogVT;
        }

        /// <summary>
        /// Toggles the continuous-test flag the same way, with gobjSystem holding the value.
        /// </summary>
        private void mnuContinuous_Click(object sender, System.EventArgs e)
        {
            utility.gobjSystem.mbContinuous = !utility.gobjSystem.mbContinuous;
            this.mnuContinuous.Checked = utility.gobjSystem.mbContinuous;
        }

        /// <summary>
        /// Toggles test logging; the flag is flipped first and the check mark copied from it.
        /// </summary>
        private void mnuLogTest_Click(object sender, System.EventArgs e)
        {
            utility.gobjSystem.mbLogTest = !utility.gobjSystem.mbLogTest;
            this.mnuLogTest.Checked = utility.gobjSystem.mbLogTest;
        }

        /// <summary>
        /// Toggles data logging with the same flip-then-copy pattern.
        /// </summary>
        private void mnuLogData_Click(object sender, System.EventArgs e)
        {
            utility.gobjSystem.mbLogData = !utility.gobjSystem.mbLogData;
            this.mnuLogData.Checked = utility.gobjSystem.mbLogData;
        }

        /// <summary>
        /// The LED is set to green for the whole time the calibration dialog is open and switched
        /// off in finally, even if the dialog throws.
        /// </summary>
        private void mnuCalibrationCalibrate_Click(object sender, System.EventArgs e)
        {
            try
            {                
                if (utility.gobjSystem != null) utility.gobjSystem.DisableExternalComms();
                clsTest.SetLEDstate(LED.Green);
                frmCalibrate frm = new frmCalibrate();
                this.Hide();
                frm.ShowDialog();
                frm = null;
            }
            finally
            {
                this.Show();
                clsTest.SetLEDstate(LED.Off);
                if (utility.gobjSystem != null) utility.gobjSystem.EnableExternalComms();
                System.GC.Collect();
            }
        }

        /// <summary>
        /// After a confirmation that defaults to No, DeleteCalibration is called twice, once with
        /// false and once with true.
        /// </summary>
        private void mnuCalibrationDelete_Click(object sender, System.EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to delete calibration?", utility.gobjInfo.Product,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                utility.gobjSystem.Calibration.DeleteCalibration(false);
                utility.gobjSystem.Calibration.DeleteCalibration(true);
                MessageBox.Show(utility.GetGlobalString("Done"));
            }
        }

        /// <summary>
        /// After a confirmation that defaults to No, this deletes the log files, calib.xml,
        /// instr.xml, any temporary tests, and the Config, Data and Backup folders recursively
        /// under the install location, then shuts down. Each step checks for existence first, so
        /// missing items are skipped; an exception partway through stops the remaining steps.
        /// </summary>
        private void mnuSystemInitAll_Click(object sender, System.EventArgs e)
        {
            if (MessageBox.Show("All test, configuration, and calibration data will be lost. Are you sure you want to re-initialize this instrument?", utility.gobjInfo.Product,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                utility.DeleteLogFiles();
                if (System.IO.File.Exists(utility.gobjInfo.Location + @"\calib.xml")) System.IO.File.Delete(utility.gobjInfo.Location + @"\calib.xml");
                if (System.IO.File.Exists(utility.gobjInfo.Location + @"\instr.xml")) System.IO.File.Delete(utility.gobjInfo.Location + @"\instr.xml");
                if (clsStringTest.TmpExists()) clsStringTest.TmpDeleteAll();
                if (System.IO.Directory.Exists(utility.gobjInfo.Location + @"\Config")) System.IO.Directory.Delete(utility.gobjInfo.Location + @"\Config", true);
                if (System.IO.Directory.Exists(utility.gobjInfo.Location + @"\Data")) System.IO.Directory.Delete(utility.gobjInfo.Location + @"\Data", true);
                if (System.IO.Directory.Exists(utility.gobjInfo.Location + @"\Backup")) System.IO.Directory.Delete(utility.gobjInfo.Location + @"\Backup", true);
                MessageBox.Show("Press ENTER to restart.");
                utility.Shutdown();
            }        
        }

        /// <summary>
        /// Measure mode is on and the LED off while the leadset dialog is open; the finally block
        /// restores both along with this form and comms.
        /// </summary>
        private void mnuCalibrationAdjust_Click(object sender, System.EventArgs e)
        {
            try
            {
                utility.gobjSystem.mbMeasureMode = true;
                if (utility.gobjSystem != null) utility.gobjSystem.DisableExternalComms();
                clsTest.SetLEDstate(LED.Off);
                frmAdjustLeadset frm = new frmAdjustLeadset();
                this.Hide();
                frm.ShowDialog();
                frm = null;
            }
            finally
            {
                this.Show();
                clsTest.SetLEDstate(LED.Off);
                if (utility.gobjSystem != null) utility.gobjSystem.EnableExternalComms();
                System.GC.Collect();
                utility.gobjSystem.mbMeasureMode = false;
            }
        }

        /// <summary>
        /// Like Analyze, this closes external comms and calls PrepareExternalComms afterwards. It
        /// also sets measure mode and turns the LED off while the spectrum form is open.
        /// </summary>
        private void mnuSpectrumAnalyzer_Click(object sender, System.EventArgs e)
        {
            try
            {
                utility.gobjSystem.mbMeasureMode = true;
                this.DisplayStatus(utility.GetGlobalString("Loading Spectrum Analyzer..."), true);
                if (utility.gobjSystem != null) utility.gobjSystem.CloseExternalComms();
                clsTest.SetLEDstate(LED.Off);
                frmSpectrum frm = new frmSpectrum();
                this.DisplayStatus("", true);
                this.Hide();
                frm.ShowDialog();
                frm = null;
            }
            finally
            {
                this.Show();
                clsTest.SetLEDstate(LED.Off);
                if (utility.gobjSystem != null) utility.gobjSystem.PrepareExternalComms();
                System.GC.Collect();
                utility.gobjSystem.mbMeasureMode = false;
            }
        }

        /// <summary>
        /// Calls the shared system object's boot reset directly, with no confirmation.
        /// </summary>
        private void mnuSystemInitBoot_Click(object sender, System.EventArgs e)
        {
            utility.gobjSystem.ResetToshibaBoot();
        }

        /// <summary>
        /// Toggles logging of all tests, with the flag on gobjSystem holding the value and the
        /// check mark copied from it.
        /// </summary>
        private void mnuLogTestAll_Click(object sender, System.EventArgs e)
        {
            utility.gobjSystem.mbLogTestAll = !utility.gobjSystem.mbLogTestAll;
            this.mnuLogTestAll.Checked = utility.gobjSystem.mbLogTestAll;
        }

	} // End Class

} // End Namespace
