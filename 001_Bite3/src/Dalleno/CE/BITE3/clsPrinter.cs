using System;
using System.Drawing;
using System.Windows.Forms;
using Dalleno.CE.DeviceIO;
using Dalleno.CE.Control;

namespace Dalleno.CE.BITE3
{
	/// <summary>
	/// control commands for the printer
	/// </summary>
	public class clsPrinter : IDisposable
	{
		#region Constants
		private const byte _ESC = 27;		//escape charector
		private const byte _CR  = 13;		//carraige return CR
		private const byte _LF  = 10;		//line feed LF
		private const byte _FF  = 12;		//form feed FF
		#endregion
		
		#region Private Vars
		/// <summary>
		/// Created once by Setup and reused on later calls. Only Dispose releases it.
		/// </summary>
		private clsCommPort		mobjCommPort;
		#endregion

		#region Events
		/// <summary>
		/// delegate the printing event
		/// </summary>
		public delegate void PrintingHandler(ref bool pblnCancel);

		/// <summary>
		/// the event
		/// </summary>
		public event PrintingHandler EPrinting;
		#endregion

		#region Constructors
		/// <summary>
		/// constructor
		/// </summary>
		public clsPrinter()
		{
			mobjCommPort = null;
		}//constructor

		/// <summary>
		/// destroy a class
		/// </summary>
		~clsPrinter()
		{
			this.Dispose();
		}
		#endregion

