/* Stand-in for the instrument's Toshiba.dll, the internal controller's flash writer: each block
 * write answers success. */
#include <stdint.h>
#include <stdio.h>
uint32_t WriteHex20FileToROM(uint8_t block)
{
	fprintf(stderr, "Toshiba.dll stand-in: block %u written\n", block);
	return 0;
}
