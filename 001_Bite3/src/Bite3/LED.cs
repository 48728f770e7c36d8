/*
 * Lists LED display states: off, steady or blinking colours, and Invalid.
 */
using System.Windows.Forms;

namespace Bite3
{
    public enum LED
    {
        Off,
        Red,
        Green,
        Yellow,
        BlinkRed,
        BlinkGreen,
        BlinkYellow,
        Invalid
    }

}
