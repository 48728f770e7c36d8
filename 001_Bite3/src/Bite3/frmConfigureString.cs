using System;
using System.Drawing;
using System.Windows.Forms;


namespace Bite3
{	
	/// <summary>
	/// This screen adds or edits one named string at a site, with a baseline in milliohms and
	/// warning, fail, change and deviation limits as percentages. Return moves focus site, name,
	/// baseline, warning, fail, change, deviation, then back to site. The keypad switches to alpha
	/// mode for the text boxes and to numeric mode for the baseline.
	/// </summary>
	public class frmConfigureString : Form 
	{
		private MainMenu mainMenu1;
		private MenuItem mnuClose;
		private MenuItem mnuNew;
		private TextBox txtSite;
		private Label label2;
		private Label label3;
		private Label label4;
		private Label label5;
		private TextBox txtString;
		private TextBox txtBaseline;
		private Label lblHeader;
		private MenuItem mnuCancel;
		private MenuItem menuItem2;
		private Label label6;
		public MenuItem mnuMain;
		private Label label1;
		private Label lblBaseline;
		private TextBox nudWarning;
		private TextBox nudFail;
		private TextBox nudChange;
		private TextBox nudDev;
		private Label label7;
		private Label label8;
		private Label label9;
		private Label label10;
		private Label label11;

		private clsNumericCtrl mctrlWarning;
		private clsNumericCtrl mctrlFail;
		private clsNumericCtrl mctrlChange;
		private clsNumericCtrl mctrlDev;
		/// <summary>
		/// The caller sets this before the form loads. Null means a new string seeded from the
		/// system defaults. ID 0 also means new, and ID greater than 0 means an existing string to
		/// modify.
		/// </summary>
		public clsString mclsString;
		private clsANKeypad mobjANKeypad;
		/// <summary>
		/// This holds the closest matching site name shown above the site box. An empty string
		/// means nothing is shown.
		/// </summary>
		private string mstrSiteOpsion;

		//This function is the class constructor
		public frmConfigureString()
		{
			//Initialize the screen controls.
			InitializeComponent();
		}


		//This function disposes of the current instance of the class.
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}