		#region Methods
		/// <summary>
		/// dispose this class
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (mobjCommPort != null)
				{
					//closed the port that was opened...
					if (mobjCommPort.Opened)	mobjCommPort.Write(this.EscCommand('C', 10));
					mobjCommPort.Close();
					mobjCommPort.Dispose();
				}
				mobjCommPort = null;
			}
			catch(Exception err)
			{
				Dalleno.CE.DeviceIO.Utility.LogError("clsPrinter.Dispose", err.Message);
			}
		}//Dispose()

		/// <summary>
		/// sets up the printer
		/// returns false if unsucessfull in seting up the printer
		/// </summary>
		/// <returns></returns>
		public bool Setup(int pintCOM)
		{
			try
			{
        // 0 selects the default port, COM2.
        if (pintCOM == 0) pintCOM = 2;

        //make a new comm port class
        if (mobjCommPort == null)
        {
          //left the port again...
          mobjCommPort = new clsCommPort(pintCOM);
          // Parity and StopBits values are passed to clsCommPort as they are. Their meaning is
          // defined by that class.
          mobjCommPort.BaudRate = 19200;
          mobjCommPort.Parity = 0;
          mobjCommPort.FlowControl = clsCommPort.FlowControlMethod.CTSnRTS;
          mobjCommPort.ByteSize = 8;
          mobjCommPort.StopBits = 0;
          mobjCommPort.Encoding = new System.Text.ASCIIEncoding();
          mobjCommPort.TraceOn = false;
        }

        //make sure it is open
        if (!mobjCommPort.Opened)
        {
          mobjCommPort.Open();
          if (!mobjCommPort.Opened)
          {
            Dalleno.CE.DeviceIO.Utility.LogError("clsPrinter.Setup", "Comport not opened");
            return false;
          }
        }

        //and try and send a short esc command to prove the printer is connected
        if (!mobjCommPort.Write(EscCommand('C',1)))
        {
          mobjCommPort.Close();
          return false;
        }

        //send one line
        mobjCommPort.Write(EscCommand('R', 1));

        //stop draw mode
        mobjCommPort.Write(EscCommand('0'));

        //if we got down here then all was ok
        return true;
      }
			catch(Exception	err)
			{
				Dalleno.CE.DeviceIO.Utility.LogError("clsPrinter.Setup", err.Message);
				return false;
			}
		}//Setup()

		/// <summary>
		/// closes the printer
		/// </summary>
		public void Close()
		{
			try
			{
        if (mobjCommPort != null)
        {
          //closed the port that was opened...
          if (mobjCommPort.Opened) mobjCommPort.Write(this.EscCommand('C', 10));
          mobjCommPort.Close();
        }
      }
			catch(Exception err)
			{
				Dalleno.CE.DeviceIO.Utility.LogError("clsPrinter.Close", err.Message);
			}
		}//Close()

		/// <summary>
		/// prints out some text
		/// returns true if sucessfull
		/// </summary>
		/// <returns></returns>
		public bool PrintText(string pstrTxt)
		{
			try
			{
        //set up the vars
        bool lCancel = false;

        //make sure we have actually set it up
        if (mobjCommPort != null)
        {
          //send the text that we wish to print
          mobjCommPort.Write(pstrTxt);
          // The loop below pumps UI messages until the transmit buffer drains, so an EPrinting
          // handler can set lCancel. A failed CRLF returns false without waiting.
          if (!mobjCommPort.Write(CRLF())) return false;

          //wait until the printer has finished printing.
          while (!mobjCommPort.TxBufEmpty && !lCancel)
          {
            //process any messages for the main form, a cencel message would be visible here
            Application.DoEvents();

            //raise an event once in a while
            if (EPrinting != null)	EPrinting(ref lCancel);
          }

          //check for a cencel, which means return fail
          return (!lCancel);
        }
        else
          return false;
      }
			catch(Exception err)
			{
				Dalleno.CE.DeviceIO.Utility.LogError("clsPrinter.PrintText",err.Message);
				return false;
			}
		}//PrintText()

		/// <summary>
		/// prints out a graphics bitmap for the size that the printer is set up as
		/// </summary>
		/// <param name="pBMP"></param>
		/// <returns></returns>
		public bool PrintGraphics(Bitmap pBMP, bool pblnCRLF)
		{
			try
			{
				bool lCancel = false;

				//make sure we are setup
				if (mobjCommPort == null)							return false;
				if (!mobjCommPort.Opened)							return false;
				if (pBMP == null)											return false;
				// Requires an open port and a non-empty bitmap. Any of these failing returns false
				// before anything is sent.
				if ((pBMP.Height<=0) || (pBMP.Width<=0))			return false;
			
				//set up the printer trap for page length
				if (!mobjCommPort.Write(EscCommand('A', 8)))	return false;
	
				//number of strips to do the printout in, this is because the printer uses bytes not bits
				int lintStrips = pBMP.Height/8;
				// Rounds up. A height of 20 gives 2 full strips of 8 rows plus a third strip of 4
				// rows.
				if (lintStrips * 8 != pBMP.Height) lintStrips++; 	

				//the width is either what it says in the graphix or only 320 bytes, which is 
				//all the printer is capable of doing 320*8 data
				int lintWidth = System.Math.Min(pBMP.Width, 320);  

				//calc the color that is the cutoff for printing
				int lintCol = Color.Silver.R + Color.Silver.G  + Color.Silver.B;

				//temp array that will hold the bytes we are printing
				byte[] lbytOut = new byte[lintWidth];
				int lintY2;
				int lintShift;


				//loop for each data stripe
				for (int strip=0; strip<lintStrips; strip++)
				{
					//clear a flag to say we successfully downloaded the strip
					bool lPrinted = false;

					//loop for each byte horizontally
					for (int x=0; x<lintWidth; x++)
					{
						//force to 0
						lbytOut[x] = 0x00;

						//find y end of bits this strip
						lintY2 = Math.Min((strip+1)*8, pBMP.Height);

						//start shift afvanced depending on what strip we are in
						lintShift = 7;

						//loop for vert 8 pixels in a byte, combine those
						//to create a byte
						for (int y=strip*8; y<lintY2; y++)
						{
							Color c = pBMP.GetPixel(x, y);
							// A pixel prints when R+G+B is below Silver's sum, 192*3 = 576.
							// (100,100,100) prints and (200,200,200) does not.
							if (c.G + c.R + c.B < lintCol)
							{
								// The top row of a strip maps to bit 7. In a short last strip the
								// unused low bits stay 0.
								lbytOut[x] = (System.Byte)(lbytOut[x] | (1<<lintShift));
								lPrinted = true;
							}
							lintShift--;
						}
					}//for x
					// Cancel is checked once per strip, after the strip is built and before it is
					// sent.
					if (EPrinting!=null)	EPrinting(ref lCancel);
					if (lCancel)			return false;

					//if no pixels were printed then move on...
					if (lPrinted)
					{
						// The width goes out low byte first, then high byte. For example, 320
						// gives 64 and 1.
						mobjCommPort.Write(EscCommand('K', (byte)(lbytOut.Length % 256), (byte)Math.Floor((double)(lbytOut.Length / 256))));
						mobjCommPort.Write(lbytOut);
					}
					// CRLF is sent for every strip, including blank ones, so a blank strip still
					// produces a line.
					mobjCommPort.Write(CRLF());
	
				}//for strip

				//put the printer back into non-draw mode...
				mobjCommPort.Write(EscCommand('0'));

				//this ended up lining the print out down to much, anyway get the user to insert blank lines
				//to move the label up befor removing
				if (pblnCRLF)	mobjCommPort.Write(CRLF());

				//wait until the printer has finished printing.
				while (!mobjCommPort.TxBufEmpty && !lCancel)
				{
					//process any messages for the main form, a cencel message would be visible here
					Application.DoEvents();

					//raise an event once in a while
					if (EPrinting!=null)	EPrinting(ref lCancel);
				}

				//check for cancel
				return (!lCancel);
			}
			catch (Exception err)
			{
				Dalleno.CE.DeviceIO.Utility.LogError("clsPrinter.PrintGraphics", err.Message);
				return false;
			}
		}//PrintGraphics()
		#endregion

		#region Private Methods
		/// <summary>
		/// creates an escape command but has no parameters
		/// </summary>
		/// <param name="pchar"></param>
		/// <returns></returns>
		private byte[]	EscCommand(char pchar)
		{
      // Convert.ToByte(char) throws OverflowException for characters above 255. Every caller
      // passes a plain ASCII letter or digit.
      byte[] lbytData = new byte[2];
			lbytData[0] = _ESC;
			lbytData[1] = Convert.ToByte(pchar);
			return lbytData;
		}//EscCommand()

		/// <summary>
		/// creates an escape command but has 1 parameter
		/// </summary>
		/// <param name="pchar"></param>
		/// <returns></returns>
		private byte[] EscCommand(char pchar, byte pbytParam1)
		{
      byte[] lbytData = new byte[3];
			lbytData[0] = _ESC;
			lbytData[1] = Convert.ToByte(pchar);
			lbytData[2] = pbytParam1;
			return lbytData;
		}//EscCommand()


		/// <summary>
		/// creates an escape command but has 2 parameters
		/// </summary>
		/// <param name="pchar"></param>
		/// <returns></returns>
		private byte[] EscCommand(char pchar, byte pbytParam1, byte pbytParam2)
		{
      byte[] lbytData = new byte[4];
			lbytData[0] = _ESC;
			lbytData[1] = Convert.ToByte(pchar);
			lbytData[2] = pbytParam1;
			lbytData[3] = pbytParam2;
			return lbytData;
		}//EscCommand()	
	
		/// <summary>
		/// creates an escape command but has 3 parameters
		/// </summary>
		/// <param name="pchar"></param>
		/// <returns></returns>
		private byte[] EscCommand(char pchar, byte pbytParam1, byte pbytParam2, byte pbytParam3)
		{
			byte[] lbytData = new byte[5];
			lbytData[0] = _ESC;
			lbytData[1] = Convert.ToByte(pchar);
			lbytData[2] = pbytParam1;
			lbytData[3] = pbytParam2;
			lbytData[4] = pbytParam3;
			return lbytData;
		}//EscCommand()	
			
		/// <summary>
		/// performs a basic one byte contral
		/// </summary>
		/// <param name="pbyt"></param>
		/// <returns></returns>
		private byte[] BasicCommand(byte pbyt)
		{
			byte[] lbytData = new byte[1];
			lbytData[0] = pbyt;
			return lbytData;
		}//BasicCommand()

		/// <summary>
		/// sends a CR and a line feed
		/// </summary>
		private byte[] CRLF()
		{
			byte[] lbytData = new byte[2];
			lbytData[0] = _CR;
			lbytData[1] = _LF;
			return lbytData;
		}//CRLF()
		#endregion //End Private Methods
	} //End clsPrinter
}//End namespace
