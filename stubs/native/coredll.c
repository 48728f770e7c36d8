/* Stand-in for the Windows CE system library coredll.dll: the functions Bite3/CEAPI.cs imports.
 * Disk space comes from statvfs; the clock, registry, power and keyboard calls change nothing on
 * this machine (the registry answers "not found", SetLocalTime answers success). */
#include <stdint.h>
#include <string.h>
#include <sys/statvfs.h>

#define ERROR_FILE_NOT_FOUND 2

int GetDiskFreeSpaceEx(const char *path, int64_t *avail, int64_t *total, int64_t *free_)
{
	char buf[4096];
	struct statvfs st;
	size_t i;
	strncpy(buf, path ? path : "/", sizeof(buf) - 1);
	buf[sizeof(buf) - 1] = 0;
	for (i = 0; buf[i]; i++)
		if (buf[i] == '\\') buf[i] = '/';
	if (statvfs(buf, &st) != 0)
		return 0;
	*avail = (int64_t)st.f_bavail * st.f_frsize;
	*total = (int64_t)st.f_blocks * st.f_frsize;
	*free_ = (int64_t)st.f_bfree * st.f_frsize;
	return 1;
}

int CreateProcess(void) { return 0; }
void SetCleanRebootFlag(void) { }
int SetSystemPowerState(const char *state, int flags, int options) { return 0; }
uint32_t RegFlushKey(uint32_t key) { return 0; }
int RegOpenKeyExW(uint32_t key, const void *sub, int opt, int sam, int *result) { return ERROR_FILE_NOT_FOUND; }
int RegCloseKey(uint32_t key) { return 0; }
int RegQueryValueExW(uint32_t key, const void *name, int res, int *type, void *data, int *len) { return ERROR_FILE_NOT_FOUND; }
int RegSetValueExW(uint32_t key, const void *name, int res, int type, const void *data, int len) { return ERROR_FILE_NOT_FOUND; }
void keybd_event(uint8_t vk, uint8_t scan, uint32_t flags, uint32_t extra) { }
int SetLocalTime(const void *systemtime) { return 1; }
void SetDaylightTime(uint32_t dst) { }
uint32_t GetLastError(void) { return 0; }
