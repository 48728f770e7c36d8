/*
 * Dialog that creates or edits one string record, made of a site, a name, a baseline and four
 * percentage thresholds. Load fills the fields from mclsString when the caller has set it, and
 * otherwise from the global defaults in utility.gobjInfo. SaveString validates the input, writes
 * the entered values back as new defaults, rejects a duplicate site and name, and then adds or
 * modifies the record through utility.gobjConfigStrings. It then copies the values into every
 * saved string test for that site and name. While the site is typed, a closest-site hint is kept
 * in mstrSiteOpsion and painted in a strip above txtSite, and Enter moves focus through the fields
 * in a fixed cycle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dalleno.CE.BITE3
{
	public class frmConfigureString : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuClose;
		private System.Windows.Forms.MenuItem mnuNew;
		private System.Windows.Forms.TextBox txtSite;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox txtString;
		private System.Windows.Forms.TextBox txtBaseline;
		private System.Windows.Forms.Label lblHeader;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Label label6;
		public System.Windows.Forms.MenuItem mnuMain;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblBaseline;
		/// <summary>
		/// Read-only boxes; their values are set and read through the matching clsNumericCtrl
		/// fields built in Load, and Paint frames them with clsNumericCtrl.Draw.
		/// </summary>
		private System.Windows.Forms.TextBox nudWarning;
		private System.Windows.Forms.TextBox nudFail;
		private System.Windows.Forms.TextBox nudChange;
		private System.Windows.Forms.TextBox nudDev;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		/// <summary>
		/// Created only in Load, so SaveString's GetValue calls rely on Load having run first.
		/// </summary>
		private Dalleno.CE.BITE3.clsNumericCtrl mctrlWarning;
		private Dalleno.CE.BITE3.clsNumericCtrl mctrlFail;
		private Dalleno.CE.BITE3.clsNumericCtrl mctrlChange;
		private Dalleno.CE.BITE3.clsNumericCtrl mctrlDev;
		
        /// <summary>
        /// Set by the caller before the form loads to edit an existing record. When it is null or
        /// its ID is 0 the dialog works as a new-record entry; SaveString creates one when null,
        /// and Save and New resets it to null.
        /// </summary>
        public Dalleno.CE.BITE3.clsString mclsString;
		/// <summary>
		/// Created in Load; its right-key event is unhooked and the reference dropped in the
		/// Closing handler.
		/// </summary>
		private Dalleno.CE.BITE3.clsANKeypad mobjANKeypad;
		/// <summary>
		/// Closest existing site for the text in txtSite, drawn as a hint above that box; empty
		/// means the hint strip is blanked.
		/// </summary>
		private string mstrSiteOpsion;

		public frmConfigureString()
		{
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Lays out and wires the controls; the label, menu and header texts set here are replaced
		/// in Load by GetGlobalString lookups.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtSite = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuMain = new System.Windows.Forms.MenuItem();
			this.mnuNew = new System.Windows.Forms.MenuItem();
			this.mnuClose = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.txtString = new System.Windows.Forms.TextBox();
			this.txtBaseline = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.lblHeader = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.lblBaseline = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.nudWarning = new System.Windows.Forms.TextBox();
			this.nudFail = new System.Windows.Forms.TextBox();
			this.nudChange = new System.Windows.Forms.TextBox();
			this.nudDev = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.txtSite.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.txtSite.Location = new System.Drawing.Point(140, 52);
			this.txtSite.Size = new System.Drawing.Size(148, 22);
			this.txtSite.Text = "";
			this.txtSite.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSite_KeyDown);
			this.txtSite.LostFocus += new System.EventHandler(this.txtSite_LostFocus);
			this.txtSite.TextChanged += new System.EventHandler(this.txtSite_TextChanged);
			this.label1.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(20, 53);
			this.label1.Size = new System.Drawing.Size(112, 20);
			this.label1.Text = "Site:";
			this.mainMenu1.MenuItems.Add(this.mnuMain);
			this.mnuMain.MenuItems.Add(this.mnuNew);
			this.mnuMain.MenuItems.Add(this.mnuClose);
			this.mnuMain.MenuItems.Add(this.menuItem2);
			this.mnuMain.MenuItems.Add(this.mnuCancel);
			this.mnuMain.Text = "Configure | Strings | New";
			this.mnuNew.Text = "Save and New";
			this.mnuNew.Click += new System.EventHandler(this.mnuNew_Click);
			this.mnuClose.Text = "Save and Close";
			this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);
			this.menuItem2.Text = "-";
			this.mnuCancel.Text = "Cancel and Close";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			this.txtString.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.txtString.Location = new System.Drawing.Point(140, 76);
			this.txtString.Size = new System.Drawing.Size(148, 22);
			this.txtString.Text = "";
			this.txtString.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtString_KeyDown);
			this.txtBaseline.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.txtBaseline.Location = new System.Drawing.Point(140, 100);
			this.txtBaseline.Size = new System.Drawing.Size(104, 22);
			this.txtBaseline.Text = "";
			this.txtBaseline.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtBaseline_KeyDown);
			this.label2.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(20, 80);
			this.label2.Size = new System.Drawing.Size(112, 20);
			this.label2.Text = "String name:";
			this.label3.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(20, 104);
			this.label3.Size = new System.Drawing.Size(112, 20);
			this.label3.Text = "Baseline:";
			this.label4.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.label4.Location = new System.Drawing.Point(20, 132);
			this.label4.Size = new System.Drawing.Size(112, 20);
			this.label4.Text = "Warning:";
			this.label5.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.label5.Location = new System.Drawing.Point(20, 156);
			this.label5.Size = new System.Drawing.Size(112, 20);
			this.label5.Text = "Fail:";
			this.lblHeader.Font = new System.Drawing.Font("Verdana", 11.25f, System.Drawing.FontStyle.Bold);
			this.lblHeader.Location = new System.Drawing.Point(4, 28);
			this.lblHeader.Size = new System.Drawing.Size(312, 20);
			this.lblHeader.Text = "Enter New String Information";
			this.lblHeader.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.label6.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.label6.Location = new System.Drawing.Point(20, 180);
			this.label6.Size = new System.Drawing.Size(112, 20);
			this.label6.Text = "Change:";
			this.lblBaseline.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.lblBaseline.Location = new System.Drawing.Point(248, 104);
			this.lblBaseline.Size = new System.Drawing.Size(40, 17);
			this.lblBaseline.Text = "mO";
			this.lblBaseline.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.label7.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.label7.Location = new System.Drawing.Point(20, 204);
			this.label7.Size = new System.Drawing.Size(112, 20);
			this.label7.Text = "Deviation:";
			this.nudWarning.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.nudWarning.Location = new System.Drawing.Point(140, 128);
			this.nudWarning.ReadOnly = true;
			this.nudWarning.Size = new System.Drawing.Size(72, 22);
			this.nudWarning.Text = "";
			this.nudWarning.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudWarning_KeyDown);
			this.nudFail.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.nudFail.Location = new System.Drawing.Point(140, 152);
			this.nudFail.ReadOnly = true;
			this.nudFail.Size = new System.Drawing.Size(72, 22);
			this.nudFail.Text = "";
			this.nudFail.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudFail_KeyDown);
			this.nudChange.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.nudChange.Location = new System.Drawing.Point(140, 176);
			this.nudChange.ReadOnly = true;
			this.nudChange.Size = new System.Drawing.Size(72, 22);
			this.nudChange.Text = "";
			this.nudChange.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudChange_KeyDown);
			this.nudDev.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.nudDev.Location = new System.Drawing.Point(140, 200);
			this.nudDev.ReadOnly = true;
			this.nudDev.Size = new System.Drawing.Size(72, 22);
			this.nudDev.Text = "";
			this.nudDev.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudDev_KeyDown);
			this.label8.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.label8.Location = new System.Drawing.Point(232, 132);
			this.label8.Size = new System.Drawing.Size(20, 20);
			this.label8.Text = "%";
			this.label9.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.label9.Location = new System.Drawing.Point(232, 156);
			this.label9.Size = new System.Drawing.Size(20, 20);
			this.label9.Text = "%";
			this.label10.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.label10.Location = new System.Drawing.Point(232, 180);
			this.label10.Size = new System.Drawing.Size(20, 20);
			this.label10.Text = "%";
			this.label11.Font = new System.Drawing.Font("Verdana", 9f, System.Drawing.FontStyle.Regular);
			this.label11.Location = new System.Drawing.Point(232, 204);
			this.label11.Size = new System.Drawing.Size(20, 20);
			this.label11.Text = "%";
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(320, 312);
			this.ControlBox = false;
			this.Controls.Add(this.label11);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.nudDev);
			this.Controls.Add(this.nudChange);
			this.Controls.Add(this.nudFail);
			this.Controls.Add(this.nudWarning);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.txtString);
			this.Controls.Add(this.lblBaseline);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.lblHeader);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtBaseline);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtSite);
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Text = "Configure | Strings | New";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmConfigureString_Closing);
			this.Load += new System.EventHandler(this.frmConfigureSitesStrings_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmConfigureString_Paint);
		}

		private void frmConfigureSitesStrings_Load(object sender, System.EventArgs e)
		{
			int intWarn;
			int intFail;
			int intChange;
			int intDev;

			// The keypad drives the three free-text boxes, and its right-key event goes to
			// OnRightKey.
			mobjANKeypad = new clsANKeypad(true);
			mobjANKeypad.ERightPressed += new clsANKeypad.RightPressed(this.OnRightKey);

			mobjANKeypad.Setup(this.txtSite);
			mobjANKeypad.Setup(this.txtString);
			mobjANKeypad.Setup(this.txtBaseline);

			// Replaces the designer's placeholder unit text with "m" followed by the character
			// built from that code.
			this.lblBaseline.Text = "m" + Convert.ToChar(0x3A9).ToString();

			label1.Text = utility.GetGlobalString("Site:");
			mnuNew.Text = utility.GetGlobalString("Save and New");
			mnuClose.Text = utility.GetGlobalString("Save and Close");
			mnuCancel.Text = utility.GetGlobalString("Cancel and Close");
			label2.Text = utility.GetGlobalString("String name:");
			label3.Text = utility.GetGlobalString("Baseline:");
			label4.Text = utility.GetGlobalString("Warning:");
			label5.Text = utility.GetGlobalString("Fail:");
			label6.Text = utility.GetGlobalString("Change:");
			label7.Text = utility.GetGlobalString("Deviation:");
			

			// An ID above zero marks an existing record: Save and New is removed, so editing ends
			// only with Save and Close or Cancel, and the header reads Modify.
			if (mclsString != null)
			{
				if (mclsString.ID > 0)
				{
					mnuMain.MenuItems.Remove(this.mnuNew);
					lblHeader.Text = utility.GetGlobalString("Modify String Information");
				}
				else
					lblHeader.Text = utility.GetGlobalString("Enter New String Information");

				this.txtSite.Text = mclsString.Site;
				this.txtString.Text = mclsString.Name;
				// A baseline of 0 is shown as an empty box, and SaveString turns an empty box back
				// into 0, so blank and 0 mean the same.
				txtBaseline.Text = ((mclsString.Baseline == 0) ? "" : utility.FormatNumber(mclsString.Baseline, Dalleno.CE.BITE3.enuUnits.None, true));

				intWarn = mclsString.WarnPerc;
				intFail = mclsString.FailPerc;
				intChange = mclsString.ChangePerc;
				intDev = mclsString.DevPerc;
			}
			else
			{
				lblHeader.Text = utility.GetGlobalString("Enter New String Information");
				this.txtSite.Text = "";
				this.txtString.Text = "";
				// The same blank-for-zero rule applies to the global default baseline.
				this.txtBaseline.Text = ((utility.gobjInfo.DefaultBaseline == 0) ? "" : utility.FormatNumber(utility.gobjInfo.DefaultBaseline, Dalleno.CE.BITE3.enuUnits.None, true));

				intWarn = utility.gobjInfo.DefaultWarnPerc;
				intFail = utility.gobjInfo.DefaultFailPerc;
				intChange = utility.gobjInfo.DefaultChangePerc;
				intDev = utility.gobjInfo.DefaultDevPerc;
			}

			// Each threshold control is given the range -200 to 200.
			mctrlWarning = new clsNumericCtrl();
			mctrlWarning.Setup(this.nudWarning, intWarn, -200, 200);
			
			mctrlFail = new clsNumericCtrl();
			mctrlFail.Setup(this.nudFail, intFail, -200, 200);
			
			mctrlChange = new clsNumericCtrl();
			mctrlChange.Setup(this.nudChange, intChange, -200, 200);
			
			mctrlDev = new clsNumericCtrl();
			mctrlDev.Setup(this.nudDev, intDev, -200, 200);

			// Clears any hint and repaints the 12-pixel strip above txtSite; with txtSite at top
			// 52, the strip spans y 40 to 52 and is 148 wide.
			mstrSiteOpsion = "";
			this.Invalidate(new Rectangle(txtSite.Left, (txtSite.Top - 12), txtSite.Width, 12));

			if (this.mclsString != null)
			{
				// An existing record that already has a site starts at the name box; every other
				// case starts at the site box.
				if (this.mclsString.ID > 0 && this.txtSite.Text != "")
					this.txtString.Focus();
				else
					this.txtSite.Focus();
			}
			else
				this.txtSite.Focus();

			if (mobjANKeypad != null)
				mobjANKeypad.AlphaMode = true;
			
			utility.gobjSystem.ResetActivityTimer();
			
            //Bring form to the front
            this.BringToFront();
		}

		private void mnuClose_Click(object sender, System.EventArgs e)
		{
			// The form closes only after a successful save; a refused save leaves it open with
			// focus on the field at fault.
			if (SaveString())
			{
				this.DialogResult = DialogResult.OK;
				utility.gobjSystem.ResetActivityTimer();
				this.Close();
			}
		}

		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			// Closes without saving anything.
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void mnuNew_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if (SaveString())
			{
				// Clearing mclsString makes the next save build a new clsString(0). Site, baseline
				// and thresholds stay on screen, so several strings for one site can be entered in
				// a row.
				this.mclsString = null;
				this.txtString.Text = "";
				this.txtString.Focus();
				if (mobjANKeypad != null)
					mobjANKeypad.AlphaMode = true;
			}
			
			utility.gobjSystem.ResetActivityTimer();
		}
		
		/// <summary>
		/// Returns true only after the store call succeeded and the matching tests were updated;
		/// each false path has already shown a message.
		/// </summary>
		private bool SaveString()
		{
			try
			{
				// A name of only spaces counts as empty.
				if (this.txtString.Text.Trim().Length <= 0)
				{
					MessageBox.Show(utility.GetGlobalString("Please enter a descriptive string name first."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					this.txtString.Focus();
					if (mobjANKeypad != null)
						mobjANKeypad.AlphaMode = true;
					return false;
				}
					
				// An empty baseline is allowed and saved as 0; any other text must pass
				// IsValidNumber.
				if (this.txtBaseline.Text != "" && !utility.IsValidNumber(this.txtBaseline.Text))
				{
					MessageBox.Show(utility.GetGlobalString("Please enter a valid baseline value."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					this.txtBaseline.Focus();
					if (mobjANKeypad != null)
						mobjANKeypad.AlphaMode = false;
					return false;
				}
				
				// The entered values become the defaults for the next new string; this happens
				// before the duplicate check and the store call, so a save refused below still
				// changes them.
				utility.gobjInfo.DefaultBaseline = ((this.txtBaseline.Text == "") ? 0 : utility.StringToNumber(this.txtBaseline.Text));
				utility.gobjInfo.DefaultWarnPerc = mctrlWarning.GetValue();
				utility.gobjInfo.DefaultFailPerc = mctrlFail.GetValue();
				utility.gobjInfo.DefaultChangePerc = mctrlChange.GetValue();
				utility.gobjInfo.DefaultDevPerc = mctrlDev.GetValue();

				if (mclsString == null)
					mclsString = new clsString(0);

				// Trailing spaces are ignored, so "Pump " and "Pump" at the same site clash. A
				// record with the same ID is skipped, so an edited record never clashes with
				// itself.
				foreach (clsString objCheck in utility.gobjConfigStrings.AllStrings(false))
				{
					if ((objCheck.Name.TrimEnd() == this.txtString.Text.TrimEnd()) &&
						(objCheck.Site.TrimEnd() == this.txtSite.Text.TrimEnd()) &&
						(objCheck.ID != mclsString.ID))
					{
						MessageBox.Show(utility.GetGlobalString("There already exists a string with the same name and site."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
						this.txtString.Focus();
						if (mobjANKeypad != null)
							mobjANKeypad.AlphaMode = true;
						return false;
					}
				}
					
				// FixPath is applied to the stored values, while the duplicate check above
				// compared the raw trimmed text.
				mclsString.Site = utility.FixPath(this.txtSite.Text);
				mclsString.Name = utility.FixPath(this.txtString.Text);
				mclsString.Baseline = ((this.txtBaseline.Text == "") ? 0 : utility.StringToNumber(this.txtBaseline.Text));
				mclsString.WarnPerc = mctrlWarning.GetValue();
				mclsString.FailPerc = mctrlFail.GetValue();
				mclsString.ChangePerc = mctrlChange.GetValue();
				mclsString.DevPerc = mctrlDev.GetValue();

				// ID 0 means the record has not been stored yet, so it is added; any other ID is
				// modified in place.
				if (mclsString.ID == 0)
				{
					if (!utility.gobjConfigStrings.AddString(mclsString))
					{
						MessageBox.Show(utility.GetGlobalString("Could not save string information."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
						this.txtString.Focus();
						if (mobjANKeypad != null)
							mobjANKeypad.AlphaMode = true;
						return false;
					}
				}
				else
				{
					if (!utility.gobjConfigStrings.ModifyString(mclsString))
					{
						MessageBox.Show(utility.GetGlobalString("Could not save string information."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
						this.txtString.Focus();
						if (mobjANKeypad != null)
							mobjANKeypad.AlphaMode = true;
						return false;
					}
				}

				// Propagates the new baseline and thresholds to existing tests for this site and
				// name.
				UpdateStringTests();
				return true;
			}
			catch(Exception E)
			{
				// Any exception during the save is reported with its message appended, and the
				// form stays open.
				MessageBox.Show(utility.GetGlobalString("Could not save string information.") + " " + E.Message, utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}
		}

		/// <summary>
		/// Reacts only when the right key came from txtSite, clearing the hint and its strip.
		/// </summary>
		private void OnRightKey(System.Object sender)
		{
			if (sender == txtSite)
			{
				mstrSiteOpsion = "";
				this.Invalidate(new Rectangle(txtSite.Left, (txtSite.Top - 12), txtSite.Width, 12));
			}
		}

		/// <summary>
		/// Removes the right-key handler and drops the keypad reference.
		/// </summary>
		private void frmConfigureString_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (mobjANKeypad != null)
				mobjANKeypad.ERightPressed -= new clsANKeypad.RightPressed(this.OnRightKey);
			mobjANKeypad = null;
		}

		/// <summary>
		/// Looks up the closest site for the trimmed text, or clears the hint when that text is
		/// empty, then repaints the strip; errors are logged, not shown.
		/// </summary>
		private void txtSite_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				if (txtSite.Text.TrimEnd().Length > 0)
					mstrSiteOpsion = utility.gobjConfigStrings.FindClosestSite(this.txtSite.Text.TrimEnd());
				else
					mstrSiteOpsion = "";
				
				this.Invalidate(new Rectangle(txtSite.Left, (txtSite.Top - 12), txtSite.Width, 12));
			}
			catch(Exception E)
			{
				utility.LogError("frmConfigureString.txtSite_TextChanged", E.Message);
			}
		}

		/// <summary>
		/// The hint is drawn only when the clip rectangle contains the whole strip. A non-empty
		/// hint is drawn as "..." + site + "?" in 8-point text, and an empty one is erased with
		/// white. The numeric frames are drawn on every paint.
		/// </summary>
		private void frmConfigureString_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			SolidBrush recBrush;
			Font fntText;

			if (e.ClipRectangle.Contains(new Rectangle(txtSite.Left, (txtSite.Top - 12), txtSite.Width, 12)))
			{
				if (mstrSiteOpsion != null && mstrSiteOpsion != "")
				{
					recBrush = new SolidBrush(Color.Black);
					fntText = new Font("Verdana", 8, FontStyle.Regular);
					e.Graphics.DrawString("..." + mstrSiteOpsion + "?", fntText, recBrush, txtSite.Left, (txtSite.Top - 12));
				}
				else
				{
					recBrush = new SolidBrush(Color.White);
					e.Graphics.FillRectangle(recBrush, new Rectangle(txtSite.Left, (txtSite.Top - 12), txtSite.Width, 12));
				}
			}

			Pen objPen = new Pen(Color.Black);
			clsNumericCtrl.Draw(this.nudWarning, e.Graphics, objPen);
			clsNumericCtrl.Draw(this.nudFail, e.Graphics, objPen);
			clsNumericCtrl.Draw(this.nudChange, e.Graphics, objPen);
			clsNumericCtrl.Draw(this.nudDev, e.Graphics, objPen);
		}

		/// <summary>
		/// Leaving the site box removes the hint.
		/// </summary>
		private void txtSite_LostFocus(object sender, System.EventArgs e)
		{
			mstrSiteOpsion = "";
			this.Invalidate(new Rectangle(txtSite.Left, (txtSite.Top - 12), txtSite.Width, 12));
		}
		
		/// <summary>
		/// Matches tests by exact Site and Name against the stored values, which are after FixPath.
		/// It loads each matching test from its file, copies the five values and saves it; tests
		/// that do not load are skipped.
		/// </summary>
		private void UpdateStringTests()
		{
			Dalleno.CE.BITE3.clsStringTest objSTest;

			if (mclsString != null)
			{
				foreach(clsStringTestStub objCheck in utility.gobjConfigStrings.AllTests)
				{
					if ((mclsString.Site == objCheck.Site) && (mclsString.Name == objCheck.String))
					{
						objSTest = new clsStringTest(objCheck.FilePath);
						if (objSTest.Loaded)
						{
							objSTest.Baseline = mclsString.Baseline;
							objSTest.WarnPerc = mclsString.WarnPerc;
							objSTest.FailPerc = mclsString.FailPerc;
							objSTest.ChangePerc = mclsString.ChangePerc;
							objSTest.DevPerc = mclsString.DevPerc;
				
							objSTest.SaveStringTest(false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Enter cycles focus from site to name, baseline, warning, fail, change, deviation and
		/// back to site; each handler also resets the activity timer.
		/// </summary>
		private void txtSite_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				mobjANKeypad.AlphaMode = true;
				this.txtString.Focus();						
			}
		}

		private void txtString_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				// The baseline is numeric, so the keypad leaves alpha mode before focus moves
				// there.
				mobjANKeypad.AlphaMode = false;
				this.txtBaseline.Focus();
			}
		}

		private void txtBaseline_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
				this.nudWarning.Focus();
		}

		private void nudWarning_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
				this.nudFail.Focus();
		}

		private void nudFail_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
				this.nudChange.Focus();
		}

		private void nudChange_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
				this.nudDev.Focus();
		}

		private void nudDev_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				// The cycle wraps back to the site box in alpha mode.
				mobjANKeypad.AlphaMode = true;
				this.txtSite.Focus();						
			}
		}

	}
}
