/*
 * Lets the user pick one stored test through three read-only boxes chained site, then string, then
 * test date, each driven by a clsDomainCtrl and filled from utility.gobjConfigStrings.AllTests.
 * Before the form is shown, a caller invokes one of the Setup methods to choose the mode: delete,
 * analyze or append. On Load, RefreshTests resets and refills the three lists in order, and
 * releasing Up or Down in an upper box rebuilds the lists below it. The chosen site, string and
 * date are mapped back to a stub by GetTestStub, which then feeds frmAnalyze, frmMeasurement or a
 * delete.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Bite3
{
	/// <summary>
	/// Form for selecting a stored test by site, string and date.
	/// </summary>
	public class frmSelectTest : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuSelect;
		private System.Windows.Forms.MenuItem menuItem6;
		public System.Windows.Forms.MenuItem mnuMain;
		private System.Windows.Forms.Label lblHeader;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.MenuItem mnuDelete;
		private System.Windows.Forms.Label lblSites;
		private System.Windows.Forms.Label lblStrings;
		private System.Windows.Forms.Label lblTests;
		private System.Windows.Forms.TextBox dmnSites;
		private System.Windows.Forms.TextBox dmnStrings;
		private System.Windows.Forms.TextBox dmnTests;
		/// <summary>
		/// Picks the branch in mnuSelect_Click: true opens frmAnalyze, false appends via
		/// frmMeasurement. It stays false unless SetupSelectAnalyze runs, so a form shown without
		/// any Setup call takes the append path.
		/// </summary>
		private bool mblnAnalyze;
		private clsDomainCtrl mctrlSites;
		private clsDomainCtrl mctrlStrings;
		private System.Windows.Forms.Label lblMessage;
		private clsDomainCtrl mctrlTests;

		/// <summary>
		/// The three domain controls are created here but are bound to their text boxes only when
		/// RefreshTests calls Setup during Load.
		/// </summary>
		public frmSelectTest()
		{
			InitializeComponent();
			mblnAnalyze = false;
			mctrlSites = new clsDomainCtrl();
			mctrlStrings = new clsDomainCtrl();
			mctrlTests = new clsDomainCtrl();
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
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuMain = new System.Windows.Forms.MenuItem();
			this.mnuSelect = new System.Windows.Forms.MenuItem();
			this.mnuDelete = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();

			this.lblHeader = new System.Windows.Forms.Label();
			this.lblSites = new System.Windows.Forms.Label();
			this.lblStrings = new System.Windows.Forms.Label();
			this.dmnSites = new System.Windows.Forms.TextBox();
			this.dmnStrings = new System.Windows.Forms.TextBox();
			this.lblTests = new System.Windows.Forms.Label();
			this.dmnTests = new System.Windows.Forms.TextBox();
			this.lblMessage = new System.Windows.Forms.Label();

			this.mainMenu1.MenuItems.Add(this.mnuMain);
			this.mnuMain.MenuItems.Add(this.mnuSelect);
			this.mnuMain.MenuItems.Add(this.mnuDelete);
			this.mnuMain.MenuItems.Add(this.menuItem6);
			this.mnuMain.MenuItems.Add(this.mnuCancel);
			this.mnuMain.Text = "Measure | Append to Test";
			
			this.mnuSelect.Text = "Select and Continue";
			this.mnuSelect.Click += new System.EventHandler(this.mnuSelect_Click);

			this.mnuDelete.Text = "Delete Test";
			this.mnuDelete.Click +=new System.EventHandler(mnuDelete_Click);
			
			this.menuItem6.Text = "-";
			
			this.mnuCancel.Text = "Close";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			
			this.lblHeader.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold);
			this.lblHeader.Location = new System.Drawing.Point(4, 32);
			this.lblHeader.Size = new System.Drawing.Size(312, 20);
			this.lblHeader.Text = "Select a Test";
			this.lblHeader.TextAlign = System.Drawing.ContentAlignment.TopCenter;

			this.lblSites.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblSites.Location = new System.Drawing.Point(16, 76);
			this.lblSites.Size = new System.Drawing.Size(56, 20);
			this.lblSites.Text = "Site:";

			this.lblStrings.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblStrings.Location = new System.Drawing.Point(16, 116);
			this.lblStrings.Size = new System.Drawing.Size(68, 20);
			this.lblStrings.Text = "String:";

			this.dmnSites.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.dmnSites.Location = new System.Drawing.Point(72, 72);
			this.dmnSites.ReadOnly = true;
			this.dmnSites.Size = new System.Drawing.Size(188, 22);
			this.dmnSites.Text = "";
			this.dmnSites.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dmnSites_KeyDown);
			this.dmnSites.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dmnSites_KeyUp);

			this.dmnStrings.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.dmnStrings.Location = new System.Drawing.Point(84, 112);
			this.dmnStrings.ReadOnly = true;
			this.dmnStrings.Size = new System.Drawing.Size(188, 22);
			this.dmnStrings.Text = "";
			this.dmnStrings.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dmnStrings_KeyDown);
			this.dmnStrings.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dmnStrings_KeyUp);

			this.lblTests.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblTests.Location = new System.Drawing.Point(16, 156);
			this.lblTests.Size = new System.Drawing.Size(80, 20);
			this.lblTests.Text = "Test:";
			
			this.dmnTests.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.dmnTests.Location = new System.Drawing.Point(96, 152);
			this.dmnTests.ReadOnly = true;
			this.dmnTests.Size = new System.Drawing.Size(188, 22);
			this.dmnTests.Text = "";
			this.dmnTests.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dmnTests_KeyDown);
			
			this.lblMessage.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
			this.lblMessage.Location = new System.Drawing.Point(8, 196);
			this.lblMessage.Size = new System.Drawing.Size(304, 20);
			this.lblMessage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
						
			// frmSelectTest
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.BackColor = Color.White;
			this.ClientSize = new System.Drawing.Size(320, 292);
			this.ControlBox = false;
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.dmnTests);
			this.Controls.Add(this.lblTests);
			this.Controls.Add(this.dmnStrings);
			this.Controls.Add(this.dmnSites);
			this.Controls.Add(this.lblStrings);
			this.Controls.Add(this.lblSites);
			this.Controls.Add(this.lblHeader);
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Text = "frmSelectTest";
			this.GotFocus += new System.EventHandler(this.frmSelectTest_GotFocus);
			this.Load += new System.EventHandler(this.frmSelectTest_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmSelectTest_Paint);
		}
		#endregion

		private void mnuCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Removes the select item so only Delete and Close stay in the menu. mblnAnalyze is left
		/// unchanged because this mode never reaches mnuSelect_Click.
		/// </summary>
		public void SetupDelete()
		{
			lblHeader.Text = utility.GetGlobalString("Select Test to Delete");
			lblSites.Text = utility.GetGlobalString("Site:");
			lblStrings.Text = utility.GetGlobalString("String:");
			lblTests.Text = utility.GetGlobalString("Test:");
			this.mnuMain.MenuItems.Remove(this.mnuSelect);
		}

		/// <summary>
		/// Analyze mode: the delete item is removed and the flag set, so Select opens the test in
		/// frmAnalyze and this form stays open afterwards.
		/// </summary>
		public void SetupSelectAnalyze()
		{
			lblHeader.Text = utility.GetGlobalString("Select a Test");
			lblSites.Text = utility.GetGlobalString("Site:");
			lblStrings.Text = utility.GetGlobalString("String:");
			lblTests.Text = utility.GetGlobalString("Test:");
			this.mnuMain.MenuItems.Remove(this.mnuDelete);
			this.mblnAnalyze = true;
		}

		/// <summary>
		/// Append mode: the flag is cleared explicitly, so Select opens frmMeasurement and then
		/// closes this form.
		/// </summary>
		public void SetupSelectAppend()
		{
			lblHeader.Text = utility.GetGlobalString("Select a Test");
			lblSites.Text = utility.GetGlobalString("Site:");
			lblStrings.Text = utility.GetGlobalString("String:");
			lblTests.Text = utility.GetGlobalString("Test:");
			this.mnuMain.MenuItems.Remove(this.mnuDelete);
			this.mblnAnalyze = false;
		}

		private void mnuSelect_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			// A value below zero means no test is selected, either because Setup was called with
			// -1 or because the tests list is empty.
			if (this.mctrlTests.GetValue() < 0)
			{
				MessageBox.Show(utility.GetGlobalString("Please select a test first."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
			}
			else
			{
				if (this.mblnAnalyze)
				{
					// The header is swapped for a loading message during the lookup and dialog,
					// then restored at the end of this branch on every path.
					string strLastHeader = this.lblHeader.Text;
					this.lblHeader.Text = utility.GetGlobalString("Loading test...");
					// Returns null when no stub matches all three texts, which is handled by the
					// message below.
					clsStringTestStub objTestStub = GetTestStub(this.mctrlSites.GetText(), this.mctrlStrings.GetText(), this.mctrlTests.GetText());
					if (objTestStub == null)
					{
						MessageBox.Show(utility.GetGlobalString("Failed to load test."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					}
					else
					{
						frmAnalyze objAnalyze = new frmAnalyze();
						objAnalyze.mnuMain.Text = utility.GetGlobalString("Analyze");
						objAnalyze.mclsStringTest = new clsStringTest(objTestStub.FilePath);
						// Loaded reports whether the test file at the stub's path could be read;
						// the modal dialog opens only if it was.
						if (objAnalyze.mclsStringTest.Loaded)
						{
							objAnalyze.ShowDialog();
						}
						else
						{
							MessageBox.Show(utility.GetGlobalString("Failed to load test."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
						}
						// The dialog has returned by this point, so it is disposed whether or not
						// it was shown.
						objAnalyze.Dispose();
						objAnalyze = null;
					}
					this.lblHeader.Text = strLastHeader;
					this.dmnSites.Focus();
				}
				else
				{
					// Measure mode and the LED state are set for the duration of the dialog and
					// reset afterwards on every path through this branch.
					utility.gobjSystem.mbMeasureMode = true;
					clsTest.SetLEDstate(LED.Off);
					this.lblMessage.Text = utility.GetGlobalString("Loading Test Data...");
					// Refresh paints the message immediately, because the following construction
					// and load run on the UI thread before any normal repaint.
					this.lblMessage.Refresh();
					frmMeasurement objFrmMeasurement = new frmMeasurement(true);
					objFrmMeasurement.mnuMain.Text = utility.MenuTitle("Measure", "Append to Test");
					objFrmMeasurement.mclsStringTest = new clsStringTest(GetTestStub(this.mctrlSites.GetText(), this.mctrlStrings.GetText(), this.mctrlTests.GetText()).FilePath);
					if (objFrmMeasurement.mclsStringTest.Loaded)
					{
						// Working files must be created successfully before the measurement dialog
						// opens; if this returns false, the same failure message is shown.
						if (objFrmMeasurement.mclsStringTest.TmpCreateFiles())
						{
							objFrmMeasurement.ShowDialog();			
						}
						else
						{
							MessageBox.Show(utility.GetGlobalString("Failed to load test."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
						}
					}
					else
					{
						MessageBox.Show(utility.GetGlobalString("Failed to load test."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					}
					objFrmMeasurement.Dispose();
					objFrmMeasurement = null;
					this.lblMessage.Text = "";
					clsTest.SetLEDstate(LED.Off);
					utility.gobjSystem.mbMeasureMode = false;
					this.dmnSites.Focus();
					// Unlike the analyze branch, append closes this selector once measurement
					// ends.
					this.Close();
				}
			}
		}

		private void frmSelectTest_Load(object sender, System.EventArgs e)
		{
			this.lblMessage.Text = utility.GetGlobalString("Press menu key to continue...");
			RefreshTests();
		}
		
		private void frmSelectTest_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// Draws a border around each domain text box with one black pen. Any exception is
				// logged instead of escaping the paint handler.
				Pen objPen = new Pen(Color.Black);
				clsDomainCtrl.Draw(dmnSites, e.Graphics, objPen);
				clsDomainCtrl.Draw(dmnStrings, e.Graphics, objPen);
				clsDomainCtrl.Draw(dmnTests, e.Graphics, objPen);
			}
			catch (System.Exception ex)
			{
				utility.LogError("frmSelectTest_Paint",ex.Message);
			}
		}	

		/// <summary>
		/// Skips a site only when it equals the previous stub's site, so only adjacent duplicates
		/// collapse: sites A, A, B, A produce the list A, B, A.
		/// </summary>
		public void LoadSites()
		{
			ArrayList objAryList = new ArrayList();
			string strText = "";

			try
			{
				foreach (clsStringTestStub objTestStub in utility.gobjConfigStrings.AllTests)
				{
					if (strText != objTestStub.Site)
					{
						strText = objTestStub.Site;
						objAryList.Add(objTestStub.Site);
					}
				}
				this.mctrlSites.Update(this.dmnSites, objAryList);
			}
			catch (System.Exception ex)
			{
				utility.LogError("frmSelectTest.LoadSites",ex.Message);
			}
		}

		/// <summary>
		/// When no site is selected, the empty list clears the strings box. Otherwise strings of
		/// the chosen site are collected, and a repeat is dropped only if it matches the last
		/// string added.
		/// </summary>
		public void LoadStrings()
		{
			ArrayList objAryList = new ArrayList();
			string strText = "";
			
			try
			{
				int intValue = this.mctrlSites.GetValue();
				if (intValue > -1)
				{
					string strVariable = this.mctrlSites.GetText();
					foreach (clsStringTestStub objTestStub in utility.gobjConfigStrings.AllTests)
					{
						if ((objTestStub.Site == strVariable) && (strText != objTestStub.String))
						{
							strText = objTestStub.String;
							objAryList.Add(objTestStub.String);
						}
					}
				}
				this.mctrlStrings.Update(this.dmnStrings, objAryList);
			}
			catch (System.Exception ex)
			{
				utility.LogError("frmSelectTest.LoadStrings",ex.Message);
			}
		}

		/// <summary>
		/// Adds one DisplayDate per stub matching both the site and the string, with no duplicate
		/// check. The list stays empty unless both upper boxes have a selection.
		/// </summary>
		public void LoadTests()
		{
			ArrayList objAryList = new ArrayList();
			
			try
			{
				int intValue = this.mctrlSites.GetValue();
				int intValue2 = this.mctrlStrings.GetValue();
				if ((intValue > -1) && (intValue2 > -1))
				{
					string strSite = this.mctrlSites.GetText();
					string strString = this.mctrlStrings.GetText();
					foreach (clsStringTestStub objTestStub in utility.gobjConfigStrings.AllTests)
					{
						if ((objTestStub.Site == strSite) && (objTestStub.String == strString))
						{
							objAryList.Add(objTestStub.DisplayDate);
						}
					}
				}
				this.mctrlTests.Update(this.dmnTests, objAryList);
			}
			catch (System.Exception ex)
			{
				utility.LogError("frmSelectTest.LoadTests",ex.Message);
			}
		}

		/// <summary>
		/// Sends focus into the site box whenever the form itself receives focus.
		/// </summary>
		private void frmSelectTest_GotFocus(object sender, System.EventArgs e)
		{
			this.dmnSites.Focus();
		}

		private void mnuDelete_Click(object sender, EventArgs e)
		{
			string strLastHeader = "";
			try
			{
				utility.gobjSystem.ResetActivityTimer();
				if (this.mctrlTests.GetValue() < 0)
				{
					MessageBox.Show(utility.GetGlobalString("Please select a test first."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				}
				else
				{
					// Button2 (No) is the default, so pressing Enter on the prompt does not delete
					// anything.
					if (MessageBox.Show(string.Format(utility.GetGlobalString("Are you sure you want to delete test '{0}'?"), this.mctrlTests.GetText()), utility.gobjInfo.Product, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
					{
						strLastHeader = this.lblHeader.Text;
						this.lblHeader.Text = utility.GetGlobalString("Deleting test(s)...");
						clsStringTestStub objTestStub = GetTestStub(this.mctrlSites.GetText(), this.mctrlStrings.GetText(), this.mctrlTests.GetText());
						// The stub is removed from AllTests only if Delete reports success; either
						// way RefreshTests then rebuilds every list and clears all selections.
						if (objTestStub.Delete())
						{
							utility.gobjConfigStrings.AllTests.Remove(objTestStub);
						}
						else
						{
							MessageBox.Show(utility.GetGlobalString("Failed to delete test."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
						}
						this.lblHeader.Text = strLastHeader;
						RefreshTests();
					}
				}
			}
			catch (System.Exception ex)
			{
				utility.LogError("frmSelectTest.mnuDelete_Click",ex.Message);
				// The header is restored only if it was already replaced, which is when
				// strLastHeader holds text.
				if (strLastHeader != "")
				{
					this.lblHeader.Text = strLastHeader;
				}
			}
		}

		private void dmnSites_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			// Enter moves focus from site to string to test, and the handler for the tests box
			// wraps it back to site.
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				this.dmnStrings.Focus();
			}
		}
		
		private void dmnSites_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Strings are rebuilt before tests because LoadTests reads the strings control that
			// LoadStrings has just updated.
			if ((e.KeyCode == System.Windows.Forms.Keys.Up) || (e.KeyCode == System.Windows.Forms.Keys.Down))
			{
				LoadStrings();
				LoadTests();
			}
		}

		private void dmnStrings_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				this.dmnTests.Focus();
			}
		}

		private void dmnStrings_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// A new string choice changes only the test dates, so the site list is left untouched.
			if ((e.KeyCode == System.Windows.Forms.Keys.Up) || (e.KeyCode == System.Windows.Forms.Keys.Down))
			{
				LoadTests();
			}
		}

		private void dmnTests_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				this.dmnSites.Focus();
			}
		}
		
		/// <summary>
		/// Scans linearly and returns the first stub matching site, string and display date, or
		/// null. If two stubs share all three values, the later one can never be reached through
		/// this form.
		/// </summary>
		private clsStringTestStub GetTestStub(string strSite, string strString, string strTest)
		{
			foreach (clsStringTestStub objTestStub in utility.gobjConfigStrings.AllTests)
			{
				if ((objTestStub.Site == strSite) && (objTestStub.String == strString) && (objTestStub.DisplayDate == strTest))
				{
					return objTestStub;
				}
			}
			
			return null;
		}

		private void RefreshTests()
		{
			try
			{
				utility.gobjSystem.ResetActivityTimer();
				this.mnuSelect.Text = utility.GetGlobalString("Select and Continue");
				this.mnuDelete.Text = utility.GetGlobalString("Delete Test");
				this.mnuCancel.Text = utility.GetGlobalString("Close");
				// Each control is reset with -1 (no selection) before it is filled. Sites, strings
				// and tests must run in this order because every loader reads the selections of
				// the controls above it.
				this.mctrlSites.Setup(this.dmnSites, -1, null);
				LoadSites();
				this.mctrlStrings.Setup(this.dmnStrings, -1, null);
				LoadStrings();
				this.mctrlTests.Setup(this.dmnTests, -1, null);
				LoadTests();
				this.BringToFront();
				this.dmnSites.Focus();
			}
			catch (System.Exception ex)
			{
				utility.LogError("frmSelectTest.RefreshTests",ex.Message);
			}
		}
	}
}
