using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Bite3
{
	/// <summary>
	/// Summary description for frmSpectrum.
	/// </summary>
	public class frmSpectrum : System.Windows.Forms.Form
	{
		/******* Graphic specifications *******/
		// INTERVAL + CollectingTime >= 2/freq
		private const int mINTERVAL = 250;    // 4 Hz, T = 250 ms
		/// <summary>
		/// Every buffer in this form and the DFT tables are sized by this count, so the highest
		/// index the plot reaches (570 plus the bin group) must stay below it.
		/// </summary>
		private const int mSAMPLECOUNT = 1200;
		/// <summary>
		/// Sample count equals sample rate, so the record is one second long and the DFT bins are 1
		/// Hz apart.
		/// </summary>
		private const int mSAMPLEFREQ = 1200; // rounded to lower hundred

		private const int mYTick = 5;     // Tick length
		private const int YSpace = 3;     // pixels between bottom of two graphs

		private const int mXRange = 280;  // total pixels allowed for X range
		private const int mXTick = 5;     // Tick length
		private const int mXSpace = 40 ;  // 40 pixels between freq marks
		private const int mMaxCharperLine = 40;
		private const int nNumYTicks = 4;

		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MainMenu mainMenu2;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.MenuItem menuMain;
		private System.Windows.Forms.MenuItem menuBandwidth;
		private System.Windows.Forms.Panel pnlSpectrum;
		private System.Windows.Forms.MenuItem menuPrint;
		private System.Windows.Forms.MenuItem menuClose;
		private System.Windows.Forms.Panel pnlStatus;
		private System.Windows.Forms.Label lblPrintStatus;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem3;
		private clsTest mStrapTest;		// For done > StrapII
		private clsTest mCurrentTest;	// For done > I
		private System.Windows.Forms.Timer mTimer;
		private long mlResetTime;
		private int	mExecState;
		private int miTrigState;
		private string mTriggerStatus;
		private bool mBusy;
		private int mErrCtr;
		private int miLeadset;
		private int miCT;
		private bool mbWide;
		private bool mReady;
		private bool mbRequestClose;
		private bool mbRequestBandwidth;
		private float[] mDataIn;
		private Complex[] DFTData;
		private double[] DFTMag;
		private double DFTMax;
		private double DFTMin;
		private clsPrinter mclsPrinter;
		private bool mblnCancel;	
		private Bitmap mbmpSpectrum;
		private int mXStart;
		private int mXEnd;
		private int mFreqStart;
		private int mFreqEnd;
		private int mFreqPerPixel;
		private int mPixelPerFreq;
		private int mYSpace;

		public frmSpectrum()
		{
			InitializeComponent();
			//
			// Custom event handler for panel paint event. This paint event 
			// is used to allow the spectrum watch data to be drawn on the panel.
			pnlSpectrum.Paint += new PaintEventHandler(this.pnlSpectrum_Paint);

			//
			// Power timer and timer init
			mlResetTime = 0;
			mTimer = new System.Windows.Forms.Timer();
			mTimer.Tick += new System.EventHandler(ExecTimer);
			
			//
			// State machine init      
			mExecState = 0;
			miTrigState = 0;
			mErrCtr = 0;
			mTriggerStatus = "";
			mBusy = false;
			miLeadset = 0;
			miCT = 0;
			mbWide = false;   // Default 20 - 160 Hz
			mbRequestClose = false;
			mbRequestBandwidth = false;
			mReady = false;

			mStrapTest = new clsTest(4);
			mStrapTest.mTestParams.SampleCount = mSAMPLECOUNT;
			mStrapTest.mTestParams.SampleFreq = mSAMPLEFREQ;
			mCurrentTest = new clsTest(5);
			mCurrentTest.mTestParams.SampleCount = mSAMPLECOUNT;
			mCurrentTest.mTestParams.SampleFreq = mSAMPLEFREQ;
			//
			// Message listener for the red button
			utility.gobjMain.mclsMessageListener.ERedButton += new MessageListener.hRedButton(this.RedButtonDetected);
			//
			// Initialize the DFT parameters
			mDataIn = new float[mSAMPLECOUNT];
			// Min starts high so the first smaller magnitude replaces it.
			DFTMax = 0;
			DFTMin = 1000000;
			DFTData = new Complex[mSAMPLECOUNT];
			for ( int i=0; i<mSAMPLECOUNT; i++)
				DFTData[i] = new Complex();
			DFTMag = new double[mSAMPLECOUNT];
	
			mblnCancel = false;
			mFreqStart = 20;  // Default
			mFreqEnd = 160;  // Default
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);	
			// Handlers are removed so the shared message listener and the timer no longer reach
			// this form after it is disposed.
			mTimer.Tick -= new System.EventHandler(this.ExecTimer);
			utility.gobjMain.mclsMessageListener.ERedButton -= new MessageListener.hRedButton(this.RedButtonDetected);
            pnlSpectrum.Paint -= new System.Windows.Forms.PaintEventHandler(this.pnlSpectrum_Paint);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mainMenu2 = new System.Windows.Forms.MainMenu();
			this.menuMain = new System.Windows.Forms.MenuItem();
			this.menuBandwidth = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuPrint = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuClose = new System.Windows.Forms.MenuItem();
			this.lblStatus = new System.Windows.Forms.Label();
			this.pnlSpectrum = new System.Windows.Forms.Panel();
			this.pnlStatus = new System.Windows.Forms.Panel();
			this.lblPrintStatus = new System.Windows.Forms.Label();
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "  Close";
			// 
			// mainMenu2
			// 
			this.mainMenu2.MenuItems.Add(this.menuMain);
			// 
			// menuMain
			// 
			this.menuMain.MenuItems.Add(this.menuBandwidth);
			this.menuMain.MenuItems.Add(this.menuItem1);
			this.menuMain.MenuItems.Add(this.menuPrint);
			this.menuMain.MenuItems.Add(this.menuItem3);
			this.menuMain.MenuItems.Add(this.menuClose);
			this.menuMain.Text = "Analyze | Spectrum Analyzer";
			// 
			// menuBandwidth
			// 
			this.menuBandwidth.Text = "10-570 Hz";
			this.menuBandwidth.Click += new System.EventHandler(this.menuBandwidth_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "-";
			// 
			// menuPrint
			// 
			this.menuPrint.Text = "Print";
			this.menuPrint.Click += new System.EventHandler(this.menuPrint_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "-";
			// 
			// menuClose
			// 
			this.menuClose.Text = "Close";
			this.menuClose.Click += new System.EventHandler(this.menuClose_Click);
			// 
			// lblStatus
			// 
			this.lblStatus.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold);
			this.lblStatus.Location = new System.Drawing.Point(12, 208);
			this.lblStatus.Size = new System.Drawing.Size(296, 20);
			this.lblStatus.Text = "Searching ...";
			// 
			// pnlSpectrum
			// 
			this.pnlSpectrum.Controls.Add(this.pnlStatus);
			this.pnlSpectrum.Location = new System.Drawing.Point(4, 24);
			this.pnlSpectrum.Size = new System.Drawing.Size(312, 188);
			// 
			// pnlStatus
			// 
			this.pnlStatus.BackColor = System.Drawing.Color.Black;
			this.pnlStatus.Controls.Add(this.lblPrintStatus);
			this.pnlStatus.Location = new System.Drawing.Point(4, 40);
			this.pnlStatus.Size = new System.Drawing.Size(304, 80);
			this.pnlStatus.Visible = false;
			// 
			// lblPrintStatus
			// 
			this.lblPrintStatus.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Regular);
			this.lblPrintStatus.ForeColor = System.Drawing.Color.White;
			this.lblPrintStatus.Location = new System.Drawing.Point(16, 17);
			this.lblPrintStatus.Size = new System.Drawing.Size(272, 46);
			this.lblPrintStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// frmSpectrum
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(320, 328);
			this.ControlBox = false;
			this.Controls.Add(this.pnlSpectrum);
			this.Controls.Add(this.lblStatus);
			this.MaximizeBox = false;
			this.Menu = this.mainMenu2;
			this.Text = "Spectrum";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Spectrum_KeyDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Spectrum_Closing);
			this.Load += new System.EventHandler(this.Spectrum_Load);
		}

		#endregion

		public class Complex			   //Complex number class
		{
			public double real;
			public double imag;
			public Complex()
			{}
		}

		//
		// Description: 
		// Performs  DFT.
		//
		public void DFT()
		{
			DFTMax = 0;
			DFTMin = 1000000;
			double twopiN;
			int m,i;
			for (m=0; m<mSAMPLECOUNT; m++)
			{
				DFTData[m].real= 0;
				DFTData[m].imag=0;
			}
			Complex[] W = new Complex[mSAMPLECOUNT];
			Complex temp = new Complex();   //Temp Complex number
			for (i=0; i<mSAMPLECOUNT; i++)
				W[i] = new Complex();
			// Pi/600 is 2*pi/mSAMPLECOUNT, so one full turn spans the 1200 samples. With
			// mSAMPLEFREQ also 1200, bin i is i Hz, which lets the plot index DFTMag directly by
			// frequency. Change both constants together or the Hz axis goes wrong.
			twopiN=(Math.PI/600);     //One of the terms in the expression to be used later on. Computed before
			for (i=0;i<mSAMPLECOUNT;i++)
			{								//to avoid repeated computation in the for loops.
				W[i].real= Math.Cos(twopiN * i);		//Compute values from 0 to N-1.
				W[i].imag= (-1)*Math.Sin(twopiN * i);		//Compute values from 0 to N-1.
			}
			//DFT Algorithm - Method A
			for (i=0;i<mSAMPLECOUNT;i++)
			{
				// The n = 0 term is seeded here because W[0] is 1+0j, so the inner loop starts at
				// n = 1.
				DFTData[i].real= mDataIn[0];
				DFTData[i].imag=0;
				for (int n=1;n<mSAMPLECOUNT;n++)
				{										//Algorithm for dft
					// The twiddle factors repeat every mSAMPLECOUNT, so n*i is folded back into
					// the table. The largest product is 1199*1199 = 1437601, which fits easily in
					// an int.
					m=(n*i)%(mSAMPLECOUNT);
					temp.real= mDataIn[n]*W[m].real;
					temp.imag= mDataIn[n]*W[m].imag;
					DFTData[i].real += temp.real;
					DFTData[i].imag +=temp.imag;
				}
				DFTMag[i] = Math.Sqrt(DFTData[i].real*DFTData[i].real + DFTData[i].imag*DFTData[i].imag);
				// Current readings are converted to RMS amps before the max/min search, so DFTMax
				// is already in amps when MaxToLimit rounds it.
				if (miCT != 0)
					DFTMag[i] *= (float) utility.ACV_AIN_RAW_TO_I_RMS_AMP;
				if (DFTMag[i] > DFTMax)
					DFTMax = DFTMag[i];
				else
					if (DFTMag[i] < DFTMin)
					DFTMin = DFTMag[i];
			}
		}

		private void pnlSpectrum_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				/***** STEP 1. Build bitmap for the spectrum analyzer panel *****/

				// Draw the bitmap.
				GenerateSpectrumBMP();
				// Only the invalidated region is copied from the freshly built bitmap.
				e.Graphics.DrawImage(mbmpSpectrum, e.ClipRectangle,	e.ClipRectangle, GraphicsUnit.Pixel);
            }
			catch (Exception ex)
			{
				utility.LogError("frmAnalyze.pnlSpectrum_Paint", ex.Message);
			}
		}

		private void GenerateSpectrumBMP()
		{
			int x;
			int y;
			int xx;
			int yy;
			try
			{
				// The bitmap is kept in mbmpSpectrum so Print sends exactly what was last drawn.
				if ((mbmpSpectrum == null) || (mbmpSpectrum.Width != pnlSpectrum.Width) || (mbmpSpectrum.Height != pnlSpectrum.Height))
				{
					if (mbmpSpectrum != null)
						mbmpSpectrum.Dispose();
					mbmpSpectrum = new Bitmap(pnlSpectrum.Width, pnlSpectrum.Height);
				}
				Graphics objScratch = Graphics.FromImage(mbmpSpectrum);
				objScratch.Clear(Color.White);

				Pen objPen = new Pen(Color.Black);
				SolidBrush objBrush = new SolidBrush(Color.Black);
				SizeF objSizeF = new SizeF();
				Font objFont;
				string strData = "";

				// Analysis of units: Frequency (Hz)
				objFont = new Font("Verdana", 10, FontStyle.Bold);
				strData = "Hz";
				objSizeF = objScratch.MeasureString(strData, objFont);
				y = (int) (pnlSpectrum.ClientRectangle.Bottom - (3 + objSizeF.Height));
				x = (int) (pnlSpectrum.ClientRectangle.Left + 
					(pnlSpectrum.ClientRectangle.Right - pnlSpectrum.ClientRectangle.Left - objSizeF.Width)/2);
				objScratch.DrawString(strData, objFont, objBrush, x, y);

				// Frequency marks
				objFont.Dispose();
				objFont = new Font("Verdana", 9, FontStyle.Regular);
				if (mbWide == false)
				{
					xx = 20;
					strData = xx.ToString();
					objSizeF = objScratch.MeasureString(strData, objFont);
					y -= (int) ( 3 + objSizeF.Height);
					// At 2 pixels per Hz, 40 pixels is 20 Hz, so seven steps label 20 to 160.
					for(x=mXStart;x<=mXEnd;x+=mXSpace)
					{
						strData = xx.ToString();
						objScratch.DrawString(strData, objFont, objBrush, x-objSizeF.Width/2, y);
						xx += 20;
					}
				}
				else
				{
					xx = 10;
					strData = xx.ToString();
					objSizeF = objScratch.MeasureString(strData, objFont);
					y -= (int) (3 + objSizeF.Height);
					// At 2 Hz per pixel, 40 pixels is 80 Hz, so the labels run 10, 90 ... 570.
					for(x=mXStart;x<=mXEnd;x+=mXSpace)
					{
						strData = xx.ToString();
						objScratch.DrawString(strData, objFont, objBrush, x-objSizeF.Width/2, y);
						xx += 80;
					}
				}

				// Sensitivity adjustment
				if (miCT != 0)
					DFTMax = MaxToLimit(DFTMax);

				// Analysis of units: sensitivity
				int iTop = pnlSpectrum.ClientRectangle.Top + 10;
				y -= 8;  // 5 for tick length, 3 for spacing
				int iBottom = y;
				// This is pixels per magnitude unit. With a rounded full-scale DFTMax, bars are
				// scaled to that scale value rather than to the raw peak.
				double iHeight = ( (iBottom-iTop)/(DFTMax-DFTMin) );
				objScratch.DrawLine(objPen, mXStart, iBottom, mXEnd, iBottom);
				int i;
				for(x=mXStart;x<=mXEnd; x+=mXSpace)
					objScratch.DrawLine(objPen, x, iBottom, x, iBottom+mYTick);

				// Sensitivity amplitude marks: Draw only for current plot
				if (miCT != 0)
				{
					objScratch.DrawLine(objPen, mXStart, iTop, mXStart, iBottom);
					mYSpace = (iBottom-iTop) / nNumYTicks;
					for(y = iBottom; y >= iTop; y-=mYSpace)
						objScratch.DrawLine(objPen, mXStart, y, mXStart-5, y);
					objFont.Dispose();
					objFont = new Font("Verdana", 9, FontStyle.Regular);
					int intData = Convert.ToInt32(DFTMax);
					strData = intData.ToString() + "A";
					objScratch.DrawString(strData, objFont, objBrush, mXStart+3, iTop);
				}

				//
				// DFT based and amp plotting based on range
				//

				// DFT plot
				if (mReady == true)
				{
					double fResolution;
					// The int cast applies only to mXRange, so the division stays in floating
					// point. Narrow band: 280/140 = 2.0, giving 2 pixels per Hz. Wide band:
					// 280/560 = 0.5, giving 2 Hz per pixel.
					fResolution = (int) ((float) mXRange) / ( (float) (mFreqEnd-mFreqStart));
					if (fResolution > 1)
					{
						mFreqPerPixel = 0;
						mPixelPerFreq = (int) fResolution;
					}
					else
					{
						mFreqPerPixel = (int) (1 / fResolution);
						mPixelPerFreq = 0;
					}

					if ( (mFreqPerPixel == 0) && (mPixelPerFreq != 0) )
					{
						for (x=mFreqStart; x<=mFreqEnd; x++)
						{
							// For the narrow band, (160-20)*2 = 280 pixels, so the last bar lands
							// on mXEnd.
							xx = ((x-mFreqStart)*mPixelPerFreq + mXStart);
							yy = iBottom - (int) ((DFTMag[x]-DFTMin)*iHeight);
							objScratch.DrawLine(objPen, xx, iBottom, xx, yy);
						}
					}
					else if ( (mFreqPerPixel != 0) && (mPixelPerFreq == 0) )
					{
						for (x=mFreqStart; x<=mFreqEnd; x+=mFreqPerPixel)
						{
							fResolution = DFTMag[x];
							// Several bins share one pixel in the wide band, so the tallest bin in
							// the group is drawn. A narrow peak then cannot be hidden by a
							// neighbouring bin.
							for (i=x+1; i<x+mFreqPerPixel; i++)
								if (fResolution < DFTMag[i])
									fResolution = DFTMag[i];
							// For the wide band, (570-10)/2 = 280 pixels, so the last bar lands on
							// mXEnd.
							xx = ((x-mFreqStart)/mFreqPerPixel + mXStart);
							yy = iBottom - (int) ((fResolution-DFTMin)*iHeight);
							objScratch.DrawLine(objPen, xx, iBottom, xx, yy);
						}
					}
				}
				objFont.Dispose();
				objBrush.Dispose();
				objPen.Dispose();
				objScratch.Dispose();
			}
			catch (Exception ex)
			{
				utility.LogError("frmSpectrum.GenerateSpectrumBMP", ex.Message);
			}
		}
		private void menuClose_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			ResetPowerTimer();
			mbRequestClose = true;
		}

		private void Spectrum_Load(object sender, System.EventArgs e)
		{
			try
			{

				utility.gobjSystem.ResetActivityTimer();
				menuPrint.Text = utility.GetGlobalString("Print");
				menuClose.Text = utility.GetGlobalString("Close");
				menuMain.Text = utility.MenuTitle("Analyze", "Spectrum Analyzer");

				mExecState = 0;
				ResetPowerTimer();
				mTimer.Interval = mINTERVAL; 
				mTimer.Enabled = true;

				// Centres the 280-pixel plot in the panel. With a 312-pixel panel the plot starts
				// at x = 16.
				mXStart = ((pnlSpectrum.ClientRectangle.Right - pnlSpectrum.ClientRectangle.Left) - mXRange)/2;
				mXEnd = mXStart + mXRange;
			}
			catch (Exception ex)
			{
				utility.LogError("frmSpecturm.Load", ex.Message);
			}
		}
		//
		// Description:
		// Timer to run the measurement state machine.
		//
		private void ExecTimer(Object myObject, EventArgs myEventArgs) 
		{
			//	// Scan device monitor  to check for graph status.
			//
			if (mBusy == false)
				ExecStateMachine();
		}

		//
		// Description:
		// Called back when the red button is spotted from the IO message listener.
		//
		public void RedButtonDetected()
		{
			utility.gobjSystem.ResetActivityTimer();
			// Only sets the trigger when none is pending, so a press already latched is not
			// replaced.
			if (mTriggerStatus == "")
				mTriggerStatus ="T";
		}
		//
		// Description:
		// State machine for generating waveforms.
		//
		private void ExecStateMachine()
		{
		 	// Guards against re-entry. A tick can arrive while a long test or a print runs,
		 	// because DoEvents pumps messages, and ExecTimer skips the machine while this is set.
		 	mBusy = true;
			string strCmd;
			string strResetTrig;
			int iLeadset;
			int iCT;

			switch (mExecState)
			{
				case 0:
					lblStatus.Text = utility.GetGlobalString("Checking Leadset...");
					if (clsTest.CheckConnection(out strCmd, out iLeadset, out iCT))
					{
						miLeadset = iLeadset;

						// Reset before exit
						mExecState = 1;

						// For cordless, reset Trigger bit to proper status
						// If the trig bit is on, then drop the trigger bit
						if ((miLeadset == 1) && (clsTest.CheckTrigger(true, out strResetTrig) == false))
							mExecState = 5;
					}
					else
						mExecState = 5;
					break;
				// States 1, 2 and 3 jump into the labelled blocks below. Reset falls through into
				// Waiting in the same tick, while later ticks in state 2 enter at Waiting
				// directly.
				case 1:		// Reset state
					goto Reset;
				case 2:		// Waiting for connection to Strap II
					goto Waiting;
				case 3:		// Measurements done
					goto Done;
				case 4:		// Some sort of error occured: display error
					mErrCtr++;
					// At 250 ms per tick, 12 ticks is about 3 seconds of showing the error before
					// searching again.
					if (mErrCtr >= 12)   // Eletromagnetic interference
					{
						mExecState = 1;
					}
					break;
				case 5:		// System failure
					goto SysFail;
				default:
					break;
			}
			goto exit;

			Reset:

			// Safety reset
			miTrigState = 0;
			mErrCtr = 0;
			lblStatus.Text = utility.GetGlobalString("Searching...");

			// LED red: Searching
			clsTest.SetLEDstate(LED.Red);
			mExecState = 2;

			Waiting:  // Waiting for connection
			ProcessMenuRequests();

			//
			// For a cordless leadset, the button may be pressed at anytime!
			if ((mTriggerStatus != "T") && (miLeadset == 1))
			{
				if (clsTest.CheckTrigger(false, out strCmd) == true)
				{
					if (strCmd == "1")
						mTriggerStatus = "T";
				}
				else
				{
					mExecState = 5;
					goto exit;
				}
			}

			if (clsTest.CheckConnection(out strCmd, out iLeadset, out iCT))
			{
				// For cordless, update leadset status
				if (iLeadset > 0)
					miLeadset = iLeadset;
				miCT = iCT;

				// For cordless, if "S" and trigger not pressed: change in leadset.
				if ((strCmd == "L") && (miTrigState == 3))
					strCmd = "S";

				// Leadset detected is "no leadset"
				if (strCmd == "L")
				{
					// Trigger states: 0 starts the search, 1 waits for the first press to confirm
					// the strap, 2 waits for the measuring press, and 3 measures.
					switch (miTrigState)
					{
						case 3:   // Measuring?
							break;
						case 0:	
							clsTest.SetLEDstate(LED.Red);
							lblStatus.Text = utility.GetGlobalString("Searching...");
							miTrigState += 1;
							break;
						case 1:   // Wait for the test to be triggered
							if (mTriggerStatus == "T")
							{
								clsTest.SetLEDstate(LED.BlinkRed);
								lblStatus.Text = "*** " + utility.GetGlobalString("Confirm Strap") + " ***";
								// The press that confirmed the strap is consumed here so it does
								// not also start the measurement.
								mTriggerStatus = "";
								// For cordless, reset Trigger bit to proper status
								if ((miLeadset == 1) && (clsTest.CheckTrigger(true, out strResetTrig) == false))
									mExecState = 5;
								miTrigState += 1;
							}
							break;
						case 2:		// Waiting for key
							if (mTriggerStatus == "T")
							{
								miTrigState += 1;
							}
							break;
						default:  // Something wrong
							miTrigState = 0;
							break;
					}
				}

				// Leadset detected is Strap II or I
				if (strCmd == "S")
				{
					ResetPowerTimer();
					miTrigState = 0;
					//
					// Automatically trigger? clear it
					if (utility.gobjInfo.AutoTrigger > 0)
						mTriggerStatus = "T";
					if (mTriggerStatus == "T")
					{
						lblStatus.Text = utility.GetGlobalString("Measuring...");
						mReady = false;
						// The panel is redrawn without bars while mReady is false, so old spectrum
						// data is not shown during the measurement.
						pnlSpectrum.Invalidate();
						clsTest.SetLEDstate(LED.Yellow);
						int iResult;
						if (miCT == 0)
							iResult = PerformStrapTest();
						else
							iResult = PerformCurrentTest();
						if (iResult == 0)
						{
							DFT();
							mReady = true;
							pnlSpectrum.Invalidate();

							// Found
							lblStatus.Text = utility.GetGlobalString("Done");

							clsTest.SetLEDstate(LED.Green);
							mExecState = 3;
						}
						else
						{
							clsTest.SetLEDstate(LED.BlinkRed);
							switch (iResult)
							{
								case 1:
									lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
									break;
								case 2:
									lblStatus.Text = utility.GetGlobalString("ERR: Excess Noise");
									break;
								case 3:
									lblStatus.Text = utility.GetGlobalString("Repeat Measurement");
									break;
								case 4:
									lblStatus.Text = utility.GetGlobalString("ERR: Out of Range");
									break;
								default:
									lblStatus.Text = utility.GetGlobalString("ERR: Unknown Error");
									break;
							}
							mExecState = 4;
						}
						// For cordless, reset Trigger bit to proper status
						if ( (miLeadset == 1) && (clsTest.CheckTrigger(true, out strResetTrig) == false) )
						{
							mExecState = 5;
							goto exit;
						}
						mTriggerStatus = "";
					}
					else
					{
						clsTest.SetLEDstate(LED.BlinkYellow);
						lblStatus.Text = utility.GetGlobalString("Waiting for Trigger...");
					}
				}
				// Leadset detected does not absorb enough power
				else if (strCmd == "E")
				{
					clsTest.SetLEDstate(LED.BlinkRed);
					lblStatus.Text = utility.GetGlobalString("Repeat Measurement");
					ResetPowerTimer();
					mExecState = 4;
				}
				// Compact or retro
				else if ((strCmd == "C") || (strCmd == "R"))
				{
					clsTest.SetLEDstate(LED.BlinkRed);
					lblStatus.Text = utility.GetGlobalString("ERR: Must Use Strap");
					ResetPowerTimer();
					mExecState = 4;
				}
				// Voltage threshold broken: system power on
				else if (strCmd == "O")
				{
					clsTest.SetLEDstate(LED.BlinkRed);
					lblStatus.Text = utility.GetGlobalString("ERR: Over Voltage");
					ResetPowerTimer();
					mExecState = 4;
				}
			}
			else
				mExecState = 5;

			// Only a successful measurement falls straight into Done in the same tick. Every other
			// outcome leaves and is handled on the next tick.
			if (mExecState != 3)
				goto exit;

			ResetPowerTimer();

			Done:

			ProcessMenuRequests();

			if (clsTest.CheckConnection(out strCmd, out iLeadset, out iCT))
			{
				// For cordless, update leadset status
				if (iLeadset > 0)
					miLeadset = iLeadset;

				// Leadset pulled out, go back to reset state
				if (strCmd == "L")         
				{
					// Pulling the lead or pressing the trigger after a result restarts through
					// Reset. The trigger stays latched, so the next strap measures without a
					// confirm press.
					mExecState = 1;
					goto Reset;
				}   
				
				// Restart
				if (mTriggerStatus == "T")
				{
					// Clear trigger flag
					mExecState = 1;
					goto Reset;
				}

				// For a cordless leadset, the button may be pressed at anytime!
				if (miLeadset == 1)
				{
					if (clsTest.CheckTrigger(false, out strCmd) == true)
					{
						// Restart
						if (strCmd == "1")
						{
							mTriggerStatus = "T";
							// Clear trigger flag
							mExecState = 1;
							goto Reset;
						}
					}
					else
					{
						mExecState = 5;
						goto exit;
					}
				}
			}
			else
			{
				mExecState = 5;
				goto exit;
			}
			goto exit;

		SysFail:
			lblStatus.Text = utility.GetGlobalString("SYSTEM ERROR");

			// Try to reset, if succeeds, go back to reset state
			if (utility.gobjSystem.ResetToshiba() == true)
			{
				mExecState = 0;
			}

			//
			exit:
			mBusy = false;
		}
		//
		// Description:
		// Perform the strap voltage test.
		//
		// Output:
		// Return 0 if successful, 1 if out of range, 2 if too noisy, 3 otherwise.
		//
		private int PerformStrapTest()
		{
			float fZC;
			float fACV;
			float fGain;
			int iErr = 0;

			bool bDone = false;
			bool bReset = false;
			int iPreDir = 0;  // Previously increased or decreased
			int iDir = 0;     // Currently increased or decreased
			int iError = 0;

			// Repeats the measurement while the gain is still moving (iDir not 0). bReset is
			// raised once the direction reverses, so the gain update can damp the oscillation.
			do
			{
				// Perform Strap II test, while doing so try to stabilize the gain
				// Break if anything happens
				if (bDone = mStrapTest.DoTest(false, out fZC, out fACV, out fGain))
				{
					iError = mStrapTest.UpdateGainV(bReset, out iDir);

					// Determine change in direction
					if (iPreDir == 0)
						iPreDir = iDir;

					// Signal the{reset} change in direction to enable hysterysis
					if ( ((iPreDir == -1) && (iDir == +1)) || ((iPreDir == +1) && (iDir == -1)) )
						bReset = true;
				}
			} while ( (bDone == true) && ( (iDir != 0) && (iError == 0) ) );

			// Find error
			if (bDone == false)
				iErr = 3; // Couldn't make any measurements: repeat
			else if (iError > 0)
				iErr = iError;

			// Extract data
			if (iErr == 0)
				mDataIn = mStrapTest.GetRawACVData();

			return iErr;
		}

		private int PerformCurrentTest()
		{
			float fZC;
			float fACV;
			float fGain;
			int iErr = 0;

			bool bDone = false;
			bool bReset = false;
			int iPreDir = 0;  // Previously increased or decreased
			int iDir = 0;     // Currently increased or decreased
			int iError = 0;

			do
			{
				// Perform current test, while doing so try to stabilize the gain
				// Break if anything happens
				if (bDone = mCurrentTest.DoTest(true, out fZC, out fACV, out fGain))
				{
					iError = mCurrentTest.UpdateGainCT(bReset, out iDir);

					// Determine change in direction
					if (iPreDir == 0)
						iPreDir = iDir;

					// Signal the{reset} change in direction to enable hysterysis
					if ( ((iPreDir == -1) && (iDir == +1)) || ((iPreDir == +1) && (iDir == -1)) )
						bReset = true;
				}
			} while ( (bDone == true) && ( (iDir != 0) && (iError == 0) ) );

			// Find error
			if (bDone == false)
				iErr = 3; // Couldn't make any measurements: repeat
			else if (iError > 0)
				iErr = iError;

			// Extract data
			if (iErr == 0)
			{
				mDataIn = mCurrentTest.GetRawCTData();
				// Raw current samples are scaled by the calibration factor for the gain chosen
				// during the loop, so they must be read after the gain has settled.
				for (int i=0; i<mSAMPLECOUNT; i++)
					mDataIn[i] *= utility.gobjSystem.Calibration.EIMU[(int) mCurrentTest.mTestParams.EIGainIndex];
			}

			return iErr;
		}

		private void Spectrum_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (mclsPrinter != null)
			{
				mclsPrinter.EPrinting -= new clsPrinter.PrintingHandler(this.OnPrinting);
				mclsPrinter.Dispose();
				mclsPrinter = null;
			}
			mTimer.Enabled = false;
		}

		private void menuBandwidth_Click(object sender, System.EventArgs e)
		{
			ResetPowerTimer();
			mbRequestBandwidth = true;
		}

		//
		// Description:
		// Serializes menu requests into one thread so that the state machine won't be hung
		//
		private void ProcessMenuRequests()
		{
			CheckPowerTimer();
			if (mbRequestClose == true)
			{
				mbRequestClose = false;
				Close();
				return;
			}
			if (mbRequestBandwidth == true)
			{
				mbRequestBandwidth = false;
				// Toggle between the narrow and the wide band
				if (mbWide == true)
				{
					menuBandwidth.Text = "10-570 Hz";
					mFreqStart = 20;  // Default
					mFreqEnd = 160;  // Default
				}
				else
				{
					menuBandwidth.Text = "20-160 Hz";
					mFreqStart = 10;
					mFreqEnd = 570;
				}
				mbWide = !mbWide;
				pnlSpectrum.Invalidate();
			}
		}
		//
		// Description:
		// Reset auto power off timer
		//
		private void ResetPowerTimer()
		{

			mlResetTime = System.DateTime.Now.Ticks;
		}
		//
		// Description:
		// Check auto power off timer
		//
		private void CheckPowerTimer()
		{
			// Turn off everything, including LED and Power
			long lSeconds = Convert.ToInt64(utility.gobjInfo.mcolSuspendItems[utility.gobjInfo.SuspendSeconds]);

			// Is auto suspend enabled?
			if ( (lSeconds > 0) && (mlResetTime > 0) )
			{
				// Current DH session timed out: screen auto power off
				if (( DateTime.Now.Ticks - mlResetTime)/10000000 >= lSeconds)
				{
					utility.gobjSystem.PowerOff();
				}
			}
		}

		private void menuPrint_Click(object sender, System.EventArgs e)
		{
			utility.gobjSystem.ResetActivityTimer();
			try
			{
				if (mclsPrinter == null)
				{
					mclsPrinter = new clsPrinter();
					mclsPrinter.EPrinting += new clsPrinter.PrintingHandler(this.OnPrinting);
				}
				try
				{
					mblnCancel = false;
					if (!(mclsPrinter.Setup(utility.gobjInfo.COMPC)))
					{
						MessageBox.Show(utility.GetGlobalString("Printing failed to start. Please ensure that you have the printer connected."), utility.gobjInfo.Product);
						return;
					}

					lblPrintStatus.Text = utility.GetGlobalString("Printing...") + "\r\n" + utility.GetGlobalString("(Press any key to cancel)");
					pnlStatus.Visible = true;

					mblnCancel = false;
					string strData = utility.GetGlobalString("Spectrum Analyzer");
					// Centres the title on a 40-character printer line. For example, a
					// 17-character title gets 11 leading spaces.
					int iSpaces = (mMaxCharperLine - strData.Length)/2;
					string strSpace = "";
					for (int i=0; i<iSpaces; i++)
						strSpace += " ";
					strData = strSpace + strData;
					if (mclsPrinter.PrintText("\r\n" + strData) == false)
					{
						pnlStatus.Visible = false;
						MessageBox.Show(utility.GetGlobalString("Printing failed or cancelled."), utility.gobjInfo.Product);
						return;
					}

					if (mclsPrinter.PrintGraphics(mbmpSpectrum, true) == false)
					{
						pnlStatus.Visible = false;
						MessageBox.Show(utility.GetGlobalString("Printing failed or cancelled."), utility.gobjInfo.Product);
						return;
					}

					// Print CR LF for the gaps
					if (mclsPrinter.PrintText("\r\n") == false)
					{
						pnlStatus.Visible = false;
						MessageBox.Show(utility.GetGlobalString("Printing failed or cancelled."), utility.gobjInfo.Product);
						return;
					}
				}
				catch (Exception ex)
				{
					utility.LogError("frmSpectrum.mnuPrint", ex.Message);
				}
				return;
			}
			finally
			{
				// Just in case an exception occurs
				if ((mclsPrinter != null))
					mclsPrinter.Close();
				pnlStatus.Visible = false;
			}
		}

		private void OnPrinting(ref bool pblnCancel)
		{

			utility.gobjSystem.ResetActivityTimer();
			// Pumping messages during the print lets Spectrum_KeyDown set mblnCancel, which the
			// printer then reads as the cancel flag.
			Application.DoEvents();
			pblnCancel = mblnCancel;
		}

		private void Spectrum_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			mblnCancel = true;
		}

		/// <summary>
		/// Rounds the current peak up to the next scale step so the amp label is a whole number.
		/// For example, 4.3 becomes 6, and anything above 60 becomes 80.
		/// </summary>
		private int MaxToLimit(double fMax)
		{
			if (fMax <= 1)
				return 1;
			else if (fMax <= 2)
				return 2;
			else if (fMax <= 4)
				return 4;
			else if (fMax <= 6)
				return 6;
			else if (fMax <= 8)
				return 8;
			else if (fMax <= 10)
				return 10;
			else if (fMax <= 20)
				return 20;
			else if (fMax <= 40)
				return 40;
			else if (fMax <= 60)
				return 60;
			else
				return 80;
		}
	}
}
