/*
 * Lets the user change four display settings held on utility.gobjInfo: temperature units,
 * language, date format and decimal symbol. Load creates one clsDomainCtrl per read-only text box
 * from the current value and its option list. Paint draws each box through clsDomainCtrl.Draw, and
 * Enter moves focus round the four boxes in a cycle. Save reads each control back, turns the
 * language index into a culture name, backs up and saves the settings, then applies the culture.
 * Cancel closes without writing to gobjInfo. Key presses in the boxes also reset the activity
 * timer.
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
	/// Summary description for frmConfigureDisplay.
	/// </summary>
	public class frmConfigureDisplay : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem mnuClose;
		private System.Windows.Forms.MenuItem MenuItem2;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.Label lblTempUnits;
		private System.Windows.Forms.Label lblLanguages;
		private System.Windows.Forms.Label lblDateFormat;
		private System.Windows.Forms.Label lblDecimal;
		private System.Windows.Forms.TextBox udTempUnits;
		private System.Windows.Forms.TextBox udLanguages;
		private System.Windows.Forms.TextBox udDateFormat;
		private System.Windows.Forms.TextBox udDecimal;
		private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>
		/// Created in Load, one per text box, and read back with GetValue when the user saves.
		/// </summary>
		private clsDomainCtrl mctrlTempUnits;
		private clsDomainCtrl mctrlLanguages;
		private clsDomainCtrl mctrlDateFormat;
		private clsDomainCtrl mctrlDecimal;

		public frmConfigureDisplay()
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

		#region Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.mnuClose = new System.Windows.Forms.MenuItem();
			this.MenuItem2 = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.lblTempUnits = new System.Windows.Forms.Label();
			this.lblLanguages = new System.Windows.Forms.Label();
			this.lblDateFormat = new System.Windows.Forms.Label();
			this.lblDecimal = new System.Windows.Forms.Label();
			this.udTempUnits = new System.Windows.Forms.TextBox();
			this.udLanguages = new System.Windows.Forms.TextBox();
			this.udDateFormat = new System.Windows.Forms.TextBox();
			this.udDecimal = new System.Windows.Forms.TextBox();

			//****
			// mainMenu1
			//****
			this.mainMenu1.MenuItems.Add(this.menuItem1);

			//****
			// menuItem1
			//****
			this.menuItem1.MenuItems.Add(this.mnuClose);
			this.menuItem1.MenuItems.Add(this.MenuItem2);
			this.menuItem1.MenuItems.Add(this.mnuCancel);
			this.menuItem1.Text = "Configure | Display";

			//****
			// mnuClose
			//****
			this.mnuClose.Text = "Save and Close";
			this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);

			//****
			// MenuItem2
			//****
			this.MenuItem2.Text = "-";

			//****
			// mnuCancel
			//****
			this.mnuCancel.Text = "Cancel and Close";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);

			//****
			// lblTempUnits
			//****
			this.lblTempUnits.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblTempUnits.Location = new System.Drawing.Point(16, 40);
			this.lblTempUnits.Size = new System.Drawing.Size(148, 15);
			this.lblTempUnits.Text = "Temperature Units:";

			//****
			// lblLanguages
			//****
			this.lblLanguages.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblLanguages.Location = new System.Drawing.Point(16, 68);
			this.lblLanguages.Size = new System.Drawing.Size(96, 15);
			this.lblLanguages.Text = "Language:";

			//****
			// lblDateFormat
			//****
			this.lblDateFormat.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblDateFormat.Location = new System.Drawing.Point(16, 96);
			this.lblDateFormat.Size = new System.Drawing.Size(124, 15);
			this.lblDateFormat.Text = "Date Format:";

			//****
			// lblDecimal
			//****
			this.lblDecimal.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblDecimal.Location = new System.Drawing.Point(16, 124);
			this.lblDecimal.Size = new System.Drawing.Size(140, 15);
			this.lblDecimal.Text = "Decimal Symbol:";

			//****
			// udTempUnits
			//****
			this.udTempUnits.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.udTempUnits.Location = new System.Drawing.Point(164, 36);
			this.udTempUnits.ReadOnly = true;
			this.udTempUnits.Size = new System.Drawing.Size(28, 22);
			this.udTempUnits.Text = "";
			this.udTempUnits.KeyDown += new System.Windows.Forms.KeyEventHandler(this.udTempUnits_KeyDown);

			//****
			// udLanguages
			//****
			this.udLanguages.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.udLanguages.Location = new System.Drawing.Point(112, 64);
			this.udLanguages.ReadOnly = true;
			this.udLanguages.Size = new System.Drawing.Size(108, 22);
			this.udLanguages.Text = "";
			this.udLanguages.KeyDown += new System.Windows.Forms.KeyEventHandler(this.udLanguages_KeyDown);

			//****
			// udDateFormat
			//****
			this.udDateFormat.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.udDateFormat.Location = new System.Drawing.Point(140, 92);
			this.udDateFormat.ReadOnly = true;
			this.udDateFormat.Size = new System.Drawing.Size(152, 22);
			this.udDateFormat.Text = "";
			this.udDateFormat.KeyDown += new System.Windows.Forms.KeyEventHandler(this.udDateFormat_KeyDown);

			//****
			// udDecimal
			//****
			this.udDecimal.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.udDecimal.Location = new System.Drawing.Point(156, 120);
			this.udDecimal.ReadOnly = true;
			this.udDecimal.Size = new System.Drawing.Size(28, 22);
			this.udDecimal.Text = "";
			this.udDecimal.KeyDown += new System.Windows.Forms.KeyEventHandler(this.udDecimal_KeyDown);

			this.FormBorderStyle = FormBorderStyle.None;
			this.Text = "frmConfigureDisplay";
			this.ClientSize = new System.Drawing.Size(320, 332);
			this.ControlBox = false;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.udDecimal);
			this.Controls.Add(this.udDateFormat);
			this.Controls.Add(this.udLanguages);
			this.Controls.Add(this.udTempUnits);
			this.Controls.Add(this.lblDecimal);
			this.Controls.Add(this.lblDateFormat);
			this.Controls.Add(this.lblLanguages);
			this.Controls.Add(this.lblTempUnits);

			this.Load += new System.EventHandler(this.frmConfigureDisplay_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmConfigureDisplay_Paint);
		}
		#endregion

		private void mnuClose_Click(object sender, System.EventArgs e)
		{
			try
			{
				utility.gobjInfo.DateFormat = mctrlDateFormat.GetValue();
				utility.gobjInfo.DecimalSeparator = mctrlDecimal.GetValue();
				utility.gobjInfo.Temperature = mctrlTempUnits.GetValue();
                // The language control holds a position in CultureOptions, not a name. For
                // example, value 2 stores CultureOptions[2].Name. When there are no options this
                // is skipped and Culture keeps its old value.
                if (utility.gobjInfo.CultureOptions != null)
                {
                    int index = mctrlLanguages.GetValue();
                    utility.gobjInfo.Culture = utility.gobjInfo.CultureOptions[index].Name;
                }
				// The new values are backed up and saved before SetCultureInfo applies the chosen
				// culture to the running program.
				utility.gobjInfo.Backup();
				utility.gobjInfo.Save();
                utility.SetCultureInfo();
				utility.LogUserAction("Instrument","Changing display configuration");
				utility.gobjSystem.ResetActivityTimer();
			}
			catch (Exception ex)
			{
				// On any failure the error is logged and the form still closes. Values already
				// assigned to gobjInfo stay in memory but may not have been saved.
				utility.LogError("frmConfigureDisplay.btnOK_Click",
					ex.Message);
			}
			
			this.Close();
		}

		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
            utility.gobjSystem.ResetActivityTimer();
			this.Close();
		}


		private void frmConfigureDisplay_Load(object sender, System.EventArgs e)
		{
			try 
			{
				menuItem1.Text = utility.MenuTitle("Configure","Display");
				mnuClose.Text = utility.GetGlobalString("Save and Close");
				mnuCancel.Text = utility.GetGlobalString("Cancel and Close");
				lblTempUnits.Text = utility.GetGlobalString("Temperature Units:");
				lblLanguages.Text = utility.GetGlobalString("Language:");
				lblDateFormat.Text = utility.GetGlobalString("Date Format:");
				lblDecimal.Text = utility.GetGlobalString("Decimal Symbol:");

				mctrlTempUnits = new clsDomainCtrl();
				mctrlTempUnits.Setup(udTempUnits,utility.gobjInfo.Temperature,
					utility.gobjInfo.mcolTempUnitsItems);

				mctrlLanguages = new clsDomainCtrl();
                // Finds the position of the current culture. For example, with options en, fr, de
                // and Culture fr, the loop stops at index 1. If no name matches, index ends equal
                // to the option count, and with no options it stays 0. The assignment inside the
                // loop writes back the same name it matched.
                int index = 0;
                if(utility.gobjInfo.CultureOptions != null)
                {
                    foreach (stCultureOptions cult in utility.gobjInfo.CultureOptions)
                    {
                        if (utility.gobjInfo.Culture == cult.Name)
                        {
                            utility.gobjInfo.Culture = cult.Name;
                            break;
                        }
                        index++;
                    }
                }

				// Save maps this control's value back through CultureOptions by position, so this
				// index and mcolLanguagesItems are read in the same order.
				mctrlLanguages.Setup(udLanguages,index,
					utility.gobjInfo.mcolLanguagesItems);

				mctrlDateFormat = new clsDomainCtrl();
				mctrlDateFormat.Setup(udDateFormat,utility.gobjInfo.DateFormat,
					utility.gobjInfo.mcolDateFormatItems);

				mctrlDecimal = new clsDomainCtrl();
				mctrlDecimal.Setup(udDecimal,utility.gobjInfo.DecimalSeparator,
					utility.gobjInfo.mcolDecimalItems);

				udTempUnits.Focus();
				utility.gobjSystem.ResetActivityTimer();
				this.BringToFront();
			} 
			catch (Exception ex) 
			{
				utility.LogError("frmConfigureInstrument._Load", ex.Message);
			}
		}


        /// <summary>
        /// Draws each domain box with a black pen on every repaint; errors are logged instead of
        /// escaping the paint handler.
        /// </summary>
        private void frmConfigureDisplay_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                Pen aPen = new Pen(Color.Black);
                clsDomainCtrl.Draw(udTempUnits, e.Graphics, aPen);
                clsDomainCtrl.Draw(udLanguages, e.Graphics, aPen);
                clsDomainCtrl.Draw(udDateFormat, e.Graphics, aPen);
                clsDomainCtrl.Draw(udDecimal, e.Graphics, aPen);
            }
            catch (Exception ex)
            {
                utility.LogError("frmConfigureDisplay_Paint", ex.Message);
            }
        }


		/// <summary>
		/// Enter moves focus from temperature units to language, date format, decimal symbol and
		/// back to temperature units; every key press resets the activity timer.
		/// </summary>
		private void udTempUnits_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == Keys.Enter)
				udLanguages.Focus();
		}

		private void udLanguages_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == Keys.Enter)
				udDateFormat.Focus();
		}

		private void udDateFormat_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == Keys.Enter)
				udDecimal.Focus();
		}

		private void udDecimal_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            utility.gobjSystem.ResetActivityTimer();
			if (e.KeyCode == Keys.Enter)
				udTempUnits.Focus();
		}
	}
}
