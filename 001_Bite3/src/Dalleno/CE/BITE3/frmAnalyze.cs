/*
 * Renders a battery string test as one report bitmap, shows it in a scrollable panel and can print
 * it. On Load the graph scale is fixed, then DisplayTest has the test compute its statistics.
 * CalculateHeight then estimates the report height and sizes pnlDisplay from it. A bitmap of that
 * size is allocated and GenerateReportBMP paints the whole report into it once, so the Paint
 * handler only copies pixels. The arrow keys scroll by moving pnlDisplay inside pnlMain. Printing
 * sends the same bitmap to clsPrinter, and any key press sets the cancel flag that the printer's
 * callback reads back.
 */
namespace Dalleno.CE.BITE3
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class frmAnalyze : System.Windows.Forms.Form
	{
		public System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuPrint;
		private System.Windows.Forms.MenuItem mnuClose;

		private const int			X1 = 6;
		private const int			X2 = 298;

		/// <summary>
		/// X positions of the eight table columns (#, Z, %V, %D, %C, DC V, R, Time). The summary
		/// rows reuse C2 and C4.
		/// </summary>
		private const int			C1 = 6;
		private const int			C2 = 36;
		private const int			C3 = 76;
		private const int			C4 = 113;
		private const int			C5 = 150;
		private const int			C6 = 187;
		private const int			C7 = 226;
		private const int			C8 = 263;

		private const int			FontSize = 8;
		/// <summary>
		/// Base vertical gap in pixels between lines. Section breaks use twice this value.
		/// </summary>
		private const int			YSpace = 3;

		private const int			CG = 64;	//CG = Column for Graph
		private const int			GI = 5;		//GI = Graph Interval in maximum percent deviation
		private const int			GNI = 4;	//GNI = Graph Negative Intervals
		private const int			GPI = 7;	//GPI = Graph Positive Intervals

		private System.Windows.Forms.Panel pnlDisplay;
		private System.Windows.Forms.Panel pnlMain;
		public System.Windows.Forms.MenuItem mnuMain;
		private System.Windows.Forms.MenuItem menuItem1;
		public	clsStringTest mclsStringTest;
		/// <summary>
		/// Set by every key press and cleared when a print starts. OnPrinting hands it to the
		/// printer as its cancel request.
		/// </summary>
		private bool mblnCancel;
		/// <summary>
		/// Computed in Load from the graph constants as (298 - 64) / (4 + 7) = 234 / 11 = 21 pixels
		/// per 5% step.
		/// </summary>
		private int PixelsPerInterval;
		/// <summary>
		/// X of the 0% line: 64 + 4 * 21 = 148. The graph then spans 64 (-20%) to 148 + 7 * 21 =
		/// 295 (+35%).
		/// </summary>
		private int ZeroInterval;
		private System.Windows.Forms.Panel pnlStatus;
		private System.Windows.Forms.Label lblStatus;
		/// <summary>
		/// Holds the whole rendered report, sized to pnlDisplay. It is shared by the Paint handler
		/// and by printing.
		/// </summary>
		private System.Drawing.Bitmap mbmpReport;
		private System.Windows.Forms.VScrollBar vScrollBar1;
		/// <summary>
		/// Created on the first print and kept for the life of the form. Closing unsubscribes it
		/// and disposes it.
		/// </summary>
		private clsPrinter	mclsPrinter = null;

		private const bool	mDebug = false;

		public frmAnalyze()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Attached here, outside the designer code, and detached again in Dispose.
			this.pnlDisplay.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlDisplay_Paint);
			mblnCancel = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			{
				// Detaches the Paint handler before the base class releases the controls.
				this.pnlDisplay.Paint -= new System.Windows.Forms.PaintEventHandler(this.pnlDisplay_Paint);
				base.Dispose( disposing );
			}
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
			this.mnuPrint = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.mnuClose = new System.Windows.Forms.MenuItem();
			this.pnlDisplay = new System.Windows.Forms.Panel();
			this.pnlStatus = new System.Windows.Forms.Panel();
			this.lblStatus = new System.Windows.Forms.Label();
			this.pnlMain = new System.Windows.Forms.Panel();
			this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnuMain);
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.mnuPrint);
			this.mnuMain.MenuItems.Add(this.menuItem1);
			this.mnuMain.MenuItems.Add(this.mnuClose);
			this.mnuMain.Text = "Analyze";
			// 
			// mnuPrint
			// 
			this.mnuPrint.Text = "Print";
			this.mnuPrint.Click += new System.EventHandler(this.mnuPrint_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "-";
			// 
			// mnuClose
			// 
			this.mnuClose.Text = "Close";
			this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);
			// 
			// pnlDisplay
			// 
			this.pnlDisplay.Controls.Add(this.pnlStatus);
			this.pnlDisplay.Size = new System.Drawing.Size(304, 192);
			// 
			// pnlStatus
			// 
			this.pnlStatus.BackColor = System.Drawing.Color.Black;
			this.pnlStatus.Controls.Add(this.lblStatus);
			this.pnlStatus.Location = new System.Drawing.Point(2, 56);
			this.pnlStatus.Size = new System.Drawing.Size(304, 80);
			this.pnlStatus.Visible = false;
			// 
			// lblStatus
			// 
			this.lblStatus.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Regular);
			this.lblStatus.ForeColor = System.Drawing.Color.White;
			this.lblStatus.Location = new System.Drawing.Point(16, 17);
			this.lblStatus.Size = new System.Drawing.Size(272, 46);
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// pnlMain
			// 
			this.pnlMain.Controls.Add(this.vScrollBar1);
			this.pnlMain.Controls.Add(this.pnlDisplay);
			this.pnlMain.Location = new System.Drawing.Point(0, 24);
			this.pnlMain.Size = new System.Drawing.Size(320, 216);
			// 
			// vScrollBar1
			// 
			this.vScrollBar1.LargeChange = 2;
			this.vScrollBar1.Location = new System.Drawing.Point(304, 0);
			this.vScrollBar1.Maximum = 1;
			this.vScrollBar1.Size = new System.Drawing.Size(16, 216);
			// 
			// frmAnalyze
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(320, 333);
			this.ControlBox = false;
			this.Controls.Add(this.pnlMain);
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Text = "frmAnalyze";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmAnalyze_KeyDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmAnalyze_Closing);
			this.Load += new System.EventHandler(this.frmAnalyze_Load);
		}
		#endregion

		#region Events
		private void mnuClose_Click(object sender, System.EventArgs e)
		{
			// Every user action in this form restarts the shared activity timer.
			utility.gobjSystem.ResetActivityTimer();
			this.Close();
		}

		private void mnuPrint_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();

			try
			{
				// Scrolls the view back to the top before printing.
				this.pnlDisplay.Top = 0;
				this.vScrollBar1.Value = 0;

				if(this.mclsPrinter == null)
				{
					// The EPrinting handler is subscribed only once, when the printer object is
					// first made, so repeated prints do not add duplicate handlers.
					this.mclsPrinter = new clsPrinter();
					this.mclsPrinter.EPrinting += new clsPrinter.PrintingHandler(OnPrinting);
				}

				try
				{
					this.mblnCancel = false;

					// Setup must succeed before PrintGraphics is called. On failure only a message
					// is shown, and the finally block still calls Close.
					if(!this.mclsPrinter.Setup(utility.gobjInfo.COMPC))
						MessageBox.Show(utility.GetGlobalString("Printing failed to start. Please ensure that you have the printer connected."), utility.gobjInfo.Product);
					else
					{
						this.lblStatus.Text = utility.GetGlobalString("Printing...") + "\r\n" + utility.GetGlobalString("(Press any key to cancel)");
						this.pnlStatus.Visible = true;
						this.mblnCancel = false;

						// Prints the bitmap painted by GenerateReportBMP. A false result covers
						// both failure and a cancel made through OnPrinting.
						if(this.mclsPrinter.PrintGraphics(this.mbmpReport, true) == false)
						{
							this.pnlStatus.Visible = false;
							MessageBox.Show(utility.GetGlobalString("Printing failed or cancelled."), utility.gobjInfo.Product);
						}
					}
				}
				catch(System.Exception ex)
				{
					utility.LogError("frmAnalyze.mnuPrint", ex.Message);
				}
			}
			finally		//Use finally block to make sure Close() is always called.
			{
				// Runs after success, failure, cancel or exception alike, so the printer is closed
				// after every attempt and set up again on the next one.
				if(this.mclsPrinter != null)
					this.mclsPrinter.Close();
				
				this.pnlStatus.Visible = false;
			}
		}

		/// <summary>
		/// Callback for clsPrinter's EPrinting event. Application.DoEvents lets pending messages
		/// run, so a KeyDown that sets mblnCancel can arrive while printing blocks. The flag is
		/// then returned through the ref parameter.
		/// </summary>
		private void OnPrinting(ref bool pblnCancel)
		{
			utility.gobjSystem.ResetActivityTimer();
			Application.DoEvents();
			pblnCancel = this.mblnCancel;
		}

		private void frmAnalyze_Load(object sender, System.EventArgs e)
		{
			try
			{
				this.pnlDisplay.Location = new Point(0,0);
				// The display panel starts at the size of its container. CalculateHeight later
				// replaces its height with the estimated report height.
				this.pnlDisplay.Size = this.pnlMain.Size;
				this.pnlDisplay.BackColor = Color.White;

				this.mnuMain.Text = utility.GetGlobalString("Analyze");
				this.mnuPrint.Text = utility.GetGlobalString("Print");
				this.mnuClose.Text = utility.GetGlobalString("Close");

				// Both operands are ints, so the division already truncates: 234 / 11 = 21.
				// Math.Floor does not change the result.
				this.PixelsPerInterval = (int)Math.Floor((double)((X2 - CG) / (GNI + GPI)));
				this.ZeroInterval = CG + (GNI * this.PixelsPerInterval);

				// The scale fields must be set before this call, because GenerateReportBMP uses
				// them to place the graph bars and labels.
				this.DisplayTest();
				utility.gobjSystem.ResetActivityTimer();

				this.BringToFront();
			}
			catch(System.Exception ex)
			{
				utility.LogError("frmAnalyze.Load", ex.Message);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Expects mclsStringTest to be assigned before the form loads. If it is null, nothing is
		/// drawn and the panel stays blank.
		/// </summary>
		internal void DisplayTest()
		{
			try
			{
				if(this.mclsStringTest == null)	return;

				this.pnlDisplay.Top = 0;		//Have to scroll the complete bitmap image back to the top
				this.vScrollBar1.Value = 0;

				this.lblStatus.Text = utility.GetGlobalString("Preparing report...");
				this.pnlStatus.Visible = true;
				// Refresh forces the status banner to appear now, before the slow statistics and
				// painting work blocks the UI thread.
				this.pnlStatus.Refresh();

				// The order matters. Statistics come first, then the height estimate that sizes
				// pnlDisplay, then a bitmap of exactly that panel size, then the painting.
				this.mclsStringTest.CalcStats();
				this.CalculateHeight();
				this.mbmpReport = new Bitmap(this.pnlDisplay.Width, this.pnlDisplay.Height);
				this.GenerateReportBMP();
			}
			catch(System.Exception ex)
			{
				utility.LogError("frmAnalyze.DisplayTest", ex.Message);
			}

			// Sits outside the try so the banner is hidden even when an exception was logged.
			this.pnlStatus.Visible = false;
		}

		private void GenerateReportBMP()
		{
			try
			{
				if(this.mbmpReport == null)
					return;

				if(this.mclsStringTest == null)	return;


				///////////////////////////////////////////////////
				// Paint
				Graphics g = Graphics.FromImage(this.mbmpReport);
				g.Clear(Color.White);

				Pen BlackPen = new Pen(Color.Black);
				SolidBrush BlackBrush = new SolidBrush(Color.Black);

				SizeF sz = new SizeF();
				Font TitleFont;
				Font DataFont;
				Font BoldFont;
				// PosY is a running cursor. Each drawn line advances it by the measured text
				// height plus a gap, and the later sections are laid out from wherever the
				// previous one ended.
				int PosY = FontSize;
				int PosX = X1;
				string sStr = "";

				// Title
				TitleFont = new Font("Verdana", 10, FontStyle.Bold);
				sStr = utility.gobjInfo.ReportTitleF;
				sz = g.MeasureString(sStr, TitleFont);
				// Centres the title on x = 152: a 120-pixel-wide title starts at 152 - 60 = 92.
				PosX = (int)(152 - (sz.Width/2));
				g.DrawString(sStr, TitleFont, BlackBrush, PosX, PosY);
				PosY += (int)(sz.Height + YSpace*2);
				
				// Site
				BoldFont = new Font("Verdana", 9, FontStyle.Bold);
				// With no site set, only the string name is shown.
				if(this.mclsStringTest.Site != "")
					sStr = this.mclsStringTest.Site + " | " + this.mclsStringTest.String;
				else
					sStr = this.mclsStringTest.String;

				sz = g.MeasureString(sStr, BoldFont);
				PosX = (int)(152 - (sz.Width/2));
				g.DrawString(sStr, BoldFont, BlackBrush, PosX, PosY);
				PosY += (int)(sz.Height + YSpace*2);

				// Date & Temperature
				DataFont = new Font("Verdana", FontSize, FontStyle.Regular);
				sStr = string.Format(utility.GetGlobalString("Date: {0}"), this.mclsStringTest.TestDateF);
				g.DrawString(sStr, DataFont, BlackBrush, X1, PosY);

				sStr = string.Format(utility.GetGlobalString("Temperature: {0}"), this.mclsStringTest.AmbientTemperature);
				sz = g.MeasureString(sStr, DataFont);
				// Right-aligns the temperature so its text ends at X2.
				PosX = (int)(X2 - sz.Width);
				g.DrawString(sStr, DataFont, BlackBrush, PosX, PosY);
				PosY += (int)(sz.Height + YSpace);

				// I float and I ripple
				sStr = string.Format(utility.GetGlobalString("Float Current: {0}"), utility.FormatNumber(this.mclsStringTest.FloatCurrent, enuUnits.Amps, true));
				g.DrawString(sStr, DataFont, BlackBrush, X1, PosY);

				sStr = string.Format(utility.GetGlobalString("Ripple Current: {0}"), utility.FormatNumber(this.mclsStringTest.RippleCurrent, enuUnits.Amps, true));
				sz = g.MeasureString(sStr, DataFont);
				PosX = (int)(X2 - sz.Width);
				g.DrawString(sStr, DataFont, BlackBrush, PosX, PosY);
				PosY += (int)(sz.Height + YSpace);

				// Baseline
				string sBaseline = this.mclsStringTest.Baseline == 0 ? "---" : utility.FormatNumber(this.mclsStringTest.Baseline, enuUnits.mOhms, false);
				sStr = sBaseline + "/" + this.mclsStringTest.WarnPerc.ToString() + "%/" + this.mclsStringTest.FailPerc.ToString() + "%/" + this.mclsStringTest.ChangePerc.ToString() + "%";
				sStr = string.Format(utility.GetGlobalString("B/W/F/C: {0}"), sStr);
				g.DrawString(sStr, DataFont, BlackBrush, X1, PosY);
				// Advances by the height measured for the ripple line, since this line was not
				// measured.
				PosY += (int)(sz.Height + YSpace);

				// Comments
				if(this.mclsStringTest.Comments.Trim() != "")
				{
					sStr = string.Format(utility.GetGlobalString("Comments: {0}"), this.mclsStringTest.Comments.Trim());
					sz = g.MeasureString(sStr, DataFont);
					// Comments wider than 276 pixels (298 - 6 - 16) are wrapped word by word.
					// Shorter ones are drawn on one line below.
					if(sz.Width > (X2 - X1 - 16))	// Use (X2 - X1 - 16) both to look nice and speed up the algorithm
					{
						// The split includes the "Comments:" prefix, so the label takes part in
						// the wrapping like any other word.
						string[] sStrArray = sStr.Split(' ');
						int i = 0;
						while(i < sStrArray.Length)
						{
							sStr = "";
							sz = g.MeasureString(sStr + sStrArray[i] + " ", DataFont);
							// A single word wider than a line is broken character by character.
							// Each chunk reaching 274 pixels is drawn on its own line. The
							// leftover chunk plus a space starts the next line, and the normal
							// filling continues after it.
							if(sz.Width > (X2 - X1 - 16))	// Handle the very long string without spaces
							{
								string RestOfSplit = "";
								for(int SrcIndex = 0; SrcIndex < sStrArray[i].Length; SrcIndex++)
								{
									RestOfSplit += sStrArray[i][SrcIndex];
									sz = g.MeasureString(RestOfSplit, DataFont);
									if(sz.Width >= (X2 - X1 - 18))	// This handles (X2 - X1 - 16) but allows the '+ " "' part too
									{
										g.DrawString(RestOfSplit, DataFont, BlackBrush, X1, PosY);
										PosY += (int)(sz.Height + YSpace);
										RestOfSplit = "";
									}
								}
								i++;
								sStr = RestOfSplit + " ";
								if(i < sStrArray.Length)
									sz = g.MeasureString(sStr + sStrArray[i], DataFont);
								else
									sz = g.MeasureString(sStr, DataFont);
							}
							// Greedy fill: words are appended while the line plus the next word
							// and a space still measure 276 pixels or less. The line is drawn when
							// the next word would overflow or the words run out.
							while((sz.Width <= (X2 - X1 - 16)) && i < sStrArray.Length)
							{
								sStr += sStrArray[i] + " ";
								i++;		// Have to do here so the bounds of the array is still correct when the last string is printed later
								if(i < sStrArray.Length)
									sz = g.MeasureString(sStr + sStrArray[i] + " ", DataFont);
							}
							g.DrawString(sStr, DataFont, BlackBrush, X1, PosY);
							PosY += (int)(sz.Height + YSpace);
						}
					}
					else
					{
						g.DrawString(sStr, DataFont, BlackBrush, X1, PosY);
						PosY += (int)(sz.Height + YSpace);
					}
				}

				PosY += YSpace * 2;
				
				//Measurement Details

				// Column Labels
				DataFont = new Font("Verdana", FontSize, FontStyle.Bold);
				g.DrawString("#", DataFont, BlackBrush, C1, PosY);
				// Character code 937 is the Greek capital omega, so the headers read "Z mΩ" and "R
				// mΩ".
				g.DrawString("Z m" + Convert.ToChar(937), DataFont, BlackBrush, C2, PosY);
				g.DrawString(utility.GetGlobalString("%V"), DataFont, BlackBrush, C3, PosY);
				g.DrawString(utility.GetGlobalString("%D"), DataFont, BlackBrush, C4, PosY);
				g.DrawString(utility.GetGlobalString("%C"), DataFont, BlackBrush, C5, PosY);
				g.DrawString(utility.GetGlobalString("DC V"), DataFont, BlackBrush, C6, PosY);
				g.DrawString("R m" + Convert.ToChar(937), DataFont, BlackBrush, C7, PosY);
				g.DrawString(utility.GetGlobalString("Time"), DataFont, BlackBrush, C8, PosY);
				// The header row height comes from measuring "C/S #" in the bold font, not from
				// the labels actually drawn.
				sz = g.MeasureString("C/S #", DataFont);
				PosY += (int)(sz.Height + YSpace*2);

				// Divider Line
				g.DrawLine(BlackPen, X1, PosY, X2, PosY);
				PosY += YSpace * 2;

				// Sort results in Cell/String order
				this.mclsStringTest.SortByCell();

				// Measurement Data
				DataFont = new Font("Verdana", FontSize, FontStyle.Regular);
				// Every table row advances by the height of "#" in the regular font.
				sz = g.MeasureString("#", DataFont);
				foreach(stDataRecord dr in this.mclsStringTest.mcolRecords)
				{
					DataFont = new Font("Verdana", FontSize, FontStyle.Regular);
					g.DrawString(dr.Number, DataFont, BlackBrush, C1, PosY);
					g.DrawString(dr.RecordDateTimeT, DataFont, BlackBrush, C8, PosY);
					// Strap records fill only the number, time and strap resistance columns. Other
					// records fill impedance, DC volts, %D, %V and %C.
					if (dr.IsStrap)
						g.DrawString(utility.FormatNumberEx(dr.StrapResistance, enuUnits.None, true), DataFont, BlackBrush, C7, PosY);
					else
					{
						g.DrawString(utility.FormatNumberEx(dr.Impedance, enuUnits.None, true), DataFont, BlackBrush, C2, PosY);
						g.DrawString(utility.FormatNumberEx(dr.DCVolts, enuUnits.None, true), DataFont, BlackBrush, C6, PosY);
						g.DrawString(utility.FormatNumber(dr.PercDev, enuUnits.None, false), DataFont, BlackBrush, C4, PosY);
						// The %V cell is bold for a failed record, underlined for a warning, and
						// regular otherwise. Fail takes precedence when both are set.
						if (dr.Fail)
							DataFont = new Font("Verdana", FontSize, FontStyle.Bold);
						else if (dr.Warn)
							DataFont = new Font("Verdana", FontSize, FontStyle.Underline);
						else
							DataFont = new Font("Verdana", FontSize, FontStyle.Regular);
						sBaseline = this.mclsStringTest.Baseline == 0 ? "---" : utility.FormatNumber(dr.PercVar, enuUnits.None, false);
						g.DrawString(sBaseline, DataFont, BlackBrush, C3, PosY);

						// The %C cell is bold when the change check failed.
						if (dr.ChangeFailed)
							DataFont = new Font("Verdana", FontSize, FontStyle.Bold);
						else
							DataFont = new Font("Verdana", FontSize, FontStyle.Regular);
						g.DrawString(utility.FormatNumber(dr.PercChange, enuUnits.None, false), DataFont, BlackBrush, C5, PosY);
					}
					PosY += (int)(sz.Height + YSpace);
				}

				// Divider Line
				g.DrawLine(BlackPen, X1, PosY, X2, PosY);
				PosY += YSpace * 2;

				// Measurement Summary Area
				DataFont = new Font("Verdana", FontSize, FontStyle.Bold);
				g.DrawString(utility.GetGlobalString("Measurements Summary"), DataFont, BlackBrush, X1, PosY);
				sz = g.MeasureString("Summary", DataFont);
				PosY += (int)(sz.Height + YSpace);

				// Summary Values
				DataFont = new Font("Verdana", FontSize, FontStyle.Regular);
				sz = g.MeasureString("Summary", DataFont);
				
				// Each summary row puts the impedance figure under column C2 and the strap
				// resistance figure under column C4.
				g.DrawString(utility.GetGlobalString("Avg:"), DataFont, BlackBrush, X1, PosY);
				g.DrawString(utility.FormatNumber(this.mclsStringTest.ImpedanceAvg, enuUnits.mOhms, true), DataFont, BlackBrush, C2, PosY);
				g.DrawString(utility.FormatNumber(this.mclsStringTest.StrapResistanceAvg, enuUnits.mOhms, true), DataFont, BlackBrush, C4, PosY);
				PosY += (int)(sz.Height + YSpace);

				g.DrawString(utility.GetGlobalString("Min:"), DataFont, BlackBrush, X1, PosY);
				g.DrawString(utility.FormatNumber(this.mclsStringTest.ImpedanceMin, enuUnits.mOhms, true), DataFont, BlackBrush, C2, PosY);
				g.DrawString(utility.FormatNumber(this.mclsStringTest.StrapResistanceMin, enuUnits.mOhms, true), DataFont, BlackBrush, C4, PosY);
				PosY += (int)(sz.Height + YSpace);

				g.DrawString(utility.GetGlobalString("Max:"), DataFont, BlackBrush, X1, PosY);
				g.DrawString(utility.FormatNumber(this.mclsStringTest.ImpedanceMax, enuUnits.mOhms, true), DataFont, BlackBrush, C2, PosY);
				g.DrawString(utility.FormatNumber(this.mclsStringTest.StrapResistanceMax, enuUnits.mOhms, true), DataFont, BlackBrush, C4, PosY);
				PosY += (int)(sz.Height + YSpace);

				PosY += YSpace * 2;

				// Sorted Percent Deviation Area
				DataFont = new Font("Verdana", FontSize, FontStyle.Bold);
				sz = g.MeasureString("C/S #", DataFont);
				g.DrawString(utility.GetGlobalString("Percent Deviation from Average"), DataFont, BlackBrush, X1, PosY);
				PosY += (int)(sz.Height + YSpace);

				// Percent Labels
				DataFont = new Font("Verdana", FontSize, FontStyle.Regular);
				sStr = "0%";
				sz = g.MeasureString(sStr, DataFont);
				// The 0% label is centred on the zero line at x = 148.
				PosX = (int)(this.ZeroInterval - (sz.Width / 2));
				g.DrawString(sStr, DataFont, BlackBrush, PosX, PosY);

				// Labels go on every second interval only: -10% and -20% to the left, and +10%,
				// +20% and +30% to the right.
				for(int i = 2; i <= GNI; i+= 2)
				{
					sStr = "-" + (i * GI) + "%";
					sz = g.MeasureString(sStr, DataFont);
					PosX = (int)(this.ZeroInterval - (i * this.PixelsPerInterval) - (sz.Width / 2));
					g.DrawString(sStr, DataFont, BlackBrush, PosX, PosY);
				}

				for(int i = 2; i <= GPI; i+= 2)
				{
					sStr = "+" + (i * GI) + "%";
					sz = g.MeasureString(sStr, DataFont);
					PosX = (int)(this.ZeroInterval + (i * this.PixelsPerInterval) - (sz.Width / 2));
					g.DrawString(sStr, DataFont, BlackBrush, PosX, PosY);
				}

				PosY += (int)(sz.Height + YSpace);

				// Draw Grid
				int vTopOfGraph = PosY;
				g.DrawLine(BlackPen, X1, PosY, X2, PosY);
				foreach(stDataRecord dr in this.mclsStringTest.mcolRecords)
				{
					// Strap records get no bar and take no row in either graph.
					if(!dr.IsStrap)
					{
						g.DrawString(dr.Number, DataFont, BlackBrush, C1, PosY+1);
						int iNewPosY = PosY+3;
						PosY += (int)(sz.Height + YSpace);
						// Converts percent deviation to pixels at 21 pixels per 5%. A +10%
						// deviation gives 148 + 10 * 21 / 5 = 190. Bars are clamped to the range
						// 64..298, so -25% (43) is drawn as 64.
						PosX = (int)(this.ZeroInterval + (dr.PercDev * this.PixelsPerInterval / GI));
						if(PosX < CG)
							PosX = CG;
						if(PosX > X2)
							PosX = X2;

						// The bar always runs from the zero line toward the value. Its height is
						// the row height minus 5 pixels: it starts 3 below the row's top and stops
						// 2 above the line drawn under the row.
						if(PosX < this.ZeroInterval)
							g.FillRectangle(BlackBrush, PosX, iNewPosY, ZeroInterval - PosX, PosY - iNewPosY - 2);
						else
							g.FillRectangle(BlackBrush, this.ZeroInterval, iNewPosY, PosX - ZeroInterval, PosY - iNewPosY - 2);
						g.DrawLine(BlackPen, X1, PosY, X2, PosY);
					}
				}

				// Draw Graph Deviation lines
				g.DrawLine(BlackPen, this.ZeroInterval, vTopOfGraph, this.ZeroInterval, PosY);
				for(int i = 1; i <= GNI; i++)
					g.DrawLine(BlackPen, this.ZeroInterval - (i * this.PixelsPerInterval), vTopOfGraph, this.ZeroInterval - (i * this.PixelsPerInterval), PosY);
				for(int i = 1; i <= GPI; i++)
					g.DrawLine(BlackPen, this.ZeroInterval + (i * this.PixelsPerInterval), vTopOfGraph, this.ZeroInterval + (i * this.PixelsPerInterval), PosY);


				// Sort results by Percent Deviation
				this.mclsStringTest.SortByImpedance();
				PosY += YSpace * 2;
				
				// Sorted by Impedance Deviation Area
				DataFont = new Font("Verdana", FontSize, FontStyle.Bold);
				sz = g.MeasureString("C/S #", DataFont);
				g.DrawString(utility.GetGlobalString("Sorted Percent Deviation"), DataFont, BlackBrush, X1, PosY);
				PosY += (int)(sz.Height + YSpace);

				// Percent Labels
				DataFont = new Font("Verdana", FontSize, FontStyle.Regular);
				sStr = "0%";
				sz = g.MeasureString(sStr, DataFont);
				PosX = (int)(this.ZeroInterval - (sz.Width / 2));
				g.DrawString(sStr, DataFont, BlackBrush, PosX, PosY);

				for(int i = 2; i <= GNI; i+= 2)
				{
					sStr = "-" + (i * GI) + "%";
					sz = g.MeasureString(sStr, DataFont);
					PosX = (int)(this.ZeroInterval - (i * this.PixelsPerInterval) - (sz.Width / 2));
					g.DrawString(sStr, DataFont, BlackBrush, PosX, PosY);
				}

				for(int i = 2; i <= GPI; i+= 2)
				{
					sStr = "+" + (i * GI) + "%";
					sz = g.MeasureString(sStr, DataFont);
					PosX = (int)(this.ZeroInterval + (i * this.PixelsPerInterval) - (sz.Width / 2));
					g.DrawString(sStr, DataFont, BlackBrush, PosX, PosY);
				}

				PosY += (int)(sz.Height + YSpace);

				// Draw Grid
				vTopOfGraph = PosY;
				g.DrawLine(BlackPen, X1, PosY, X2, PosY);
				foreach(stDataRecord dr in this.mclsStringTest.mcolRecords)
				{
					if(!dr.IsStrap)
					{
						g.DrawString(dr.Number, DataFont, BlackBrush, C1, PosY+1);
						int iNewPosY = PosY+3;
						PosY += (int)(sz.Height + YSpace);
						PosX = (int)(this.ZeroInterval + (dr.PercDev * this.PixelsPerInterval / GI));
						if(PosX < CG)
							PosX = CG;
						if(PosX > X2)
							PosX = X2;

						if(PosX < this.ZeroInterval)
							g.FillRectangle(BlackBrush, PosX, iNewPosY, ZeroInterval - PosX, PosY - iNewPosY - 2);
						else
							g.FillRectangle(BlackBrush, this.ZeroInterval, iNewPosY, PosX - ZeroInterval, PosY - iNewPosY - 2);
						g.DrawLine(BlackPen, X1, PosY, X2, PosY);
					}
				}

				// Draw Graph Deviation lines
				g.DrawLine(BlackPen, this.ZeroInterval, vTopOfGraph, this.ZeroInterval, PosY);
				for(int i = 1; i <= GNI; i++)
					g.DrawLine(BlackPen, this.ZeroInterval - (i * this.PixelsPerInterval), vTopOfGraph, this.ZeroInterval - (i * this.PixelsPerInterval), PosY);
				for(int i = 1; i <= GPI; i++)
					g.DrawLine(BlackPen, this.ZeroInterval + (i * this.PixelsPerInterval), vTopOfGraph, this.ZeroInterval + (i * this.PixelsPerInterval), PosY);

				PosY += FontSize;

				// Copyright
				DataFont = new Font("Verdana", FontSize, FontStyle.Bold);
				sz = g.MeasureString(utility.gobjInfo.CopyrightF, DataFont);
				PosX = (int)(152 - (sz.Width/2));
				g.DrawString(utility.gobjInfo.CopyrightF, DataFont, BlackBrush, PosX, PosY);
				
				g.Dispose();
			}
			catch(System.Exception ex)
			{
				utility.LogError("frmAnalyze.GenerateReportBMP", ex.Message);
			}

			this.pnlStatus.Visible = false;
		}

		private void pnlDisplay_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (e.Graphics == null)
				return;

			if (this.mclsStringTest == null) 
				return;

			if(this.mbmpReport == null)
				return;

			try
			{
				// Source and destination rectangles are the same because the bitmap was created at
				// the panel's size. Panel pixels map one to one onto bitmap pixels, so only the
				// invalidated area is copied.
				e.Graphics.DrawImage(this.mbmpReport, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
			}
			catch(System.Exception ex)
			{
				utility.LogError("frmAnalyze.pnlDisplay_Paint", ex.Message);
			}
		}

		/// <summary>
		/// Estimates the report height from fixed per-line pixel heights rather than measuring
		/// text, since the bitmap must exist before anything is drawn. It then sets the scroll
		/// range to the part of pnlDisplay that does not fit in pnlMain.
		/// </summary>
		private void CalculateHeight()
		{
			try
			{
				if(this.mclsStringTest == null)	return;

				int y = FontSize;

				int space = 4;							//Minimum number of pixels between all fields in the report
				y += 16 + (space * 2);					//Title	, bold, size 10
				y += 14 + (space * 2);					//Site, bold, size 9
				y += 12 + space;						//Date and Temp, regular, size 8
				y += 12 + space;						//Float and Ripple, regular, size 8
				y += 12 + space;						//B/W/F/C, regular, size 8
				if(this.mclsStringTest.Comments.Trim() != "")
					y += 12 + (this.mclsStringTest.Comments.Trim().Length / 39 * 12);	//Max of 39 characters of comments per 12 pixel line?
				y += space * 2;

				//Measurement Details
				y += 14 + (space * 2);					// Column Labels, bold, size 8

				y += space * 2;							// Line

				// A non-strap record appears three times, once in the table and once in each
				// graph, so it reserves three rows. A strap record appears only in the table.
				foreach(stDataRecord dr in this.mclsStringTest.mcolRecords)
					if(dr.IsStrap)
						y += 12 + space;
					else
						y += 3 * (12 + space);			// Measurement row
				
				y += space * 2;

				y += space * 2;

				// Measurement Summary Area
				y += 14 + (space * 2);					// Measurement Summary, bold, size 8

				y += 3 * (12 + space);					// Summary values
				
				y += 2 * (space * 2);					// Two Percent Deviation Areas
				y += 2 * (14 + (space * 2));			// Bold headings, size 8
				y += 2 * (12 + space);					// Percent Deviation headings, size 8
				y += FontSize;

				this.pnlDisplay.Height = y + 25;		// 25 is just padding between the last printed line and the end of the panel.
				this.vScrollBar1.Minimum = 0;

				// Maximum is the farthest scroll in pixels. A 900-pixel report in the 216-pixel
				// pnlMain gives 684, the value ScrollDown reaches at the bottom.
				if(this.pnlDisplay.Height > this.pnlMain.Height)
					this.vScrollBar1.Maximum = this.pnlDisplay.Height - this.pnlMain.Height;
				else
					this.vScrollBar1.Maximum = 0;
			}
			catch(System.Exception ex)
			{
				utility.LogError("frmAnalyze.pnlDisplay_Paint", ex.Message);
			}
		}

		private void frmAnalyze_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// Any key, arrows included, requests cancellation of a running print. The next
				// print start clears the flag.
				this.mblnCancel = true;
				utility.gobjSystem.ResetActivityTimer();
				
				// Key values 40 and 38 are the down and up arrow keys.
				if (e.KeyValue == 40)	// Scroll the report down
					this.ScrollDown();
				else if(e.KeyValue == 38)
					this.ScrollUp();
				else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)	// Move down the menu
				{
					// Sends an Alt key press and then its release (flag 2 is the key-up flag).
					CEAPI.keybd_event(18, 0, 0, 0);			// use ALT
					CEAPI.keybd_event(18, 0, 2, 0);
				}
			}
			catch(System.Exception ex)
			{
				utility.LogError("frmAnalyze.KeyDown." + e.KeyCode.ToString(), ex.Message);
			}
		}

		/// <summary>
		/// Moves the report down by half the visible height (216 / 2 = 108 pixels), stopping at Top
		/// = 0. The scroll bar shows the distance scrolled as a positive value.
		/// </summary>
		private void ScrollUp()
		{
			if (this.pnlDisplay.Top == 0)
				return;

			int iHeight = this.pnlMain.Height / 2;
			int iTop = this.pnlDisplay.Top + iHeight;
			if (iTop > 0)
				iTop = 0;
			this.pnlDisplay.Top = iTop;
			this.vScrollBar1.Value = -this.pnlDisplay.Top;
		}

		private void ScrollDown()
		{
			// Top can go no lower than pnlMain.Height - pnlDisplay.Height, the point where the
			// bottom of the report meets the bottom of the view. A report shorter than the view
			// makes this limit positive, so it never scrolls.
			if (this.pnlDisplay.Top <= (this.pnlMain.Height - this.pnlDisplay.Height))
				return;

			int iHeight = this.pnlMain.Height / 2;
			int iTop = this.pnlDisplay.Top - iHeight;
			if (iTop <= (this.pnlMain.Height - this.pnlDisplay.Height))
				iTop = this.pnlMain.Height - this.pnlDisplay.Height;
			this.pnlDisplay.Top = iTop;
			this.vScrollBar1.Value = -this.pnlDisplay.Top;
		}

		private void frmAnalyze_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Detaches the print callback and releases the printer object when the form closes.
			// This applies only if a print was ever attempted.
			if(this.mclsPrinter != null)
			{
				this.mclsPrinter.EPrinting -= new clsPrinter.PrintingHandler(OnPrinting);
				this.mclsPrinter.Dispose();
				this.mclsPrinter = null;
			}
		}
		#endregion
	}
}
