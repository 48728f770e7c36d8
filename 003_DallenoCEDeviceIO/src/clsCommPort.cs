using System;

namespace Dalleno.CE.DeviceIO
{
	/// <summary>
	/// The printer's serial port: the serial code of Dalleno.CE.Control.clsCommPort (and its
	/// EActivity event), with Parity, StopBits and FlowControl set as enums. Their values follow
	/// the same DCB numbering (StopBits.None is 0, one stop bit).
	/// </summary>
	public class clsCommPort : Dalleno.CE.Control.clsCommPort
	{
		public enum enFlowControl { flCTS_RTS = 1 }

		public clsCommPort(int pintPort) : base(pintPort)
		{
		}

		public new System.IO.Ports.Parity Parity
		{
			set { base.Parity = (int)value; }
		}

		public new System.IO.Ports.StopBits StopBits
		{
			set { base.StopBits = (int)value; }
		}

		public new enFlowControl FlowControl
		{
			set { base.FlowControl = (int)value; }
		}
	}
}
