/* Stand-in for the instrument's shutdown.dll: the power button interrupt is hooked with success
 * (the F11 key in the program posts the power button's message instead). */
#include <stdint.h>
int SetupShutDownInterrupt(uint16_t irq, void *hwnd, uint32_t message) { return 1; }
