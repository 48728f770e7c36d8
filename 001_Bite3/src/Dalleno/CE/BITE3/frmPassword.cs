/*
 * Prompts for a password typed through an on-screen alphanumeric keypad bound to the text box.
 * When the keypad reports Return, the text is compared with a fixed constant. The form then closes
 * with DialogResult.Yes on a match and No otherwise, which the caller of ShowDialog reads. The
 * Return handler is attached on Load and detached on Closing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dalleno.CE.BITE3
{
	public class frmPassword : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtPassword;
		private clsANKeypad mobjANKeypad = null;

		public frmPassword()
		{
			InitializeComponent();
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
			this.txtPassword = new System.Windows.Forms.TextBox();
			// 
			// txtPassword
			// 
			this.txtPassword.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular);
			this.txtPassword.Location = new System.Drawing.Point(8, 16);
			this.txtPassword.Size = new System.Drawing.Size(168, 22);
			this.txtPassword.Text = "";
			// 
			// frmPassword
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(186, 56);
			this.Controls.Add(this.txtPassword);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "Enter password...";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmPassword_Closing);
			this.Load += new System.EventHandler(this.frmPassword_Load);

		}
		#endregion

		#region Form Event Handlers
		private const string mstrPassw = "56580";

		private void frmPassword_Load(object sender, System.EventArgs e)
		{
			this.Text = utility.GetGlobalString("Enter password...");
			utility.gobjSystem.ResetActivityTimer();

			mobjANKeypad = new clsANKeypad(false);
			mobjANKeypad.Setup(txtPassword);
			mobjANKeypad.EReturnPressed += new clsANKeypad.ReturnPressed(this.OnReturnKey);
			txtPassword.Focus();
		}

		private void OnReturnKey(object sender)
		{
			if (txtPassword.Text == mstrPassw)
				DialogResult = DialogResult.Yes;
			else
				DialogResult = DialogResult.No;
			Close();
		}

		private void frmPassword_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (mobjANKeypad != null)
				mobjANKeypad.EReturnPressed -= new clsANKeypad.ReturnPressed(this.OnReturnKey);

			mobjANKeypad = null;
			utility.gobjSystem.ResetActivityTimer();
		}
		#endregion
	}
}
