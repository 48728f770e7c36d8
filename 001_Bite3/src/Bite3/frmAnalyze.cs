/*
 * Draws a string test's report once into a bitmap, shows it in a scrollable panel and prints that
 * same bitmap. On load the graph scale is set and DisplayTest runs: it calls CalcStats, has
 * CalculateHeight estimate the panel height and scroll range, creates a bitmap of that panel size
 * and lets GenerateReportBMP draw into it. The panel's Paint handler only copies regions of that
 * bitmap, and the arrow keys scroll by moving the panel's Top. Printing passes the bitmap to
 * clsPrinter, whose EPrinting callback returns mblnCancel, a flag that any key press sets. If
 * mclsStringTest is null when DisplayTest runs, no bitmap is made and nothing is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Bite3
{
	public class frmAnalyze : Form
	{
		/// <summary>
		/// Vertical gap after headings and around rules, and the left margin of wrapped comment
		/// lines.
		/// </summary>
		private const int X1 = 6;
		/// <summary>
		/// Right edge used for right-aligned text, horizontal rules and the right clamp of graph
		/// bars.
		/// </summary>
		private const int X2 = 298;
		/// <summary>
		/// C1 to C8 are the x positions of the table columns, headed #, Z, %V, %D, %C, DC V, R and
		/// Time.
		/// </summary>
		private const int C1 = 6;
		private const int C2 = 36;
		private const int C3 = 76;
		private const int C4 = 113;
		private const int C5 = 150;
		private const int C6 = 187;
		private const int C7 = 226;
		private const int C8 = 263;
		/// <summary>
		/// C9 and C10 are the summary columns for impedance and strap resistance values; C9 is also
		/// the status overlay's top.
		/// </summary>
		private const int C9 = 56;
		private const int C10 = 133;
		private const int FontSize = 8;
		/// <summary>
		/// Gap added below each text row.
		/// </summary>
		private const int YSpace = 3;
		/// <summary>
		/// Left limit of graph bars; it equals ZeroInterval minus four intervals, the -20% grid
		/// line.
		/// </summary>
		private const int CG = 64;
		private const int GI = 5;
		private const int GNI = 4;
		private const int GPI = 7;
		private const bool mDebug = false;
		public MainMenu mainMenu1;
		private MenuItem mnuPrint;
		private MenuItem mnuClose;
		private Panel pnlDisplay;
		private Panel pnlMain;
		public MenuItem mnuMain;
		private MenuItem menuItem1;
		/// <summary>
		/// Public so the caller can hand in the test to report before the form loads.
		/// </summary>
		public clsStringTest mclsStringTest;
		/// <summary>
		/// Set by every key press and read by OnPrinting, so a key pressed while printing cancels
		/// the print.
		/// </summary>
		private bool mblnCancel;
		/// <summary>
		/// Graph pixels per 5% of deviation, so 1% is 4.2 pixels.
		/// </summary>
		private int PixelsPerInterval;
		/// <summary>
		/// X position of the 0% line on both graphs.
		/// </summary>
		private int ZeroInterval;
		private Panel pnlStatus;
		private Label lblStatus;
		/// <summary>
		/// Drawn once by GenerateReportBMP, then reused both for painting and for printing.
		/// </summary>
		private Bitmap mbmpReport;
		private VScrollBar vScrollBar1;
		/// <summary>
		/// Created on the first print and kept for later prints; released only when the form
		/// closes.
		/// </summary>
		private clsPrinter mclsPrinter;

		public frmAnalyze()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Paint only blits the prepared bitmap; the handler is removed again in Dispose.
			pnlDisplay.Paint += new PaintEventHandler(pnlDisplay_Paint);

			mblnCancel = false;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			pnlDisplay.Paint -= new PaintEventHandler(pnlDisplay_Paint);
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			mnuMain = new System.Windows.Forms.MenuItem();
			this.mnuPrint = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.mnuClose = new System.Windows.Forms.MenuItem();
			pnlDisplay = new System.Windows.Forms.Panel();
			pnlStatus = new System.Windows.Forms.Panel();
			lblStatus = new System.Windows.Forms.Label();
			pnlMain = new System.Windows.Forms.Panel();
			vScrollBar1 = new System.Windows.Forms.VScrollBar();
			this.mainMenu1.MenuItems.Add(mnuMain);
			this.mnuMain.MenuItems.Add(this.mnuPrint);
			this.mnuMain.MenuItems.Add(this.menuItem1);
			this.mnuMain.MenuItems.Add(this.mnuClose);
			this.mnuMain.Text = "Analyze";
			this.mnuPrint.Text = "Print";
			this.mnuPrint.Click += new System.EventHandler(this.mnuPrint_Click);
			this.menuItem1.Text = "-";
			this.mnuClose.Text = "Close";
			this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);
			pnlDisplay.Controls.Add(pnlStatus);
			pnlDisplay.Size = new System.Drawing.Size(304, 192);
			pnlStatus.BackColor = System.Drawing.Color.Black;
			pnlStatus.Controls.Add(lblStatus);
			pnlStatus.Location = new System.Drawing.Point(2, C9);
			pnlStatus.Size = new System.Drawing.Size(304, 80);
			pnlStatus.Visible = false;
			lblStatus.Font = new Font("Verdana", 14.25f, FontStyle.Regular);
			lblStatus.ForeColor = Color.White;
			lblStatus.Location = new System.Drawing.Point(16, 17);
			lblStatus.Size = new System.Drawing.Size(272, 46);
			lblStatus.TextAlign = ContentAlignment.TopCenter;
			pnlMain.Controls.Add(vScrollBar1);
			pnlMain.Controls.Add(pnlDisplay);
			pnlMain.Location = new System.Drawing.Point(0, 24);
			pnlMain.Size = new System.Drawing.Size(320, 216);
			vScrollBar1.LargeChange = 2;
			vScrollBar1.Location = new System.Drawing.Point(304, 0);
			vScrollBar1.Maximum = 1;
			vScrollBar1.Size = new System.Drawing.Size(16, 216);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(320, 333);
			this.ControlBox = false;
			this.Controls.Add(this.pnlMain);
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Text = "frmAnalyze";
			this.KeyDown += new KeyEventHandler(frmAnalyze_KeyDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmAnalyze_Closing);
			this.Load += new EventHandler(frmAnalyze_Load);

		}
		#endregion

		private void mnuClose_Click(System.Object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			this.Close();
		}

		// Summary:
		//     Printing Report
		private void mnuPrint_Click(System.Object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			try
			{
				// Returns the view and scrollbar to the top before printing starts.
				pnlDisplay.Top = 0;
				vScrollBar1.Value = 0;

				// The printer and its EPrinting subscription are created only once, so repeated
				// prints don't add duplicate handlers.
				if (mclsPrinter == null)
				{
					mclsPrinter = new clsPrinter();
					mclsPrinter.EPrinting += new clsPrinter.PrintingHandler(OnPrinting);
				}

				try
				{
					mblnCancel = false;
					// Setup returning false means the printer could not be opened; nothing is
					// printed and the user is told.
					if (!mclsPrinter.Setup(utility.gobjInfo.COMPC))
					{
						MessageBox.Show(utility.GetGlobalString("Printing failed to start. Please ensure that you have the printer connected.") , utility.gobjInfo.Product);
					}
					else
					{
						// The overlay stays up during printing; a key press reaches
						// frmAnalyze_KeyDown through OnPrinting's DoEvents and cancels.
						lblStatus.Text = utility.GetGlobalString("Printing...") + "\r\n" + utility.GetGlobalString("(Press any key to cancel)");
						pnlStatus.Visible = true;

						// Set mblnCancel = false, So that the MBC will not start out cancelled, and
						// a keypress will end the printing.
						mblnCancel = false;
						// False covers both a failed and a cancelled print.
						if (! mclsPrinter.PrintGraphics(mbmpReport, true))
						{
							pnlStatus.Visible = false;
							MessageBox.Show(utility.GetGlobalString("Printing failed or cancelled.") , utility.gobjInfo.Product);
						}
					}
				}
				catch (Exception ex)
				{
					utility.LogError("frmAnalyze.mnuPrint", ex.Message);
				}
			}
			finally
			{
				// Close runs after every attempt, including failures, but the object is kept for
				// reuse; the overlay is hidden here too.
				if (mclsPrinter != null)
				{
					mclsPrinter.Close();
				}
				pnlStatus.Visible = false;
			}
		}


		/// <summary>
		/// Called by clsPrinter while it prints; DoEvents lets queued key presses run so mblnCancel
		/// can change before it is handed back.
		/// </summary>
		private void OnPrinting(ref bool pblnCancel)
		{
			utility.gobjSystem.ResetActivityTimer();
			Application.DoEvents();
			pblnCancel = mblnCancel;
		}

		private void frmAnalyze_Load(System.Object sender, System.EventArgs e)
		{
			try
			{
				pnlDisplay.Location = new Point(0, 0);
				pnlDisplay.Size = pnlMain.Size;
				pnlDisplay.BackColor = Color.White;

				mnuMain.Text = utility.GetGlobalString("Analyze");
				mnuPrint.Text = utility.GetGlobalString("Print");
				mnuClose.Text = utility.GetGlobalString("Close");

				// With 21 pixels per interval, ZeroInterval is 64 + 4 * 21 = 148, so four
				// intervals (-20%) fit left of zero down to CG, and seven (+35%) reach 295, inside
				// X2.
				PixelsPerInterval = (int) Math.Floor(21d);
				ZeroInterval = CG + 4 * PixelsPerInterval;

				DisplayTest();

				utility.gobjSystem.ResetActivityTimer();
				BringToFront();
			}
			catch (Exception ex)
			{
				utility.LogError("frmAnalyze.Load", ex.Message);
			}
		}

		// Summary:
		//     Report Display
		internal void DisplayTest()
		{
			try
			{
				if (this.mclsStringTest == null)
				{
					return;
				}

				// The panel height is about to change, so scrolling is reset first.
				pnlDisplay.Top = 0;
				vScrollBar1.Value = 0;

				lblStatus.Text = utility.GetGlobalString("Preparing report...");
				pnlStatus.Visible = true;
				// Refresh paints the overlay now, before the slower work below blocks the UI
				// thread.
				pnlStatus.Refresh();

				// CalcStats must run before drawing so averages and flags are current;
				// CalculateHeight must run before the bitmap is created because it sets the panel
				// height that sizes the bitmap.
				mclsStringTest.CalcStats();
				CalculateHeight();

				mbmpReport = new Bitmap(pnlDisplay.Width, pnlDisplay.Height);
				// Draw the report now, so that it can be printed if desired
				GenerateReportBMP();
			}
			catch (Exception ex)
			{
				utility.LogError("frmAnalyze.DisplayTest", ex.Message);
			}

			// Reached even after an exception, so the overlay never stays up.
			pnlStatus.Visible = false;
		}

		// Summary:
		//     Draws the report to the report BMP. The actual display will be automatically
		//     refreshed by windows.
		private void GenerateReportBMP()
		{
			int n = 0;
			int pos = 0;
			int q = 0;

			try
			{
				if (mbmpReport == null)
				{
					return;
				}

				if (this.mclsStringTest == null)
				{
					return;
				}

				Graphics g = Graphics.FromImage(mbmpReport);
				g.Clear(Color.White);
				Pen pen = new Pen(Color.Black);
				SolidBrush brush = new SolidBrush(Color.Black);
				SizeF size = new SizeF();
				Font font;
				// Despite its name, x1 is the running y position of the header lines.
				int x1 = 8;
				int xx = 6;
				string s = "";

				// Line 1
				font = new Font("Verdana", 10f, FontStyle.Bold);
				s = utility.GetGlobalString(utility.gobjInfo.ReportTitleF);
				size = g.MeasureString(s, font);
				// Centred on x = 152, half of the 304-pixel display width.
				xx = (int) (152 - size.Width / 2);
				g.DrawString(s, font, brush, xx, x1);
				x1 += (int) (size.Height + X1);

				// Line
				font = new Font("Verdana", 9f, FontStyle.Bold);
				// The site and separator are left out when the site is empty.
				if (this.mclsStringTest.Site != "")
				{
					s = this.mclsStringTest.Site + " | " + this.mclsStringTest.String;
				}
				else
				{
					s = this.mclsStringTest.String;
				}
				size = g.MeasureString(s, font);
				xx = (int) (152 - size.Width / 2);
				g.DrawString(s, font, brush, xx, x1);
				x1 += (int) (size.Height + X1);

				// Line 2
				font = new Font("Verdana", 8f, FontStyle.Regular);
				s = string.Format(utility.GetGlobalString("Date: {0}"), this.mclsStringTest.TestDateF);
				g.DrawString(s, font, brush, C1, x1);
				s = string.Format(utility.GetGlobalString("Temperature: {0}"), this.mclsStringTest.AmbientTemperature);
				size = g.MeasureString(s, font);
				// Right-aligned so the text ends at X2.
				xx = (int) (X2 - size.Width);
				g.DrawString(s, font, brush, xx, x1);
				x1 += (int) (size.Height + YSpace);

				// Line 3
				s = string.Format(utility.GetGlobalString("Float Current: {0}"), utility.FormatNumber(this.mclsStringTest.FloatCurrent, enuUnits.Amps, true));
				g.DrawString(s, font, brush, C1, x1);
				s = string.Format(utility.GetGlobalString("Ripple Current: {0}"), utility.FormatNumber(this.mclsStringTest.RippleCurrent, enuUnits.Amps, true));
				size = g.MeasureString(s, font);
				xx = (int) (X2 - size.Width);
				g.DrawString(s, font, brush, xx, x1);
				x1 += (int) (size.Height + YSpace);

				// Line 4
				string baselineStr = this.mclsStringTest.Baseline == 0 ? "---" : utility.FormatNumber(this.mclsStringTest.Baseline, enuUnits.mOhms, false);
				s = baselineStr + "/" + this.mclsStringTest.WarnPerc + "%/" + this.mclsStringTest.FailPerc + "%/" + this.mclsStringTest.ChangePerc + "%";
				s = string.Format(utility.GetGlobalString("B/W/F/C: {0}"), s);
				g.DrawString(s, font, brush, C1, x1);
				// Reuses the ripple line's measured size; same font, so the row height matches.
				x1 += (int) (size.Height + YSpace);

				// Comments
				if (this.mclsStringTest.Comments.Trim() != "")
				{
					s = string.Format(utility.GetGlobalString("Comments: {0}"), this.mclsStringTest.Comments.Trim());
					size = g.MeasureString(s, font);
					// A comment wider than 282 pixels is wrapped; each pass of the loop below
					// builds and draws one line.
					if (size.Width > 282)
					{
						string[] words = s.Split(new char[] {' '});
						pos = 0;
						while (pos < words.Length)
						{
							s = "";
							size = g.MeasureString(s + words[pos] + " ", font);

							// A single word too wide for a line is split by characters, drawing a
							// piece whenever it reaches 280 pixels; the leftover starts the next
							// line.
							if (size.Width > 282)
							{
								string ss = "";
								for (q = 0; q < words[pos].Length; q++)
								{
									ss += words[pos][q];
									size = g.MeasureString(ss, font);
									if (size.Width >= 280)
									{
										g.DrawString(ss, font, brush, X1, x1);
										x1 += (int) (size.Height + YSpace);
										ss = "";
									}
								}
								pos++;
								s = ss + " ";
								if (pos < words.Length)
								{
									// Measures the leftover plus the next word so the loop below
									// decides whether that word still fits.
									size = g.MeasureString(s + words[pos], font);
								}
								else
								{
									size = g.MeasureString(s, font);
								}
							}
							// Greedily adds words while the line with the next word still measures
							// 282 or less.
							while (size.Width <= 282 && pos < words.Length)
							{
								s = s + words[pos] + " ";
								pos++;
								if (pos < words.Length)
								{
									size = g.MeasureString(s + words[pos] + " ", font);
								}
							}
							g.DrawString(s, font, brush, X1, x1);
							x1 += (int) (size.Height + YSpace);
						}
					}
					else
					{
						g.DrawString(s, font, brush, X1, x1);
						x1 += (int) (size.Height + YSpace);
					}
				}

				//#
				int y1 = x1 + X1;
				font = new Font("Verdana", 8f, FontStyle.Bold);
				g.DrawString("#", font, brush, C1, y1);
				g.DrawString("Z m" + (char) 937, font, brush, C2, y1);
				g.DrawString(utility.GetGlobalString("%V"), font, brush, C3, y1);
				g.DrawString(utility.GetGlobalString("%D"), font, brush, C4, y1);
				g.DrawString(utility.GetGlobalString("%C"), font, brush, C5, y1);
				g.DrawString(utility.GetGlobalString("DC V"), font, brush, C6, y1);
				g.DrawString("R m" + (char) 937, font, brush, C7, y1);
				g.DrawString(utility.GetGlobalString("Time"), font, brush, C8, y1);
				// Header row height, measured in the bold font.
				size = g.MeasureString("C/S #", font);
				y1 += (int) (size.Height + X1);

				// Horizontal Line
				g.DrawLine(pen, C1, y1, X2, y1);
				y1 += X1;

				// Values
				this.mclsStringTest.SortByCell();
				font = new Font("Verdana", 8f, FontStyle.Regular);
				// One measurement gives the row height for every table row.
				size = g.MeasureString("#", font);
				foreach (stDataRecord record in this.mclsStringTest.mcolRecords)
				{
					font = new Font("Verdana", 8f, FontStyle.Regular);
					g.DrawString(record.Number, font, brush, C1, y1);
					g.DrawString(record.RecordDateTimeT, font, brush, C8, y1);
					// Strap records fill only the R column plus number and time; others fill Z, DC
					// V, %D, %V and %C.
					if (record.IsStrap)
					{
						g.DrawString(utility.FormatNumberEx(record.StrapResistance, enuUnits.None, true), font, brush, C7, y1);
					}
					else
					{
						g.DrawString(utility.FormatNumberEx(record.Impedance, enuUnits.None, true), font, brush, C2, y1);
						g.DrawString(utility.FormatNumberEx(record.DCVolts, enuUnits.None, true), font, brush, C6, y1);
						g.DrawString(utility.FormatNumber(record.PercDev, enuUnits.None, false), font, brush, C4, y1);
						// Set Underline/Bold Attribs
						if (record.Fail)
						{
							font = new Font("Verdana", 8f, FontStyle.Bold);
						}
						else if (record.Warn)
						{
							font = new Font("Verdana", 8f, FontStyle.Underline);
						}
						else
						{
							font = new Font("Verdana", 8f, FontStyle.Regular);
						}
						string percVarStr = this.mclsStringTest.Baseline == 0 ? "---" : utility.FormatNumber(record.PercVar, enuUnits.None, false);
						g.DrawString(percVarStr, font, brush, C3, y1);
						// Set Underline/Bold Attribs
						if (record.ChangeFailed)
						{
							font = new Font("Verdana", 8f, FontStyle.Bold);
						}
						else
						{
							font = new Font("Verdana", 8f, FontStyle.Regular);
						}
						g.DrawString(utility.FormatNumber(record.PercChange, enuUnits.None, false), font, brush, C5, y1);
					}
					y1 += (int) (size.Height + YSpace);
				}
				// Horizontal Line
				g.DrawLine(pen, C1, y1, X2, y1);
				y1 += X1;

				// Summary
				font = new Font("Verdana", 8f, FontStyle.Bold);
				g.DrawString(utility.GetGlobalString("Measurements Summary"), font, brush, C1, y1);
				// The summary title is measured in bold, its rows in regular weight.
				size = g.MeasureString("Summary", font);
				y1 += (int) (size.Height + YSpace);
				font = new Font("Verdana", 8f, FontStyle.Regular);
				size = g.MeasureString("Summary", font);
				g.DrawString(utility.GetGlobalString("Avg:"), font, brush, C1, y1);
				g.DrawString(utility.FormatNumber(this.mclsStringTest.ImpedanceAvg, enuUnits.mOhms, true), font, brush, C9, y1);
				g.DrawString(utility.FormatNumber(this.mclsStringTest.StrapResistanceAvg, enuUnits.mOhms, true), font, brush, C10, y1);
				y1 += (int) (size.Height + YSpace);
				g.DrawString(utility.GetGlobalString("Min:"), font, brush, C1, y1);
				g.DrawString(utility.FormatNumber(this.mclsStringTest.ImpedanceMin, enuUnits.mOhms, true), font, brush, C9, y1);
				g.DrawString(utility.FormatNumber(this.mclsStringTest.StrapResistanceMin, enuUnits.mOhms, true), font, brush, C10, y1);
				y1 += (int) (size.Height + YSpace);
				g.DrawString(utility.GetGlobalString("Max:"), font, brush, C1, y1);
				g.DrawString(utility.FormatNumber(this.mclsStringTest.ImpedanceMax, enuUnits.mOhms, true), font, brush, C9, y1);
				g.DrawString(utility.FormatNumber(this.mclsStringTest.StrapResistanceMax, enuUnits.mOhms, true), font, brush, C10, y1);
				y1 += (int) (size.Height + YSpace);

				// Graph
				SolidBrush grayBrush = new SolidBrush(Color.Gray);
				y1 += X1;
				font = new Font("Verdana", 8f, FontStyle.Bold);
				size = g.MeasureString("C/S #", font);
				g.DrawString(utility.GetGlobalString("Percent Deviation from Average"), font, brush, C1, y1);
				y1 += (int) (size.Height + YSpace);
				font = new Font("Verdana", 8f, FontStyle.Regular);
				s = "0%";
				size = g.MeasureString(s, font);
				// Scale labels are centred on their grid lines: -10% at 106, -20% at 64, +10% at
				// 190, +20% at 232, +30% at 274.
				xx = (int) (ZeroInterval - size.Width / 2);
				g.DrawString(s, font, brush, xx, y1);
				for (n = 2; n <= 4; n += 2)
				{
					// 2 -10%, 4 -20%
					s = "-" + (n * 5) + "%";
					size = g.MeasureString(s, font);
					xx = (int) (ZeroInterval - n * PixelsPerInterval - size.Width / 2);
					g.DrawString(s, font, brush, xx, y1);
				}
				for (n = 2; n <= 7; n += 2)
				{
					// 2 +10%, 4 +20%, 6 +30%
					s = "+" + (n * 5) + "%";
					size = g.MeasureString(s, font);
					xx = (int) (ZeroInterval + n * PixelsPerInterval - size.Width / 2);
					g.DrawString(s, font, brush, xx, y1);
				}
				y1 += (int) (size.Height + YSpace);
				// y2 is the graph's top rule, where the grid lines later start.
				int y2 = y1;
				g.DrawLine(pen, C1, y1, X2, y1);
				foreach (stDataRecord record in this.mclsStringTest.mcolRecords)
				{
					if (! record.IsStrap)
					{
						g.DrawString(record.Number, font, brush, C1, y1 + 1);
						int y3 = y1 + YSpace;
						y1 +=  (int) (size.Height + YSpace);
						// Each 5% is one interval; a PercDev of 12 gives 148 + 12 * 21 / 5, which
						// truncates to 198. Results are clamped to CG..X2, so anything below -20%
						// pins at 64 and above about +35.7% at 298.
						xx = (int) (ZeroInterval + (record.PercDev * PixelsPerInterval) / 5);
						if (xx < CG)
						{
							xx = CG; 
						}
						if (xx > X2)
						{
							xx = X2;
						}
						// Bars grow from the zero line: leftward for negative deviation, rightward
						// otherwise.
						if (xx < ZeroInterval)
						{
							// Height is the row height minus 2, so adjacent bars stay apart from
							// the row rules.
							g.FillRectangle(grayBrush, xx, y3, (ZeroInterval - xx), (y1 - y3 - 2));
						}
						else
						{
							g.FillRectangle(grayBrush, ZeroInterval, y3, (xx - ZeroInterval), (y1 - y3 - 2));
						}
						g.DrawLine(pen, C1, y1, X2, y1);
					}
				}
				// Grid lines are drawn after the bars, so they lie on top; four to the left and
				// seven to the right of zero, each 21 pixels apart.
				g.DrawLine(pen, ZeroInterval, y2, ZeroInterval, y1);
				for (n = 1; n <= 4; n++)
				{
					g.DrawLine(pen, ZeroInterval - (n * PixelsPerInterval), y2, ZeroInterval - (n * PixelsPerInterval), y1);
				}
				for (n = 1; n <= 7; n++)
				{
					g.DrawLine(pen, ZeroInterval + (n * PixelsPerInterval), y2, ZeroInterval + (n * PixelsPerInterval), y1);
				}

				// Sorted Graph
				this.mclsStringTest.SortByImpedance();
				y1 += X1;
				font = new Font("Verdana", 8f, FontStyle.Bold);
				size = g.MeasureString("C/S #", font);
				g.DrawString(utility.GetGlobalString("Sorted Percent Deviation"), font, brush, C1, y1);
				y1 += (int) (size.Height + YSpace);
				font = new Font("Verdana", 8f, FontStyle.Regular);
				s = "0%";
				size = g.MeasureString(s, font);
				xx = (int) (ZeroInterval - size.Width / 2);
				g.DrawString(s, font, brush, xx, y1);
				for (n = 2; n <= 4; n += 2)
				{
					// 2 -10%, 4 -20%
					s = "-" + (n * 5) + "%";
					size = g.MeasureString(s, font);
					xx = (int) (ZeroInterval - n * PixelsPerInterval - size.Width / 2);
					g.DrawString(s, font, brush, xx, y1);
				}
				for (n = 2; n <= 7; n += 2)
				{
					// 2 +10%, 4 +20%, 6 +30%
					s = "+" + (n * 5) + "%";
					size = g.MeasureString(s, font);
					xx = (int) (ZeroInterval + n * PixelsPerInterval - size.Width / 2);
					g.DrawString(s, font, brush, xx, y1);
				}
				y1 += (int) (size.Height + YSpace);
				y2 = y1;
				g.DrawLine(pen, C1, y1, X2, y1);
				foreach (stDataRecord record in this.mclsStringTest.mcolRecords)
				{
					if (! record.IsStrap)
					{
						g.DrawString(record.Number, font, brush, C1, y1 + 1);
						int y3 = y1 + YSpace;
						y1 +=  (int) (size.Height + YSpace);
						xx = (int) (ZeroInterval + (record.PercDev * PixelsPerInterval) / 5);
						if (xx < CG)
						{
							xx = CG; 
						}
						if (xx > X2)
						{
							xx = X2;
						}
						if (xx < ZeroInterval)
						{
							g.FillRectangle(grayBrush, xx, y3, (ZeroInterval - xx), (y1 - y3 - 2));
						}
						else
						{
							g.FillRectangle(grayBrush, ZeroInterval, y3, (xx - ZeroInterval), (y1 - y3 - 2));
						}
						g.DrawLine(pen, C1, y1, X2, y1);
					}
				}
				g.DrawLine(pen, ZeroInterval, y2, ZeroInterval, y1);
				for (n = 1; n <= 4; n++)
				{
					g.DrawLine(pen, ZeroInterval - (n * PixelsPerInterval), y2, ZeroInterval - (n * PixelsPerInterval), y1);
				}
				for (n = 1; n <= 7; n++)
				{
					g.DrawLine(pen, ZeroInterval + (n * PixelsPerInterval), y2, ZeroInterval + (n * PixelsPerInterval), y1);
				}
				y1 += X1 + 2;

				// Copyright
				font = new Font("Verdana", 8f, FontStyle.Bold);
				size = g.MeasureString(utility.gobjInfo.CopyrightF, font);
				xx = (int) (152 - size.Width / 2);
				g.DrawString(utility.gobjInfo.CopyrightF, font, brush, xx, y1);

				g.Dispose();
			}
			catch (Exception ex)
			{
				utility.LogError("frmAnalyze.GenerateReportBMP", ex.Message);
			}

			pnlStatus.Visible = false;
		} // End sub - GenerateReportBMP

		private void pnlDisplay_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (e.Graphics == null)
			{
				return;
			}

			if (this.mclsStringTest == null)
			{
				return;
			}

			if (mbmpReport == null)
			{
				return;
			}

			// Generate Report
			try
			{
				// Draw the Report that is already waiting with GenerateReportBMP()
				e.Graphics.DrawImage(mbmpReport, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
			}
			catch (Exception ex)
			{
				utility.LogError("frmAnalyze.pnlDisplay_Paint", ex.Message);
			}
		}

		// Summary:
		//     Approximates the height of the report for determining the Scrolling Range
		private void CalculateHeight()
		{
			try
			{
				if (this.mclsStringTest == null)
				{
					return;
				}

				// Start at y = 0
				int y1 = 8;
				// This local X1 of 4 hides the class constant of 6, so the estimate uses fixed
				// heights of 12 for text, 14 for bold headings and 16 for the title.
				int X1 = 4;
				// Title
				y1 += 16 + X1 * 2;
				// Site | String
				y1 += 14 + X1 * 2;
				// Date | Temp
				y1 += 12 + X1;
				// Float | Ripple
				y1 += 12 + X1;
				// B/W/F/C
				y1 += 12 + X1;
				// Comments
				if (this.mclsStringTest.Comments.Trim() != "")
				{
					// Assumes about 39 characters per line; a 100-character comment adds 12 + 2 *
					// 12 = 36.
					y1 += 12 + (this.mclsStringTest.Comments.Trim().Length / 39) * 12;
				}
				// Horizontal Line
				y1 += X1 * 2;
				// (#, Z m?, %V, %D, %C)
				y1 += 14 + X1 * 2;
				// Horizontal Line
				y1 += X1 * 2;
				// (Number, Z m?, %V, %D, %C)
				foreach (stDataRecord record in this.mclsStringTest.mcolRecords)
				{
					if (record.IsStrap)
					{
						y1 += 12 + X1;
					}
					else
					{
						// Each non-strap record counts three rows: its table row plus one row in
						// each of the two graphs.
						y1 += 3 * (12 + X1);
					}
				}
				// Horizontal Line
				y1 += X1 * 2;
				// Horizontal Line
				y1 += X1 * 2;
				// Measurements Summary title
				y1 += 14 + X1 * 2;
				// Measurements Summary
				y1 += 3 * (12 + X1);
				// Graph
				y1 += 2 * (X1 * 2);
				// Graph
				y1 += 2 * (14 + X1 * 2);
				// Graph
				y1 += 2 * (12 + X1);
				// Copyright
				y1 += 8;

				// Store height
				pnlDisplay.Height = y1 + 25;

				vScrollBar1.Minimum = 0;
				// The scroll range is the excess height: a 900-pixel report in the 216-pixel view
				// gives a Maximum of 684, matching the -Top values the scroll methods write.
				if (pnlDisplay.Height > pnlMain.Height)
				{
					vScrollBar1.Maximum = pnlDisplay.Height - pnlMain.Height;
				}
				else
				{
					vScrollBar1.Maximum = 0;
				}
			}
			catch (Exception ex)
			{
				utility.LogError("frmAnalyze.pnlDisplay_Paint", ex.Message);
			}
		}

		private void frmAnalyze_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// Every key, arrows included, sets the cancel flag; it is cleared again at the
				// start of each print.
				mblnCancel = true;
				utility.gobjSystem.ResetActivityTimer();
				// 40 and 38 are the Windows virtual-key codes for Down and Up.
				if (e.KeyValue == 40)
				{
					//Down arrow
					ScrollDown();
				}
				else if (e.KeyValue == 38)
				{
					//Up arrow
					ScrollUp();
				}
				else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
				{
					// fake a release of alt key (stops goofy behaviour when left or right arrow pressed)
					CEAPI.keybd_event(18, 0x0, 0, 0);
					// Sends a key-down and then a key-up (flag 0x2) for virtual key 18.
					CEAPI.keybd_event(18, 0x0, 0x2, 0);
				}
			}
			catch (Exception ex)
			{
				utility.LogError("frmAnalyze.KeyDown." + e.KeyCode.ToString(), ex.Message);
			}
		}

		private void ScrollUp()
		{
			int ycoord = 0;
			
			// Top of 0 means the report is already at its top.
			if (pnlDisplay.Top == 0)
			{
				return;
			}

			// Scrolls by half the view height, 108 pixels for the 216-pixel panel; a Top of -150
			// becomes -42, and -60 would become 48 and is clamped to 0.
			ycoord = pnlMain.Height / 2;
			ycoord = pnlDisplay.Top + ycoord;
			if (ycoord > 0)
			{
				ycoord = 0;
			}
			pnlDisplay.Top = ycoord;
			vScrollBar1.Value = -pnlDisplay.Top;
		}

		private void ScrollDown()
		{
			int ycoord = 0;

			// The lowest allowed Top is the view height minus the report height; when the report
			// is shorter than the view this is positive and the method returns.
			if (pnlDisplay.Top <= pnlMain.Height - pnlDisplay.Height)
			{
				return;
			}

			ycoord = pnlMain.Height / 2;
			ycoord = pnlDisplay.Top - ycoord;
			
			// Clamps at the bottom: with bound -684, a Top of -600 moves to -708 and is set to
			// -684.
			if (ycoord <= pnlMain.Height - pnlDisplay.Height)
			{
				ycoord = pnlMain.Height - pnlDisplay.Height;
			}
			pnlDisplay.Top = ycoord;
			vScrollBar1.Value = -pnlDisplay.Top;
		}

		private void frmAnalyze_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (mclsPrinter != null)
			{
				// Unhooks and disposes the printer; setting the field to null makes a later print
				// create a fresh one.
				mclsPrinter.EPrinting -= new clsPrinter.PrintingHandler(OnPrinting);
				mclsPrinter.Dispose();
				mclsPrinter = null;
			}
		}
	}
}
