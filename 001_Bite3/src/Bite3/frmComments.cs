/*
 * Lets the user view and edit the comments of one string test through an on-screen keypad. The
 * caller sets mclsStringTest before showing the form. Load copies its Comments into the text box.
 * Save writes the trimmed text back and calls TmpModifyRecord with an empty argument before
 * closing. With no test set, the box stays empty and Save just closes. Each menu action resets the
 * system activity timer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Bite3
{
	/// <summary>
	/// Summary description for frmComments.
	/// </summary>
	public class frmComments : Form
	{
		public MainMenu mainMenu1;
		public MenuItem mnuMain;
		private MenuItem mnuSave;
		private MenuItem mnuCancel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtComments;

		// Test reference
		public clsStringTest mclsStringTest = null;

		// On screen ABCskw keyboard
		private clsANKeypad mobjANKeypad;
      
		public frmComments()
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

		#region Windows generated Code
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
			this.mainMenu1.MenuItems.Add(this.mnuMain);
			this.mnuMain.MenuItems.Add(this.mnuSave);
			this.mnuMain.MenuItems.Add(this.mnuCancel);
			this.mnuMain.Text = "Test | Comments";
			this.mnuSave.Text = "Save and Close";
			this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
			this.mnuCancel.Text = "Cancel and Close";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);

			this.txtComments.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular);
			this.txtComments.Location = new System.Drawing.Point(12, 56);
			this.txtComments.Multiline = true;
			this.txtComments.ScrollBars = ScrollBars.Vertical;
			this.txtComments.Size = new System.Drawing.Size(300, 140);
			this.txtComments.Text = "";

			this.label2.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(16, 36);
			this.label2.Size = new System.Drawing.Size(278, 20);
			this.label2.Text = "Comments:";

			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.BackColor = Color.White;
			this.ClientSize = new System.Drawing.Size(320, 332);
			this.ControlBox = false;
			this.Controls.Add(this.txtComments);
			this.Controls.Add(this.label2);
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Text = "frmComments";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmComments_Closing);
			this.Load += new System.EventHandler(this.frmComments_Load);
		}

		#endregion

		#region Menu events

		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			this.Close();
		}

		private void mnuSave_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			// With no test attached there is nothing to store, so Save behaves like Cancel.
			if(this.mclsStringTest == null)
			{
				this.Close();
				return;
			}

			mclsStringTest.Comments = txtComments.Text.Trim();
			mclsStringTest.TmpModifyRecord("");

			utility.gobjSystem.ResetActivityTimer();

			this.Close();
		}

		#endregion

		#region form events

		private void frmComments_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Ankeypad setup and refresh irrelevant items...
				mobjANKeypad = new clsANKeypad(true /*blnComment*/);
				mobjANKeypad.Setup(this.txtComments);

				this.mnuSave.Text = utility.GetGlobalString("Save and Close");
				this.mnuCancel.Text = utility.GetGlobalString("Cancel and Close");
				this.label2.Text = utility.GetGlobalString("Comments:");

				this.BringToFront();

				// Menu and label texts are localized even without a test; only the text box
				// contents and focus depend on one.
				if(this.mclsStringTest == null)
					return;
            
				// Show the comments and put the focus in the text box.
				this.txtComments.Text = this.mclsStringTest.Comments;
				this.txtComments.Focus();

				utility.gobjSystem.ResetActivityTimer();
			}
			catch(Exception err)
			{
				// A failure during setup is only logged, and the form stays open.
				utility.LogError("frmComments.Load", err.Message);
			}
		}

		private void frmComments_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Ankeypad cleanup...
			mobjANKeypad = null;
		}

		#endregion

	}
}
