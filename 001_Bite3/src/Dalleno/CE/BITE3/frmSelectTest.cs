/*
 * Lets the user pick a saved test through three linked boxes (site, string, test date) built from
 * the global list of test stubs, then analyse it, append measurements to it or delete it. A caller
 * picks the mode with SetupDelete, SetupSelectAnalyze or SetupSelectAppend; each removes one menu
 * item, and the two select setups also set the flag that mnuSelect_Click branches on. On load,
 * RefreshTests clears the three boxes and fills them from top to bottom, because each list is
 * filtered by the selection in the box above it. Up or Down in a higher box rebuilds the lists
 * below it. Each box is paired with one clsDomainCtrl field, and its value is read back through
 * that field.
 */
using Dalleno.CE;

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dalleno.CE.BITE3
{
    /// <summary>
    /// Summary description for frmSelectTest.
    /// </summary>
    public class frmSelectTest : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem mnuSelect;
        private System.Windows.Forms.MenuItem menuItem6;
        public MenuItem mnuMain;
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
        /// Chooses the branch in mnuSelect_Click: true opens the analysis form, false opens the
        /// measurement form to append. Only the two select setups set it, so a form left in delete
        /// mode keeps the false from the constructor.
        /// </summary>
        private bool mblnAnalyze;
        /// <summary>
        /// Each clsDomainCtrl field is paired with the box of the same name. GetValue below 0 is
        /// treated as nothing selected, and GetText gives the shown entry that the stub lookups
        /// compare against.
        /// </summary>
        private clsDomainCtrl mctrlSites;
        private clsDomainCtrl mctrlStrings;
        private System.Windows.Forms.Label lblMessage;
        private clsDomainCtrl mctrlTests;

        public frmSelectTest()
        {
            InitializeComponent();
            mblnAnalyze = false;
            // These are created after InitializeComponent but before Load, where RefreshTests
            // first uses them.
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
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuMain);
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuSelect);
            this.mnuMain.MenuItems.Add(this.mnuDelete);
            this.mnuMain.MenuItems.Add(this.menuItem6);
            this.mnuMain.MenuItems.Add(this.mnuCancel);
            this.mnuMain.Text = "Measure | Append to Test";
            // 
            // mnuSelect
            // 
            this.mnuSelect.Text = "Select and Continue";
            this.mnuSelect.Click += new System.EventHandler(this.mnuSelect_Click);
            // 
            // mnuDelete
            // 
            this.mnuDelete.Text = "Delete Test";
            this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Text = "-";
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "Close";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // lblHeader
            // 
            this.lblHeader.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold);
            this.lblHeader.Location = new System.Drawing.Point(4, 32);
            this.lblHeader.Size = new System.Drawing.Size(312, 20);
            this.lblHeader.Text = "Select a Test";
            this.lblHeader.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblSites
            // 
            this.lblSites.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.lblSites.Location = new System.Drawing.Point(16, 76);
            this.lblSites.Size = new System.Drawing.Size(56, 20);
            this.lblSites.Text = "Site:";
            // 
            // lblStrings
            // 
            this.lblStrings.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.lblStrings.Location = new System.Drawing.Point(16, 116);
            this.lblStrings.Size = new System.Drawing.Size(68, 20);
            this.lblStrings.Text = "String:";
            // 
            // dmnSites
            // 
            this.dmnSites.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.dmnSites.Location = new System.Drawing.Point(72, 72);
            this.dmnSites.ReadOnly = true;
            this.dmnSites.Size = new System.Drawing.Size(188, 22);
            this.dmnSites.Text = "";
            this.dmnSites.KeyDown += new KeyEventHandler(this.dmnSites_KeyDown);
            this.dmnSites.KeyUp += new KeyEventHandler(this.dmnSites_KeyUp);
            // 
            // dmnStrings
            // 
            this.dmnStrings.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.dmnStrings.Location = new System.Drawing.Point(84, 112);
            this.dmnStrings.ReadOnly = true;
            this.dmnStrings.Size = new System.Drawing.Size(188, 22);
            this.dmnStrings.Text = "";
            this.dmnStrings.KeyDown += new KeyEventHandler(this.dmnStrings_KeyDown);
            this.dmnStrings.KeyUp += new KeyEventHandler(this.dmnStrings_KeyUp);
            // 
            // lblTests
            // 
            this.lblTests.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.lblTests.Location = new System.Drawing.Point(16, 156);
            this.lblTests.Size = new System.Drawing.Size(80, 20);
            this.lblTests.Text = "Test:";
            // 
            // dmnTests
            // 
            this.dmnTests.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.dmnTests.Location = new System.Drawing.Point(96, 152);
            this.dmnTests.ReadOnly = true;
            this.dmnTests.Size = new System.Drawing.Size(188, 22);
            this.dmnTests.Text = "";
            this.dmnTests.KeyDown += new KeyEventHandler(this.dmnTests_KeyDown);
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.lblMessage.Location = new System.Drawing.Point(8, 196);
            this.lblMessage.Size = new System.Drawing.Size(304, 20);
            this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // frmSelectTest
            // 
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.BackColor = System.Drawing.Color.White;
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
            this.GotFocus += new EventHandler(this.frmSelectTest_GotFocus);
            this.Load += new System.EventHandler(this.frmSelectTest_Load);
            this.Paint += new PaintEventHandler(this.frmSelectTest_Paint);

        }
        #endregion

        private void mnuCancel_Click(System.Object sender, System.EventArgs e)
        {
            Close();
        }

        public void SetupDelete()
        {
            lblHeader.Text = utility.GetGlobalString("Select Test to Delete");
            lblSites.Text = utility.GetGlobalString("Site:");
            lblStrings.Text = utility.GetGlobalString("String:");
            lblTests.Text = utility.GetGlobalString("Test:");
            // The item is removed, not hidden, so calling a second setup method on the same form
            // would also remove the other action item.
            mnuMain.MenuItems.Remove(mnuSelect);
        }

        public void SetupSelectAnalyze()
        {
            lblHeader.Text = utility.GetGlobalString("Select a Test");
            lblSites.Text = utility.GetGlobalString("Site:");
            lblStrings.Text = utility.GetGlobalString("String:");
            lblTests.Text = utility.GetGlobalString("Test:");
            mnuMain.MenuItems.Remove(mnuDelete);
            mblnAnalyze = true;
        }

        public void SetupSelectAppend()
        {
            lblHeader.Text = utility.GetGlobalString("Select a Test");
            lblSites.Text = utility.GetGlobalString("Site:");
            lblStrings.Text = utility.GetGlobalString("String:");
            lblTests.Text = utility.GetGlobalString("Test:");
            // Appending and analysing share the same labels and menu and differ only in this flag.
            mnuMain.MenuItems.Remove(mnuDelete);
            mblnAnalyze = false;
        }

        private void mnuSelect_Click(System.Object sender, System.EventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            // The same no-selection check and message are used in mnuDelete_Click.
            if (mctrlTests.GetValue() < 0)
            {
                MessageBox.Show(utility.GetGlobalString("Please select a test first."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
            else if (mblnAnalyze)
            {
                // The header is saved here so the "Loading test..." text can be swapped back once
                // the analysis dialog closes.
                string strMenu = lblHeader.Text;
                lblHeader.Text = utility.GetGlobalString("Loading test...");
                // The stub is matched on all three shown texts. Null means no entry in the global
                // list matched.
                clsStringTestStub objStub = GetTestStub(mctrlSites.GetText(), mctrlStrings.GetText(), mctrlTests.GetText());
                if (objStub == null)
                {
                    MessageBox.Show(utility.GetGlobalString("Failed to load test."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }
                else
                {
                    frmAnalyze frmObj = new frmAnalyze();
                    frmObj.mnuMain.Text = utility.GetGlobalString("Analyze");
                    frmObj.mclsStringTest = new clsStringTest(objStub.FilePath);
                    // ShowDialog blocks, so the header is restored and focus returns only after
                    // the analysis form closes. The form stays open for another pick.
                    if (frmObj.mclsStringTest.Loaded) frmObj.ShowDialog();
                    else MessageBox.Show(utility.GetGlobalString("Failed to load test."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    frmObj = null;
                }
                lblHeader.Text = strMenu;
                dmnSites.Focus();
            }
            else
            {
                // Measure mode and LED off are set for the whole append session. Both are set back
                // after the dialog returns, whatever the outcome.
                utility.gobjSystem.mbMeasureMode = true;
                clsTest.SetLEDstate(LED.Off);
                lblMessage.Text = utility.GetGlobalString("Loading Test Data...");
                // Refresh repaints the label right away, so the loading text is visible during the
                // blocking test load that follows.
                lblMessage.Refresh();
                frmMeasurement frmObj = new frmMeasurement(true);
                frmObj.mnuMain.Text = utility.MenuTitle("Measure", "Append to Test");
                frmObj.mclsStringTest = new clsStringTest(GetTestStub(mctrlSites.GetText(), mctrlStrings.GetText(), mctrlTests.GetText()).FilePath);
                if (frmObj.mclsStringTest.Loaded)
                {
                    // The temporary files must be created before measuring is allowed; if that
                    // fails, the same load-failure message is shown.
                    if (frmObj.mclsStringTest.TmpCreateFiles()) frmObj.ShowDialog();
                    else MessageBox.Show(utility.GetGlobalString("Failed to load test."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }
                else MessageBox.Show(utility.GetGlobalString("Failed to load test."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                frmObj = null;
                lblMessage.Text = "";
                clsTest.SetLEDstate(LED.Off);
                utility.gobjSystem.mbMeasureMode = false;
                dmnSites.Focus();
                // Unlike the analyse branch, the append branch always closes this form once the
                // measurement form returns or loading fails.
                this.Close();
            }
        }

        private void frmSelectTest_Load(System.Object sender, System.EventArgs e)
        {
            // RefreshTests runs after this message is set, so the first fill of the three boxes
            // starts with the prompt already showing.
            lblMessage.Text = utility.GetGlobalString("Press menu key to continue...");
            RefreshTests();
        }

        private void frmSelectTest_Paint(System.Object sender, PaintEventArgs e)
        {
            try
            {
                // The same black pen is passed to clsDomainCtrl.Draw for all three boxes. Any
                // exception is logged rather than thrown out of the paint event.
                Pen objPen = new Pen(Color.Black);
                clsDomainCtrl.Draw(dmnSites, e.Graphics, objPen);
                clsDomainCtrl.Draw(dmnStrings, e.Graphics, objPen);
                clsDomainCtrl.Draw(dmnTests, e.Graphics, objPen);
            }
            catch (Exception ex)
            {
                utility.LogError("frmSelectTest_Paint", ex.Message);
            }
        }

        /// <summary>
        /// A site is added only when it differs from the site of the item just before it, so only
        /// runs of equal sites collapse. For example, sites A, A, B, A give the list A, B, A.
        /// </summary>
        public void LoadSites()
        {
            try
            {
                ArrayList colSites = new ArrayList();
                string strSite = "";
                foreach (clsStringTestStub item in utility.gobjConfigStrings.AllTests)
                {
                    if (strSite != item.Site)
                    {
                        strSite = item.Site;
                        colSites.Add(item.Site);
                    }
                }
                mctrlSites.Update(dmnSites, colSites);
            }
            catch (Exception ex)
            {
                utility.LogError("frmSelectTest.LoadSites", ex.Message);
            }
        }

        /// <summary>
        /// With no site selected, an empty list is passed, which empties the string box. Only items
        /// at the selected site are considered. strString tracks the last string added, so for that
        /// site the strings S1, S1, S2 become S1, S2, even when other sites' items sit between
        /// them.
        /// </summary>
        public void LoadStrings()
        {
            try
            {
                ArrayList colStrings = new ArrayList();
                string strString = "";
                int intSite = mctrlSites.GetValue();
                if (intSite > -1)
                {
                    string strSite = mctrlSites.GetText();
                    foreach (clsStringTestStub item in utility.gobjConfigStrings.AllTests)
                    {
                        if (item.Site == strSite && strString != item.String)
                        {
                            strString = item.String;
                            colStrings.Add(item.String);
                        }
                    }
                }
                mctrlStrings.Update(dmnStrings, colStrings);
            }
            catch (Exception ex)
            {
                utility.LogError("frmSelectTest.LoadStrings", ex.Message);
            }
        }

        /// <summary>
        /// No duplicates are removed here: each stub matching both the site and the string adds its
        /// DisplayDate. If both upper boxes have a selection, the test box is filled; otherwise it
        /// is emptied.
        /// </summary>
        public void LoadTests()
        {
            try
            {
                ArrayList colTests = new ArrayList();
                int intSite = mctrlSites.GetValue();
                int intString = mctrlStrings.GetValue();
                if (intSite > -1 && intString > -1)
                {
                    string strSite = mctrlSites.GetText();
                    string strString = mctrlStrings.GetText();
                    foreach (clsStringTestStub item in utility.gobjConfigStrings.AllTests)
                    {
                        if (item.Site == strSite && item.String == strString) colTests.Add(item.DisplayDate);
                    }
                }
                mctrlTests.Update(dmnTests, colTests);
            }
            catch (Exception ex)
            {
                utility.LogError("frmSelectTest.LoadTests", ex.Message);
            }
        }

        /// <summary>
        /// Whenever the form itself gets focus, focus moves on to the site box so the keys reach
        /// the first box.
        /// </summary>
        private void frmSelectTest_GotFocus(object sender, EventArgs e)
        {
            dmnSites.Focus();
        }

        /// <summary>
        /// strMenu stays empty until the user confirms, so the catch block restores the header only
        /// if it was actually changed.
        /// </summary>
        private void mnuDelete_Click(object sender, EventArgs e)
        {
            string strMenu = "";
            try
            {
                utility.gobjSystem.ResetActivityTimer();
                if (mctrlTests.GetValue() < 0)
                {
                    MessageBox.Show(utility.GetGlobalString("Please select a test first."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }
                else if (MessageBox.Show(string.Format(utility.GetGlobalString("Are you sure you want to delete test '{0}'?"), mctrlTests.GetText()), utility.gobjInfo.Product, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    strMenu = lblHeader.Text;
                    lblHeader.Text = utility.GetGlobalString("Deleting test(s)...");
                    clsStringTestStub objStub = GetTestStub(mctrlSites.GetText(), mctrlStrings.GetText(), mctrlTests.GetText());
                    // The stub leaves the global list only if its own Delete reports success, so a
                    // failed delete keeps it selectable.
                    if (objStub.Delete()) utility.gobjConfigStrings.AllTests.Remove(objStub);
                    else MessageBox.Show(utility.GetGlobalString("Failed to delete test."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    lblHeader.Text = strMenu;
                    // The refresh rebuilds all three lists from the updated global list and clears
                    // every selection.
                    RefreshTests();
                }
            }
            catch (Exception ex)
            {
                utility.LogError("frmSelectTest.mnuDelete_Click", ex.Message);
                if (strMenu != "") lblHeader.Text = strMenu;
            }
        }

        private void dmnSites_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            // Enter moves focus down through site, string and test, then from test back to site.
            if (e.KeyCode == Keys.Enter) dmnStrings.Focus();
        }

        private void dmnSites_KeyUp(object sender, KeyEventArgs e)
        {
            // After Up or Down is released in the site box, the string list is rebuilt first, then
            // the test list, because LoadTests reads the string selection.
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                LoadStrings();
                LoadTests();
            }
        }

        private void dmnStrings_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            if (e.KeyCode == Keys.Enter) dmnTests.Focus();
        }

        private void dmnStrings_KeyUp(object sender, KeyEventArgs e)
        {
            // The test box has no key-up handler because no other list depends on its selection.
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) LoadTests();
        }

        private void dmnTests_KeyDown(object sender, KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            if (e.KeyCode == Keys.Enter) dmnSites.Focus();
        }

        /// <summary>
        /// This is a linear search returning the first stub whose site, string and display date all
        /// match. If two stubs share these texts, only the first is ever returned.
        /// </summary>
        private clsStringTestStub GetTestStub(string strSite, string strString, string strTest)
        {
            foreach (clsStringTestStub item in utility.gobjConfigStrings.AllTests)
            {
                if (item.Site == strSite && item.String == strString && item.DisplayDate == strTest) return item;
            }
            return null;
        }

        /// <summary>
        /// Each box is set up with -1 and null before its list is loaded, and the boxes go in
        /// order: sites, strings, tests. Each load reads the selections made by the earlier ones,
        /// so this order must be kept. The menu texts are set through GetGlobalString again on
        /// every refresh.
        /// </summary>
        private void RefreshTests()
        {
            try
            {
                utility.gobjSystem.ResetActivityTimer();
                mnuSelect.Text = utility.GetGlobalString("Select and Continue");
                mnuDelete.Text = utility.GetGlobalString("Delete Test");
                mnuCancel.Text = utility.GetGlobalString("Close");
                mctrlSites.Setup(dmnSites, -1, null);
                LoadSites();
                mctrlStrings.Setup(dmnStrings, -1, null);
                LoadStrings();
                mctrlTests.Setup(dmnTests, -1, null);
                LoadTests();
                BringToFront();
                dmnSites.Focus();
            }
            catch (Exception ex)
            {
                utility.LogError("frmSelectTest.RefreshTests", ex.Message);
            }
        }
    }
}
