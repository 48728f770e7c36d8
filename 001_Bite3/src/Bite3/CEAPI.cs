/*
 * Gathers P/Invoke declarations for Windows CE core calls with the constants they take. The calls
 * cover starting processes, disk space, power state, the clock, the registry and synthetic key
 * presses. Three registry helpers wrap the raw calls: the Int32 handle that OpenKey returns is
 * passed to QueryValueString or SetValueInteger, which cast it to uint. Flushing the key with
 * RegFlushKey and closing it with RegCloseKey is left to the caller. Each helper catches
 * exceptions, logs them through Utility.LogError and returns a neutral value (0, an empty string
 * or false) instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Dalleno.CE.DeviceIO;
using Dalleno.CE.Control;

namespace Bite3
{
	/// <summary>
	/// This is a wrapper library for the common Windows CE API calls. 
	/// </summary>
	internal class CEAPI
	{
		#region Power
		/// <summary>
		/// Power state flags are distinct single bits, so they can be OR-ed together for the
		/// StateFlags argument of SetSystemPowerState.
		/// </summary>
		public const int POWER_STATE_ON         = 0x00010000;
		public const int POWER_STATE_OFF        = 0x00020000;
		public const int POWER_STATE_CRITICAL   = 0x00040000;
		public const int POWER_STATE_BOOT       = 0x00080000;
		public const int POWER_STATE_IDLE       = 0x00100000;
		public const int POWER_STATE_SUSPEND    = 0x00200000;
		public const int POWER_STATE_RESET      = 0x00800000;
		#endregion

		#region Registry
		/// <summary>
		/// Disposition codes reported when a key is created or opened; none of the helpers below
		/// read them.
		/// </summary>
		public enum  KeyDisposition
		{
			REG_CREATED_NEW_KEY  = 1 ,
			REG_OPENED_EXISTING_KEY =  2
		}
		/// <summary>
		/// Predefined root handles; OpenKey takes this enum and casts it to uint for RegOpenKeyExW,
		/// while the uint constants below carry the same values for direct calls.
		/// </summary>
		public enum RootKey : uint
		{
			HKEY_CLASSES_ROOT  = 0x80000000,
			HKEY_CURRENT_USER  = 0x80000001,
			HKEY_LOCAL_MACHINE = 0x80000002,
			HKEY_USERS = 0x80000003
		}
		public const uint HKEY_CLASSES_ROOT  = 0x80000000;
		public const uint HKEY_CURRENT_USER  = 0x80000001;
		public const uint HKEY_LOCAL_MACHINE = 0x80000002;
		public const uint HKEY_USERS         = 0x80000003;

		/// <summary>
		/// Value type codes passed to and returned by the Reg*ValueExW calls; the helpers act only
		/// on REG_SZ, REG_EXPAND_SZ and REG_DWORD.
		/// </summary>
		private const int REG_NONE      = 0; 
		private const int REG_SZ        = 1;
		private const int REG_EXPAND_SZ = 2;
		private const int REG_BINARY    = 3;
		private const int REG_DWORD     = 4;
		#endregion //Registry

		#region Virtual Keyboard
		// http://msdn2.microsoft.com/en-us/library/ms905531.aspx

		// See Winuser.h
		public const byte VK_TAB     =        9;
		public const byte VK_CLEAR    =        12;
		public const byte VK_RETURN    =        13;
		public const byte VK_SHIFT   =        16;
		public const byte VK_CONTROL =        17;
		public const byte VK_MENU     =        18;
		public const byte VK_PAUSE    =        19;
		public const byte VK_CAPITAL  =        20;
		public const byte VK_ESCAPE   =        27;
		public const byte VK_SPACE    =        32;

		// The high bit set means 'don't press', the low bit set means 'do press'. 
		// If both high and low bits are zero, that means 'do nothing'. 
		// By default, 'do nothing' means to first press, then release.
		public const uint	KeyShiftAnyCtrlFlag =      0x40000000;
		public const uint	KeyShiftAnyShiftFlag =     0x20000000;
		public const uint	KeyShiftAnyAltFlag =       0x10000000;
 
		/// <summary>
		/// Flags for the dwFlags argument of keybd_event; one call without KEYEVENTF_KEYUP and one
		/// with it make a full press and release of bVk.
		/// </summary>
		public const uint KEYEVENTF_EXTENDEDKEY = 0x1;
		public const uint KEYEVENTF_KEYUP       = 0x2;
		public const uint KEYEVENTF_SILENT      = 0x4;
		#endregion //Virtual Keyboard

		#region Coredll

		[DllImport("shutdown.DLL")]
		public static extern bool SetupShutDownInterrupt(UInt16 pIRQ, IntPtr pHWnd, uint pintMessageID);

		/// <summary>
		/// Returns nonzero on success; pi receives the new process and thread handles and ids, and
		/// the caller is responsible for closing the handles.
		/// </summary>
		[DllImport("CoreDll.DLL")]
		public static extern int CreateProcess(string imageName, string cmdLine, 
			IntPtr lpProcessAttributes /* SECURITY_ATTRIBUTES */, 
			IntPtr lpThreadAttributes /* SECURITY_ATTRIBUTES */, 
			int boolInheritHandles, int dwCreationFlags, 
			IntPtr lpEnvironment, IntPtr lpszCurrentDir, 
			byte[] si /* STARTUPINFO */, ProcessInfo pi);

		public class ProcessInfo
		{
			public IntPtr hProcess;
			public IntPtr hThread;
			public int ProcessId;
			public int ThreadId;

		}

		/// <summary>
		/// Fills three byte counts for the volume holding lpDirectoryName; the free bytes available
		/// to the caller can be less than the total free bytes.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out long lpFreeBytesAvailable, out long lpTotalNumberOfBytes, out long lpTotalNumberOfFreeBytes);

		[DllImport("coredll.dll")]
		public static extern void SetCleanRebootFlag();

		[DllImport("coredll.dll")]
		public static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

		[DllImport("coredll.dll")]
		public static extern uint RegFlushKey(uint hKey);

		[DllImport("coredll.dll")]
		private static extern int RegOpenKeyExW( uint hKey, string lpSubKey, 
			int ulOptions, int samDesired, ref int phkResult );

		[DllImport("coredll.dll")]
		public static extern int RegCloseKey(uint hKey);

		[DllImport("coredll.dll")]
		private static extern int RegQueryValueExW( uint hKey, string lpValueName, 
			int lpReserved, ref int lpType, byte[] lpData, ref int lpcbData );

		[DllImport("coredll.dll")]
		private static extern int RegSetValueExW( uint hKey, string lpValueName, 
			int lpReserved, int lpType, byte[] lpData, int lpcbData );

		[DllImport("coredll.dll")]
		public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

		#endregion //Coredll

		/// <summary>
		/// Sequential layout keeps the eight 16-bit fields in declared order, which is the order
		/// SetLocalTime reads; wDayOfWeek sits between wMonth and wDay.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class _SYSTEMTIME
		{
			public UInt16 wYear;
			public UInt16 wMonth; 
			public UInt16 wDayOfWeek; 
			public UInt16 wDay; 
			public UInt16 wHour;
			public UInt16 wMinute; 
			public UInt16 wSecond;
			public UInt16 wMilliseconds;
		} 
		[DllImport("coredll.dll")]
		public static extern bool SetLocalTime(_SYSTEMTIME lpSystemTime);

		[DllImport("coredll.dll")]
		public static extern void SetDaylightTime(uint dst);

		[DllImport("coredll.dll")]
		public static extern uint GetLastError();

		#region Registry Helpers
		/// <summary>
		/// Open registry.
		/// </summary>
		/// <param name="RootKey">Predefined Root Key</param>
		/// <param name="SubKey">Unicode Subkey</param>
		/// <returns></returns>
		public static Int32 OpenKey(RootKey RootKey, String SubKey)
		{
			// hKey starts at 0, so a failed open that leaves it unwritten hands back 0. A good
			// handle comes back as Int32 and must be cast to uint for RegCloseKey.
			Int32 hKey = 0;
			Int32 result = 0;
			try
			{
				result = RegOpenKeyExW((uint)RootKey, SubKey, 0, 0, ref hKey);
				// A nonzero result is only logged; control still reaches the return below with
				// whatever value hKey holds.
				if (result != 0)
				{
					Utility.LogError("clsCEAPI.OpenKey", "Failed to open key: " + RootKey.ToString() + "/" + SubKey);
				}
				return hKey;
			}
			catch(Exception e)
			{
				Utility.LogError("clsCEAPI.OpenKey", e.Message);
				return 0;
			}
		}

		/// <summary>
		/// Query string value in registry.
		/// </summary>
		/// <param name="hKey">registry handle</param>
		/// <param name="ValueName">Unicode value name</param>
		/// <returns></returns>
		public static String QueryValueString(Int32 hKey, String ValueName)
		{
			Int32 pdwValueType = 0;
			Int32 pdwValueLen = 0;
			byte[] vdata = null;
			try
			{
				//intiailly get length of buffer
				RegQueryValueExW((uint)hKey, ValueName, 0, ref pdwValueType, vdata, ref pdwValueLen);
				// Sized from the byte count the first, null-buffer call reported. For a REG_SZ
				// holding "COM2" that is 10 bytes: eight for the four UTF-16 characters and two
				// for the terminator, so GetString reads 8 bytes.
				vdata = new Byte[pdwValueLen];
				RegQueryValueExW((uint)hKey, ValueName, 0, ref pdwValueType, vdata, ref pdwValueLen);
				// Only the two string types are decoded; any other type, such as REG_DWORD, gives
				// an empty string, the same result an exception gives.
				if ((pdwValueType == REG_SZ) || (pdwValueType == REG_EXPAND_SZ))
				{
					// Length is in bytes and includes the terminating null of two bytes; dropping
					// those two bytes leaves only the full characters, so the null is not included.
					return System.Text.Encoding.Unicode.GetString(vdata, 0, pdwValueLen - 2);
				}
				else
				{
					return "";
				}
			}
			catch(Exception e)
			{
				Utility.LogError("clsCEAPI.QueryValueString", e.Message);
				return "";
			}
		}

		/// <summary>
		/// Set value on registry.
		/// </summary>
		/// <param name="hKey">registry handle</param>
		/// <param name="ValueName">Unicode value name</param>
		/// <param name="Value"></param>
		/// <returns></returns>
		public static Boolean SetValueInteger(Int32 hKey, String ValueName, Int32 Value)
		{
			// BitConverter yields the four bytes of Value in platform byte order; for example, 1
			// becomes 01 00 00 00 on a little-endian device, and the count 4 is passed as the
			// REG_DWORD data length.
			byte[] vdata = BitConverter.GetBytes(Value);
			try
			{
				// A nonzero result is a Win32 error code, which is logged and reported as false;
				// the key is neither flushed nor closed here.
				int result = RegSetValueExW((uint)hKey, ValueName, 0, REG_DWORD, vdata, vdata.GetLength(0));
				if (result != 0)
				{
					Utility.LogError("clsCEAPI.SetValueInteger", "Failed to set value: " + result.ToString());
					return false;
				}
				return true;
			}
			catch (Exception e)
			{
				Utility.LogError("clsCEAPI.SetValueInteger", e.Message);
				return false;
			}
		}
		#endregion //Registry Helpers

		#region Hex20
		[DllImport("Toshiba.dll")]
		public static extern uint WriteHex20FileToROM(byte flag);
		#endregion

	}
}
