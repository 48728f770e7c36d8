/*
 * Runs the instrument's start-up and main menu screen. Main shows a splash form, builds frmMain
 * and runs it. The constructor brings up the shared utility objects, the communications and a
 * message listener whose red-button and power-off events go to utility handlers, and frmMain_Load
 * then closes the splash. Most menu handlers follow one pattern: show a status overlay, suspend
 * external communications, open a child form modally while this form is hidden, then restore the
 * form and communications in a finally block. Shared state lives in utility.gobjSystem and
 * utility.gobjInfo, whose flags drive the menu check marks, the factory-only items and the header
 * text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Microsoft.WindowsCE.Forms;




namespace Bite3
{
	/// <summary>
	/// The single top-level form; Main stores the instance in utility.gobjMain so other code can
	/// reach it and its public delegates.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Created in the constructor with its red-button and power-off events wired to utility
		/// handlers; the reference is dropped when the form closes.
		/// </summary>
		public MessageListener mclsMessageListener;
		/// <summary>
		/// Time of the last DisplayStatus call, or of construction before any call;
		/// StatusExpireMethod hides the overlay 15 seconds after it.
		/// </summary>
		private DateTime mdatStatusDisplay;
		private MainMenu mnuMenu;
		private Label lblHeader1;
		private Label lblHeader2;
		private MenuItem mnuMeasure;
		private MenuItem mnuMeasureNewTest;
		private MenuItem mnuAnalyze;
		private MenuItem mnuAnalyze2;
		private MenuItem mnuConfigure;
		private MenuItem mnuConfigureInstrument;
		private MenuItem mnuSystem;
		private MenuItem mnuSystemAbout;
		private MenuItem mnuSystemDelete;
		private MenuItem mnuSystemFactory;
		private MenuItem mnuMeasureAppendTest;
		private TextBox txtSystemStatus;
		private Label lblDalleno;
		private MenuItem mnuConfigureStrings;
		private MenuItem menuItem1;
		private MenuItem mnuQuickTest;
		private MenuItem menuItem5;
		private MenuItem mnuSep;
		private MenuItem mnuSystemDebug;
		private MenuItem mnuSystemCalibration;
		private MenuItem mnuSystemASCII;
		private MenuItem mnuSystemLogDebug;
		private MenuItem mnuSystemLogFiles;
		private MenuItem mnuSystemPassThrough;
		private MenuItem mnuSystemPowerOff;
		private Panel pnlInfo;
		private Label lblStatus;
		private OpenFileDialog openFileDialog1;
		private MenuItem mnuSystemLogView;
		private MenuItem mnuSystemLogDelete;
		private MenuItem mnuSystemStatus;
		private MenuItem mnuConfigureDisplay;
		private MenuItem mnuLogVT;
		private MenuItem mnuContinuous;
		private MenuItem mnuLogTest;
		/// <summary>
		/// CheckStatusExpire, UpdateMsg and HomeScreen are bound only at the end of the
		/// constructor, so they are null while construction runs; they point at StatusExpireMethod,
		/// DisplayStatus and UpdateWelcomeScreen.
		/// </summary>
		public delegate void CheckStatus();
		public CheckStatus CheckStatusExpire;
		public delegate void UpdateMsgDelegate(string msg, bool flag);
		public UpdateMsgDelegate UpdateMsg;
		public delegate void HomeScreenDelegate();
		public HomeScreenDelegate HomeScreen;
		private MenuItem mnuCalibrationCalibrate;
		private MenuItem mnuCalibrationDelete;
		private MenuItem mnuSystemInit;
		private MenuItem mnuSystemInitAll;
		private MenuItem mnuCalibrationAdjust;
		private MenuItem mnuSpectrumAnalyzer;
		private MenuItem mnuSystemInitBoot;
		private MenuItem mnuLogData;
		private MenuItem mnuLogTestAll;
        private MenuItem mnuLocalization;
        private MenuItem mnuLocalChina;


		public frmMain()
		{
			InitializeComponent();
			mdatStatusDisplay = DateTime.Now;
			// Always hide mouse cursor
			Cursor.Hide();
			// Runs before utility.Initialize, so a pending version1.xml replaces version.xml
			// before anything else in start-up runs.
			this.fileAttribtues();
			utility.Initialize();
			// Each DoEvents pumps pending window messages so the splash form shown by Main can
			// repaint between the long start-up steps.
			Application.DoEvents();
			utility.gobjSystem.IniComms();
			Application.DoEvents();
			mclsMessageListener = new MessageListener();
			if (mclsMessageListener != null)
			{
				mclsMessageListener.ERedButton += new MessageListener.hRedButton(utility.CERedButton);
				mclsMessageListener.EPowerOff += new MessageListener.hPowerOff(utility.CEPowerOff);
			}
			Application.DoEvents();
            try
            {
                // Factory-only items start hidden; mnuSystemFactory_Click adds them back after a
                // password check. The empty catch lets start-up continue if any removal throws.
                mnuSystem.MenuItems.Remove(mnuSep);
                mnuSystem.MenuItems.Remove(mnuSystemCalibration);
                mnuSystem.MenuItems.Remove(mnuSystemDebug);
                mnuSystem.MenuItems.Remove(menuItem5);
                mnuSystem.MenuItems.Remove(mnuSystemInit);
                mnuSystem.MenuItems.Remove(mnuSystemLogFiles);
                mnuSystem.MenuItems.Remove(mnuLocalization);
                mnuSystem.MenuItems.Remove(mnuSystemPowerOff);
            }
            catch
            {
            }
			utility.gobjSystem.KeypadControl(true);
			utility.gobjSystem.BacklightControl(true);
			UpdateWelcomeScreen();
			Application.DoEvents();
			// A fatal error recorded during initialisation is kept; any other state is reset to
			// Idle.
			if (utility.gobjInfo.SystemState != enuSystemState.FatalError)
			{
				utility.gobjInfo.SystemState = enuSystemState.Idle;
			}
            // Applies the stored culture flag, saves utility.gobjInfo and rebuilds the header
            // labels from it.
            changeLocalSettings();
            CheckStatusExpire = new CheckStatus(this.StatusExpireMethod);
            UpdateMsg = new UpdateMsgDelegate(this.DisplayStatus);
            HomeScreen = new HomeScreenDelegate(this.UpdateWelcomeScreen);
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
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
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
			this.mnuSystemInit = new System.Windows.Forms.MenuItem();
			this.mnuSystemInitAll = new System.Windows.Forms.MenuItem();
			this.mnuSystemInitBoot = new System.Windows.Forms.MenuItem();
            this.mnuLocalization = new System.Windows.Forms.MenuItem();
            this.mnuLocalChina = new System.Windows.Forms.MenuItem();
			this.mnuSystemLogFiles = new System.Windows.Forms.MenuItem();
			this.mnuSystemLogView = new System.Windows.Forms.MenuItem();
			this.mnuSystemLogDelete = new System.Windows.Forms.MenuItem();
			this.mnuLogVT = new System.Windows.Forms.MenuItem();
			this.mnuLogTest = new System.Windows.Forms.MenuItem();
			this.mnuLogData = new System.Windows.Forms.MenuItem();
			this.mnuLogTestAll = new System.Windows.Forms.MenuItem();
			this.mnuSystemPowerOff = new System.Windows.Forms.MenuItem();
			this.lblHeader1 = new System.Windows.Forms.Label();
			this.lblHeader2 = new System.Windows.Forms.Label();
			this.txtSystemStatus = new System.Windows.Forms.TextBox();
			this.lblDalleno = new System.Windows.Forms.Label();
			this.pnlInfo = new System.Windows.Forms.Panel();
			this.lblStatus = new System.Windows.Forms.Label();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.pnlInfo.SuspendLayout();
			this.SuspendLayout();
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
			this.mnuSystem.MenuItems.Add(this.mnuSystemInit);
            this.mnuSystem.MenuItems.Add(this.mnuLocalization);
			this.mnuSystem.MenuItems.Add(this.mnuSystemLogFiles);
			this.mnuSystem.MenuItems.Add(this.mnuSystemPowerOff);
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
            // mnuLocalization
            // 
            this.mnuLocalization.MenuItems.Add(this.mnuLocalChina);
            this.mnuLocalization.Text = "Localization";
            //
            // mnuLocalChina
            //
            this.mnuLocalChina.Text = "China (CN)";
            this.mnuLocalChina.Click += new System.EventHandler(this.mnuLocalChina_Click);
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
			// lblHeader1
			// 
			this.lblHeader1.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Bold);
			this.lblHeader1.Location = new System.Drawing.Point(4, 32);
			this.lblHeader1.Name = "lblHeader1";
			this.lblHeader1.Size = new System.Drawing.Size(312, 28);
			this.lblHeader1.Text = "BITE 3";
			this.lblHeader1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblHeader2
			// 
			this.lblHeader2.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
			this.lblHeader2.Location = new System.Drawing.Point(2, 64);
			this.lblHeader2.Name = "lblHeader2";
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
			this.txtSystemStatus.Name = "txtSystemStatus";
			this.txtSystemStatus.ReadOnly = true;
			this.txtSystemStatus.Size = new System.Drawing.Size(312, 72);
			this.txtSystemStatus.TabIndex = 2;
			this.txtSystemStatus.TabStop = false;
			// 
			// lblDalleno
			// 
			this.lblDalleno.Font = new System.Drawing.Font("DallenoSymbol", 36F, System.Drawing.FontStyle.Regular);
			this.lblDalleno.Location = new System.Drawing.Point(22, 84);
			this.lblDalleno.Name = "lblDalleno";
			this.lblDalleno.Size = new System.Drawing.Size(276, 60);
			this.lblDalleno.Text = "M";
			this.lblDalleno.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// pnlInfo
			// 
			this.pnlInfo.BackColor = System.Drawing.Color.Black;
			this.pnlInfo.Controls.Add(this.lblStatus);
			this.pnlInfo.Location = new System.Drawing.Point(0, 28);
			this.pnlInfo.Name = "pnlInfo";
			this.pnlInfo.Size = new System.Drawing.Size(320, 192);
			this.pnlInfo.Visible = false;
			// 
			// lblStatus
			// 
			this.lblStatus.BackColor = System.Drawing.Color.Transparent;
			this.lblStatus.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Regular);
			this.lblStatus.ForeColor = System.Drawing.Color.White;
			this.lblStatus.Location = new System.Drawing.Point(18, 73);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(284, 46);
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// frmMain
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(320, 381);
			this.ControlBox = false;
			this.Controls.Add(this.pnlInfo);
			this.Controls.Add(this.lblDalleno);
			this.Controls.Add(this.txtSystemStatus);
			this.Controls.Add(this.lblHeader1);
			this.Controls.Add(this.lblHeader2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.Menu = this.mnuMenu;
			this.MinimizeBox = false;
			this.Name = "frmMain";
			this.Text = "bite3";
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmMain_Paint);
			this.LostFocus += new System.EventHandler(this.frmMain_LostFocus);
			this.GotFocus += new System.EventHandler(this.frmMain_GotFocus);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
			this.pnlInfo.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion


		
		/// <summary>
		/// The splash is created and refreshed before frmMain is constructed, so it stays on screen
		/// during the constructor's work. frmMain_Load closes it once the main form loads.
		/// </summary>
		static void Main()
		{
			utility.gfrmSplash = new frmSplash();
			utility.gfrmSplash.Show();
			utility.gfrmSplash.Refresh();
			utility.gobjMain = new frmMain();
			Application.Run(utility.gobjMain);
			
		}

        /// <summary>
        /// Promotes a pending version1.xml. When it exists, version.xml is set to Normal attributes
        /// (clearing read-only) and deleted, then version1.xml is copied into its place and
        /// removed. Any exception stops the remaining steps and is logged instead of thrown, so
        /// start-up continues.
        /// </summary>
        private void fileAttribtues()
        {
            try
            {
                System.IO.FileInfo file = new System.IO.FileInfo("\\Hard Disk\\BITE3\\version1.xml");
                if (file.Exists)
                {
                    System.IO.FileInfo file1 = new System.IO.FileInfo("\\Hard Disk\\BITE3\\version.xml");
                    file1.Attributes = System.IO.FileAttributes.Normal;
                    file1.Delete();
                    file.CopyTo("\\Hard Disk\\BITE3\\version.xml");
                    file.Delete();
                }
            }
            catch (Exception ex)
            {
                utility.LogError(ex.Message.ToString(), "Restart");
            }
        }
		/// <summary>
		/// Resets the inactivity timer, parks the hidden overlay, closes the splash and mirrors the
		/// gobjSystem logging flags into their menu checks. After that it may reopen a saved test.
		/// </summary>
		private void frmMain_Load(object sender, System.EventArgs e)
		{
			if (utility.gobjSystem != null)
			{
				utility.gobjSystem.ResetActivityTimer();
			}
			pnlInfo.Visible = false;
			pnlInfo.Location = new Point(0, 28);
			if (utility.gfrmSplash != null)
			{
				utility.gfrmSplash.Close();
				utility.gfrmSplash = null;
			}
			try
			{
				GC.Collect();
			}
			catch
			{
			}
			mnuLogVT.Checked = utility.gobjSystem.mbLogVT;
			mnuContinuous.Checked = utility.gobjSystem.mbContinuous;
			mnuLogTest.Checked = utility.gobjSystem.mbLogTest;
			mnuLogData.Checked = utility.gobjSystem.mbLogData;
			mnuLogTestAll.Checked = utility.gobjSystem.mbLogTestAll;
			// When a temporary test is present, the measurement form opens at once with that test
			// loaded from Data\tmp\tmp.xml under gobjInfo.Location. It is titled for continuing,
			// and measure mode is held for the dialog's lifetime.
			if (clsStringTest.TmpExists())
			{

				try
				{
					utility.gobjSystem.mbMeasureMode = true;
					if (utility.gobjSystem != null)
					{
						utility.gobjSystem.DisableExternalComms();
					}
					frmMeasurement frmMeasurement = new frmMeasurement(true);

					//2.3.0.4 Changed menu to Continue with Test
					frmMeasurement.mnuMain.Text = utility.MenuTitle("Measure", "Continue with Test");
                    DisplayStatus(utility.GetGlobalString("Loading Test Data..."), true);
					frmMeasurement.mclsStringTest = new clsStringTest(utility.gobjInfo.Location + "\\Data\\tmp\\tmp.xml");
					DisplayStatus("", true);
					this.Hide();
					// ShowDialog blocks until the measurement form closes; the main form stays
					// hidden until then.
					frmMeasurement.ShowDialog();
					frmMeasurement = null;
				}
				finally
				{
					// Runs even if loading the test throws, so the main form is shown again and
					// external communications and measure mode are restored.
					this.Show();
					if (utility.gobjSystem != null)
					{
						utility.gobjSystem.EnableExternalComms();
					}
					GC.Collect();
					utility.gobjSystem.mbMeasureMode = false;
				}
			}
		}

		/// <summary>
		/// Exposed through CheckStatusExpire. Ticks are 100 ns units, so dividing by 10,000,000
		/// gives whole seconds. A message shown 15.4 s ago gives 15 and the overlay hides; one
		/// shown 14.9 s ago gives 14 and it stays. Hiding passes true to KeypadControl.
		/// </summary>
		public void StatusExpireMethod()
		{
			if (pnlInfo.Visible)
			{
				if ((DateTime.Now.Ticks - mdatStatusDisplay.Ticks) / 10000000 >= 15)
				{
					pnlInfo.Visible = false;
					utility.gobjSystem.KeypadControl(!pnlInfo.Visible);
				}
			}
		}

		/// <summary>
		/// An empty string hides the overlay; any other text shows it. Every call resets the
		/// activity timer and restarts the 15-second expiry. When the overlay is already up, the
		/// text changes only if pblnOverride is true. For example, "A" is shown; then "B" with
		/// false keeps "A"; then "B" with true shows "B". Exceptions are logged, not thrown.
		/// </summary>
		public void DisplayStatus(string pstrText, bool pblnOverride)
		{
			try
			{
				utility.gobjSystem.ResetActivityTimer();
				mdatStatusDisplay = DateTime.Now;
				if (pstrText == "")
				{
					pnlInfo.Visible = false;
					// KeypadControl always receives the inverse of the overlay's visibility: true
					// when the overlay hides, false when it shows.
					utility.gobjSystem.KeypadControl(!pnlInfo.Visible);
				}
				else
				{
					if (!pnlInfo.Visible)
					{
						lblStatus.Text = pstrText;
						pnlInfo.Visible = true;
						// Refresh paints the overlay at once, so the message is on screen before
						// the caller starts the work that follows it.
						this.Refresh();
						utility.gobjSystem.KeypadControl(!pnlInfo.Visible);
					}
					else if (pblnOverride && lblStatus.Text != pstrText)
					{
						lblStatus.Text = pstrText;
					}
				}
			}
			catch (Exception ex)
			{
				utility.LogError("frmMain.DisplayStatus", ex.Message);
			}
		}

		/// <summary>
		/// Re-applies localized text to the main menu captions, refreshes the header, and lays out
		/// the screen for whether status messages exist. It then syncs the ASCII check and
		/// repaints. Failures are logged, so a bad string lookup leaves the screen partly updated
		/// rather than throwing.
		/// </summary>
		public void UpdateWelcomeScreen()
		{
			try
			{
				mnuSystemFactory.Text = utility.GetGlobalString("Factory");
				mnuSystemDelete.Text = utility.GetGlobalString("Delete Tests");
				mnuSystemAbout.Text = utility.GetGlobalString("About");
				mnuSystemStatus.Text = utility.GetGlobalString("Status");
				// Top-level captions also get an AddWhiteSpace suffix keyed by menu name, like the
				// trailing spaces in the designer captions.
				mnuSystem.Text = utility.GetGlobalString("System") + utility.AddWhiteSpace("MainMenuSystem");
				mnuConfigureStrings.Text = utility.GetGlobalString("Strings");
				mnuConfigureInstrument.Text = utility.GetGlobalString("Instrument");
				mnuConfigureDisplay.Text = utility.GetGlobalString("Display");
				mnuConfigure.Text = utility.GetGlobalString("Configure") + utility.AddWhiteSpace("MainMenuConfigure");
				mnuAnalyze2.Text = utility.GetGlobalString("Analyze");
				mnuSpectrumAnalyzer.Text = utility.GetGlobalString("Spectrum Analyzer");
				mnuAnalyze.Text = utility.GetGlobalString("Analyze") + utility.AddWhiteSpace("MainMenuAnalyze");
				mnuQuickTest.Text = utility.GetGlobalString("Quick Test");
				mnuMeasureAppendTest.Text = utility.GetGlobalString("Append to Test");
				mnuMeasureNewTest.Text = utility.GetGlobalString("New Test");
				mnuMeasure.Text = utility.GetGlobalString("Measure") + utility.AddWhiteSpace("MainMenuMeasure");
				lblHeader2.Text = utility.GetGlobalString("BATTERY IMPEDANCE TEST EQUIPMENT");
                changeLocalSettings();
				txtSystemStatus.Text = "";
				// With messages, the headers move up and the status box is shown at 148. Without
				// messages, the headers move down and the logo label takes the box's place at 148.
				if (utility.gobjInfo.StatusMessages.Count > 0)
				{
                    lblHeader1.Top = 32;
                    lblHeader2.Top = 64;

                    lblDalleno.Top = 84;
					txtSystemStatus.Top = 148;
					txtSystemStatus.Visible = true;

                    // Two passes list errors (severity 50 or more) before warnings, each in list
                    // order. Messages with severities 10, 60 and 20 appear as the 60 error, then
                    // the 10 and 20 warnings.
                    stStatusMessages smMessages;

                    //2.3.0.1 Changed status order to show high severity first followed by lower severity 
                    for (int i = 0; i < utility.gobjInfo.StatusMessages.Count; i++)
                    {
                        smMessages = (stStatusMessages)utility.gobjInfo.StatusMessages[i];
                        if (smMessages.Severity >= 50)
                        {
                            txtSystemStatus.Text = txtSystemStatus.Text + utility.GetGlobalString("Error") + ": " + utility.GetGlobalString(smMessages.Message) + "\r\n"; ;
                        }
                    }
                    for (int i = 0; i < utility.gobjInfo.StatusMessages.Count; i++)
                    {
                        smMessages = (stStatusMessages)utility.gobjInfo.StatusMessages[i];
                        if (smMessages.Severity < 50)
                        {
                            txtSystemStatus.Text = txtSystemStatus.Text + utility.GetGlobalString("Warning") + ": " + utility.GetGlobalString(smMessages.Message) + "\r\n"; ;
                        }
                    }
                }
				else
				{

					lblHeader1.Top = 48;
					lblHeader2.Top = 92;

					lblDalleno.Top = 148;
					txtSystemStatus.Visible = false;
				}
				// Derived from gobjInfo.COMEncoding each time; any value other than "ASCII" leaves
				// the item unchecked.
				mnuSystemASCII.Checked = utility.gobjInfo.COMEncoding == "ASCII";
				if (this.Visible)
				{
					this.Refresh();
				}


				// Invalidates the 40x16 area at (276,223), which covers the battery outline,
				// terminal and fill drawn in frmMain_Paint, so the gauge is redrawn at the current
				// level.
				this.Invalidate(new Rectangle(276, 223, 40, 16));
			}
			catch (Exception ex)
			{
				utility.LogError("frmMain.UpdateWelcomeScreen", ex.Message);
			}
		}

        /// <summary>
        /// A non-blank FriendlyName gives the trimmed name plus Product, so " Site A " with "X"
        /// becomes "Site A X". Otherwise a Product of "*" blanks the header, and any other Product
        /// is shown as is. The logo label is hidden whenever localCultureSetting is on.
        /// </summary>
        private void labelHeaderInfo()
        {
           

            lblDalleno.Visible = !utility.gobjInfo.localCultureSetting;

            if (utility.gobjInfo.FriendlyName.Trim().Length > 0)
            {
                lblHeader1.Text = utility.gobjInfo.FriendlyName.Trim() + " " + utility.gobjInfo.Product;
            }
            else if (utility.gobjInfo.Product.ToString() == "*")
            {
                lblHeader1.Text = "";
            }
            else
            {
                lblHeader1.Text = utility.gobjInfo.Product;
            }
            lblHeader2.Text = utility.gobjInfo.DescriptionF;
            
        }

		/// <summary>
		/// Passes the configured number of tests to the About form. The overlay is cleared before
		/// hiding, so KeypadControl(true) is called before the child form takes over.
		/// </summary>
		private void mnuSystemAbout_Click(object sender, System.EventArgs e)
		{
			try
			{

				DisplayStatus(utility.GetGlobalString("Checking instrument..."), true);
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.DisableExternalComms();
				}
				frmAbout frmAbout = new frmAbout();

				//2.3.0.2 Corrected Battery Count
				frmAbout.mintNumberOfTests = utility.gobjConfigStrings.NumberOfTests;
				DisplayStatus("", true);
				this.Hide();
				frmAbout.ShowDialog();
				frmAbout = null;
			}
			finally
			{

				this.Show();
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.EnableExternalComms();
				}
			}
		}

		/// <summary>
		/// After the instrument dialog closes, UpdateWelcomeScreen reapplies the menu text and the
		/// header from the possibly changed settings.
		/// </summary>
		private void mnuConfigureInstrument_Click(object sender, System.EventArgs e)
		{
			try
			{

				DisplayStatus(utility.GetGlobalString("Loading Instrument Configuration..."), true);
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.DisableExternalComms();
				}
				frmConfigureInstrument frmInstr = new frmConfigureInstrument();
				DisplayStatus("", true);
				this.Hide();
				frmInstr.ShowDialog();
				frmInstr = null;
				UpdateWelcomeScreen();
			}
			finally
			{

				this.Show();
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.EnableExternalComms();
				}
			}
		}

		/// <summary>
		/// Unlike most handlers this one shows no loading overlay. The title is set before
		/// SetupSelect, and the finally block restores the form and communications and forces a
		/// garbage collection.
		/// </summary>
		private void mnuMeasureNewTest_Click(object sender, System.EventArgs e)
		{

			try
			{
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.DisableExternalComms();
				}
				frmSelectString frmSelect = new frmSelectString();

				//2.3.0.4 Changed menu to New Test
				frmSelect.mnuMain.Text = utility.MenuTitle("Measure", "New Test"); //2.1.1.10
				frmSelect.SetupSelect();
				this.Hide();
				frmSelect.ShowDialog();
				frmSelect = null;
			}
			finally
			{

				this.Show();
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.EnableExternalComms();
				}
				GC.Collect();
			}
		}

		/// <summary>
		/// Measure mode is set for the dialog's lifetime, and the LED is switched off both before
		/// and after. mclsStringTest is set to null, unlike the resume path in frmMain_Load, which
		/// loads one from tmp.xml.
		/// </summary>
		private void mnuQuickTest_Click(object sender, System.EventArgs e)
		{

			try
			{
				utility.gobjSystem.mbMeasureMode = true;
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.DisableExternalComms();
				}
				clsTest.SetLEDstate(LED.Off);
				frmMeasurement frmMeasure = new frmMeasurement(true);

				//2.3.0.4 Changed menu to Quick Test
				frmMeasure.mnuMain.Text = utility.MenuTitle("Measure", "Quick Test");
				frmMeasure.mclsStringTest = null;
				this.Hide();
				frmMeasure.ShowDialog();
				frmMeasure = null;
			}
			finally
			{

				this.Show();
				clsTest.SetLEDstate(LED.Off);
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.EnableExternalComms();
				}
				GC.Collect();
				utility.gobjSystem.mbMeasureMode = false;
			}
		}

		/// <summary>
		/// The setup call runs before LoadTests, in the same order used by the delete and analyze
		/// handlers.
		/// </summary>
		private void mnuMeasureAppendTest_Click(object sender, System.EventArgs e)
		{

			try
			{
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.DisableExternalComms();
				}
				frmSelectTest frmSelect = new frmSelectTest();

				//2.3.0.4 Changed menu to Append to Test
				frmSelect.mnuMain.Text = utility.MenuTitle("Measure", "Append to Test");
				frmSelect.SetupSelectAppend();
				frmSelect.LoadTests();
				this.Hide();
				frmSelect.ShowDialog();
				frmSelect = null;
			}
			finally
			{

				this.Show();
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.EnableExternalComms();
				}
				GC.Collect();
			}
		}

		/// <summary>
		/// Factory-only Run Test: runs TestBandPassFilter on a clsTest built with 7, then disposes
		/// it. The message box's answer is not examined, so OK and Cancel both just close it.
		/// </summary>
		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			clsTest display = new clsTest(7);

            //2.3.0.3 Changed to new test method
			display.TestBandPassFilter();
			MessageBox.Show("Test Waveforms Saved", utility.gobjInfo.Product, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
			display.Dispose();
			display = null;
			
		}

		/// <summary>
		/// Same select form as Append and Analyze, but with SetupDelete. The overlay covers the
		/// test loading and is cleared before the form is hidden.
		/// </summary>
		private void mnuSystemDelete_Click(object sender, System.EventArgs e)
		{

			try
			{
				DisplayStatus(utility.GetGlobalString("Loading tests..."), true);
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.DisableExternalComms();
				}
				frmSelectTest frmSelect = new frmSelectTest();
				

				//2.3.0.4 Changed menu to Delete Tests
				frmSelect.mnuMain.Text =utility.MenuTitle("System", "Delete Tests");
				frmSelect.SetupDelete();
				frmSelect.LoadTests();
				DisplayStatus("", true);
				this.Hide();
				frmSelect.ShowDialog();
				frmSelect = null;
			}
			finally
			{

				this.Show();
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.EnableExternalComms();
				}
				GC.Collect();
			}
		}

		/// <summary>
		/// Opens the string list in its new/modify/delete setup, then refreshes the welcome screen
		/// because names and header text may have changed.
		/// </summary>
		private void mnuConfigureStrings_Click(object sender, System.EventArgs e)
		{
			try
			{

				DisplayStatus(utility.GetGlobalString("Loading Strings..."), true);
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.DisableExternalComms();
				}
				frmSelectString frmSelect = new frmSelectString();

				//2.3.0.4 Changed menu to Strings
				frmSelect.mnuMain.Text = utility.MenuTitle("Configure", "Strings"); //2.1.1.10
				frmSelect.SetupNewModifyDelete();
				DisplayStatus("", true);
				this.Hide();
				frmSelect.ShowDialog();
				frmSelect = null;
				UpdateWelcomeScreen();
			}
			finally
			{

				this.Show();
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.EnableExternalComms();
				}
			}
		}

		/// <summary>
		/// A focus change in either direction counts as activity for the inactivity timer.
		/// </summary>
		private void frmMain_LostFocus(object sender, System.EventArgs e)
		{
			if (utility.gobjSystem != null)
			{
				utility.gobjSystem.ResetActivityTimer();
			}
		}

		private void frmMain_GotFocus(object sender, System.EventArgs e)
		{
			if (utility.gobjSystem != null)
			{
				utility.gobjSystem.ResetActivityTimer();
			}
		}

		/// <summary>
		/// Draws the battery gauge: a 35x14 outline at (276,224), a 4x6 terminal to its right, and
		/// a fill whose width scales the remaining percentage to 35 pixels with integer division.
		/// 60% gives 60*35/100 = 21 pixels; 2% gives 0. Paint errors are logged, not thrown.
		/// </summary>
		private void frmMain_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				//Draw battery remaining
				if (e.Graphics == null)
					return;
				Pen p = new Pen(Color.Black);
				SolidBrush brush = new SolidBrush(Color.Black);
				e.Graphics.DrawRectangle(p, 276, 224, 35, 14);
				e.Graphics.FillRectangle(brush, 311, 228, 4, 6);
				int wPerc = (utility.gobjInfo.BatteryRemainingPerc * 35) / 100;
				e.Graphics.FillRectangle(brush, 276, 224, wPerc, 14);
			}
			catch (Exception ex)
			{
				utility.LogError("frmMain.Paint", ex.Message);
			}
		}

		/// <summary>
		/// Toggles factory mode. Leaving it removes the factory-only items. Entering it requires
		/// frmPassword to return Yes, and then appends the items in this order at the end of the
		/// System menu. FactoryMode is written and saved through UpdateInfo in every branch,
		/// including a rejected password, which leaves it false.
		/// </summary>
		private void mnuSystemFactory_Click(object sender, System.EventArgs e)
		{
			if (mnuSystemFactory.Checked)
			{
				mnuSystemFactory.Checked = false;
				mnuSystem.MenuItems.Remove(mnuSep);
				mnuSystem.MenuItems.Remove(mnuSystemCalibration);
				mnuSystem.MenuItems.Remove(mnuSystemDebug);
				mnuSystem.MenuItems.Remove(menuItem5);
				mnuSystem.MenuItems.Remove(mnuSystemInit);
				mnuSystem.MenuItems.Remove(mnuLocalization);
				mnuSystem.MenuItems.Remove(mnuSystemLogFiles);
				mnuSystem.MenuItems.Remove(mnuSystemPowerOff);

			}
			else
			{
				frmPassword frmPassword = new frmPassword();
				utility.CenterForm(frmPassword);
				if (frmPassword.ShowDialog() == DialogResult.Yes)
				{
					mnuSystemFactory.Checked = true;
					mnuSystem.MenuItems.Add(mnuSep);
					mnuSystem.MenuItems.Add(mnuSystemCalibration);
					mnuSystem.MenuItems.Add(mnuSystemDebug);
					mnuSystem.MenuItems.Add(menuItem5);
					mnuSystem.MenuItems.Add(mnuSystemInit);
                    mnuSystem.MenuItems.Add(mnuLocalization);
					mnuSystem.MenuItems.Add(mnuSystemLogFiles);
                    // The localization check is refreshed from the stored culture flag each time
                    // the factory items are shown.
                    mnuLocalChina.Checked = utility.gobjInfo.localCultureSetting;
					mnuSystem.MenuItems.Add(mnuSystemPowerOff);

				}
				else
				{
					MessageBox.Show(utility.GetGlobalString("Incorrect password."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
				}
			}
			utility.gobjInfo.FactoryMode = mnuSystemFactory.Checked;
			utility.gobjInfo.UpdateInfo();

		}

		/// <summary>
		/// Unlike the other dialogs, analysis closes external communications and reopens them with
		/// PrepareExternalComms afterwards, instead of disabling and enabling them.
		/// </summary>
		private void mnuAnalyze2_Click(object sender, System.EventArgs e)
		{

			try
			{

				DisplayStatus(utility.GetGlobalString("Loading tests..."), true);
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.CloseExternalComms();
				}
				frmSelectTest frmSelect = new frmSelectTest();

				//2.3.0.4 Changed menu to Select Test
				frmSelect.mnuMain.Text = utility.MenuTitle("Analyze", "Select Test");
				frmSelect.SetupSelectAnalyze();
				frmSelect.LoadTests();
				DisplayStatus("", true);
				this.Hide();
				frmSelect.ShowDialog();
				frmSelect = null;
			}
			finally
			{

				this.Show();
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.PrepareExternalComms();
				}
				GC.Collect();
			}
		}

		/// <summary>
		/// Toggles the check and passes the new state straight to PCInterfaceDebug.
		/// </summary>
		private void mnuSystemLogDebug_Click(object sender, System.EventArgs e)
		{
			mnuSystemLogDebug.Checked = !mnuSystemLogDebug.Checked;
			utility.gobjSystem.PCInterfaceDebug(mnuSystemLogDebug.Checked);
		}

		/// <summary>
		/// Switches the stored encoding between "ASCII" and "UTF8"; UpdateWelcomeScreen later reads
		/// the check back from this value.
		/// </summary>
		private void mnuSystemASCII_Click(object sender, System.EventArgs e)
		{
			mnuSystemASCII.Checked = !mnuSystemASCII.Checked;
			if (mnuSystemASCII.Checked)
			{
				utility.gobjInfo.COMEncoding = "ASCII";
			}
			else
			{
				utility.gobjInfo.COMEncoding = "UTF8";
			}
		}

		/// <summary>
		/// The check ends up true only if PassThroughModeOn succeeds. When turning on returns
		/// false, the check drops back and PassThroughModeOff is called. When the user unchecks,
		/// only PassThroughModeOff runs.
		/// </summary>
		private void mnuSystemPassThrough_Click(object sender, System.EventArgs e)
		{
			mnuSystemPassThrough.Checked = !mnuSystemPassThrough.Checked;
			if (mnuSystemPassThrough.Checked)
			{
				mnuSystemPassThrough.Checked = utility.gobjSystem.PassThroughModeOn();
			}
			if (!mnuSystemPassThrough.Checked)
			{
				utility.gobjSystem.PassThroughModeOff();
			}
		}

		/// <summary>
		/// Calls PowerOff at once, with no confirmation.
		/// </summary>
		private void mnuSystemPowerOff_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.PowerOff();
		}

		/// <summary>
		/// Every key resets the inactivity timer, but while the status overlay is up, keys do
		/// nothing else. Each arrow key sends a press and then a release of VK_MENU through
		/// keybd_event.
		/// </summary>
		private void frmMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();

			if (pnlInfo.Visible)
				return;

			//IPAQ work around to enable right-click scenario
			if ((e.KeyCode == Keys.Left) || (e.KeyCode == Keys.Right) || (e.KeyCode == Keys.Up) || (e.KeyCode == Keys.Down))
			{
				CEAPI.keybd_event(CEAPI.VK_MENU, 0, 0, 0);
				CEAPI.keybd_event(CEAPI.VK_MENU, 0, CEAPI.KEYEVENTF_KEYUP, 0);
			}
		}

		/// <summary>
		/// Reads the log content and then sends the log file through SendLogFileToPort.
		/// </summary>
		private void mnuSystemLogView_Click(object sender, System.EventArgs e)
		{
			utility.GetLogFileContent(true);
			utility.SendLogFileToPort();
		}

		/// <summary>
		/// The confirmation defaults to No, so pressing Enter keeps the logs.
		/// </summary>
		private void mnuSystemLogDelete_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to delete the log files?", utility.gobjInfo.Product, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				utility.DeleteLogFiles();
				MessageBox.Show(utility.GetGlobalString("Done"));
			}
		}

		/// <summary>
		/// Drops the listener reference; any error is logged so closing is not cancelled.
		/// </summary>
		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				mclsMessageListener = null;
			}
			catch (Exception ex)
			{
				utility.LogError("frmMain.Closing", ex.Message);
			}
		}

		/// <summary>
		/// Follows the instrument pattern and refreshes the welcome screen afterwards so display
		/// changes apply to the main form.
		/// </summary>
		private void mnuConfigureDisplay_Click(object sender, System.EventArgs e)
		{
			try
			{

				DisplayStatus(utility.GetGlobalString("Loading Display Configuration..."), true);
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.DisableExternalComms();
				}
				frmConfigureDisplay frmDisp = new frmConfigureDisplay();
				DisplayStatus("", true);
				this.Hide();
				frmDisp.ShowDialog();
				frmDisp = null;
				UpdateWelcomeScreen();
			}
			finally
			{

				this.Show();
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.EnableExternalComms();
				}
			}
		}

		/// <summary>
		/// Follows the common pattern with a status overlay while the status form is built; the
		/// welcome screen is not refreshed afterwards.
		/// </summary>
		private void mnuSystemStatus_Click(object sender, System.EventArgs e)
		{
			try
			{
				DisplayStatus(utility.GetGlobalString("Retrieving Status..."), true);
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.DisableExternalComms();
				}
				frmSystemStatus frmSystemStatus = new frmSystemStatus();
				DisplayStatus("", true);
				this.Hide();
				frmSystemStatus.ShowDialog();
				frmSystemStatus = null;
			}
			finally
			{
				this.Show();
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.EnableExternalComms();
				}
			}
		}

		/// <summary>
		/// Each log toggle flips the flag on gobjSystem and copies it to the check mark, so the
		/// flag stays the value frmMain_Load reads.
		/// </summary>
		private void mnuLogVT_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.mbLogVT = !utility.gobjSystem.mbLogVT;
			mnuLogVT.Checked = utility.gobjSystem.mbLogVT;
		}

		private void mnuContinuous_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.mbContinuous = !utility.gobjSystem.mbContinuous;
			mnuContinuous.Checked = utility.gobjSystem.mbContinuous;
		}

		private void mnuLogTest_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.mbLogTest = !utility.gobjSystem.mbLogTest;
			mnuLogTest.Checked = utility.gobjSystem.mbLogTest;
		}

		private void mnuLogData_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.mbLogData = !utility.gobjSystem.mbLogData;
			mnuLogData.Checked = utility.gobjSystem.mbLogData;
		}

		/// <summary>
		/// The LED is set green while calibration runs and switched off in the finally block, even
		/// if the form throws.
		/// </summary>
		private void mnuCalibrationCalibrate_Click(object sender, System.EventArgs e)
		{
            
			try
			{
				
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.DisableExternalComms();
				}
				clsTest.SetLEDstate(LED.Green);
				frmCalibrate frmCalibrate = new frmCalibrate();
				this.Hide();
				frmCalibrate.ShowDialog();
				frmCalibrate = null;
			}
			finally
			{

				this.Show();
				clsTest.SetLEDstate(LED.Off);
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.EnableExternalComms();
				}
				GC.Collect();
			}
		}

		/// <summary>
		/// After a confirmation that defaults to No, DeleteCalibration is called twice, once with
		/// false and once with true.
		/// </summary>
		private void mnuCalibrationDelete_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to delete calibration?", utility.gobjInfo.Product, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				utility.gobjSystem.Calibration.DeleteCalibration(false);
				utility.gobjSystem.Calibration.DeleteCalibration(true);
				MessageBox.Show(utility.GetGlobalString("Done"));
			}
		}

		/// <summary>
		/// After a confirmation that defaults to No, it deletes the log files, calib.xml, instr.xml
		/// and the temporary tests. It then removes the Config, Data and Backup directories
		/// recursively. Each step is skipped when its target is absent. The instrument then shuts
		/// down.
		/// </summary>
		private void mnuSystemInitAll_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show("All test, configuration, and calibration data will be lost. Are you sure you want to re-initialize this instrument?", utility.gobjInfo.Product, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				utility.DeleteLogFiles();
				if (File.Exists(utility.gobjInfo.Location + "\\calib.xml"))
					File.Delete(utility.gobjInfo.Location + "\\calib.xml");
				if (File.Exists(utility.gobjInfo.Location + "\\instr.xml"))
					File.Delete(utility.gobjInfo.Location + "\\instr.xml");
				if (clsStringTest.TmpExists())
					clsStringTest.TmpDeleteAll();
				if (Directory.Exists(utility.gobjInfo.Location + "\\Config"))
					Directory.Delete(utility.gobjInfo.Location + "\\Config", true);
				if (Directory.Exists(utility.gobjInfo.Location + "\\Data"))
					Directory.Delete(utility.gobjInfo.Location + "\\Data", true);
				if (Directory.Exists(utility.gobjInfo.Location + "\\Backup"))
					Directory.Delete(utility.gobjInfo.Location + "\\Backup", true);
				MessageBox.Show("Press ENTER to restart.");
				utility.Shutdown();
			}
		}

		/// <summary>
		/// Same lifecycle as Quick Test: measure mode is on and the LED is off while the leadset
		/// form runs, and both are reset in the finally block.
		/// </summary>
		private void mnuCalibrationAdjust_Click(object sender, System.EventArgs e)
		{

			try
			{
				utility.gobjSystem.mbMeasureMode =true;
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.DisableExternalComms();
				}
				clsTest.SetLEDstate(LED.Off);
				frmAdjustLeadset frmAdjust = new frmAdjustLeadset();
				this.Hide();
				frmAdjust.ShowDialog();
				frmAdjust = null;
			}
			finally
			{
				this.Show();
				clsTest.SetLEDstate(LED.Off);
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.EnableExternalComms();
				}
				GC.Collect();
				utility.gobjSystem.mbMeasureMode = false;
			}
		}

		/// <summary>
		/// Like Analyze, it closes external communications rather than disabling them, and reopens
		/// them with PrepareExternalComms. Measure mode and the LED are handled as in Quick Test.
		/// </summary>
		private void mnuSpectrumAnalyzer_Click(object sender, System.EventArgs e)
		{

			try
			{
				utility.gobjSystem.mbMeasureMode = true;
				DisplayStatus(utility.GetGlobalString("Loading Spectrum Analyzer..."), true);
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.CloseExternalComms();
				}
				clsTest.SetLEDstate(LED.Off);
				frmSpectrum frmSpec = new frmSpectrum();
				DisplayStatus("", true);
				this.Hide();
				frmSpec.ShowDialog();
				frmSpec = null;
			}
			finally
			{
				this.Show();
				clsTest.SetLEDstate(LED.Off);
				if (utility.gobjSystem != null)
				{
					utility.gobjSystem.PrepareExternalComms();
				}
				GC.Collect();
				utility.gobjSystem.mbMeasureMode = false;
			}
		}

		/// <summary>
		/// Runs the boot-load reset on gobjSystem with no confirmation.
		/// </summary>
		private void mnuSystemInitBoot_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetToshibaBoot();
		}

		private void mnuLogTestAll_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.mbLogTestAll =!utility.gobjSystem.mbLogTestAll;
			mnuLogTestAll.Checked = utility.gobjSystem.mbLogTestAll;
		}

        /// <summary>
        /// The check mark is the source of the new culture flag, which changeLocalSettings applies
        /// and saves at once.
        /// </summary>
        private void mnuLocalChina_Click(object sender, EventArgs e)
        {
            mnuLocalChina.Checked = !mnuLocalChina.Checked;
            utility.gobjInfo.localCultureSetting = mnuLocalChina.Checked;
            changeLocalSettings();
        }
 
        /// <summary>
        /// Shared by the constructor, UpdateWelcomeScreen and the localization toggle. It applies
        /// the culture flag, saves gobjInfo, then rebuilds the header labels and the logo
        /// visibility.
        /// </summary>
        private void changeLocalSettings()
        {
            utility.gobjInfo.changeLocalCultureSettings();
            utility.gobjInfo.Save();
            labelHeaderInfo();   
        }
	}
}
