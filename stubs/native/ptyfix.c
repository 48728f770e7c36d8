/* Stand-in fix for Mono's SerialPort on a pty (socat): Mono's MonoPosixHelper set_signal fails
 * with ENOTTY/EINVAL when it sets DTR/RTS on a pty, so SerialPort.Open throws. This set_signal
 * does the same ioctls and answers success when the device has no modem lines. The library is
 * linked against libMonoPosixHelper.so, so every other symbol comes from the real one; mono.config
 * (written by build.sh, selected with MONO_CONFIG) maps MonoPosixHelper to this library. */
#include <errno.h>
#include <sys/ioctl.h>
#include <termios.h>

int set_signal(int fd, int signal, int value)
{
	int bits = 0, lines;
	if (signal & 1) bits |= TIOCM_CD;
	if (signal & 2) bits |= TIOCM_CTS;
	if (signal & 4) bits |= TIOCM_DSR;
	if (signal & 8) bits |= TIOCM_DTR;
	if (signal & 16) bits |= TIOCM_RTS;
	if (ioctl(fd, TIOCMGET, &lines) == -1)
		return (errno == ENOTTY || errno == EINVAL) ? 1 : -1;
	lines = value ? (lines | bits) : (lines & ~bits);
	if (ioctl(fd, TIOCMSET, &lines) == -1)
		return (errno == ENOTTY || errno == EINVAL) ? 1 : -1;
	return 1;
}
