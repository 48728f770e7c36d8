/*
 * Lets the user pick a site and then one of that site's strings, using two read-only text boxes
 * driven by clsDomainCtrl. The site list is built from utility.gobjConfigStrings.AllStrings(true).
 * The string list is rebuilt from the same source whenever the selected site changes. Before
 * showing the form, the caller chooses one of two menu layouts: new, modify and delete, or select
 * only. Select starts a measurement dialog on the chosen string. New and Modify hide this form
 * while the configure dialog is open, then reload both lists. Delete removes only strings without
 * test data, after a confirmation. Lookups from the selected site and name to a clsString go
 * through GetString.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Bite3
{
    public class frmSelectString : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.MenuItem mnuSelect;
        private System.Windows.Forms.Label lblHeader;
        public System.Windows.Forms.MenuItem mnuMain;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.MenuItem mnuDelete;
        private System.Windows.Forms.MenuItem mnuModify;
        private System.Windows.Forms.MenuItem mnuNew;
        private System.Windows.Forms.TextBox dmnSites;
        private System.Windows.Forms.TextBox dmnStrings;
        private System.Windows.Forms.Label lblSites;
        private System.Windows.Forms.Label lblStrings;
        private clsDomainCtrl mctrlSites;
        private System.Windows.Forms.Label lblMessage;
        private clsDomainCtrl mctrlStrings;

        public frmSelectString()
        {
            //
            // Required for Designer support
            //
            InitializeComponent();

            // Created here rather than in Load, so the Setup methods can be called before the form
            // loads.
            mctrlSites = new clsDomainCtrl();
            mctrlStrings = new clsDomainCtrl();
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
            this.mnuNew = new System.Windows.Forms.MenuItem();
            this.mnuModify = new System.Windows.Forms.MenuItem();
            this.mnuDelete = new System.Windows.Forms.MenuItem();
            this.mnuSelect = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.lblHeader = new System.Windows.Forms.Label();
            this.dmnSites = new System.Windows.Forms.TextBox();
            this.dmnStrings = new System.Windows.Forms.TextBox();
            this.lblSites = new System.Windows.Forms.Label();
            this.lblStrings = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuMain);
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuNew);
            this.mnuMain.MenuItems.Add(this.mnuModify);
            this.mnuMain.MenuItems.Add(this.mnuDelete);
            this.mnuMain.MenuItems.Add(this.mnuSelect);
            this.mnuMain.MenuItems.Add(this.menuItem6);
            this.mnuMain.MenuItems.Add(this.mnuCancel);
            this.mnuMain.Text = "Measure | New Test";
            // 
            // mnuNew
            // 
            this.mnuNew.Text = "New";
            this.mnuNew.Click += new System.EventHandler(this.mnuNew_Click);
            // 
            // mnuModify
            // 
            this.mnuModify.Text = "Modify";
            this.mnuModify.Click += new System.EventHandler(this.mnuModify_Click);
            // 
            // mnuDelete
            // 
            this.mnuDelete.Text = "Delete";
            this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
            // 
            // mnuSelect
            // 
            this.mnuSelect.Text = "Select and Continue";
            this.mnuSelect.Click += new System.EventHandler(this.mnuSelect_Click);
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
            this.lblHeader.Text = "Select a String";
            this.lblHeader.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // dmnSites
            // 
            this.dmnSites.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.dmnSites.Location = new System.Drawing.Point(72, 72);
            this.dmnSites.ReadOnly = true;
            this.dmnSites.Size = new System.Drawing.Size(188, 22);
            this.dmnSites.Text = "";
            this.dmnSites.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dmnSites_KeyUp);
            this.dmnSites.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dmnSites_KeyDown);
            // 
            // dmnStrings
            // 
            this.dmnStrings.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
            this.dmnStrings.Location = new System.Drawing.Point(84, 112);
            this.dmnStrings.ReadOnly = true;
            this.dmnStrings.Size = new System.Drawing.Size(188, 22);
            this.dmnStrings.Text = "";
            this.dmnStrings.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dmnStrings_KeyDown);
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
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.lblMessage.Location = new System.Drawing.Point(12, 156);
            this.lblMessage.Size = new System.Drawing.Size(296, 20);
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // frmSelectString
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(320, 299);
            this.ControlBox = false;
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lblStrings);
            this.Controls.Add(this.lblSites);
            this.Controls.Add(this.dmnStrings);
            this.Controls.Add(this.dmnSites);
            this.Controls.Add(this.lblHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Text = "frmSelectString";
            this.GotFocus += new System.EventHandler(this.frmSelectString_GotFocus);
            this.Load += new System.EventHandler(this.frmSelectString_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmSelectString_Paint);
        }
        #endregion

        private void mnuCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Removes Select from the menu. Call this before the form is shown. Removed items are not
        /// added back.
        /// </summary>
        public void SetupNewModifyDelete()
        {
            lblHeader.Text = utility.GetGlobalString("Select Site or String");
            lblSites.Text = utility.GetGlobalString("Site:");
            lblStrings.Text = utility.GetGlobalString("String:");
            mnuMain.MenuItems.Remove(mnuSelect);
        }

        /// <summary>
        /// Keeps only Select and Close in the menu.
        /// </summary>
        public void SetupSelect()
        {
            lblHeader.Text = utility.GetGlobalString("Select a String");
            lblSites.Text = utility.GetGlobalString("Site:");
            lblStrings.Text = utility.GetGlobalString("String:");
            mnuMain.MenuItems.Remove(mnuDelete);
            mnuMain.MenuItems.Remove(mnuNew);
            mnuMain.MenuItems.Remove(mnuModify);
        }

        private void mnuSelect_Click(object sender, System.EventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();

            // A value below zero means no string is selected, including when the string list is
            // empty.
            if (mctrlStrings.GetValue() < 0)
            {
                MessageBox.Show(utility.GetGlobalString("Please select a string first."),
                    utility.gobjInfo.Product, MessageBoxButtons.OK,
                    MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                return;
            }

            // Measure mode is on and the LED is off for the whole modal measurement. Both are
            // reset afterwards, and tests are refreshed before this form closes.
            utility.gobjSystem.mbMeasureMode = true;
            clsTest.SetLEDstate(LED.Off);

            frmMeasurement objMeasure = new frmMeasurement(false);
            // GetString returns the first string whose site and name both match the selections.
            objMeasure.mclsStringTest = new clsStringTest(GetString(mctrlSites.GetText(), mctrlStrings.GetText()));
            objMeasure.ShowDialog();
            objMeasure.Dispose();
            objMeasure = null;

            utility.gobjConfigStrings.RefreshAllTests();
            clsTest.SetLEDstate(LED.Off);
            utility.gobjSystem.mbMeasureMode = false;
            Close();
        }

        private void frmSelectString_Load(object sender, System.EventArgs e)
        {
            try
            {
                this.lblMessage.Text = utility.GetGlobalString("Press menu key to continue...");
                this.mnuNew.Text = utility.GetGlobalString("New");
                this.mnuModify.Text = utility.GetGlobalString("Modify");
                this.mnuDelete.Text = utility.GetGlobalString("Delete");
                this.mnuSelect.Text = utility.GetGlobalString("Select and Continue");
                this.mnuCancel.Text = utility.GetGlobalString("Close");                

                // Both controls start with no selection (-1) and no items. Sites must load first,
                // because LoadStrings reads the site selection.
                mctrlSites.Setup(this.dmnSites, -1, null);
                LoadSites();

                mctrlStrings.Setup(this.dmnStrings, -1, null);
                LoadStrings();

                this.BringToFront();
                dmnSites.Focus();
            }
            catch (Exception ex)
            {
                utility.LogError("frmSelectString.Load", ex.Message);
            }
        }

        private void frmSelectString_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                Pen pen = new Pen(Color.Black);
                clsDomainCtrl.Draw(this.dmnSites, e.Graphics, pen);
                clsDomainCtrl.Draw(this.dmnStrings, e.Graphics, pen);
            }
            catch (Exception ex)
            {
                utility.LogError("frmSelectString_Paint", ex.Message);
            }
        }

        /// <summary>
        /// Adds a site only when it differs from the previous string's site, so only adjacent
        /// repeats are collapsed. For example, sites A, A, B, A produce A, B, A.
        /// </summary>
        public void LoadSites()
        {
            try
            {
                ArrayList objSites = new ArrayList();
                string strSite = "";
                foreach (clsString objString in utility.gobjConfigStrings.AllStrings(true))
                {
                    if (strSite != objString.Site)
                    {
                        strSite = objString.Site;
                        objSites.Add(objString.Site);
                    }
                }

                mctrlSites.Update(this.dmnSites, objSites);
            }
            catch (Exception ex)
            {
                utility.LogError("frmSelectString.LoadSites", ex.Message);
            }
        }

        public void LoadStrings()
        {
            try
            {
                ArrayList objStrings = new ArrayList();

                // With no site selected, the string control is updated with an empty list.
                int selRow = mctrlSites.GetValue();
                if (selRow > -1)
                {
                    string strSite = mctrlSites.GetText();
                    foreach (clsString objString in utility.gobjConfigStrings.AllStrings(true))
                    {
                        if (objString.Site == strSite)
                        {
                            objStrings.Add(objString.Name);
                        }
                    }
                }
                mctrlStrings.Update(this.dmnStrings, objStrings);
            }
            catch (Exception ex)
            {
                utility.LogError("frmSelectString.LoadStrings", ex.Message);
            }
        }

        private void frmSelectString_GotFocus(object sender, System.EventArgs e)
        {
            dmnSites.Focus();
        }

        private void mnuNew_Click(object sender, System.EventArgs e)
        {
            try
            {
                utility.gobjSystem.ResetActivityTimer();

                // A new string takes its site and its baseline and percentage thresholds from the
                // selected string, if one is selected. If only a site is selected, it takes just
                // the site; otherwise it starts blank.
                clsString objString = new clsString(0);

                int selRow = mctrlSites.GetValue();
                clsString objStringSelected;
                if (selRow > -1)
                {
                    selRow = mctrlStrings.GetValue();
                    if (selRow > -1)
                    {
                        string strSite = mctrlSites.GetText();
                        string strString = mctrlStrings.GetText();
                        objStringSelected = GetString(strSite, strString);

                        objString.Site = objStringSelected.Site;
                        objString.Baseline = objStringSelected.Baseline;
                        objString.WarnPerc = objStringSelected.WarnPerc;
                        objString.FailPerc = objStringSelected.FailPerc;
                        objString.ChangePerc = objStringSelected.ChangePerc;
                    }
                    else
                    {
                        objString.Site = mctrlSites.GetText();
                    }
                }
                frmConfigureString objForm = new frmConfigureString();
                objForm.mnuMain.Text = mnuMain.Text + " | " + utility.GetGlobalString("New");
            	objForm.mclsString = objString;
            	// The form is hidden while the dialog runs. The finally block shows it again even
            	// if the dialog or a reload throws.
            	this.Hide();
            	objForm.ShowDialog();
                objForm.Dispose();
                objForm = null;
                // Both lists reload after any result, since the dialog may have added a site or a
                // string.
                LoadSites();
                LoadStrings();
            }
            finally
            {
                this.Show();
                dmnSites.Focus();
            }
        }

        private void mnuModify_Click(object sender, System.EventArgs e)
        {
            try
            {
                utility.gobjSystem.ResetActivityTimer();
                if (mctrlStrings.GetValue() < 0)
                {
                    MessageBox.Show(utility.GetGlobalString("Please select a string first."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    return;
                }
                frmConfigureString objForm = new frmConfigureString();
                objForm.mnuMain.Text = mnuMain.Text + " | " + utility.GetGlobalString("Modify");
                objForm.mclsString = GetString(mctrlSites.GetText(), mctrlStrings.GetText());
                this.Hide();
                // Lists are reloaded only when the dialog does not return Cancel.
                if (objForm.ShowDialog() != DialogResult.Cancel)
                {
                    LoadSites();
                    LoadStrings();
                }
                objForm.Dispose();
                objForm = null;
            }
            finally
            {
                this.Show();
            }
        }

        private void mnuDelete_Click(object sender, System.EventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();

            if (mctrlStrings.GetValue() < 0)
            {
                MessageBox.Show(utility.GetGlobalString("Please select a string first."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                return;
            }

            clsString objString = GetString(mctrlSites.GetText(), mctrlStrings.GetText());

            // Strings that already hold test data are refused before the confirmation is shown.
            if (objString.HasData)
            {
                MessageBox.Show(utility.GetGlobalString("Only strings without test data can be deleted."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                return;
            }

            // The default button is No (Button2), so pressing Return without choosing keeps the
            // string.
            if (MessageBox.Show(String.Format(utility.GetGlobalString("Are you sure you want to delete string '{0}'?"), mctrlStrings.GetText()), utility.gobjInfo.Product, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                utility.gobjConfigStrings.DeleteString(objString);
                LoadSites();
                LoadStrings();
            }
        }

        private void dmnSites_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            if (e.KeyCode == Keys.Return)
            {
                dmnStrings.Focus();
            }
        }

        /// <summary>
        /// Up and Down change the site selection, so the string list is rebuilt on key release to
        /// follow the new site.
        /// </summary>
        private void dmnSites_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Up) || (e.KeyCode == Keys.Down))
            {
                LoadStrings();
            }
        }

        private void dmnStrings_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            utility.gobjSystem.ResetActivityTimer();
            // Return moves focus back to the site box, so focus alternates between the two boxes.
            if (e.KeyCode == Keys.Return)
            {
                dmnSites.Focus();
            }
        }

        /// <summary>
        /// Returns null when no string matches both the site and the name.
        /// </summary>
        private clsString GetString(string strSite, string strString)
        {
            foreach (clsString objString in utility.gobjConfigStrings.AllStrings(true))
            {
                if ((objString.Site == strSite) && (objString.Name == strString))
                {
                    return objString;
                }
            }

            return null;
        }
    }
}