		//This function initializes the screen controls.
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
			// 
			// txtSite
			// 
			this.txtSite.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.txtSite.Location = new System.Drawing.Point(140, 52);
			this.txtSite.Size = new System.Drawing.Size(148, 22);
			this.txtSite.Text = "";
			this.txtSite.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSite_KeyDown);
			this.txtSite.LostFocus += new System.EventHandler(this.txtSite_LostFocus);
			this.txtSite.TextChanged += new System.EventHandler(this.txtSite_TextChanged);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(20, 53);
			this.label1.Size = new System.Drawing.Size(112, 20);
			this.label1.Text = "Site:";
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnuMain);
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.mnuNew);
			this.mnuMain.MenuItems.Add(this.mnuClose);
			this.mnuMain.MenuItems.Add(this.menuItem2);
			this.mnuMain.MenuItems.Add(this.mnuCancel);
			this.mnuMain.Text = "Configure | Strings | New";
			// 
			// mnuNew
			// 
			this.mnuNew.Text = "Save and New";
			this.mnuNew.Click += new System.EventHandler(this.mnuNew_Click);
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
			// txtString
			// 
			this.txtString.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.txtString.Location = new System.Drawing.Point(140, 76);
			this.txtString.Size = new System.Drawing.Size(148, 22);
			this.txtString.Text = "";
			this.txtString.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtString_KeyDown);
			// 
			// txtBaseline
			// 
			this.txtBaseline.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.txtBaseline.Location = new System.Drawing.Point(140, 100);
			this.txtBaseline.Size = new System.Drawing.Size(104, 22);
			this.txtBaseline.Text = "";
			this.txtBaseline.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtBaseline_KeyDown);
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(20, 80);
			this.label2.Size = new System.Drawing.Size(112, 20);
			this.label2.Text = "String name:";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(20, 104);
			this.label3.Size = new System.Drawing.Size(112, 20);
			this.label3.Text = "Baseline:";
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.label4.Location = new System.Drawing.Point(20, 132);
			this.label4.Size = new System.Drawing.Size(112, 20);
			this.label4.Text = "Warning:";
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.label5.Location = new System.Drawing.Point(20, 156);
			this.label5.Size = new System.Drawing.Size(112, 20);
			this.label5.Text = "Fail:";
			// 
			// lblHeader
			// 
			this.lblHeader.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold);
			this.lblHeader.Location = new System.Drawing.Point(4, 28);
			this.lblHeader.Size = new System.Drawing.Size(312, 20);
			this.lblHeader.Text = "Enter New String Information";
			this.lblHeader.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label6
			// 
			this.label6.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.label6.Location = new System.Drawing.Point(20, 180);
			this.label6.Size = new System.Drawing.Size(112, 20);
			this.label6.Text = "Change:";
			// 
			// lblBaseline
			// 
			this.lblBaseline.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblBaseline.Location = new System.Drawing.Point(248, 104);
			this.lblBaseline.Size = new System.Drawing.Size(40, 17);
			this.lblBaseline.Text = "mO";
			this.lblBaseline.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label7
			// 
			this.label7.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.label7.Location = new System.Drawing.Point(20, 204);
			this.label7.Size = new System.Drawing.Size(112, 20);
			this.label7.Text = "Deviation:";
			// 
			// nudWarning
			// 
			this.nudWarning.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.nudWarning.Location = new System.Drawing.Point(140, 128);
			this.nudWarning.ReadOnly = true;
			this.nudWarning.Size = new System.Drawing.Size(72, 22);
			this.nudWarning.Text = "";
			this.nudWarning.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudWarning_KeyDown);
			// 
			// nudFail
			// 
			this.nudFail.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.nudFail.Location = new System.Drawing.Point(140, 152);
			this.nudFail.ReadOnly = true;
			this.nudFail.Size = new System.Drawing.Size(72, 22);
			this.nudFail.Text = "";
			this.nudFail.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudFail_KeyDown);
			// 
			// nudChange
			// 
			this.nudChange.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.nudChange.Location = new System.Drawing.Point(140, 176);
			this.nudChange.ReadOnly = true;
			this.nudChange.Size = new System.Drawing.Size(72, 22);
			this.nudChange.Text = "";
			this.nudChange.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudChange_KeyDown);
			// 
			// nudDev
			// 
			this.nudDev.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.nudDev.Location = new System.Drawing.Point(140, 200);
			this.nudDev.ReadOnly = true;
			this.nudDev.Size = new System.Drawing.Size(72, 22);
			this.nudDev.Text = "";
			this.nudDev.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nudDev_KeyDown);
			// 
			// label8
			// 
			this.label8.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.label8.Location = new System.Drawing.Point(232, 132);
			this.label8.Size = new System.Drawing.Size(20, 20);
			this.label8.Text = "%";
			// 
			// label9
			// 
			this.label9.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.label9.Location = new System.Drawing.Point(232, 156);
			this.label9.Size = new System.Drawing.Size(20, 20);
			this.label9.Text = "%";
			// 
			// label10
			// 
			this.label10.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.label10.Location = new System.Drawing.Point(232, 180);
			this.label10.Size = new System.Drawing.Size(20, 20);
			this.label10.Text = "%";
			// 
			// label11
			// 
			this.label11.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.label11.Location = new System.Drawing.Point(232, 204);
			this.label11.Size = new System.Drawing.Size(20, 20);
			this.label11.Text = "%";
			// 
			// frmConfigureString
			// 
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


		#region EventHandlers

		//This function performs screen load events.
		private void frmConfigureSitesStrings_Load(object sender, EventArgs e)
		{
			//Allocate keypad.
			mobjANKeypad = new clsANKeypad(true);
			// This handler is removed again in the Closing event, so the keypad keeps no reference
			// to a closed form.
			mobjANKeypad.ERightPressed += new clsANKeypad.RightPressed(OnRightKey);
			mobjANKeypad.Setup(txtSite);
			mobjANKeypad.Setup(txtString);
			mobjANKeypad.Setup(txtBaseline);

			//Update the format of variable text.
			lblBaseline.Text = "m" + Convert.ToChar(937);

			//Update the language of the labels.
			label1.Text = utility.GetGlobalString("Site:");
			// Menu and label text is passed through the global string table at load, so the
			// English designer text is only used when no translation exists.
			mnuNew.Text = utility.GetGlobalString("Save and New");
			mnuClose.Text = utility.GetGlobalString("Save and Close");
			mnuCancel.Text = utility.GetGlobalString("Cancel and Close");
			label2.Text = utility.GetGlobalString("String name:");
			label3.Text = utility.GetGlobalString("Baseline:");
			label4.Text = utility.GetGlobalString("Warning:");
			label5.Text = utility.GetGlobalString("Fail:");
			label6.Text = utility.GetGlobalString("Change:");
			label7.Text = utility.GetGlobalString("Deviation:");

			//Check if the specified string is not null.
			int intWarn;
			// Each of these is assigned in both branches below, from the string when one is given
			// or from the system defaults otherwise.
			int intFail;
			int intChange;
			int intDev;
			// For an existing string, "Save and New" is removed. That menu item clears mclsString
			// after saving, which would make the next save add a new record instead of modifying
			// this one.
			if(mclsString != null)
			{
				//Check if the string is an existing one.
				if(mclsString.ID > 0)
				{
					//Remove the new menu entry.
					mnuMain.MenuItems.Remove(mnuNew);

					//Update the header label.
					lblHeader.Text = utility.GetGlobalString("Modify String Information");
				}
				else
				{
					//Update the header label.
					lblHeader.Text = utility.GetGlobalString("Enter New String Information");
				}

				//Update the screen with the information.
				txtSite.Text = mclsString.Site;
				// The site and name are shown as stored, that is, after FixPath was applied when
				// they were last saved.
				txtString.Text = mclsString.Name;
				// A baseline of 0 is shown as an empty box, and an empty box is saved back as 0.
				// So "no baseline" and 0 round-trip as the same value.
				txtBaseline.Text = mclsString.Baseline == 0.0F ? "" : utility.FormatNumber(mclsString.Baseline, enuUnits.None, true);
				intWarn = mclsString.WarnPerc;
				intFail = mclsString.FailPerc;
				intChange = mclsString.ChangePerc;
				intDev = mclsString.DevPerc;
			}
			else
			{
				//Update the header label.
				lblHeader.Text = utility.GetGlobalString("Enter New String Information");

				//Update the screen with the information.
				txtSite.Text = "";
				txtString.Text = "";
				// A new string starts from the values last saved on any string, because every
				// successful validation writes these defaults.
				txtBaseline.Text = utility.gobjInfo.DefaultBaseline == 0.0F ? "" : utility.FormatNumber(utility.gobjInfo.DefaultBaseline, enuUnits.None, true);
				intWarn = utility.gobjInfo.DefaultWarnPerc;
				intFail = utility.gobjInfo.DefaultFailPerc;
				intChange = utility.gobjInfo.DefaultChangePerc;
				intDev= utility.gobjInfo.DefaultDevPerc;
			}

			//Create the control classes.
			this.mctrlWarning = new clsNumericCtrl();
			// Each percentage limit is confined to -200 through 200. A stored value outside that
			// range is handed to the control as it is.
			this.mctrlWarning.Setup(this.nudWarning, intWarn, -200, 200);
			this.mctrlFail = new clsNumericCtrl();
			this.mctrlFail.Setup(this.nudFail, intFail, -200, 200);
			this.mctrlChange = new clsNumericCtrl();
			this.mctrlChange.Setup(this.nudChange, intChange, -200, 200);
			this.mctrlDev = new clsNumericCtrl();
			this.mctrlDev.Setup(this.nudDev, intDev, -200, 200);

			//Update the site option.
			this.mstrSiteOpsion = "";
			// The 12-pixel strip just above the site box is where the suggested site is drawn.
			// Invalidating exactly that rectangle makes the Paint handler, which redraws the strip
			// only when the clip contains all of it, clear the old suggestion.
			this.Invalidate(new Rectangle(this.txtSite.Left, this.txtSite.Top - 12, this.txtSite.Width, 12));

			//Check if a string is specified.
			if(mclsString != null)
			{
				//Check if a site is specified.
				if(mclsString.ID > 0 && txtSite.Text != "")
				{
					//Select the string control.
					txtString.Focus();
				}
				else
				{
					//Select the site control.
					txtSite.Focus();
				}
			}
			else
			{
				//Select the site control.
				txtSite.Focus();
			}

			//Check if the system keypad has been allocated.
			if(mobjANKeypad != null)
			{
				//Set the keypad mode.
				mobjANKeypad.AlphaMode = true;
			}

			//Reset the system activity timer.
			utility.gobjSystem.ResetActivityTimer();

			//Bring the form to the front of the display.
			BringToFront();
		}


		//This function performs mnuClose_Click events.
		private void mnuClose_Click(object sender, EventArgs e)
		{
			//Check if the string information is saved.
			if(this.SaveString())
			{
				//Return with ok.
				DialogResult = DialogResult.OK;

				//Reset the system activity timer.
				utility.gobjSystem.ResetActivityTimer();

				//Close the form.
				Close();
			}
		}


		//This function performs mnuCancel_Click events.
		private void mnuCancel_Click(object sender, EventArgs e)
		{
			//Return with cancel.
			DialogResult = DialogResult.Cancel;

			//Close the form.
			Close();
		}


		//This function performs mnuNew_Click events.
		private void mnuNew_Click(object sender, EventArgs e)
		{
			//Reset the system activity timer.
			utility.gobjSystem.ResetActivityTimer();

			//Check if the string information is saved.
			if(this.SaveString())
			{
				//Clear the string class.
				mclsString = null;

				//Clear the string information from the screen.
				txtString.Text = "";

				//Select the string control.
				txtString.Focus();

				//Check if the system keypad has been allocated.
				if(mobjANKeypad != null)
				{
					//Set the keypad mode.
					mobjANKeypad.AlphaMode = true;
				}
			}

			//Reset the system activity timer.
			utility.gobjSystem.ResetActivityTimer();
		}


		//This function saves string information for the current string configuration.
		private bool SaveString()
		{
			//Save the string information.
			try
			{
				//Validate the contents of the string entry.
				if(this.txtString.Text.Trim().Length <= 0)
				{
					//Alert the user to the situation.
					MessageBox.Show(utility.GetGlobalString("Please enter a descriptive string name first."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

					//Select the string control.
					txtString.Focus();

					//Check if the system keypad has been allocated.
					if(mobjANKeypad != null)
					{
						//Set the keypad mode.
						mobjANKeypad.AlphaMode = true;
					}

					//Return with the error.
					return false;
				}
				// An empty baseline is accepted and means 0. Only non-empty text has to parse as a
				// number.
				if(txtBaseline.Text != "" && utility.IsValidNumber(txtBaseline.Text) == false)
				{
					//Alert the user to the situation.
					MessageBox.Show(utility.GetGlobalString("Please enter a valid baseline value."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

					//Select the baseline control.
					txtBaseline.Focus();

					//Check if the system keypad has been allocated.
					if(mobjANKeypad != null)
					{
						//Set the keypad mode.
						mobjANKeypad.AlphaMode = false;
					}

					//Return with the error.
					return false;
				}

				//Update the system defaults.
				utility.gobjInfo.DefaultBaseline = (this.txtBaseline.Text == "" ? 0.0F : utility.StringToNumber(this.txtBaseline.Text));
				// The defaults are written before the duplicate and save checks. Even a save that
				// is then rejected changes what the next new string starts with.
				utility.gobjInfo.DefaultWarnPerc = this.mctrlWarning.GetValue();
				utility.gobjInfo.DefaultFailPerc = this.mctrlFail.GetValue();
				utility.gobjInfo.DefaultChangePerc = this.mctrlChange.GetValue();
				utility.gobjInfo.DefaultDevPerc = this.mctrlDev.GetValue();

				//Check if there is a string class.
				if(mclsString == null)
				{
					//Allocate the string class.
					mclsString	= new clsString(0);
				}

				//Look through each string in the collection.
				foreach(clsString objString in utility.gobjConfigStrings.AllStrings(false))
				{
					//Check if the strings are the same.
					if(objString.Name.TrimEnd() == this.txtString.Text.TrimEnd() && objString.Site.TrimEnd() == this.txtSite.Text.TrimEnd() && objString.ID != mclsString.ID)
					{
						//Alert the user to the situation.
						MessageBox.Show(utility.GetGlobalString("There already exists a string with the same name and site."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

						//Select the string control.
						txtString.Focus();

						//Check if the system keypad has been allocated.
						if(mobjANKeypad != null)
						{
							//Set the keypad mode.
							mobjANKeypad.AlphaMode = true;
						}

						//Return with the error.
						return false;
					}
				}

				//Assign the string name to the string class.
				mclsString.Site = utility.FixPath(this.txtSite.Text);
				// The duplicate check above compares the raw box text with trailing spaces
				// removed, but what is stored has passed through FixPath. The name and site saved
				// here can therefore differ from the text that was checked. A new string has ID 0,
				// so for a new string the ID test above excludes no stored string.
				mclsString.Name = utility.FixPath(this.txtString.Text);
				// The same empty-means-0 rule as the defaults applies, so the string and the
				// defaults always get the same baseline value.
				mclsString.Baseline = (this.txtBaseline.Text == "" ? 0.0F : utility.StringToNumber(this.txtBaseline.Text));
				mclsString.WarnPerc = this.mctrlWarning.GetValue();
				mclsString.FailPerc = this.mctrlFail.GetValue();
				mclsString.ChangePerc = this.mctrlChange.GetValue();
				mclsString.DevPerc = this.mctrlDev.GetValue();

				//Check if the string exists.
				if(mclsString.ID == 0)
				{
					//Add the string class to the system.
					if(utility.gobjConfigStrings.AddString(mclsString) == false)
					{
						//Alert the user to the situation.
						MessageBox.Show(utility.GetGlobalString("Could not save string information."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

						//Select the string control.
						txtString.Focus();

						//Check if the system keypad has been allocated.
						if(mobjANKeypad != null)
						{
							//Set the keypad mode.
							mobjANKeypad.AlphaMode = true;
						}

						//Return with the error.
						return false;
					}
				}
				else
				{
					//Modify the string class in the system.
					if(utility.gobjConfigStrings.ModifyString(mclsString) == false)
					{
						//Alert the user to the situation.
						MessageBox.Show(utility.GetGlobalString("Could not save string information."), utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

						//Select the string control.
						txtString.Focus();

						//Check if the system keypad has been allocated.
						if(mobjANKeypad != null)
						{
							//Set the keypad mode.
							mobjANKeypad.AlphaMode = true;
						}

						//Return with the error.
						return false;
					}
				}

				//Check if the string test needs to be updated.
				this.UpdateStringTests();

				//Return with True.
				return true;
			}
			catch(Exception exc)
			{
				//Alert the user to the situation.
				MessageBox.Show(utility.GetGlobalString("Could not save string information.") + " " + exc.Message, utility.gobjInfo.Product, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

				//Return with False.
				return false;
			}
		}


		//This function performs OnRightKey events.
		private void OnRightKey(object sender)
		{
			//Check if the site control is selected.
			if(sender == this.txtSite)
			{
				//Clear the site option.
				this.mstrSiteOpsion = "";
				// Any right-key press from the site box drops the suggestion and repaints the
				// strip. This uses the same rectangle as Load, TextChanged and LostFocus; if they
				// differ, Paint's Contains test fails and stale text stays.
				this.Invalidate(new Rectangle(this.txtSite.Left, this.txtSite.Top - 12, this.txtSite.Width, 12));
			}
		}


		//This function performs frmConfigureString_Closing events.
		private void frmConfigureString_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//Check if the system keypad has been allocated.
			if(mobjANKeypad != null)
			{
				//Deallocate the ERightPressed event handler.
				mobjANKeypad.ERightPressed -= new clsANKeypad.RightPressed(OnRightKey);
			}

			//Deallocate resources.
			mobjANKeypad = null;
		}


		//This function performs txtSite_TextChanged events.
		private void txtSite_TextChanged(object sender, EventArgs e)
		{
			//Catch any errors that may occur.
			try
			{
				//Check if the site has a length.
				if(this.txtSite.Text.TrimEnd().Length > 0)
				{
					//Find the closest matching site.
					this.mstrSiteOpsion = utility.gobjConfigStrings.FindClosestSite(this.txtSite.Text.TrimEnd());
				}
				else
				{
					//Clear the site option.
					this.mstrSiteOpsion = "";
				}

				//Update the site option area.
				this.Invalidate(new Rectangle(this.txtSite.Left, this.txtSite.Top - 12, this.txtSite.Width, 12));
			}
			catch(Exception exc)
			{
				//Send the message text to be logged.
				utility.LogError("frmConfigureString.txtSite_TextChanged", exc.Message);
			}
		}


		//This function performs frmConfigureString_Paint events.
		private void frmConfigureString_Paint(object sender, PaintEventArgs e)
		{
			//Check if the site is bing repainted.
			if(e.ClipRectangle.Contains(new Rectangle(this.txtSite.Left, this.txtSite.Top - 12, this.txtSite.Width, 12)))
			{
				//Check if there is site option.
				if(this.mstrSiteOpsion != null && this.mstrSiteOpsion != "")
				{
					//Draw the site option.
					SolidBrush brsSiteOpsion = new SolidBrush(Color.Black);
					// Paint draws the suggestion as "...name?" only when mstrSiteOpsion is
					// non-empty. Otherwise it fills the strip with white, so an empty or null
					// option always erases the previous text.
					Font fnt = new Font("Verdana", 8F, FontStyle.Regular);
					e.Graphics.DrawString("..." + this.mstrSiteOpsion + "?", fnt, brsSiteOpsion, this.txtSite.Left, this.txtSite.Top - 12);
				}
				else
				{
					//Clear the area.
					SolidBrush brsClear = new SolidBrush(Color.White);
					e.Graphics.FillRectangle(brsClear, new Rectangle(this.txtSite.Left, this.txtSite.Top - 12, this.txtSite.Width, 12));
				}
			}

			//Repaint the numeric management area.
			Pen penBlack = new Pen(Color.Black);
			// The numeric boxes are read-only text boxes. Their frames are drawn by clsNumericCtrl
			// on every paint of the form, not only when the site strip is repainted.
			clsNumericCtrl.Draw(nudWarning, e.Graphics, penBlack);
			clsNumericCtrl.Draw(nudFail, e.Graphics, penBlack);
			clsNumericCtrl.Draw(nudChange, e.Graphics, penBlack);
			clsNumericCtrl.Draw(nudDev, e.Graphics, penBlack);
		}


		//This function performs txtSite_LostFocus events.
		private void txtSite_LostFocus(object sender, EventArgs e)
		{
			//Clear the site option.
			this.mstrSiteOpsion = "";
			// Leaving the site box hides the suggestion, so it is visible only while the site is
			// being typed.
			this.Invalidate(new Rectangle(this.txtSite.Left, this.txtSite.Top - 12, this.txtSite.Width, 12));
		}

		#endregion


		//This function updates the string test details if needed.
		private void UpdateStringTests()
		{
			//Check if there is a string.
			if(mclsString != null)
			{
				//Look through each string test in the collection.
				foreach(clsStringTestStub objTest in utility.gobjConfigStrings.AllTests)
				{
					//Check if this test applies to the string.
					if(mclsString.Site == objTest.Site && mclsString.Name == objTest.String)
					{
						//Load the string test.
						clsStringTest objStringTest = new clsStringTest(objTest.FilePath);
						// A test file that fails to load is skipped without any message, and the
						// save still reports success.
						if(objStringTest.Loaded)
						{
							//Update the string test with the string settings.
							objStringTest.Baseline = mclsString.Baseline;
							// Only tests whose site and name exactly equal the stored FixPath
							// values are updated. The match is case-sensitive and has no trimming,
							// so tests recorded under a differently spelled name keep their old
							// limits.
							objStringTest.WarnPerc = mclsString.WarnPerc;
							objStringTest.FailPerc = mclsString.FailPerc;
							objStringTest.ChangePerc = mclsString.ChangePerc;
							objStringTest.DevPerc = mclsString.DevPerc;

							//Save the updated string test to flash.
							objStringTest.SaveStringTest(false);
						}
					}
				}
			}
		}


		#region KeypadHandlers

		//This function performs txtSite_KeyDown events.
		private void txtSite_KeyDown(object sender, KeyEventArgs e)
		{
			//Reset the system activity timer.
			 utility.gobjSystem.ResetActivityTimer();

			//Check the type of key that was pressed.
			if(e.KeyCode == Keys.Return)
			{
				//Set the keypad mode.
				mobjANKeypad.AlphaMode = true;

				//Select the string control.
				txtString.Focus();
			}
		}


		//This function performs txtString_KeyDown events.
		private void txtString_KeyDown(object sender, KeyEventArgs e)
		{
			//Reset the system activity timer.
			utility.gobjSystem.ResetActivityTimer();

			//Check the type of key that was pressed.
			if(e.KeyCode == Keys.Return)
			{
				//Set the keypad mode.
				mobjANKeypad.AlphaMode = false;

				//Select the baseline control.
				txtBaseline.Focus();
			}
		}


		//This function performs txtBaseline_KeyDown events.
		private void txtBaseline_KeyDown(object sender, KeyEventArgs e)
		{
			//Reset the system activity timer.
			utility.gobjSystem.ResetActivityTimer();

			//Check the type of key that was pressed.
			if(e.KeyCode == Keys.Return)
			{
				//Select the string warn control.
				this.nudWarning.Focus();
			}
		}


		//This function performs nudWarning_KeyDown events.
		private void nudWarning_KeyDown(object sender, KeyEventArgs e)
		{
			//Reset the system activity timer.
			utility.gobjSystem.ResetActivityTimer();

			//Check the type of key that was pressed.
			if(e.KeyCode == Keys.Return)
			{
				//Select the fail control.
				nudFail.Focus();
			}
		}


		//This function performs nudFail_KeyDown events.
		private void nudFail_KeyDown(object sender, KeyEventArgs e)
		{
			//Reset the system activity timer.
			utility.gobjSystem.ResetActivityTimer();

			//Check the type of key that was pressed.
			if(e.KeyCode == Keys.Return)
			{
				//Select the change control.
				nudChange.Focus();
			}
		}
		

		//This function performs nudChange_KeyDown events.
		private void nudChange_KeyDown(object sender, KeyEventArgs e)
		{
			//Reset the system activity timer.
			utility.gobjSystem.ResetActivityTimer();

			//Check the type of key that was pressed.
			if(e.KeyCode == Keys.Return)
			{
				//Select the deviation control.
				nudDev.Focus();
			}
		}

		
		//This function performs nudDev_KeyDown events.
		private void nudDev_KeyDown(object sender, KeyEventArgs e)
		{
			//Reset the system activity timer.
			utility.gobjSystem.ResetActivityTimer();

			//Check the type of key that was pressed.
			if(e.KeyCode == Keys.Return)
			{
				//Set the keypad mode.
				mobjANKeypad.AlphaMode = true;

				//Select the site control.
				txtSite.Focus();
			}
		}

		#endregion
	}
}
