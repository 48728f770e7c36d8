/*
 * Edits the Comments text of a clsStringTest that the caller places in mclsStringTest before
 * showing the form. Load translates the menu and label text, attaches the on-screen keypad to the
 * text box and copies the current comments in. Save trims the text, writes it back, calls
 * TmpModifyRecord("") and closes. Cancel closes without touching the record. With no record
 * attached the form still opens, and both menu items just close it.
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
	/// Summary description for frmComments.
	/// </summary>
	public class frmComments : System.Windows.Forms.Form
	{
		public System.Windows.Forms.MainMenu mainMenu1;
		public System.Windows.Forms.MenuItem mnuMain;
		private System.Windows.Forms.MenuItem mnuSave;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtComments;

		/// <summary>
		/// Must be assigned before the form is shown for the existing comments to load; left null,
		/// Save acts as a plain close.
		/// </summary>
		public clsStringTest mclsStringTest;
        private clsANKeypad mobjANKeypad;


		public frmComments()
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuMain = new System.Windows.Forms.MenuItem();
            this.mnuSave = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.txtComments = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();

            //****
            // mainMenu1
            //****
            this.mainMenu1.MenuItems.Add(this.mnuMain);

            //****
            // mnuMain
            //****
            this.mnuMain.MenuItems.Add(this.mnuSave);
            this.mnuMain.MenuItems.Add(this.mnuCancel);
            this.mnuMain.Text = "Test | Comments";

            //****
            // mnuSave
            //****
            this.mnuSave.Text = "Save and Close";
            this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);

            //****
            // mnuCancel
            //****
            this.mnuCancel.Text = "Cancel and Close";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);

            //****
            // txtComments
            //****
            this.txtComments.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular);
            this.txtComments.Location = new System.Drawing.Point(12, 56);
            this.txtComments.Multiline = true;
            this.txtComments.ScrollBars = ScrollBars.Vertical;
            this.txtComments.Size = new System.Drawing.Size(300, 140);
            this.txtComments.Text = "";

            //****
            // label2
            //****
			this.label2.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(16, 36);
			this.label2.Size = new System.Drawing.Size(278, 20);
			this.label2.Text = "Comments:";

			this.FormBorderStyle = FormBorderStyle.None;
			this.Text = "frmComments";
			this.ClientSize = new System.Drawing.Size(320, 332);
			this.ControlBox = false;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.txtComments);
            this.Controls.Add(this.label2);

            this.Load += new System.EventHandler(this.frmComments_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmComments_Closing);
		}
		#endregion

        private void mnuCancel_Click(object sender, System.EventArgs e)
		{
            utility.gobjSystem.ResetActivityTimer();
			this.Close();
		}

		private void mnuSave_Click(object sender, System.EventArgs e)
		{
            utility.gobjSystem.ResetActivityTimer();
			// With no record there is nothing to store, so Save behaves like Cancel.
			if (mclsStringTest == null)
			{
				this.Close();
				return;
			}

			// Leading and trailing whitespace is removed first, so a comment made only of spaces
			// is stored as an empty string.
			mclsStringTest.Comments = txtComments.Text.Trim();
			mclsStringTest.TmpModifyRecord("");
            utility.gobjSystem.ResetActivityTimer();
            this.Close();
		}


        private void frmComments_Load(object sender, System.EventArgs e)
        {
            try
            {
                mobjANKeypad = new clsANKeypad(true);
                mobjANKeypad.Setup(this.txtComments);
                mnuSave.Text = utility.GetGlobalString("Save and Close");
                mnuCancel.Text = utility.GetGlobalString("Cancel and Close");
                label2.Text = utility.GetGlobalString("Comments:");
                this.BringToFront();
                // Returning here skips loading the text and focusing the box; the keypad and
                // translated text are already in place.
                if (mclsStringTest == null) return;
                txtComments.Text = mclsStringTest.Comments;
                txtComments.Focus();
                utility.gobjSystem.ResetActivityTimer();
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the form stays open with whatever was set before the
                // failure.
                utility.LogError("frmComments.Load", ex.Message);
            }
        }

        private void frmComments_Closing(object sender, CancelEventArgs e)
        {
            if (mobjANKeypad != null)
            {
                // Only drops the reference; nothing is detached from the text box here.
                mobjANKeypad = null;
            }
        }
	}
}
