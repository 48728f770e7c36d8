/*
 * Holds a shadow copy of one hardware register byte, starting at 0x10, and writes the whole byte
 * through clsDirectIO whenever a method changes some of its bits. The register is never read back,
 * so the copy stays accurate only if this instance does all the writes.
 */
using Dalleno.CE.DeviceIO;
namespace Dalleno.CE.BITE3
{
	public class clsControlRegister
	{
		#region Variables
		private clsDirectIO mclsIO;
		private byte mbytRegister;
		#endregion

		#region Constructors
		public clsControlRegister()
		{
			this.mclsIO = new clsDirectIO(0x182);
			this.mbytRegister = 0x10;
		}
		#endregion

		#region Destructor
		~clsControlRegister()
		{
			this.mclsIO = null;
		}
		#endregion

		#region ToshibaOff
		public void ToshibaOff()
		{
			// Clears bits 0 and 1 and sets bit 3, so the initial 0x10 becomes 0x18; the calling
			// thread then blocks for 800 ms.
			this.mbytRegister = (byte)(((this.mbytRegister & 0xFC) | 0x08));
			this.Write();
			System.Threading.Thread.Sleep(800);
		}
		#endregion

		#region ToshibaOperational
		public void ToshibaOperational()
		{
			// Two writes: first bit 1 set and bit 0 clear, then after 800 ms both bits set,
			// followed by an 1800 ms wait.
			this.mbytRegister = (byte)((this.mbytRegister | 0x02) & 0xFE);
			this.Write();
			System.Threading.Thread.Sleep(800);
			this.mbytRegister = (byte)(this.mbytRegister | 0x03);
			this.Write();
			System.Threading.Thread.Sleep(1800);
		}
		#endregion

		#region ToshibaDownloader
		public void ToshibaDownloader()
		{
			// Both bits are cleared, then after 800 ms bit 0 is set and bit 1 cleared.
			this.mbytRegister = (byte)(this.mbytRegister & 0xFC);
			this.Write();
			System.Threading.Thread.Sleep(800);
			this.mbytRegister = (byte)((this.mbytRegister | 0x01) & 0xFD);
			this.Write();
			System.Threading.Thread.Sleep(800); 
		}
		#endregion

		#region LCDControl
		public void LCDControl(bool pblnOn)
		{
			if (pblnOn)
			{
				this.mbytRegister = (byte)(this.mbytRegister & 0xDF);
				this.mbytRegister = (byte)(this.mbytRegister & 0xBF);
			}
			else
			{
				this.mbytRegister = (byte)(this.mbytRegister | 0x20);
				this.mbytRegister = (byte)(this.mbytRegister | 0x40);
			}
			this.Write();
		}
		#endregion

		#region Backlight
		/// <summary>
		/// Changes only bit 5, which is set when off; passing false for pblnWrite defers the write
		/// so more bits can change first.
		/// </summary>
		public void Backlight(bool pblnOn, bool pblnWrite)
		{
			if (pblnOn)
				this.mbytRegister = (byte)(this.mbytRegister & 0xDF);
			else 
				this.mbytRegister = (byte)(this.mbytRegister | 0x20);
			if (pblnWrite)
				this.Write();
		}
		#endregion

		#region Keypad
		/// <summary>
		/// Bit 7 is set for on, the opposite sense from display bits 5 and 6.
		/// </summary>
		public void Keypad(bool pblnOn)
		{
			if (pblnOn)
				this.mbytRegister = (byte)(this.mbytRegister | 0x80);
			else 
				this.mbytRegister = (byte)(this.mbytRegister & 0x7F);
			this.Write();
		}
		#endregion

		#region SetRegister
		public void SetRegister(byte pbytValue)
		{
			utility.LogEvent("Register write " + this.mbytRegister.ToString());
			this.mbytRegister = pbytValue;
			this.Write();
		}
		#endregion

		#region Write
		private void Write()
		{
			this.mclsIO.WriteByte(this.mbytRegister);
		}
		#endregion
	}
}
