using System;
using System.Drawing;
using System.Windows.Forms;

namespace Bite3
{
	/// <summary>
	/// Start-up screen shown while frmMain initializes; ShowInfo shows what start-up is doing and
	/// update_ProgressBar moves its progress bar one step (firmware update blocks).
	/// </summary>
	public class frmSplash : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblTitle;
		private CustomCtrls.DallenoProgressBar pbProgress;
		private System.Windows.Forms.Label lblInfo;

		public frmSplash()
		{
			this.lblTitle = new System.Windows.Forms.Label();
			this.pbProgress = new CustomCtrls.DallenoProgressBar();
			this.lblInfo = new System.Windows.Forms.Label();
			this.lblInfo.Location = new System.Drawing.Point(0, 180);
			this.lblInfo.Size = new System.Drawing.Size(320, 20);
			this.lblInfo.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(0, 80);
			this.lblTitle.Size = new System.Drawing.Size(320, 30);
			this.lblTitle.Text = "BITE3";
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.pbProgress.Location = new System.Drawing.Point(60, 150);
			this.pbProgress.Size = new System.Drawing.Size(200, 16);
			this.pbProgress.zzpMax = 10;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(320, 240);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.pbProgress);
			this.Controls.Add(this.lblInfo);
			this.Text = "BITE3";
		}

		public void ShowInfo(string pstrInfo)
		{
			lblInfo.Text = pstrInfo;
			lblInfo.Refresh();
		}

		public void update_ProgressBar()
		{
			try
			{
				pbProgress.zzpValue = (pbProgress.zzpValue + 1) % (pbProgress.zzpMax + 1);
				pbProgress.Refresh();
			}
			catch (Exception ex)
			{
				utility.LogError("frmSplash.update_ProgressBar", ex.Message);
			}
		}
	}
}
