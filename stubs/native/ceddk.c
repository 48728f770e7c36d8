/* Stand-in for the CE driver kit's ceddk.dll port access. Writes are reported on stderr; the
 * control register write that switches the power off (port 0x182, bit 3) ends the process, as
 * the power cut does on the instrument. */
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>
void WRITE_PORT_UCHAR(uint16_t port, uint8_t value)
{
	fprintf(stderr, "ceddk stand-in: port 0x%x <- 0x%02x\n", port, value);
	if (port == 0x182 && (value & 0x08)) {
		fprintf(stderr, "ceddk stand-in: power off\n");
		_exit(0);
	}
}
