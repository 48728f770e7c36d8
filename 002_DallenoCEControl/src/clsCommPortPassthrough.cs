using System;
using System.Text;

namespace Dalleno.CE.Control
{
	/// <summary>
	/// Moves bytes both ways between the PC port and the internal controller port while
	/// PassThrough mode is on. Latin-1 maps every byte to one char and back, so data passes
	/// unchanged.
	/// </summary>
	public class clsCommPortPassthrough : IDisposable
	{
		private clsCommPort mobjPC;
		private clsCommPort mobjInternal;

		public clsCommPortPassthrough(int pintPCPort, int pintInternalPort)
		{
			mobjPC = NewPort(pintPCPort);
			mobjInternal = NewPort(pintInternalPort);
			mobjPC.EDataAvailable += new clsCommPort.CommPortHandler(OnPCData);
			mobjInternal.EDataAvailable += new clsCommPort.CommPortHandler(OnInternalData);
		}

		private static clsCommPort NewPort(int pintPort)
		{
			clsCommPort objPort = new clsCommPort(pintPort);
			objPort.BaudRate = 115200;
			objPort.FlowControl = 1;
			objPort.Encoding = Encoding.GetEncoding(28591);
			return objPort;
		}

		public bool Opened
		{
			get { return mobjPC.Opened && mobjInternal.Opened; }
		}

		public void Open()
		{
			mobjPC.Open();
			mobjInternal.Open();
		}

		private void OnPCData(string pstrData)
		{
			mobjInternal.Write(pstrData);
		}

		private void OnInternalData(string pstrData)
		{
			mobjPC.Write(pstrData);
		}

		public void Dispose()
		{
			mobjPC.Dispose();
			mobjInternal.Dispose();
		}
	}
}
