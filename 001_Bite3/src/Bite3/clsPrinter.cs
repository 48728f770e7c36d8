/*
 * Drives a serial printer over a COM port with ESC-prefixed command bytes. Setup creates and opens
 * the port at 19200 baud with CTS/RTS flow control and sends initial commands; Close or Dispose
 * sends a final command before closing it. PrintGraphics turns a bitmap into strips eight pixel
 * rows tall, one byte per column, and writes each strip as a graphics command followed by CRLF.
 * Both print methods call the EPrinting handlers while they work and stop when a handler sets its
 * ref flag, and both return false until Setup has created the port.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using Dalleno.CE.Control;
using Dalleno.CE.DeviceIO;
using clsCommPort = Dalleno.CE.DeviceIO.clsCommPort;

namespace Bite3
{
	/// <summary>
	/// Summary description for clsPrinter.
	/// </summary>
	public class clsPrinter : IDisposable
	{
		private const byte _ESC = 27;
		private const byte _CR = 13;
		private const byte _LF = 10;
		private const byte _FF = 12;

		private clsCommPort mobjCommPort;
		/// <summary>
		/// Handlers receive a ref flag; setting it to true cancels the current print and makes the
		/// print method return false.
		/// </summary>
		public delegate void PrintingHandler(ref bool pblnCancel);
		private PrintingHandler mPrinting;
		public event PrintingHandler EPrinting
		{
			add
			{
				mPrinting += value;
			}
			remove
			{
				mPrinting -= value;
			}
		}
		#region Public Methods
		public clsPrinter()
		{
			mobjCommPort = null;
		}
		~clsPrinter()
		{
			Dispose();
		}
		/// <summary>
		/// Sends a final command if the port is open, then closes, disposes and drops the port, so
		/// a later Setup builds a fresh one; errors are only logged.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (mobjCommPort != null)
				{
					if (mobjCommPort.Opened)
					{
						mobjCommPort.Write(EscCommand((char)0x43, (byte)0x0a));
					}
					mobjCommPort.Close();
					mobjCommPort.Dispose();
					mobjCommPort = null;
				}
			}
			catch (Exception e)
			{
				Utility.LogError("clsPrinter.Dispose", e.Message);
			}
		}

		public bool Setup(int pintCOM)
		{
			try
			{
				// 0 selects COM2. The port object is built only on the first Setup, so later calls
				// reuse it and its settings even when they pass a different number.
				if (pintCOM == 0)
				{
					pintCOM = 2;
				}
				if (mobjCommPort == null)
				{
					mobjCommPort = new clsCommPort(pintCOM);
					mobjCommPort.BaudRate = 19200;
					mobjCommPort.Parity = System.IO.Ports.Parity.None;
					mobjCommPort.FlowControl = clsCommPort.enFlowControl.flCTS_RTS;
					mobjCommPort.ByteSize = 8;
					mobjCommPort.StopBits = System.IO.Ports.StopBits.None;
					mobjCommPort.Encoding = new ASCIIEncoding();
					mobjCommPort.TraceOn = false;
				}
				// The outcome of Open is read back from Opened; if it is still false, the failure
				// is logged and Setup returns false.
				if (!mobjCommPort.Opened)
				{
					mobjCommPort.Open();
					if (!mobjCommPort.Opened)
					{
						Utility.LogError("clsPrinter.Setup", "Comport not opened");
						return false;
					}
				}
				// Only this first command's write result is checked. On failure the port is closed
				// but the object is kept, so a later Setup reopens it.
				if (mobjCommPort.Write(EscCommand((char)0x43, (byte)0x01)) == false)
				{
					mobjCommPort.Close();
					return false;
				}
				mobjCommPort.Write(EscCommand((char)0x52, (byte)0x01));
				mobjCommPort.Write(EscCommand((char)0x30));
				return true;
			}
			catch (Exception e)
			{
				Utility.LogError("clsPrinter.Setup", e.Message);
				return false;
			}
		}

		/// <summary>
		/// Unlike Dispose, keeps the port object so that Setup can reopen it with the same
		/// settings.
		/// </summary>
		public void Close()
		{
			try
			{
				if (mobjCommPort != null)
				{
					if (mobjCommPort.Opened)
					{
						mobjCommPort.Write(EscCommand((char)0x43, (byte)0x0a));
					}
					mobjCommPort.Close();
				}
			}
			catch (Exception e)
			{
				Utility.LogError("clsPrinter.Close", e.Message);
			}
		}
		#endregion Public Methods

		#region Printing Methods
		public bool PrintText(string pstrTxt)
		{
			try
			{
				bool cancel = false;
				if (mobjCommPort != null)
				{
					// Only the CRLF write result is checked. The loop then waits for the transmit
					// buffer to drain, pumping UI messages and polling handlers; a cancel ends
					// only the wait, because the text is already queued.
					mobjCommPort.Write(pstrTxt);
					if (mobjCommPort.Write(CRLF()) == false)
					{
						return false;
					}
					while (!mobjCommPort.TxBufEmpty && !cancel)
					{
						Application.DoEvents();
						if (mPrinting != null)
						{
							mPrinting(ref cancel);
						}
					}
					return !cancel;
				}
				return false;
			}
			catch (Exception e)
			{
				Utility.LogError("clsPrinter.PrintText", e.Message);
				return false;
			}
		}

		public bool PrintGraphics(Bitmap pBMP, bool pblnCRLF)
		{
			try
			{
				if (mobjCommPort == null) { return false; }
				if (!mobjCommPort.Opened) { return false; }
				if (pBMP == null) { return false; }
				if ((pBMP.Height <= 0) || (pBMP.Width <= 0)) { return false; }

				bool cancel = false;
				if (mobjCommPort.Write(EscCommand((char)0x41, (byte)0x08)) == false)
				{
					return false;
				}

				// Rounds up to whole strips: a height of 20 gives 20/8 = 2, and since 2*8 is not
				// 20 the result is 3 strips, the last holding rows 16 to 19.
				int numStrips = pBMP.Height / 8;
				if ((numStrips * 8) != pBMP.Height)
				{
					numStrips++;
				}
				// Columns beyond the first 320 are not printed.
				int numCols = Math.Min(pBMP.Width, 320);
				// The threshold is the RGB sum of Color.Silver, 192*3 = 576; a pixel whose sum
				// falls below it prints as a dot.
				int mingrave = Color.Silver.R + Color.Silver.G + Color.Silver.B;
				byte[] bytStrip = new byte[numCols];
				for (int stripIndex = 0; stripIndex < numStrips; stripIndex++)
				{
					bool blnData = false;
					for (int colIndex = 0; colIndex < numCols; colIndex++)
					{
						bytStrip[colIndex] = 0;
						int maxRowIndex = Math.Min((stripIndex + 1) * 8, pBMP.Height);
						int bitCount = 7;
						// The strip's top row sets bit 7 and each row below sets the next lower
						// bit; in a short last strip the unfilled low bits stay 0.
						for (int rowIndex = stripIndex * 8; rowIndex < maxRowIndex; rowIndex++)
						{
							Color Pixel = pBMP.GetPixel(colIndex, rowIndex);
							if (Pixel.G + Pixel.R + Pixel.B < mingrave)
							{
								bytStrip[colIndex] |= (byte)(1 << bitCount);
								blnData = true;
							}
							bitCount--;
						}
					}

					// Handlers are polled once per strip, so a cancel takes effect before that
					// strip is written.
					if (mPrinting != null)
					{
						mPrinting(ref cancel);
					}
					if (cancel) { return false; }
					// A strip without dark pixels skips the graphics command but still writes its
					// CRLF.
					if (blnData == true)
					{
						// The column count is sent low byte first: 320 columns give 320 % 256 =
						// 64, then 320 / 256 = 1.
						mobjCommPort.Write(EscCommand((char)0x4b, (byte)(bytStrip.Length % 256), (byte)(Math.Floor((double)bytStrip.Length / 256))));
						mobjCommPort.Write(bytStrip);
					}
					mobjCommPort.Write(CRLF());
					// Each strip adds a fixed 1.5 s pause, so a 3-strip bitmap takes at least 4.5
					// s before the final drain loop.
					Thread.Sleep(1500);
				}
				mobjCommPort.Write(EscCommand((char)0x30));
				if (pblnCRLF)
				{
					mobjCommPort.Write(CRLF());
				}
				while (!mobjCommPort.TxBufEmpty && !cancel)
				{
					Application.DoEvents();
					if (mPrinting != null)
					{
						mPrinting(ref cancel);
					}
				}
				return !cancel;
			}
			catch (Exception e)
			{
				Utility.LogError("clsPrinter.PrintGraphics", e.Message);
				return false;
			}
		}
		#endregion Printing Methods

		#region EscCode Helper Methods
		/// <summary>
		/// The EscCommand overloads build ESC, then the command character as a byte, then zero to
		/// three parameter bytes. Convert.ToByte throws for characters above 255, and the callers'
		/// catch blocks log that.
		/// </summary>
		private byte[] EscCommand(char pchar)
		{
			byte[] tmpEscByte = new byte[2];
			tmpEscByte[0] = _ESC;
			tmpEscByte[1] = Convert.ToByte(pchar);
			return tmpEscByte;
		}

		private byte[] EscCommand(char pchar, byte pbytParam1)
		{
			byte[] tmpEscByte = new byte[3];
			tmpEscByte[0] = _ESC;
			tmpEscByte[1] = Convert.ToByte(pchar);
			tmpEscByte[2] = pbytParam1;
			return tmpEscByte;
		}
		private byte[] EscCommand(char pchar, byte pbytParam1, byte pbytParam2)
		{
			byte[] tmpEscByte = new byte[4];
			tmpEscByte[0] = _ESC;
			tmpEscByte[1] = Convert.ToByte(pchar);
			tmpEscByte[2] = pbytParam1;
			tmpEscByte[3] = pbytParam2;
			return tmpEscByte;
		}
		private byte[] EscCommand(char pchar, byte pbytParam1, byte pbytParam2, byte pbytParam3)
		{
			byte[] tmpEscByte = new byte[5];
			tmpEscByte[0] = _ESC;
			tmpEscByte[1] = Convert.ToByte(pchar);
			tmpEscByte[2] = pbytParam1;
			tmpEscByte[3] = pbytParam2;
			tmpEscByte[4] = pbytParam3;
			return tmpEscByte;
		}
		private byte[] BasicCommand(byte pbyt)
		{
			byte[] tmpEscByte = new byte[1];
			tmpEscByte[0] = pbyt;
			return tmpEscByte;
		}
		/// <summary>
		/// CR then LF, written after each text line and each graphics strip.
		/// </summary>
		private byte[] CRLF()
		{
			byte[] tmpCRLF = new byte[2];
			tmpCRLF[0] = _CR;
			tmpCRLF[1] = _LF;
			return tmpCRLF;
		}
		#endregion EscCode Helper Methods
	}
}
