/*
 * Lets the user edit four display settings: temperature units, language, date format and decimal
 * symbol. Each setting uses a read-only text box driven by a clsDomainCtrl. Load translates the
 * captions and builds each control from the current value and item list in utility.gobjInfo. For
 * language, Load turns the stored culture name into a position in CultureOptions. Save and Close
 * reads the controls back, maps the language position to a culture name, then backs up and saves
 * the settings and applies the culture. The Return key moves focus around the four boxes in a
 * fixed ring. Every handler resets the system activity timer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Bite3
{
	public class frmConfigureDisplay : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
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

        /// <summary>
        /// These stay null until the Load handler runs, because the constructor does not create
        /// them.
        /// </summary>
        private clsDomainCtrl mctrlTempUnits;
        private clsDomainCtrl mctrlLanguages;
        private clsDomainCtrl mctrlDateFormat;
        private clsDomainCtrl mctrlDecimal;

		public frmConfigureDisplay()
		{
			//
			// Required for Designer support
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
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			// 
			// menuItem1
			// 
			this.menuItem1.MenuItems.Add(this.mnuClose);
			this.menuItem1.MenuItems.Add(this.MenuItem2);
			this.menuItem1.MenuItems.Add(this.mnuCancel);
			this.menuItem1.Text = "Configure | Display";
			// 
			// mnuClose
			// 
			this.mnuClose.Text = "Save and Close";
			this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);
			// 
			// MenuItem2
			// 
			this.MenuItem2.Text = "-";
			// 
			// mnuCancel
			// 
			this.mnuCancel.Text = "Cancel and Close";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			// 
			// lblTempUnits
			// 
			this.lblTempUnits.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblTempUnits.Location = new System.Drawing.Point(16, 40);
			this.lblTempUnits.Size = new System.Drawing.Size(148, 15);
			this.lblTempUnits.Text = "Temperature Units:";
			// 
			// lblLanguages
			// 
			this.lblLanguages.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblLanguages.Location = new System.Drawing.Point(16, 68);
			this.lblLanguages.Size = new System.Drawing.Size(96, 15);
			this.lblLanguages.Text = "Language:";
			// 
			// lblDateFormat
			// 
			this.lblDateFormat.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblDateFormat.Location = new System.Drawing.Point(16, 96);
			this.lblDateFormat.Size = new System.Drawing.Size(124, 15);
			this.lblDateFormat.Text = "Date Format:";
			// 
			// lblDecimal
			// 
			this.lblDecimal.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.lblDecimal.Location = new System.Drawing.Point(16, 124);
			this.lblDecimal.Size = new System.Drawing.Size(140, 15);
			this.lblDecimal.Text = "Decimal Symbol:";
			// 
			// udTempUnits
			// 
			this.udTempUnits.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.udTempUnits.Location = new System.Drawing.Point(164, 36);
			this.udTempUnits.ReadOnly = true;
			this.udTempUnits.Size = new System.Drawing.Size(28, 22);
			this.udTempUnits.Text = "";
			this.udTempUnits.KeyDown += new System.Windows.Forms.KeyEventHandler(this.udTempUnits_KeyDown);
			// 
			// udLanguages
			// 
			this.udLanguages.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.udLanguages.Location = new System.Drawing.Point(112, 64);
			this.udLanguages.ReadOnly = true;
			this.udLanguages.Size = new System.Drawing.Size(108, 22);
			this.udLanguages.Text = "";
			this.udLanguages.KeyDown += new System.Windows.Forms.KeyEventHandler(this.udLanguages_KeyDown);
			// 
			// udDateFormat
			// 
			this.udDateFormat.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.udDateFormat.Location = new System.Drawing.Point(140, 92);
			this.udDateFormat.ReadOnly = true;
			this.udDateFormat.Size = new System.Drawing.Size(152, 22);
			this.udDateFormat.Text = "";
			this.udDateFormat.KeyDown += new System.Windows.Forms.KeyEventHandler(this.udDateFormat_KeyDown);
			// 
			// udDecimal
			// 
			this.udDecimal.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.udDecimal.Location = new System.Drawing.Point(156, 120);
			this.udDecimal.ReadOnly = true;
			this.udDecimal.Size = new System.Drawing.Size(28, 22);
			this.udDecimal.Text = "";
			this.udDecimal.KeyDown += new System.Windows.Forms.KeyEventHandler(this.udDecimal_KeyDown);
			// 
			// frmConfigureDisplay
			// 
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(320, 332);
			this.ControlBox = false;
			this.Controls.Add(this.udDecimal);
			this.Controls.Add(this.udDateFormat);
			this.Controls.Add(this.udLanguages);
			this.Controls.Add(this.udTempUnits);
			this.Controls.Add(this.lblDecimal);
			this.Controls.Add(this.lblDateFormat);
			this.Controls.Add(this.lblLanguages);
			this.Controls.Add(this.lblTempUnits);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Text = "frmConfigureDisplay";
			this.Load += new System.EventHandler(this.frmConfigureDisplay_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmConfigureDisplay_Paint);

		}
		#endregion

		private void mnuClose_Click(object sender, System.EventArgs e)
		{
			try
			{
                // Only language is converted. The other three settings are written back as the
                // control values directly.
                utility.gobjInfo.DateFormat = mctrlDateFormat.GetValue();
                utility.gobjInfo.DecimalSeparator = mctrlDecimal.GetValue();
                utility.gobjInfo.Temperature = mctrlTempUnits.GetValue();

                // When CultureOptions is null, the stored culture is left unchanged.
                if (utility.gobjInfo.CultureOptions != null)
                {
                    int intLanguage = mctrlLanguages.GetValue();
                    utility.gobjInfo.Culture = utility.gobjInfo.CultureOptions[intLanguage].Name;
                }

                // Backup runs before Save, and SetCultureInfo runs after Save, so the new culture
                // is applied from the settings just written.
                utility.gobjInfo.Backup();
                utility.gobjInfo.Save();
				utility.SetCultureInfo();

				utility.LogUserAction("Instrument", "Changing display configuration");

                utility.gobjSystem.ResetActivityTimer();
            }
			catch (Exception ex)
			{
				// If any step throws, the error is logged and the form still closes. Settings
				// assigned before the failure stay in gobjInfo.
				utility.LogError("frmConfigureDisplay.btnOK_Click", ex.Message);
			}

            Close();
		}

		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
            Close();
		}

        private void frmConfigureDisplay_Load(object sender, System.EventArgs e)
        {
			try
			{
                this.menuItem1.Text = utility.MenuTitle("Configure", "Display");
                this.mnuClose.Text = utility.GetGlobalString("Save and Close");
                this.mnuCancel.Text = utility.GetGlobalString("Cancel and Close");
                this.lblTempUnits.Text = utility.GetGlobalString("Temperature Units:");
                this.lblLanguages.Text = utility.GetGlobalString("Language:");
                this.lblDateFormat.Text = utility.GetGlobalString("Date Format:");
                this.lblDecimal.Text = utility.GetGlobalString("Decimal Symbol:");

                mctrlTempUnits = new clsDomainCtrl();
                mctrlTempUnits.Setup(this.udTempUnits, utility.gobjInfo.Temperature, utility.gobjInfo.mcolTempUnitsItems);

                mctrlLanguages = new clsDomainCtrl();
                // Counts positions until the stored culture name matches. If nothing matches, the
                // index ends equal to the number of options. For example, with three options and
                // no match, the index is 3.
                int intLanguageIndex = 0;
                if (utility.gobjInfo.CultureOptions != null)
                {
                    foreach (stCultureOptions objCultureOptions in utility.gobjInfo.CultureOptions)
                    {
                        if (utility.gobjInfo.Culture == objCultureOptions.Name)
                        {
                            utility.gobjInfo.Culture = objCultureOptions.Name;
                            break;
                        }

                        intLanguageIndex++;
                    }
                }
                mctrlLanguages.Setup(this.udLanguages, intLanguageIndex, utility.gobjInfo.mcolLanguagesItems);

                mctrlDateFormat = new clsDomainCtrl();
                mctrlDateFormat.Setup(this.udDateFormat, utility.gobjInfo.DateFormat, utility.gobjInfo.mcolDateFormatItems);

                mctrlDecimal = new clsDomainCtrl();
                mctrlDecimal.Setup(this.udDecimal, utility.gobjInfo.DecimalSeparator, utility.gobjInfo.mcolDecimalItems);

                // Focus starts on the first box of the Return-key ring.
                udTempUnits.Focus();

                utility.gobjSystem.ResetActivityTimer();
                this.BringToFront();
            }
            catch (Exception ex)
			{
				utility.LogError("frmConfigureInstrument._Load", ex.Message);
			}
        }

		private void frmConfigureDisplay_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// The text boxes have no border of their own here, so each box gets its frame
				// drawn on the form's surface on every repaint.
				Pen pen = new Pen(Color.Black);
                clsDomainCtrl.Draw(udTempUnits, e.Graphics, pen);
                clsDomainCtrl.Draw(udLanguages, e.Graphics, pen);
                clsDomainCtrl.Draw(udDateFormat, e.Graphics, pen);
                clsDomainCtrl.Draw(udDecimal, e.Graphics, pen);
			}
			catch (Exception ex)
			{
				utility.LogError("frmConfigureDisplay_Paint", ex.Message);
			}
		}
		private void udTempUnits_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			// Return moves focus through the ring in this order: temperature, language, date
			// format, decimal, then back to temperature.
			if (e.KeyCode == Keys.Return)
			{
				udLanguages.Focus();
			}
		}
		
		private void udLanguages_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if(e.KeyCode == Keys.Return)
			{
				udDateFormat.Focus();			
			}
		}

		private void udDateFormat_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if(e.KeyCode == Keys.Return)
			{
				udDecimal.Focus();
			}
		}

		private void udDecimal_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			if(e.KeyCode == Keys.Return)
			{
				udTempUnits.Focus();
			}
		}
	}
}
