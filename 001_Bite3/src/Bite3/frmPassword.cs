using System;
using System.Drawing;
using System.Windows.Forms;


namespace Bite3
{
	/// <summary>
	/// Summary description for frmPassword.
	/// </summary>
	public class frmPassword : Form
	{
		/// <summary>
		/// Compared exactly against the raw text: case-sensitive and not trimmed.
		/// </summary>
		const string mstrPassw = "56580";

		private TextBox txtPassword;

		// On screen ABCskw keyboard
		private clsANKeypad mobjANKeypad;

		public frmPassword()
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

		#region Windows generated Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtPassword = new TextBox();

			this.txtPassword.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.txtPassword.Location = new System.Drawing.Point(8, 16);
			this.txtPassword.Size = new System.Drawing.Size(168, 22);
			this.txtPassword.Text = "";

			this.FormBorderStyle= System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.BackColor = Color.White;
			this.ClientSize = new System.Drawing.Size(186, 56);
			this.Controls.Add(this.txtPassword);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "Enter password...";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmPassword_Closing);
			this.Load += new System.EventHandler(this.frmPassword_Load);


		}

		#endregion

		// On Load, we want to setup the main menu...
		private void frmPassword_Load(object sender, System.EventArgs e)
		{
			this.Text = utility.GetGlobalString("Enter password...");
			utility.gobjSystem.ResetActivityTimer();

			// Use Ankeypad/done for password verification...
			mobjANKeypad = new clsANKeypad(false);
			mobjANKeypad.Setup(this.txtPassword);
			mobjANKeypad.EReturnPressed += new Bite3.clsANKeypad.ReturnPressed(OnReturnKey);
			this.txtPassword.Focus();
		}


		// Use Ankeypad/done for password verification...
		private void OnReturnKey(object sender)
		{
			// The outcome is reported only through DialogResult. Closing the form any other way
			// leaves the default result, which callers must not read as Yes.
			if(this.txtPassword.Text == mstrPassw)
			{
				this.DialogResult = System.Windows.Forms.DialogResult.Yes;
			}
			else
			{
				this.DialogResult = System.Windows.Forms.DialogResult.No;
			}

			this.Close();
		}

		private void frmPassword_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Ankeypad cleanup...

			if(mobjANKeypad != null)
				mobjANKeypad.EReturnPressed -= new Bite3.clsANKeypad.ReturnPressed(OnReturnKey);
			mobjANKeypad = null;
			utility.gobjSystem.ResetActivityTimer();
		}

	}
}
