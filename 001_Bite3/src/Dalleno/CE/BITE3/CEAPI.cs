/*
 * Declares native Windows CE entry points for power, process, disk, registry, keyboard and clock
 * calls, with the constants they take, and wraps three registry calls in logging helpers. OpenKey
 * returns an int key handle that QueryValueString and SetValueInteger accept and cast back to uint
 * for the native functions. RegFlushKey and RegCloseKey take that same value as uint. The wrappers
 * catch exceptions, log them through utility.LogError and return 0, an empty string or false
 * instead of throwing.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Dalleno.CE.Control;

namespace Dalleno.CE.BITE3
{
	//P/Invoke declarations for the operating system calls
	internal class CEAPI
	{
		//Constants from powerM.h
		public const int POWER_STATE_ON = 0x00010000;     // full power state
		public const int POWER_STATE_OFF = 0x00020000;     // power off
		public const int POWER_STATE_CRITICAL = 0x00040000;     // critical off
		public const int POWER_STATE_BOOT = 0x00080000;     // boot state - just for reporting, can't be set
		public const int POWER_STATE_IDLE = 0x00100000;     // idle state - full power, but drivers may manage power individually
		public const int POWER_STATE_SUSPEND = 0x00200000;     // suspend state - power to RAM only
		public const int POWER_STATE_RESET = 0x00800000;     // restart the system - can only be used in SetSystemPowerState call

		/// <summary>
		/// Predefined root key handles as raw values; the RootKey enum below repeats them so
		/// OpenKey can take a typed root and cast it back to uint.
		/// </summary>
		public const uint HKEY_CLASSES_ROOT = 0x80000000;
		public const uint HKEY_CURRENT_USER = 0x80000001;
		public const uint HKEY_LOCAL_MACHINE = 0x80000002;
		public const uint HKEY_USERS = 0x80000003;

		//Constants and enums from WINBASE.H
		public enum KeyDisposition 
		{ 
			REG_CREATED_NEW_KEY = 0x00000001,
			REG_OPENED_EXISTING_KEY = 0x00000002
		}
		public enum RootKey : uint
		{
			HKEY_CLASSES_ROOT = 0x80000000,
			HKEY_CURRENT_USER = 0x80000001,
			HKEY_LOCAL_MACHINE = 0x80000002,
			HKEY_USERS = 0x80000003
		}
		//Virtual key codes
		public const byte VK_TAB = 0x09;
		public const byte VK_CLEAR = 0x0C;
		public const byte VK_RETURN = 0x0D;

		public const byte VK_SHIFT = 0x10;
		public const byte VK_CONTROL = 0x11;
		public const byte VK_MENU = 0x12;
		public const byte VK_PAUSE = 0x13;
		public const byte VK_CAPITAL = 0x14;

		public const byte VK_ESCAPE = 0x1B;

		public const byte VK_SPACE = 0x20;

		/// <summary>
		/// Modifier flags in the high bits of a 32-bit key-state word; each is a separate bit, so
		/// they can be combined with bitwise or.
		/// </summary>
		public const uint KeyShiftAnyCtrlFlag  = 0x40000000;
		public const uint KeyShiftAnyShiftFlag  = 0x20000000;
		public const uint KeyShiftAnyAltFlag  = 0x10000000;

		/// <summary>
		/// Registry value type codes used by the wrappers: QueryValueString decodes only REG_SZ and
		/// REG_EXPAND_SZ, and SetValueInteger always writes REG_DWORD.
		/// </summary>
		private const int REG_NONE = 0;
		private const int REG_SZ = 1;
		private const int REG_EXPAND_SZ = 2;
		private const int REG_BINARY = 3;
		private const int REG_DWORD = 4;

		/// <summary>
		/// Flags for keybd_event: a key press is a call without KEYEVENTF_KEYUP, and the matching
		/// release is a second call with it.
		/// </summary>
		public const uint KEYEVENTF_EXTENDEDKEY = 0x0001;
		public const uint KEYEVENTF_KEYUP = 0x0002;
		public const uint KEYEVENTF_SILENT = 0x0004;
		
		/// <summary>
		/// Output for CreateProcess: the native call fills in the process and thread handles and
		/// their IDs.
		/// </summary>
		public class ProcessInfo 
		{
			public IntPtr hProcess;
			public IntPtr hThread;
			public int ProcessId = 0;
			public int ThreadId =0;
		}

		//System time is the datetime structure
		public class _SYSTEMTIME
		{
			/// <summary>
			/// Input for SetLocalTime: eight 16-bit fields in the order of the native SYSTEMTIME
			/// structure, so they must not be reordered; wDayOfWeek sits between month and day.
			/// </summary>
			public ushort wYear;
			public ushort wMonth;
			public ushort wDayOfWeek;
			public ushort wDay;
			public ushort wHour;
			public ushort wMinute;
			public ushort wSecond;
			public ushort wMilliseconds;
		}
 
		
		[DllImport("shutdown.DLL")]
		public static extern bool SetupShutDownInterrupt (                    /* set up the power handler*/
			UInt16 pIRQ,                          /* hardware IRQ to use */
			IntPtr pHWnd,                        /* event notification handle */
			uint pintMessageID);                  /* message return code */
		

		[DllImport("CoreDll.DLL")]
		public static extern int CreateProcess( 
			string imageName, 
			string cmdLine, 
			IntPtr lpProcessAttributes, 
			IntPtr lpThreadAttributes, 
			int boolInheritHandles, 
			int dwCreationFlags, 
			IntPtr lpEnvironment, 
			IntPtr lpszCurrentDir, 
			byte[] si, 
			ProcessInfo pi );

		/// <summary>
		/// All three outputs are byte counts for the volume holding lpDirectoryName: the first is
		/// the free space available to the caller, the last is the total free space.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern bool GetDiskFreeSpaceEx(
			string lpDirectoryName,
			out long lpFreeBytesAvailable,
			out long lpTotalNumberOfBytes,
			out long lpTotalNumberOfFreeBytes);

		[DllImport("coredll.dll")]
		public static extern void SetCleanRebootFlag();

		/// <summary>
		/// StateFlags takes one of the POWER_STATE_* values above.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

		[DllImport("coredll.DLL")]
		public static extern uint RegFlushKey(uint hKey);

		/// <summary>
		/// OpenKey calls this with options and access mask both 0; the opened handle comes back
		/// through phkResult.
		/// </summary>
		[DllImport("coredll.DLL", EntryPoint="RegOpenKeyExW", SetLastError =true, CharSet=CharSet.Unicode)]
		private static extern int RegOpenKeyExW(
			uint hKey,
			string lpSubKey,
			int ulOptions,
			int samDesired,
			ref int phkResult);

		[DllImport("coredll.DLL", EntryPoint="RegQueryValueExW", SetLastError=true, CharSet=CharSet.Unicode)]
		private static extern int RegQueryValueExW(
			uint hKey,
			string lpValueName,
			int lpReserved,
			ref int lpType,
			byte[] lpData,
			ref int lpcbData);

		[DllImport("coredll.DLL", EntryPoint="RegSetValueExW", SetLastError=true, CharSet=CharSet.Unicode)]
		private static extern int RegSetValueExW(
			uint hKey,
			string lpValueName,
			int lpReserved,
			int lpType,
			byte[] lpData,
			int lpcbData);

		[DllImport("coredll.dll",SetLastError=true)]
		public static extern int RegCloseKey(uint hKey);

		[DllImport("coredll.dll")]
		public static extern void keybd_event(byte bVk,byte bScan,uint dwFlags,uint dwExtraInfo);

		[DllImport("coredll.dll")]
		public static extern bool SetLocalTime(_SYSTEMTIME lpSystemTime );
		
		[DllImport("coredll.dll")]
		public static extern uint GetLastError();

		[DllImport("coredll.dll")]
		public static extern void SetDaylightTime(uint dst);

		
		[DllImport("Toshiba.dll")]
		public static extern uint WriteHex20FileToROM(byte flag);


		/// <summary>
		/// A nonzero status from RegOpenKeyExW is logged, but phkResult is still returned as it
		/// stands; only an exception during the call gives a guaranteed 0.
		/// </summary>
		public static Int32 OpenKey(RootKey RootKey, string SubKey)
		{
			int phkResult = 0;
			int longint = 0;
			try
			{
				longint = RegOpenKeyExW((uint)RootKey, SubKey, 0, 0, ref phkResult);
				if (longint != 0) utility.LogError("clsCEAPI.OpenKey", "Failed to open key: " + RootKey.ToString() + "/" + SubKey);
				return phkResult;
			}
			catch(Exception ex)
			{
				utility.LogError("clsCEAPI.OpenKey", ex.Message);
				return 0;
			}
		}
		public static string QueryValueString(Int32 hKey, string ValueName)
		{
			int lpType = 0;
			int lpcbData = 0;
			byte[] lpData = null;
			
			try
			{
				// The first call passes a null buffer, so the native function only reports the
				// value's size in lpcbData; the second call fills a buffer of exactly that size.
				// Example: "AB" stored as REG_SZ reports 6 bytes, two per character plus the
				// two-byte terminator.
				RegQueryValueExW((uint)hKey, ValueName, 0, ref lpType, lpData, ref lpcbData);
				lpData = new byte[lpcbData];
				RegQueryValueExW((uint)hKey, ValueName, 0, ref lpType, lpData, ref lpcbData);
				// Size is in bytes of UTF-16 text, and the two-byte terminator is dropped from the end before
				// decoding; any other value type returns an empty string.
				if (lpType == REG_SZ || lpType == REG_EXPAND_SZ)
					return  System.Text.Encoding.Unicode.GetString(lpData, 0, lpcbData -2);
				else
					return "";
			}
			catch(Exception ex)
			{
				utility.LogError("clsCEAPI.QueryValueString", ex.Message);
				return "";
			}
		}
		public static bool SetValueInteger(int hKey, string ValueName, int Value)
		{
			//Need to be converted to Byte - NetCF Version
			byte[] myValues = BitConverter.GetBytes(Value);

			try
			{
				// BitConverter gives the int's 4 bytes in machine byte order, so 258 on a
				// little-endian device is written as 02 01 00 00 with a length of 4. A nonzero
				// status is logged with its code and yields false.
				int result = RegSetValueExW((uint)hKey, ValueName, 0, REG_DWORD, myValues, myValues.GetLength(0));
				
				if (result != 0)
				{
					utility.LogError("clsCEAPI.SetValueInteger", "Failed to set value: " + result.ToString());
					return false;
				}
				return true;
			}
			catch(Exception ex)
			{
				utility.LogError("clsCEAPI.SetValueInteger", ex.Message);
				return false;
			}
		}
	
	}
}
