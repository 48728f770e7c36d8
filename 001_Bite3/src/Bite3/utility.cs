using Dalleno.CE.Control;
using Dalleno.CE.DeviceIO;
using clsCommPort = Dalleno.CE.Control.clsCommPort;
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Bite3
{
	/// <summary>
	/// Summary description for utility.
	/// </summary>
	internal class utility
	{
		public static clsInfo				gobjInfo;
		public static clsSystem				gobjSystem;
		public static frmSplash				gfrmSplash;
		public static clsConfigStrings		gobjConfigStrings;
		public static CultureInfo			gobjCI;
		public static frmMain				gobjMain;

		// A DFT magnitude of N samples of amplitude A is A*N/2, so RMS amps = magnitude * sqrt(2) / N
		// (frmSpectrum: 1200 samples already scaled to amps).
		public const double ACV_AIN_RAW_TO_I_RMS_AMP = 1.4142135623730951 / 1200;

		// Shutdown timers...
		private static System.Threading.Timer	mobjShutdown;
		private static System.Threading.TimerCallback tShutdown;

		//  Resource manager
		private static ResourceManager		mobjRM;

		#region Startup, CleanUp Methods

		/// <summary>
		/// gobjInfo is created and refreshed before clsSystem and clsConfigStrings are built.
		/// DoEvents between steps lets pending window messages run during startup.
		/// </summary>
		public static void Initialize()
		{
			// We want this to be instance ready first thing!
			gobjInfo = new clsInfo();
			
			Application.DoEvents(); 
			gobjInfo.Refresh("", true);

			// We want this to be second...
			gobjSystem = new clsSystem();

			Application.DoEvents(); 
			gobjConfigStrings	= new clsConfigStrings();
			
			Application.DoEvents(); 
		}


		/// <summary>
		/// Once gobjInfo is null, LogError cannot build its path and silently drops messages. Any
		/// error after that point goes unrecorded.
		/// </summary>
		public static void CleanUp()
		{
			try
			{
				if(gobjSystem != null)
					gobjSystem.Dispose();
				gobjSystem = null;

				gobjInfo = null;
				gfrmSplash = null;
				gobjConfigStrings = null;
				gobjCI = null;
				mobjRM = null;

				if(mobjShutdown != null)
					mobjShutdown.Dispose();
				mobjShutdown = null;
				tShutdown = null;

				if(gobjMain != null)
				{
					gobjMain.Close();
					gobjMain = null;
				}
			}
			catch(Exception err)
			{
				LogError("utility.CleanUp", err.Message);
			}
		}

		#endregion

		public static void CERedButton()
		{
		}

		/// <summary>
		/// Never returns: after the port write the thread spins forever.
		/// </summary>
		public static void CEPowerOff()
		{
			UpdateStatus(GetGlobalString("Shutting down..."),true);

			if(gobjSystem != null)
			{
				// Turn off the power but keep processing things in the background...
				gobjSystem.PowerOff();
			}

			// Close the rest...
			CleanUp();

			// Turn off the machine...
			Dalleno.CE.DeviceIO.CEAPI.WRITE_PORT_UCHAR((ushort)0x182, (byte)0x08);
			while (true)
			{
			}
		}

		/// <summary>
		/// Invoke runs UpdateMsg on the main form's thread and blocks until it finishes. This lets
		/// timer and worker threads post status. Nothing is shown before gobjMain is set.
		/// </summary>
		public static void UpdateStatus(string pstrText, bool pblnOverride)
		{
			try
			{
				if(gobjMain != null)
					gobjMain.Invoke(new frmMain.UpdateMsgDelegate(gobjMain.UpdateMsg), new object[] { pstrText, pblnOverride });
			}
			catch(Exception err)
			{
				LogError("utility.UpdateStatus", err.Message);
			}
		}

		// An unfortunate name, but there is no programmatic shutdown.  So we are really starting back up.
		public static void Shutdown()
		{
			// Save stuff and turn off...
			utility.UpdateStatus(GetGlobalString("Restarting..."),true);

			if(tShutdown == null)
				tShutdown = new TimerCallback(OnShutdown);

			// Set the timer...
			mobjShutdown = new System.Threading.Timer(tShutdown, null, 2000, 15000);

		}

		private static void OnShutdown(object state)
		{
			try
			{
				// Try to close things on the main form's thread...
				frmMain objMain = gobjMain;
				if(objMain != null && objMain.InvokeRequired)
					objMain.Invoke(new ThreadStart(utility.CleanUp));
				else
					utility.CleanUp();
			}
			finally
			{
				// Then, exit anyway!...
				Application.Exit();
			}
		}

		/// <summary>
		/// Until this runs, gobjCI is null. Resource lookups and number formatting then fall back
		/// to the thread's current culture.
		/// </summary>
		public static void SetCultureInfo()
		{
			try
			{
				gobjCI = new CultureInfo(gobjInfo.Culture);
				gobjCI.DateTimeFormat.ShortDatePattern = (string)gobjInfo.mcolDateFormatItems[gobjInfo.DateFormat];
				gobjCI.NumberFormat.NumberDecimalSeparator = (string)gobjInfo.mcolDecimalItems[gobjInfo.DecimalSeparator];
				gobjCI.NumberFormat.CurrencyDecimalSeparator = (string)gobjInfo.mcolDecimalItems[gobjInfo.DecimalSeparator];

				// Force time pattern...
				gobjCI.DateTimeFormat.ShortTimePattern = "HH:mm:ss";

				// Once this is done, the global strings can be reset...
				gobjInfo.SetGlobalStrings();

			}
			catch(Exception error)
			{
				LogError("utility.SetCultureInfo", error.Message);
			}
		}

		/// <summary>
		/// A missing or empty resource returns the key itself and records it in the languages log.
		/// A blank key returns "" without logging. Lookups ignore case.
		/// </summary>
		public static string GetGlobalString(string pstrName)
		{
			try
			{
				// Recursion protection...
				if(pstrName.Trim() == "")
					return "";

				// Dimension and set the resource manager (for localization)...
				if(mobjRM == null)
				{
					mobjRM = new ResourceManager("Bite3.Text", Assembly.GetExecutingAssembly());
					mobjRM.IgnoreCase = true;
				}

				string retVal = mobjRM.GetString(pstrName, gobjCI);

				// Check to make sure we found one, else log and return pstrName...
				if(retVal == null)
				{
					LogGlobalString(pstrName);
					return pstrName;
				}
				else if(retVal != "")
					return retVal;
				else
				{
					LogGlobalString(pstrName);
					return pstrName;
				}

			}
			catch(Exception error)
			{
				utility.LogError("utility.GetGlobalString", error.Message);
				return pstrName;
			}
		}

		public static string MenuTitle(string pstrMain, string pstrSub)
		{
			try
			{
				return GetGlobalString(pstrMain) + " | " + GetGlobalString(pstrSub);
			}
			catch(Exception error)
			{
				utility.LogError("utility.MenuTitle", error.Message);
				return pstrMain + " | " + pstrSub;
			}
		}

		/// <summary>
		/// The resource value is read as a count of spaces: "3" gives three spaces. A non-numeric
		/// value gives "".
		/// </summary>
		public static string AddWhiteSpace(string pstrName)
		{
			try
			{
				string strVal="";
				int intNum = System.Convert.ToInt32(GetGlobalString(pstrName));

				for(int z = 0;z < intNum;z++)
				{
					strVal += " ";
				}
				return strVal;
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Matches by ToString text and returns the first match. Returns -1 when nothing matches or
		/// either argument is null.
		/// </summary>
		public static int SelectIndex(ArrayList pItems, object pobjValue)
		{
			try
			{
				int	z=-1;

				foreach(object y in pItems)
				{
					z++;
					if(string.Equals(y.ToString(), pobjValue.ToString()))
						return z;
				}
				return -1;
			}
			catch(Exception err)
			{
				LogError("utility.SelectIndex", err.Message);
				return -1;
			}
		}

		public static bool CreateProcess(string pstrExeName)
		{
			CEAPI.ProcessInfo pi = new CEAPI.ProcessInfo();
			Byte[] startupInfoData = new Byte[128];

			int retVal = CEAPI.CreateProcess(pstrExeName, "", System.IntPtr.Zero, 
				System.IntPtr.Zero, 0, 0, System.IntPtr.Zero, System.IntPtr.Zero, 
				startupInfoData, pi);
			return (retVal != 0); // 0 = false
		}

		public static void DeleteLogFiles()
		{
			try
			{
				DirectoryInfo myDir = new DirectoryInfo(utility.gobjInfo.Location);
				foreach(FileInfo k in myDir.GetFiles("*.log"))
				{
					try
					{
						k.Delete();
					}
					catch
					{
						LogError("utility.DeleteLogFiles:" + k.Name, "Could not delete");
					}
				}
			}
			catch(Exception error)
			{
				LogError("utility.DeleteLogFiles", error.Message);
			}
		}

		/// <summary>
		/// Each *.log file is appended as its name, ":\r\n", its text and a blank line. Any failure
		/// discards everything read so far and returns "".
		/// </summary>
		public static string GetLogFileContent(bool pblnDisplay)
		{
			try
			{
				//get your file(s) as a string
				string strStuff ="";
				string strNow;

				DirectoryInfo myDir = new DirectoryInfo(utility.gobjInfo.Location);
				foreach(FileInfo k in myDir.GetFiles("*.log"))
				{
					StreamReader myFile = k.OpenText();
					try 
					{
						strNow = myFile.ReadToEnd();
						if(pblnDisplay)
							MessageBox.Show(strNow);
						strStuff = strStuff + k.Name + ":\r\n";
						strStuff = strStuff + strNow + "\r\n\r\n";
					}
					finally
					{
						myFile.Close();
					}
				}
				return strStuff;
			}
			catch(Exception error)
			{
				LogError("utility.GetLogFileContent", error.Message);
				return "";
			}
		}

		// Allow us to send xml for status to external port...
		public static void SendStatusToPort(string stat)
		{
			try
			{
				const string startTag = "<STATUS>";
				const string endTag = "</STATUS>\r\n";

				// Xml info is status related when going out the RS-232 port...
				// This now protects against double reports...
				if(string.Compare(utility.gobjInfo.tempDouble, stat, true) != 0)
				{
					//close our serial port if it's already open
					utility.gobjSystem.CloseExternalComms();

					//write the file to the com port
					clsCommPort mobjPort = new clsCommPort(utility.gobjInfo.COMPC);
					mobjPort.Open();
					mobjPort.Write(startTag); // Start Tag
					mobjPort.Write(stat); // Info
					mobjPort.Write(endTag); // End Tag
					utility.gobjInfo.tempDouble = stat;
					mobjPort.Close();
					mobjPort.Dispose();
					mobjPort = null;
				}
			}
			catch(Exception error)
			{
				LogError("utility.SendStatusToPort1", error.Message + " " + stat);
			}
		}

		// Allow us to send xml for status to external port...
		public static void SendStatusToPort(string xmlCmd, string stat)
		{
			try
			{
				const string tabs = "\t\t\t\t\t";
				string startTag = tabs + "<" + xmlCmd + ">\r\n";
				// With five tabs, the opening tag gets five and the closing tag four.
				string endTag = tabs.Substring(1) + "</" + xmlCmd + ">\r\n";

				// Xml info is status related when going out the RS-232 port...
				// This now protects against double reports...
				if(string.Compare(utility.gobjInfo.tempDouble, stat, true) != 0)
				{
					//close our serial port if it's already open
					utility.gobjSystem.CloseExternalComms();

					//write the file to the com port
					clsCommPort mobjPort = new clsCommPort(utility.gobjInfo.COMPC);
					mobjPort.Open();
					mobjPort.Write(startTag); // Start Tag
					mobjPort.Write(stat); // Info
					mobjPort.Write(endTag); // End Tag
					utility.gobjInfo.tempDouble = stat;
					mobjPort.Close();
					mobjPort.Dispose();
					mobjPort = null;
					utility.gobjSystem.PrepareExternalComms();
				}
			}
			catch(Exception error)
			{
				LogError("utility.SendStatusToPort2", error.Message);
			}
		}

		// Allow us to send more xml with tabs for status to external port...
		public static void SendStatusToPort(string xmlCmd, short tabs)
		{
			try
			{
				string strTabs="";
				switch(tabs)
				{
					case 0:
						strTabs = "\t\t";
						break;
					case 1:
						strTabs = "\t\t\t";
						break;
					case 2:
						strTabs = "\t\t\t\t";
						break;
					default:
						break;
				}

				//close our serial port if it's already open
				utility.gobjSystem.CloseExternalComms();

				//write the file to the com port
				clsCommPort mobjPort = new clsCommPort(utility.gobjInfo.COMPC);
				mobjPort.Open();
				mobjPort.Write(strTabs + xmlCmd);
				mobjPort.Close();
				mobjPort.Dispose();
				mobjPort = null;
				utility.gobjSystem.PrepareExternalComms();
			}
			catch(Exception error)
			{
				LogError("utility.SendStatusToPort3", error.Message);
			}
		}

		// Allow us to send misc info to external port...
		public static void SendInfoToPort(string stat)
		{
			try
			{
				// Xml info is status related when going out the RS-232 port...
				// This now protects against double reports...
				if(string.Compare(utility.gobjInfo.tempDouble, stat, true) != 0)
				{
					//close our serial port if it's already open
					utility.gobjSystem.CloseExternalComms();

					//write the file to the com port
					clsCommPort mobjPort = new clsCommPort(utility.gobjInfo.COMPC);
					mobjPort.Open();
					mobjPort.Write(stat); // Info
					utility.gobjInfo.tempDouble = stat;
					mobjPort.Close();
					mobjPort.Dispose();
					mobjPort = null;
				}
			}
			catch(Exception error)
			{
				LogError("utility.SendInfoToPort", error.Message + " " + stat);
			}
		}


		/// <summary>
		/// All log files go out in a single write, in the order GetFiles returns them.
		/// </summary>
		public static void SendLogFileToPort()
		{
			try
			{
				//get your file(s) as a string
				string strStuff ="";
				string strNow;

				DirectoryInfo myDir = new DirectoryInfo(utility.gobjInfo.Location);
				foreach(FileInfo k in myDir.GetFiles("*.log"))
				{
					StreamReader myFile = k.OpenText();
					try 
					{
						strNow = myFile.ReadToEnd();
						strStuff = strStuff + k.Name + ":\r\n";
						strStuff = strStuff + strNow + "\r\n\r\n";
					}
					finally
					{
						myFile.Close();
					}
				}
				utility.gobjSystem.CloseExternalComms();
				//write the file to the com port
				clsCommPort mobjPort = new clsCommPort(utility.gobjInfo.COMPC);
				mobjPort.Open();
				mobjPort.Write(strStuff);
				mobjPort.Close();
				mobjPort.Dispose();
				mobjPort = null;
				utility.gobjSystem.PrepareExternalComms();
			}
			catch(Exception error)
			{
				LogError("utility.SendLogFileToPort", error.Message);
			}
		}


		/// <summary>
		/// Write failures are swallowed. The 100 ms sleep runs even on failure, so every log call
		/// costs at least that long.
		/// </summary>
		public static void LogUserAction(string pstrWhere, string pstrWhat)
		{
			try
			{
				// Create an instance of StreamWriter to write text to a file.
				// The using statement also closes the StreamWriter.
				FileInfo f = new FileInfo(gobjInfo.Location + @"\~bite3.user.log");
				using (StreamWriter sw = f.AppendText()) 
				{
					sw.WriteLine(DateTime.Now.ToShortDateString() + " " +  	
						DateTime.Now.ToLongTimeString() + 
						":\t" + pstrWhere + 
						":\t" + pstrWhat);
				}
			}
			catch
			{
			}

			// This is required because of the weak native flush...
			System.Threading.Thread.Sleep(100);
		}

		/// <summary>
		/// Each line is language code, a tab, then the key. The code is "??" before SetCultureInfo
		/// runs.
		/// </summary>
		public static void LogGlobalString(string pstrWhat)
		{
			try
			{
				FileInfo f = new FileInfo(gobjInfo.Location + @"\~bite3.languages.log");
				using (StreamWriter sw = f.AppendText()) 
				{
					if(gobjCI != null)
						sw.WriteLine(gobjCI.TwoLetterISOLanguageName + "\t" + pstrWhat);
					else
						sw.WriteLine("??\t" + pstrWhat);
				}
			}
			catch
			{
			}

			// This is required because of the weak native flush...
			System.Threading.Thread.Sleep(100);
		}

		public static void LogError(string pstrWhere, string pstrException)
		{
			try
			{
				// Create an instance of StreamWriter to write text to a file.
				// The using statement also closes the StreamWriter.
				FileInfo f = new FileInfo(gobjInfo.Location + @"\~bite3.error.log");
				using (StreamWriter sw = f.AppendText()) 
				{
					sw.WriteLine(DateTime.Now.ToShortDateString() + " " +  	
						DateTime.Now.ToLongTimeString() + 
						":\t" + pstrWhere + 
						":\t" + pstrException);
				}
			}
			catch
			{
			}

			// This is required because of the weak native flush...
			System.Threading.Thread.Sleep(100);
		}

		/// <summary>
		/// Failures here are passed to LogError instead of being swallowed.
		/// </summary>
		public static void LogEvent(string pstrMessage)
		{
			try
			{
				// Create an instance of StreamWriter to write text to a file.
				// The using statement also closes the StreamWriter.
				FileInfo f = new FileInfo(gobjInfo.Location + @"\~bite3.event.log");
				using (StreamWriter sw = f.AppendText()) 
				{
					sw.WriteLine(DateTime.Now.ToShortDateString() + " " +  	
						DateTime.Now.ToLongTimeString() + ":\t" + pstrMessage);
				}
			}
			catch(Exception err)
			{
				LogError("utility.LogEvent", err.Message);
			}

			// This is required because of the weak native flush...
			System.Threading.Thread.Sleep(100);
		}

		public static void CenterForm(System.Windows.Forms.Form pobjForm)
		{
			try
			{
				if(pobjForm == null)
					return;

				pobjForm.Location = new Point(160 - pobjForm.Width/2, 120 - pobjForm.Height/2);
				return;
			}
			catch(Exception error)
			{
				utility.LogError("utility.CenterForm", error.Message);
			}
		}

		/// <summary>
		/// Expects yyyyMMdd[HHmmss]. Fewer than 8 characters does nothing. 8 to 13 characters sets
		/// midnight. Non-digits throw, are logged, and leave the clock unchanged.
		/// </summary>
		public static void SetDateTime(string pstrBite3DateTime)
		{
			try
			{
				if(pstrBite3DateTime.Length < 8)
					return;

				LogEvent("DateTime adjusted to " + pstrBite3DateTime);

				CEAPI._SYSTEMTIME st = new CEAPI._SYSTEMTIME();
				st.wYear = Convert.ToUInt16(pstrBite3DateTime.Substring(0,4));
				st.wMonth = Convert.ToUInt16(pstrBite3DateTime.Substring(4,2));	
				st.wDay = Convert.ToUInt16(pstrBite3DateTime.Substring(6,2));
				if(pstrBite3DateTime.Length >= 14)
				{
					st.wHour = Convert.ToUInt16(pstrBite3DateTime.Substring(8,2));
					st.wMinute = Convert.ToUInt16(pstrBite3DateTime.Substring(10,2));
					st.wSecond = Convert.ToUInt16(pstrBite3DateTime.Substring(12,2));
				}
				else
				{
					st.wHour = 0;
					st.wMinute = 0;
					st.wSecond = 0;
				}
				st.wMilliseconds = 0;
				st.wDayOfWeek = 0;
				if(CEAPI.SetLocalTime(st) != true)
				{
					uint retVal = CEAPI.GetLastError();
					LogError("utiltiy.SetDateTime", "Failed to set DateTime: " + retVal.ToString());
				}
			}
			catch(Exception error)
			{
				LogError("utiltiy.SetDateTime", error.Message);
			}
		}

		/// <summary>
		/// Always 14 digits, yyyyMMddHHmmss, in the form FromBITE3DateTime reads back.
		/// </summary>
		public static string ToBITE3DateTime(DateTime pdat)
		{
			return pdat.Year.ToString("0000")
				+ pdat.Month.ToString("00")
				+ pdat.Day.ToString("00")
				+ pdat.Hour.ToString("00")
				+ pdat.Minute.ToString("00")
				+ pdat.Second.ToString("00");
		}

		/// <summary>
		/// Exactly 8 characters gives a date only. 14 or more uses the first 14. 9 to 13
		/// characters, or any bad value, makes Substring or DateTime throw and falls back to 1 Jan
		/// 2000.
		/// </summary>
		public static DateTime FromBITE3DateTime(string pstr)
		{
			try
			{
				if(pstr.Length == 8)
					return new DateTime(Convert.ToInt32(pstr.Substring(0,4)),
						Convert.ToInt32(pstr.Substring(4,2)),
						Convert.ToInt32(pstr.Substring(6,2)));
				else if(pstr.Length > 8)
					return new DateTime(Convert.ToInt32(pstr.Substring(0,4)),
						Convert.ToInt32(pstr.Substring(4,2)),
						Convert.ToInt32(pstr.Substring(6,2)),
						Convert.ToInt32(pstr.Substring(8,2)),
						Convert.ToInt32(pstr.Substring(10,2)),
						Convert.ToInt32(pstr.Substring(12,2)));
				else
					return System.DateTime.Parse("1/1/2000");
			}
			catch
			{
				return System.DateTime.Parse("1/1/2000");
			}
		}

		/// <summary>
		/// Blank input counts as valid. A comma is turned into a point before parsing.
		/// </summary>
		public static bool IsValidNumber(string pstrNumber)
		{
			try
			{
				if(pstrNumber.Trim() == "")
					return true;

				float floatTemp;
				floatTemp = Convert.ToSingle(pstrNumber.Trim().Replace(',','.'));
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Does not trim. Blank or unparsable text returns 0, so 0 cannot be told apart from bad
		/// input.
		/// </summary>
		public static float StringToNumber(string pstrNumber)
		{
			try
			{
				float floatTemp;
				floatTemp = Convert.ToSingle(pstrNumber.Replace(',','.'));
				return floatTemp;
			}
			catch
			{
				return 0;
			}
		}

		// Kills a file and, if its directory is left empty, the directory and an empty parent as well.
		public static bool DeleteFileAndEmptyParents(string pstrFileName)
		{
			// Stays true once the file is gone, even if removing the folders then fails. A folder
			// is removed only when it holds no files. Its parent is removed only when it holds no
			// files and no folders.
			bool blnDeleted = false;
			try
			{
				if(File.Exists(pstrFileName.Trim()))
				{
					FileInfo f = new FileInfo(pstrFileName.Trim());
					DirectoryInfo dInfo = f.Directory;
					DirectoryInfo pInfo = dInfo.Parent;
					f.Delete();
					blnDeleted = true;
					if(dInfo.GetFiles().Length == 0)
					{
						dInfo.Delete();
						if(pInfo.GetFiles().Length == 0 && pInfo.GetDirectories().Length == 0)
							pInfo.Delete();
					}
				}
			}
			catch(Exception error)
			{
				utility.LogError("utility.DeleteFileAndEmptyParents", error.Message);
			}
			return blnDeleted;
		}

		/// <summary>
		/// Characters not allowed in file names become '_' and trailing spaces are dropped: "A/B: 1
		/// " gives "A_B_ 1".
		/// </summary>
		public static string FixPath(string pstrVal)
		{
			try
			{
				pstrVal = pstrVal.Replace('\\', '_');
				pstrVal = pstrVal.Replace('/', '_');
				pstrVal = pstrVal.Replace(':', '_');
				pstrVal = pstrVal.Replace('*', '_');
				pstrVal = pstrVal.Replace('?', '_');
				pstrVal = pstrVal.Replace('"', '_');
				pstrVal = pstrVal.Replace('<', '_');
				pstrVal = pstrVal.Replace('>', '_');
				pstrVal = pstrVal.Replace('|', '_');
				return pstrVal.TrimEnd();
			}
			catch(Exception error)
			{
				utility.LogError("utility.FixPath", error.Message);
				return pstrVal.TrimEnd();
			}
		}

		public static string FormatNumber(float pfltNumber, enuUnits penuUnit, bool pblnForceDigits)
		{
			try
			{
				string strUp = "";
				switch(penuUnit)
				{
					case enuUnits.Amps: // Current is in amps
						strUp = "A";
						break;
					case enuUnits.mOhms: // mohms
						strUp = "m" + System.Convert.ToChar(0x03A9);
						break;
					case enuUnits.Volts:
						strUp = "V";
						break;
					case enuUnits.None:
					default:
						break;
				}


				// Forced digits give 4 significant places: 1234.4 gives "1234", 123.4 gives
				// "123.4", 12.3 gives "12.30", 5 gives "5.000". Negative values always take the
				// three-decimal branch.
				if(pblnForceDigits)
				{
					if(pfltNumber >= 1000)
					{
						return pfltNumber.ToString("###0") + strUp;
					}
					else if(pfltNumber >= 100)
					{
						return pfltNumber.ToString("##0.0", gobjCI.NumberFormat) + strUp;
					}
					else if(pfltNumber >= 10)
					{
						return pfltNumber.ToString("#0.00", gobjCI.NumberFormat) + strUp;
					}
					else
					{
						return pfltNumber.ToString("0.000", gobjCI.NumberFormat) + strUp;
					}
				}
				else
				{
					// Up to three decimals with no leading zero: 0.5 gives ".5" and 12.5 gives
					// "12.5".
					return pfltNumber.ToString("###.###", gobjCI.NumberFormat) + strUp;
				}


			}
			catch(Exception error)
			{
				LogError("utility.FormatNumber", error.Message);
				return "";
			}
		}

		/// <summary>
		/// 150 gives "150", 12.34 gives "12.3", and 1.234 gives "1.23".
		/// </summary>
		public static string FormatNumberCurrent(float pfltNumber)
		{
			try
			{
				if(pfltNumber >= 100)
				{
					return pfltNumber.ToString("##0");
				}
				else if(pfltNumber >= 10)
				{
					return pfltNumber.ToString("#0.0", gobjCI.NumberFormat);
				}
				else
				{
					return pfltNumber.ToString("0.00", gobjCI.NumberFormat);
				}
			}
			catch(Exception error)
			{
				LogError("utility.FormatNumberCurrent", error.Message);
				return "";
			}
		}

		public static string FormatNumberEx(float pfltNumber, enuUnits penuUnit, bool pblnForceDigits)
		{
			// Above 65000 prints "---". Values from 9999 up to 65000 print as 9999, so 20000
			// becomes "9999".
			if(IsOverRange(pfltNumber))
				return("---");

			if(pfltNumber > 9999)
				pfltNumber = 9999;

			return FormatNumber(pfltNumber, penuUnit, pblnForceDigits);
		}

		public static bool IsOverRange(float pfltNumber)
		{
			return pfltNumber > 65000;
		}


		/// <summary>
		/// Unit codes are case-sensitive. 25 C gives 77 F and 212 F gives 100 C. Same units or any
		/// other pair return the value unchanged.
		/// </summary>
		public static float ConvertTempUnits(string strInUnits, string strOutUnits, float fValue)
		{
			if(strInUnits == "C" && strOutUnits == "F")
					return 1.8f * fValue + 32.0f;
			else if (strInUnits == "F" && strOutUnits == "C")
					return (fValue - 32.0f) * 5.0f/9.0f;

			return fValue;
		}

		/// <summary>
		/// Busy-waits on the wall clock without pumping messages. Ticks are 100 ns, so dividing by
		/// 10000 gives ms. A clock change during the wait shortens or stretches it.
		/// </summary>
		public static void Delay(int iMSEC)
		{
			long lngTickstart ;
			long lngTicknow;

			DateTime datetimenow = DateTime.Now;
			lngTickstart = datetimenow.Ticks;
			do
			{
				datetimenow = DateTime.Now;
				lngTicknow = datetimenow.Ticks;
			}while((lngTicknow - lngTickstart)/10000 < iMSEC); //iMSEC MilliSeconds, 
		}

		public static void issueReadOnlyMessage()
		{
			MessageBox.Show(GetGlobalString("Out of storage space."));
		}


		/// <summary>
		/// Returns the first address, or null on any failure, including an empty list.
		/// </summary>
		public static string zzsmGetIPAddress(string hostname)
		{
			try
			{
				System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(hostname);
				System.Net.IPAddress [] addr = ipEntry.AddressList;

				return addr[0].ToString();
			}
			catch(System.Exception)
			{
				return null;
			}

		}

		#region Registry Access via Native code...

		/// <summary>
		/// HKEY_LOCAL_MACHINE is tried before HKEY_CURRENT_USER. "N/A" means the key was in neither
		/// or reading failed.
		/// </summary>
		public static string ReadRegistry(string strKey, string strName)
		{
			try
			{
				int handle = CEAPI.OpenKey(CEAPI.RootKey.HKEY_LOCAL_MACHINE, strKey);
				if(handle != 0)
				{
					string retVal;
					retVal = CEAPI.QueryValueString(handle, strName);
					CEAPI.RegCloseKey((uint) handle);
					return retVal;
				}
				handle = CEAPI.OpenKey(CEAPI.RootKey.HKEY_CURRENT_USER, strKey);
				if(handle != 0)
				{
					string retVal;
					retVal = CEAPI.QueryValueString(handle, strName);
					CEAPI.RegCloseKey((uint) handle);
					return retVal;
				}
				return "N/A";
			}
			catch(Exception error)
			{
				LogError("utility.ReadRegistry", error.Message);
				return "N/A";
			}
		}

		#endregion
	}
}
