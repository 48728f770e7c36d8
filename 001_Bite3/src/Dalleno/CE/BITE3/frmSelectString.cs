/*
 * Lets the user pick a site, then a string belonging to that site, from two read-only domain
 * controls. Depending on the setup method the caller invokes, the form then creates, modifies or
 * deletes strings, or starts a measurement on the chosen string. Both lists come from
 * utility.gobjConfigStrings.AllStrings(true): sites first, then only the strings of the selected
 * site. Both are rebuilt after each change. Call SetupNewModifyDelete or SetupSelect before
 * showing the form, because each one removes menu items that only the other mode uses. A selection
 * is turned back into a clsString by matching the site and name text.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dalleno.CE.BITE3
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
		/// <summary>
		/// Site list control; its selected index decides which strings LoadStrings puts into
		/// mctrlStrings.
		/// </summary>
		private clsDomainCtrl mctrlSites;
		private System.Windows.Forms.Label lblMessage;

		private clsDomainCtrl mctrlStrings;

		public frmSelectString()
		{
			InitializeComponent();

			mctrlSites = new clsDomainCtrl();
			mctrlStrings = new clsDomainCtrl();
		}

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
			this.dmnSites.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dmnSites_KeyDown);
			this.dmnSites.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dmnSites_KeyUp);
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
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(320, 299);
			this.ControlBox = false;
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.lblStrings);
			this.Controls.Add(this.lblSites);
			this.Controls.Add(this.dmnStrings);
			this.Controls.Add(this.dmnSites);
			this.Controls.Add(this.lblHeader);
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
		/// Editing mode: removing Select leaves New, Modify, Delete and Close on the menu.
		/// </summary>
		public void SetupNewModifyDelete()
		{
			lblHeader.Text = utility.GetGlobalString("Select Site or String");
			lblSites.Text = utility.GetGlobalString("Site:");
			lblStrings.Text = utility.GetGlobalString("String:");
			mnuMain.MenuItems.Remove(mnuSelect);
		}

		/// <summary>
		/// Selection mode: removing New, Delete and Modify leaves only Select and Continue and
		/// Close.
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

			// A negative value is treated as no string selected, so no measurement is started.
			int		i = mctrlStrings.GetValue();
			if (i < 0)
			{
				MessageBox.Show(utility.GetGlobalString("Please select a string first."), utility.gobjInfo.Product, 
					MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				return;
			}
			// Measurement mode and the LED state are set before the modal measurement form opens
			// and are reset after it returns. All tests are then refreshed and this form closes.
			utility.gobjSystem.mbMeasureMode = true;
			clsTest.SetLEDstate(LED.Off);

			frmMeasurement	obj = new frmMeasurement(false);
			// GetString returns null when no configured string matches the displayed site and name
			// text.
			obj.mclsStringTest = new clsStringTest(GetString(mctrlSites.GetText(), mctrlStrings.GetText()));
			obj.ShowDialog();

			obj = null;
			utility.gobjConfigStrings.RefreshAllTests();

			clsTest.SetLEDstate(LED.Off);
			utility.gobjSystem.mbMeasureMode = false;
			Close();
		}

		private void frmSelectString_Load(object sender, System.EventArgs e)
		{
			try 
			{
				lblMessage.Text = utility.GetGlobalString("Press menu key to continue...");
                mnuNew.Text         = utility.GetGlobalString("New");
                mnuModify.Text      = utility.GetGlobalString("Modify");
                mnuDelete.Text      = utility.GetGlobalString("Delete");
                mnuSelect.Text      = utility.GetGlobalString("Select and Continue");
                mnuCancel.Text      = utility.GetGlobalString("Close");
                mctrlSites.Setup(dmnSites, -1, null);
				LoadSites();
				mctrlStrings.Setup(dmnStrings, -1, null);
				LoadStrings();
				BringToFront();
				dmnSites.Focus();
			}
			catch (Exception ex) { utility.LogError("frmSelectString.Load", ex.Message); }

		}

		private void frmSelectString_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try 
			{
				Pen ppp = new Pen(Color.Black);
				clsDomainCtrl.Draw(dmnSites, e.Graphics, ppp);
				clsDomainCtrl.Draw(dmnStrings, e.Graphics, ppp);
			}
			catch (Exception ex) { utility.LogError("frmSelectString_Paint", ex.Message); }
		}

		/// <summary>
		/// A site is added only when it differs from the previous one. Duplicates are therefore
		/// dropped only if AllStrings(true) yields strings grouped by site: sites A, A, B, A give
		/// A, B, A.
		/// </summary>
		public void LoadSites()
		{
			try 
			{
				ArrayList	list = new ArrayList();
				String		strLast = "";
				foreach (clsString obj in utility.gobjConfigStrings.AllStrings(true))
				{
					if (strLast != obj.Site)
					{
						strLast = obj.Site;
						list.Add(obj.Site);
					}
				}
				mctrlSites.Update(dmnSites, list);
			}
			catch (Exception ex) { utility.LogError("frmSelectString.LoadSites", ex.Message); }
		}

		public void LoadStrings()
		{
			try 
			{
				ArrayList	list = new ArrayList();
				// With no site selected, the string control is updated with an empty list instead
				// of keeping the old strings.
				int			i = mctrlSites.GetValue();
				if (i > -1)
				{
					String		strSite = mctrlSites.GetText();
					foreach (clsString obj in utility.gobjConfigStrings.AllStrings(true))
					{
						if (obj.Site == strSite)
							list.Add(obj.Name);
					}
				}
				mctrlStrings.Update(dmnStrings, list);
			}
			catch (Exception ex) { utility.LogError("frmSelectString.LoadStrings", ex.Message); }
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

				// The new string copies site, baseline and the warn, fail and change percentages
				// from the selected string if there is one. If only a site is selected, it copies
				// just the site; if nothing is selected, it starts blank.
				clsString obj = new clsString(0);
				if (mctrlSites.GetValue() > -1)
				{
					if (mctrlStrings.GetValue() > -1)
					{
						clsString		objTmp = GetString(mctrlSites.GetText(), mctrlStrings.GetText());
						obj.Site = objTmp.Site;
						obj.Baseline = objTmp.Baseline;
						obj.WarnPerc = objTmp.WarnPerc;
						obj.FailPerc = objTmp.FailPerc;
						obj.ChangePerc = objTmp.ChangePerc;
					}
					else
						obj.Site = mctrlSites.GetText();
				}

				frmConfigureString	obj2 = new frmConfigureString();
				obj2.mnuMain.Text = mnuMain.Text + " | " + utility.GetGlobalString("New");
				obj2.mclsString = obj;

				// The form stays hidden while the modal dialog runs. The finally block shows it
				// again even if something throws.
				Hide();
				obj2.ShowDialog();
				obj2 = null;

				// The lists are reloaded however the dialog closed, whereas Modify reloads only
				// when the result is not Cancel.
				LoadSites();
				LoadStrings();
			}
			finally { Show(); dmnSites.Focus(); }
		}
		private void mnuModify_Click(object sender, System.EventArgs e)
		{
			try
			{
				utility.gobjSystem.ResetActivityTimer();

				if (mctrlStrings.GetValue() < 0)
				{
					MessageBox.Show(utility.GetGlobalString("Please select a string first."), utility.gobjInfo.Product, 
						MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
					return;
				}

				frmConfigureString	obj = new frmConfigureString();
				obj.mnuMain.Text = mnuMain.Text + " | " + utility.GetGlobalString("Modify");
				obj.mclsString = GetString(mctrlSites.GetText(), mctrlStrings.GetText());

				Hide();
				if (obj.ShowDialog() != DialogResult.Cancel)
				{
					LoadSites();
					LoadStrings();
				}
				obj = null;
			}
			finally { Show(); }
		}

		private void mnuDelete_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();

			if (mctrlStrings.GetValue() < 0)
			{
				MessageBox.Show(utility.GetGlobalString("Please select a string first."), utility.gobjInfo.Product, 
					MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				return;
			}
			clsString	obj = GetString(mctrlSites.GetText(), mctrlStrings.GetText());
			// A string with test data cannot be deleted. Otherwise the user must answer Yes, and
			// No is the default button.
			if (obj.HasData)
			{
				MessageBox.Show(utility.GetGlobalString("Only strings without test data can be deleted."), utility.gobjInfo.Product, 
					MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				return;
			}
			if (MessageBox.Show(string.Format(utility.GetGlobalString("Are you sure you want to delete string '{0}'?"), mctrlStrings.GetText()), utility.gobjInfo.Product, 
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
				return;

			utility.gobjConfigStrings.DeleteString(obj);
			// Sites are reloaded too, because deleting the last string of a site removes that site
			// from the list.
			LoadSites();
			LoadStrings();
		}

		private void dmnSites_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
				dmnStrings.Focus();
		}
		/// <summary>
		/// Up and Down change the site selection, so the string list is rebuilt when the key is
		/// released.
		/// </summary>
		private void dmnSites_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Up || e.KeyCode == System.Windows.Forms.Keys.Down)
				LoadStrings();
		}

		private void dmnStrings_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			// Enter moves focus back and forth between the two controls.
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
				dmnSites.Focus();
		}

		/// <summary>
		/// Linear search returning the first string that matches both site and name; returns null
		/// when none does.
		/// </summary>
		private clsString GetString(string strSite, string strString)
		{
			foreach (clsString obj in utility.gobjConfigStrings.AllStrings(true))
			{
				if (obj.Site == strSite && obj.Name == strString)
					return obj;
			}
			return null;
		}
	}
}
