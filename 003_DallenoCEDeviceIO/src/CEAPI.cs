using System;
using System.Runtime.InteropServices;

namespace Dalleno.CE.DeviceIO
{
	/// <summary>Windows CE driver kit calls.</summary>
	public class CEAPI
	{
		[DllImport("ceddk.dll")]
		public static extern void WRITE_PORT_UCHAR(ushort port, byte value);
	}
}
