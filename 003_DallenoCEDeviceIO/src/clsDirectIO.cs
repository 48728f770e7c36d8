using System;

namespace Dalleno.CE.DeviceIO
{
	/// <summary>One I/O port of the instrument, written a byte at a time.</summary>
	public class clsDirectIO
	{
		private ushort mintPort;

		public clsDirectIO(ushort pintPort)
		{
			mintPort = pintPort;
		}

		public void WriteByte(byte pbytValue)
		{
			CEAPI.WRITE_PORT_UCHAR(mintPort, pbytValue);
		}
	}
}
