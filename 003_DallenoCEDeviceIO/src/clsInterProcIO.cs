using System;
using System.Text;
using System.Threading;
using Dalleno.CE.Control;

namespace Dalleno.CE.DeviceIO
{
	/// <summary>
	/// Serial link to the internal controller board, 115200 8N1, no flow control. Wire framing
	/// (plain text lines ending in LF; bytes are chars 0-255):
	///   command        CMD[ SP params] LF                e.g. "RS", "RR 0,400"
	///   binary command CMD SP n LF, then n raw bytes     e.g. "LW 806" + the waveform
	///   reply          [n raw bytes] "=" ec[ SP data] LF ec in decimal, 128 = OK; when the command
	///                  expects n bytes they come first, each raised through EBinDataAvailable
	///   status         "!" text LF                       unsolicited, raised through EStatusAvailable
	/// Events are raised on the port's reader thread. With wait set, SendCommand returns once
	/// the reply has been raised, or false (err 2) when none came within the timeout (seconds).
	/// </summary>
	public class clsInterProcIO : IDisposable
	{
		public delegate void ResponseAvailable(int pintErrorCode, string pstrData);
		public delegate void StatusAvailable(string pstrData);
		public delegate void BinDataAvailable(byte pbytData);

		public event ResponseAvailable EResponseAvailable;
		public event StatusAvailable EStatusAvailable;
		public event BinDataAvailable EBinDataAvailable;

		public bool Debug;
		public bool Trace;

		private Dalleno.CE.Control.clsCommPort mobjPort;
		private StringBuilder mobjLine = new StringBuilder();
		private int mintBinRemaining;
		private ManualResetEvent mobjReply = new ManualResetEvent(false);
		private object mobjLock = new object();

		public clsInterProcIO()
		{
		}

		public bool Setup(int pintComPort)
		{
			try
			{
				mobjPort = new Dalleno.CE.Control.clsCommPort(pintComPort);
				mobjPort.BaudRate = 115200;
				mobjPort.Encoding = Encoding.GetEncoding(28591);
				mobjPort.TraceOn = Trace;
				mobjPort.EDataAvailable += new Dalleno.CE.Control.clsCommPort.CommPortHandler(OnData);
				// The replies are needed on the reader thread while a caller waits for them.
				SynchronizationContext objContext = SynchronizationContext.Current;
				SynchronizationContext.SetSynchronizationContext(null);
				mobjPort.Open();
				SynchronizationContext.SetSynchronizationContext(objContext);
				return mobjPort.Opened;
			}
			catch (Exception ex)
			{
				Utility.LogError("clsInterProcIO.Setup", ex);
				return false;
			}
		}

		public void Dispose()
		{
			if (mobjPort != null)
				mobjPort.Dispose();
			mobjPort = null;
		}

		public bool SendCommand(string pstrCmd, string pstrParams, out byte pbytErr, uint pintTimeout, uint pintBytesToExpect, bool pblnWait)
		{
			return Send(pstrCmd + (pstrParams != "" ? " " + pstrParams : ""), null, out pbytErr, pintTimeout, pintBytesToExpect, pblnWait);
		}

		public bool SendBinaryCommand(string pstrCmd, byte[] parrData, out byte pbytErr, uint pintTimeout, uint pintBytesToExpect, bool pblnWait)
		{
			return Send(pstrCmd + " " + parrData.Length.ToString(), parrData, out pbytErr, pintTimeout, pintBytesToExpect, pblnWait);
		}

		private bool Send(string pstrLine, byte[] parrData, out byte pbytErr, uint pintTimeout, uint pintBytesToExpect, bool pblnWait)
		{
			pbytErr = 0;
			try
			{
				if (mobjPort == null || !mobjPort.Opened)
				{
					pbytErr = 1;
					return false;
				}
				lock (mobjLock)
				{
					mintBinRemaining = (int)pintBytesToExpect;
					mobjLine.Length = 0;
				}
				mobjReply.Reset();
				if (Debug)
					Utility.LogEvent("CMD sent: " + pstrLine);
				bool blnOK = mobjPort.Write(pstrLine + "\n");
				if (blnOK && parrData != null)
					blnOK = mobjPort.Write(parrData);
				if (!blnOK)
				{
					pbytErr = 1;
					return false;
				}
				if (pblnWait && !mobjReply.WaitOne((int)pintTimeout * 1000, false))
				{
					pbytErr = 2;
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				Utility.LogError("clsInterProcIO.Send", ex);
				pbytErr = 3;
				return false;
			}
		}

		private void OnData(string pstrData)
		{
			foreach (char c in pstrData)
			{
				string strLine = null;
				lock (mobjLock)
				{
					if (mintBinRemaining > 0)
						mintBinRemaining--;
					else if (c != '\n')
					{
						mobjLine.Append(c);
						continue;
					}
					else
					{
						strLine = mobjLine.ToString().TrimEnd('\r');
						mobjLine.Length = 0;
					}
				}
				if (strLine == null)
				{
					if (EBinDataAvailable != null)
						EBinDataAvailable((byte)c);
				}
				else if (strLine.StartsWith("!"))
				{
					if (EStatusAvailable != null)
						EStatusAvailable(strLine.Substring(1));
				}
				else if (strLine.StartsWith("="))
				{
					int intSpace = strLine.IndexOf(' ');
					int intEC = Convert.ToInt32(intSpace < 0 ? strLine.Substring(1) : strLine.Substring(1, intSpace - 1));
					if (Debug)
						Utility.LogEvent("RSP received: " + strLine);
					try
					{
						if (EResponseAvailable != null)
							EResponseAvailable(intEC, intSpace < 0 ? "" : strLine.Substring(intSpace + 1));
					}
					finally
					{
						mobjReply.Set();
					}
				}
			}
		}
	}
}
