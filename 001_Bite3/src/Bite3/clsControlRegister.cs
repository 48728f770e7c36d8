/*
 * Keeps a cached copy of an 8-bit control register at I/O port 0x182 and writes the whole byte to
 * the port after changing selected bits. This class only writes the port and never reads it, so
 * the cached byte is the only record of the current bit states. Each public method masks or sets
 * bits in the cache and then calls Write. The three mode sequences also pause after each write:
 * 800 ms per step, and 1800 ms after the last step of the operational sequence. Every write sends
 * all eight bits, so bits set by earlier calls carry forward.
 */
using Dalleno.CE.DeviceIO;

namespace Bite3
{
    public class clsControlRegister
    {
        private clsDirectIO mclsIO;
        private byte mbytRegister;

	    public clsControlRegister()
	    {
            mclsIO = new clsDirectIO((ushort) 0x182);
            // Starts with only bit 4 set. The port is not written until the first method call.
            mbytRegister = 0x10;
	    }

        ~clsControlRegister()
        {
            mclsIO = null;
        }

        public void ToshibaOff()
        {
            // Clears bits 0 and 1 and sets bit 3. For example, 0x13 becomes 0x10 and then 0x18.
            mbytRegister = (byte) ((mbytRegister & 0xFC) | 0x08);
            Write();
            System.Threading.Thread.Sleep(800);
        }

        public void ToshibaOperational()
        {
            // Two steps: first bit 1 is raised with bit 0 held low, then both bits are raised. Bit
            // 3 keeps whatever value an earlier call gave it.
            mbytRegister = (byte) ((mbytRegister | 0x2) & 0xFE);
            Write();
            System.Threading.Thread.Sleep(800);

            mbytRegister = (byte) (mbytRegister | 0x3);
            Write();
            System.Threading.Thread.Sleep(1800);
        }

        public void ToshibaDownloader()
        {
            // Both low bits go to zero first. Then bit 0 alone is set, so the sequence ends at 01
            // in bits 1..0.
            mbytRegister = (byte) (mbytRegister & 0xFC);
            Write();
            System.Threading.Thread.Sleep(800);

            mbytRegister = (byte) ((mbytRegister | 0x1) & 0xFD);
            Write();
            System.Threading.Thread.Sleep(800);
        }

        public void LCDControl(bool pblnOn)
        {
            // On clears bits 5 and 6, and off sets them. The bits are active low, the opposite of
            // Keypad's bit 7.
            if (pblnOn)
            {
                mbytRegister = (byte) (mbytRegister & 0xDF);
                mbytRegister = (byte) (mbytRegister & 0xBF);
            }
            else
            {
                mbytRegister = (byte) (mbytRegister | 0x20);
                mbytRegister = (byte) (mbytRegister | 0x40);
            }

            Write();
        }

        /// <summary>
        /// Changes only bit 5. Passing false for pblnWrite defers the port write, so a later Write
        /// sends this change together with other bits.
        /// </summary>
        public void Backlight(bool pblnOn, bool pblnWrite)
        {
            if (pblnOn)
            {
                mbytRegister = (byte) (mbytRegister & 0xDF);
            }
            else
            {
                mbytRegister = (byte) (mbytRegister | 0x20);
            }

            if (pblnWrite)
            {
                Write();
            }
        }

        public void Keypad(bool pblnOn)
        {
            if (pblnOn)
            {
                mbytRegister = (byte) (mbytRegister | 0x80);
            }
            else
            {
                mbytRegister = (byte) (mbytRegister & 0x7F);
            }

            Write();
        }

        public void SetRegister(byte pbytValue)
        {
            // The log records the value before the overwrite, not pbytValue.
            utility.LogEvent("Register write " + mbytRegister.ToString());
            mbytRegister = pbytValue;
            Write();
        }

        private void Write()
        {
            mclsIO.WriteByte(mbytRegister);
        }
    }
}
