using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Dalleno.CE.Control
{
	/// <summary>
	/// Serial port on System.IO.Ports.SerialPort. Parity, StopBits and FlowControl are ints in
	/// Win32 DCB numbering (Parity 0 none, StopBits 0 one stop bit, FlowControl 1 hardware).
	/// SerialPort.DataReceived never fires under Mono, so a reader thread of this class raises
	/// EDataAvailable; when the port was opened on a thread with a synchronization context (the
	/// program's UI thread) the event is posted to that context.
	/// </summary>
	public class clsCommPort : IDisposable
	{
		public delegate void CommPortHandler(string pstrData);
		public delegate void CommPortActivity();

		public event CommPortHandler EDataAvailable;
		public static event CommPortActivity EActivity;

		public bool TraceOn;
		public int BaudRate = 9600;
		public int ByteSize = 8;
		public int Parity = 0;
		public int StopBits = 0;
		public int FlowControl = 0;
		public Encoding Encoding = new ASCIIEncoding();

		private string mstrPortName;
		private SerialPort mobjPort;
		private Thread mobjReader;
		private SynchronizationContext mobjContext;
		private volatile bool mblnReading;

		public clsCommPort(int pintPort)
		{
			mstrPortName = "COM" + pintPort.ToString();
		}

		public bool Opened
		{
			get { return mobjPort != null && mobjPort.IsOpen; }
		}

		/// <summary>True when every byte written has left the output buffer.</summary>
		public bool TxBufEmpty
		{
			get
			{
				try { return !Opened || mobjPort.BytesToWrite == 0; }
				catch { return true; }
			}
		}

		public void Open()
		{
			try
			{
				if (Opened)
					return;
				mobjPort = new SerialPort(mstrPortName, BaudRate, (System.IO.Ports.Parity)Parity, ByteSize,
					StopBits == 2 ? System.IO.Ports.StopBits.Two : (StopBits == 1 ? System.IO.Ports.StopBits.OnePointFive : System.IO.Ports.StopBits.One));
				mobjPort.Handshake = (FlowControl == 1) ? Handshake.RequestToSend : Handshake.None;
				mobjPort.Open();
				mobjContext = SynchronizationContext.Current;
				mblnReading = true;
				mobjReader = new Thread(new ThreadStart(ReadLoop));
				mobjReader.IsBackground = true;
				mobjReader.Start();
			}
			catch (Exception ex)
			{
				Utility.LogError("clsCommPort.Open (" + mstrPortName + ")", ex);
				mobjPort = null;
			}
		}

		public void Close()
		{
			try
			{
				mblnReading = false;
				if (mobjReader != null && mobjReader != Thread.CurrentThread)
					mobjReader.Join(1000);
				mobjReader = null;
				if (mobjPort != null)
					mobjPort.Close();
				mobjPort = null;
			}
			catch (Exception ex)
			{
				Utility.LogError("clsCommPort.Close", ex);
			}
		}

		public void Dispose()
		{
			Close();
		}

		public bool Write(string pstrData)
		{
			return Write(Encoding.GetBytes(pstrData));
		}

		public bool Write(byte[] parrData)
		{
			try
			{
				if (!Opened)
					return false;
				mobjPort.Write(parrData, 0, parrData.Length);
				if (TraceOn)
					Utility.LogTrace(mstrPortName + " TX: " + Encoding.GetString(parrData));
				RaiseActivity();
				return true;
			}
			catch (Exception ex)
			{
				Utility.LogError("clsCommPort.Write", ex);
				return false;
			}
		}

		private static void RaiseActivity()
		{
			CommPortActivity objHandler = EActivity;
			if (objHandler != null)
				objHandler();
		}

		private void ReadLoop()
		{
			Decoder objDecoder = Encoding.GetDecoder();
			byte[] arrBuffer = new byte[4096];
			while (mblnReading)
			{
				try
				{
					SerialPort objPort = mobjPort;
					int intAvailable = (objPort == null) ? 0 : objPort.BytesToRead;
					if (intAvailable == 0)
					{
						Thread.Sleep(5);
						continue;
					}
					int intCount = objPort.Read(arrBuffer, 0, Math.Min(arrBuffer.Length, intAvailable));
					char[] arrChars = new char[objDecoder.GetCharCount(arrBuffer, 0, intCount)];
					objDecoder.GetChars(arrBuffer, 0, intCount, arrChars, 0);
					string strData = new string(arrChars);
					if (TraceOn)
						Utility.LogTrace(mstrPortName + " RX: " + strData);
					if (strData.Length > 0 && mblnReading)
					{
						if (mobjContext != null)
							mobjContext.Post(new SendOrPostCallback(OnPosted), strData);
						else
							OnPosted(strData);
					}
				}
				catch (Exception ex)
				{
					if (mblnReading)
						Utility.LogError("clsCommPort.ReadLoop", ex);
					Thread.Sleep(50);
				}
			}
		}

		private void OnPosted(object pobjData)
		{
			RaiseActivity();
			CommPortHandler objHandler = EDataAvailable;
			if (objHandler != null)
				objHandler((string)pobjData);
		}
	}
}
