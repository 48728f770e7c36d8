using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Threading;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Globalization;
using Dalleno.CE.DeviceIO;

using DISPLAY = System.Windows.Forms;


namespace Dalleno.CE.BITE3
{
	internal class utility
	{
		/* O B J E C T S / V A R I A B L E S */

		public static clsInfo			gobjInfo;
		public static clsSystem			gobjSystem;
		public static frmSplash			gfrmSplash;
		public static clsConfigStrings	gobjConfigStrings;
		public static CultureInfo		gobjCI;
		public static frmMain			gobjMain;
		
		private static System.Threading.Timer	mobjShutdown;
		private static TimerCallback			tShutdown;
		private static ResourceManager			mobjRM;

		
		/// <summary>
		/// Creates the global application objects.
		/// </summary>
		public static void Initialize()
		{
			gobjInfo = new clsInfo();
			DISPLAY.Application.DoEvents();

			gobjInfo.Refresh("", true);

			gobjSystem = new clsSystem();
			DISPLAY.Application.DoEvents();

			gobjConfigStrings = new clsConfigStrings();
			DISPLAY.Application.DoEvents();
		}

		public static void CleanUp()
		{
			try
			{
				if (gobjSystem != null) gobjSystem.Dispose();
				gobjSystem = null;

				gobjInfo = null;
				gfrmSplash = null;
				gobjConfigStrings = null;
				gobjCI = null;
				mobjRM = null;
				if (mobjShutdown != null) mobjShutdown.Dispose();
				mobjShutdown = null;
				tShutdown = null;

				if (gobjMain != null) 
				{
					gobjMain.Close();
					gobjMain = null;
				}
			}
			catch (Exception err)
			{
				utility.LogError("utility.CleanUp", err.Message);
			}
		}


		public static void CERedButton()
		{
		}

		public static void CEPowerOff()
		{
			UpdateStatus(utility.GetGlobalString("Shutting down..."), true);
			if (gobjSystem != null) gobjSystem.PowerOff();
			CleanUp();

			// Writes 0x08 to I/O port 0x0182 after cleanup; the loop after it then never returns,
			// so nothing placed after this call in any caller runs.
			Dalleno.CE.DeviceIO.CEAPI.WRITE_PORT_UCHAR(0x0182, 0x08);
			while (true);
		}
		
		/// <summary>
		/// Writes specified text to application status line
		/// </summary>
		/// <param name="pstrText">Status line text</param>
		/// <param name="pblnOverride">if false, status text will only show on
		/// main menu (model and serial number if string is empty)</param>
		public static void UpdateStatus(string pstrText, bool pblnOverride)
		{
			try
			{
				if (gobjMain != null) gobjMain.DisplayStatus(pstrText, pblnOverride);
			}
			catch (Exception err)
			{
				utility.LogError("utility.UpdateStatus", err.Message);
			}
		}

		/// <summary>
		/// Terminates application
		/// </summary>
		public static void Shutdown()
		{
			utility.UpdateStatus(utility.GetGlobalString("Restarting..."), true);
			// The callback delegate is kept in a static field and created only once, so repeated
			// calls reuse it and it stays referenced while the timer runs.
			if (tShutdown == null) tShutdown = new TimerCallback(OnShutdown);
			// First fires after 2000 ms so the status text can be seen, then every 15000 ms until
			// CleanUp disposes the timer; each call replaces the stored timer without disposing
			// the previous one.
			mobjShutdown = new System.Threading.Timer(tShutdown, null, 2000, 15000);
		}

		/// <summary>
		/// Closes all objects and forcefully abort application
		/// </summary>
		/// <param name="state"></param>
		private static void OnShutdown(object state)
		{
			try
			{
				// Closes things on the main form's thread
				frmMain objMain = gobjMain;
				if (objMain != null && objMain.InvokeRequired) objMain.Invoke(new ThreadStart(CleanUp));
				else CleanUp();
			}
			finally 
			{
				DISPLAY.Application.Exit();
			}

			// BITE III will NOT be restarted
		}


		/// <summary>
		/// Sets the culture info, active string retrieval culture/langauge
		/// and configures date formatting
		/// </summary>
		public static void SetCultureInfo()
		{
			try
			{
				gobjCI = new CultureInfo(gobjInfo.Culture);
				gobjCI.DateTimeFormat.ShortDatePattern = (string) gobjInfo.mcolDateFormatItems[gobjInfo.DateFormat];
				gobjCI.NumberFormat.NumberDecimalSeparator = (string) gobjInfo.mcolDecimalItems[gobjInfo.DecimalSeparator];
				gobjCI.NumberFormat.CurrencyDecimalSeparator = (string) gobjInfo.mcolDecimalItems[gobjInfo.DecimalSeparator];
				gobjCI.DateTimeFormat.ShortTimePattern = "HH:mm:ss";

				gobjInfo.SetGlobalStrings();
			}
			catch (Exception err)
			{
				utility.LogError("utility.SetCultureInfo", err.Message);
			}
		}

		
		/// <summary>
		/// Retrieves culture specific string from resource assembly
		/// </summary>
		/// <param name="pstrName">Name of string to retrieve</param>
		/// <returns></returns>
		public static string GetGlobalString(string pstrName)
		{
			try
			{
				string	strRtn;

				// Blank names return an empty string without touching the resource manager or the
				// languages log.
				if (pstrName.Trim() == "") return "";

				// The resource manager is created lazily on first use and reset by CleanUp;
				// lookups ignore case.
				if (mobjRM == null)
				{
					mobjRM = new ResourceManager("Dalleno.CE.BITE3.Text", Assembly.GetExecutingAssembly());
					mobjRM.IgnoreCase = true;
				}

				strRtn = mobjRM.GetString(pstrName, gobjCI);
				if (strRtn != null)
				{
					// Missing or empty resource strings are logged to the languages log and the
					// key itself is returned, so untranslated text shows in the key's wording.
					if (strRtn != "") return strRtn;
					utility.LogGlobalString(pstrName);
					return pstrName;
				}
				else
				{
					utility.LogGlobalString(pstrName);
					return pstrName;
				}
			}
			catch (Exception err)
			{
				utility.LogError("utility.GetGlobalString", err.Message);
				return pstrName;
			}
		}

		
		/// <summary>
		/// Returns previously formatted main and sub menu title string constant
		/// </summary>
		/// <param name="pstrMain">Main menu name</param>
		/// <param name="pstrSub">Sub menu name</param>
		/// <returns></returns>
		public static string	MenuTitle(string pstrMain, string pstrSub)
		{
			try
			{
				return utility.GetGlobalString(pstrMain) + " | " + utility.GetGlobalString(pstrSub);
			}
			catch (Exception err)
			{
				utility.LogError("utility.MenuTitle", err.Message);
				return pstrMain + " | " + pstrSub;
			}
		}

		/// <summary>
		/// Retrieves white space formatting strings
		/// provided as resources
		/// </summary>
		/// <param name="pstrName">Name of formatting string</param>
		/// <returns></returns>
		public static string	AddWhiteSpace(string pstrName)
		{
			try
			{
				string	strRtn = "";
				// The resource string holds a space count, e.g. "3" gives three spaces; a missing
				// or non-numeric entry makes the conversion throw and yields an empty string.
				int		intRtn = Convert.ToInt32(utility.GetGlobalString(pstrName));

				for (int intIndex = 0;intIndex < intRtn;intIndex++) strRtn += " ";
				return strRtn;
			}
			catch
			{
				return "";
			}
		}


		/// <summary>
		/// Retrieves the index of an ArrayList's item containing pobjValue
		/// </summary>
		/// <remarks>
		/// Generically retrieves the index of an item in an ArrayList
		/// containing the specified value
		/// </remarks>
		/// <param name="pobjValue"></param>
		/// <returns></returns>
		public static int SelectIndex(ArrayList pItems, object pobjValue)
		{
			try
			{
				int	intIndex = -1;

				foreach(object obj in pItems)
				{
					intIndex++;
					// Items are matched by their ToString text, so the first item whose text
					// equals the value wins; a null item or value throws and returns -1.
					if (string.Equals(obj.ToString(), pobjValue.ToString())) return intIndex;
				}

				return -1;
			}
			catch (Exception err)
			{
				utility.LogError("utility.SelectIndex", err.Message);	
				return -1;
			}
		}

		/// <summary>
		/// Executes an application
		/// </summary>
		/// <param name="pstrExeName"></param>
		/// <returns></returns>
		public static bool CreateProcess(string pstrExeName)
		{
			CEAPI.ProcessInfo	pi = new CEAPI.ProcessInfo();
			byte[] buf = new byte[128];

			return (CEAPI.CreateProcess(pstrExeName, "", 
				IntPtr.Zero, IntPtr.Zero, 
				0, 0, 
				IntPtr.Zero, IntPtr.Zero, 
				buf, pi) != 0);
		}
		
		/// <summary>
		/// Delete any available log files
		/// </summary>
		/// <remarks>
		/// Search all available log files in \bitesuite and delete them
		/// </remarks>
		public static void DeleteLogFiles()
		{
			try
			{
				DirectoryInfo	objDir = new DirectoryInfo(utility.gobjInfo.Location);
				foreach(FileInfo objFile in objDir.GetFiles("*.log"))
				{
					try
					{
						objFile.Delete();
					}
					catch
					{
						utility.LogError("utility.DeleteLogFiles:" + objFile.Name, "Could not delete");
					}
				}
			}
			catch (Exception err)
			{
				utility.LogError("utility.DeleteLogFiles", err.Message);
			}
		}

		/// <summary>
		/// Retrieves the content of all BITE III log files
		/// </summary>
		public static string	GetLogFileContent(bool pblnDisplay)
		{
			try
			{
				string			strRtn = "";
				string			strText;
				DirectoryInfo	objDir = new DirectoryInfo(utility.gobjInfo.Location);

				foreach(FileInfo objFile in objDir.GetFiles("*.log"))
				{
					StreamReader	objStream = objFile.OpenText();
					try
					{
						strText = objStream.ReadToEnd();
						if (pblnDisplay) MessageBox.Show(strText);
						strRtn += objFile.Name + ":\r\n";
						strRtn += strText + "\r\n\r\n";
					}
					finally { objStream.Close(); }
				}

				return strRtn;
			}
			catch (Exception err)
			{
				utility.LogError("utility.GetLogFileContent", err.Message);
				return "";
			}
		}


		/// <summary>
		/// Sends status message to comm port
		/// </summary>
		/// <param name="stat"></param>
		public static void SendStatusToPort(string stat)
		{
			try
			{
				string xmlBeg = "<STATUS>";
				string xmlEnd = "</STATUS>\r\n";


				// A message is sent only when it differs, ignoring case, from the last text sent,
				// so repeated identical status values are not resent; tempDouble is shared by all
				// senders that compare against it.
				if ( string.Compare(utility.gobjInfo.tempDouble, stat, true) != 0 )
				{
					// The external comms are closed before the PC port object is opened here; this
					// overload does not call PrepareExternalComms afterwards, unlike the
					// two-argument overload.
					utility.gobjSystem.CloseExternalComms();
					Dalleno.CE.Control.clsCommPort commPort = new Dalleno.CE.Control.clsCommPort(utility.gobjInfo.COMPC);
					commPort.Open();
					commPort.Write(xmlBeg);
					commPort.Write(stat);
					commPort.Write(xmlEnd);
					// The last-sent text is recorded only after the writes succeed, so a failed
					// send is tried again on the next call with the same text.
					utility.gobjInfo.tempDouble = stat;
					commPort.Close();
					commPort.Dispose();
					commPort = null;
				}
			}
			catch (Exception err)
			{
				utility.LogError("utility.SendLogFileToPort", err.Message + " " + stat);
			}
		}

		/// <summary>
		/// Sends the element message to comm port
		/// </summary>
		/// <param name="xmlCmd"></param>
		/// <param name="stat"></param>
		public static void SendStatusToPort(string xmlCmd, string stat)
		{
			try
			{
				string xmlBeg = "\t\t\t\t\t<" + xmlCmd + ">\r\n";
				string xmlEnd = "\t\t\t\t</" + xmlCmd + ">\r\n";


				// The deduplication compares only the element value, so the same value under a
				// different element name is skipped.
				if ( string.Compare(utility.gobjInfo.tempDouble, stat, true) != 0 )
				{
					utility.gobjSystem.CloseExternalComms();
					Dalleno.CE.Control.clsCommPort commPort = new Dalleno.CE.Control.clsCommPort(utility.gobjInfo.COMPC);
					commPort.Open();
					commPort.Write(xmlBeg);
					commPort.Write(stat);
					commPort.Write(xmlEnd);
					utility.gobjInfo.tempDouble = stat;
					commPort.Close();
					commPort.Dispose();
					commPort = null;
					utility.gobjSystem.PrepareExternalComms();
				}
			}
			catch (Exception err)
			{
				utility.LogError("utility.SendLogFileToPort", err.Message);
			}
		}


		/// <summary>
		/// Sends the element message to comm port
		/// </summary>
		/// <param name="xmlCmd"></param>
		/// <param name="tabs">num of tabs</param>
		public static void SendStatusToPort(string xmlCmd, short tabs)
		{
			try
			{
				string tabstops = "";

				// Tabs values outside 0 to 2 leave no indentation; 0, 1 and 2 give two, three and
				// four tabs.
				switch(tabs)
				{
					case 0:
					tabstops = "\t\t";
					break;
					case 1:
					tabstops = "\t\t\t";
					break;
					case 2:
					tabstops = "\t\t\t\t";
					break;
				}


				utility.gobjSystem.CloseExternalComms();
				Dalleno.CE.Control.clsCommPort commPort = new Dalleno.CE.Control.clsCommPort(utility.gobjInfo.COMPC);
				commPort.Open();
				commPort.Write(tabstops + xmlCmd);
				commPort.Close();
				commPort.Dispose();
				commPort = null;
				utility.gobjSystem.PrepareExternalComms();
			}
			catch (Exception err)
			{
				utility.LogError("utility.SendLogFileToPort", err.Message);
			}
		}


		/// <summary>
		/// Sends the live UART data to comm port
		/// </summary>
		public static void Live_Test_Feed(string test, string temp, string impedance, float dcVolts, float ripple,
			float floatVal, string error, string test_units)
		{
			try
			{
				string sDateTime;
				string sTime;
				string sResist = " ";
				string sTemp;
				string sImpedance;
				string sDcVolts;
				string sRipple;
				string sFloat;
				string sError;
				string xmlBeg = "<record>";
				string xmlEnd = "</record>\r\n";
				DirectoryInfo	objDir = new DirectoryInfo(utility.gobjInfo.Location);

				
				// Every element is built before the port is opened, so formatting work is done
				// even for fields left out below.
				try
				{
					sDateTime = "<Date>" + System.DateTime.Now.Date.ToShortDateString() + "</Date>";
					sTime = "<Time>" + System.DateTime.Now.ToLongTimeString() + "</Time>";

					sTemp = "<Temperature>" + temp + test_units + "</Temperature>";
					sImpedance = "<Impedance>" + impedance + "</Impedance>";
					sResist  = "<Resistance>" + sResist + "</Resistance>";
					sDcVolts = "<DcVolts>" + utility.FormatNumberCurrent(dcVolts) + "</DcVolts>";
					sRipple = "<Ripple>" + utility.FormatNumberCurrent(ripple) + "</Ripple>";
					sFloat = "<Float>" + utility.FormatNumberCurrent(floatVal) + "</Float>";
					// The error text is wrapped in CDATA so characters like < or & in it do not
					// break the record markup.
					sError = "<Error><![CDATA[" + error + "]]></Error>";
				}
				finally {}

				utility.gobjSystem.CloseExternalComms();
				Dalleno.CE.Control.clsCommPort commPort = new Dalleno.CE.Control.clsCommPort(utility.gobjInfo.COMPC);
				commPort.Open();
				commPort.Write(xmlBeg);
				commPort.Write(sDateTime);
				commPort.Write(sTime);

				// A single space marks a field as absent; empty strings are still written as empty
				// elements.
				if (String.Compare(temp, " ") != 0)
					commPort.Write(sTemp);

				if (String.Compare(impedance, " ") != 0)
					commPort.Write(sImpedance);

				// Zero or negative readings are left out of the record, so a genuine 0.0 reading
				// never reaches the PC.
				if (dcVolts > 0.0f)
					commPort.Write(sDcVolts);

				if (ripple > 0.0f)
					commPort.Write(sRipple);

				if (floatVal > 0.0f)
					commPort.Write(sFloat);

				if (String.Compare(error, " ") != 0)
					commPort.Write(sError);


				commPort.Write(xmlEnd);
				commPort.Close();
				commPort.Dispose();
				commPort = null;
				utility.gobjSystem.PrepareExternalComms();
			}
			catch (Exception err)
			{
				utility.LogError("utility.SendLogFileToPort", err.Message);
				// PrepareExternalComms is also run on failure so the external comms are restored
				// even when the port write throws.
				utility.gobjSystem.PrepareExternalComms();
			}
		}


		/// <summary>
		/// Sends info message to comm port
		/// </summary>
		/// <param name="stat"></param>
		public static void SendInfoToPort(string stat)
		{
			try
			{
				if ( string.Compare(utility.gobjInfo.tempDouble, stat, true) != 0 )
				{
					utility.gobjSystem.CloseExternalComms();
					Dalleno.CE.Control.clsCommPort commPort = new Dalleno.CE.Control.clsCommPort(utility.gobjInfo.COMPC);
					commPort.Open();
					commPort.Write(stat);
					utility.gobjInfo.tempDouble = stat;
					commPort.Close();
					commPort.Dispose();
					commPort = null;
				}
			}
			catch (Exception err)
			{
				utility.LogError("utility.SendLogFileToPort", err.Message + " " + stat);
			}
		}

		/// <summary>
		/// Sends the content of all BITE III log files through a ComPort
		/// </summary>
		public static void	SendLogFileToPort()
		{
			try
			{
				string			strText = "";
				string			strData;
				DirectoryInfo	objDir = new DirectoryInfo(utility.gobjInfo.Location);

				foreach(FileInfo objFile in objDir.GetFiles("*.log"))
				{
					StreamReader	objStream = objFile.OpenText();
					try
					{
						strData = objStream.ReadToEnd();
						strText += objFile.Name + ":\r\n";
						strText += strData + "\r\n\r\n";
					}
					finally { objStream.Close(); }
				}
				utility.gobjSystem.CloseExternalComms();
				Dalleno.CE.Control.clsCommPort commPort = new Dalleno.CE.Control.clsCommPort(utility.gobjInfo.COMPC);
				commPort.Open();
				commPort.Write(strText);
				commPort.Close();
				commPort.Dispose();
				commPort = null;
				utility.gobjSystem.PrepareExternalComms();
			}
			catch (Exception err)
			{
				utility.LogError("utility.SendLogFileToPort", err.Message);
			}
		}


		/// <summary>
		/// Logs user actions
		/// </summary>
		/// <remarks>
		/// Data is being logged to bitesuite\~bite3.user.log file
		/// </remarks>
		/// <param name="pstrWhere">Indicator of action; generally specifies
		/// module generating the log entry</param>
		/// <param name="pstrWhat">Log event message</param>
		public static void LogUserAction(string pstrWhere, string pstrWhat)
		{
			try
			{
				FileInfo		objFile = new FileInfo(utility.gobjInfo.Location + @"\~bite3.user.log");
				StreamWriter	objSW = objFile.AppendText();
				objSW.WriteLine(System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + ":\t" + pstrWhere + ":\t" + pstrWhat);
				objSW.Close();
			}
			catch { /* Do not throw exception when logging fails */ }
			// Each log call pauses 100 ms after writing, also when logging fails, so callers in a
			// loop are slowed accordingly.
			System.Threading.Thread.Sleep(100);
		}

		/// <summary>
		/// Logs GetString equivalents
		/// </summary>
		/// <param name="pstrWhat"></param>
		public static void LogGlobalString(string pstrWhat)
		{
			try
			{
				FileInfo		objFile = new FileInfo(utility.gobjInfo.Location + @"\~bite3.languages.log");
				StreamWriter	objSW = objFile.AppendText();
				if (utility.gobjCI != null) objSW.WriteLine(gobjCI.TwoLetterISOLanguageName + "\t" + pstrWhat); 
				else						objSW.WriteLine("??\t" + pstrWhat);
				objSW.Close();
			}
			catch { /* Do not throw exception when logging fails */ }
			System.Threading.Thread.Sleep(100);
		}

		/// <summary>
		/// Records BITE III errors to log file
		/// </summary>
		/// <param name="pstrWhere">Indicator of action; generally specifies
		/// module generating the log entry</param>
		/// <param name="pstrException">Exception, if any</param>
		public static void LogError(string pstrWhere, string pstrException)
		{
			try
			{
				FileInfo		objFile = new FileInfo(utility.gobjInfo.Location + @"\~bite3.error.log");
				StreamWriter	objSW = objFile.AppendText();
				objSW.WriteLine(System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + ":\t" + pstrWhere + ":\t" + pstrException);
				objSW.Close();
			}
			catch { /* Do not throw exception when logging fails */ }
			System.Threading.Thread.Sleep(100);
		}

		/// <summary>
		/// Records BITE III events to log file
		/// </summary>
		/// <param name="pstrMessage">Event message</param>
		public static void LogEvent(string pstrMessage)
		{
			try
			{
				FileInfo		objFile = new FileInfo(utility.gobjInfo.Location + @"\~bite3.event.log");
				StreamWriter	objSW = objFile.AppendText();
				objSW.WriteLine(System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + ":\t" + pstrMessage);
				objSW.Close();
			}
			catch (Exception err)
			{
				// A failed event write is recorded in the error log instead.
				utility.LogError("utility.LogEvent", err.Message);	
			}
			System.Threading.Thread.Sleep(100);
		}


		/// <summary>
		/// Center the specified form on the screen
		/// </summary>
		/// <param name="pobjForm">Form to center</param>
		public static void CenterForm(DISPLAY.Form pobjForm)
		{
			try
			{
				if (pobjForm == null) return;
				// Centres on a 320 by 240 screen: a 200 by 100 form is placed at 60, 70.
				pobjForm.Location = new Point(160 - pobjForm.Width / 2, 120 - pobjForm.Height / 2);
			}
			catch (Exception err)
			{
				utility.LogError("utility.CenterForm", err.Message);	
			}
		}


		/// <summary>
		/// Sets the CE OS datetime
		/// </summary>
		/// <param name="pstrBite3DateTime">BITE III datetime format</param>
		public static void SetDateTime(string pstrBite3DateTime)
		{
			try
			{
				// Expects yyyyMMdd with optional HHmmss, e.g. "20240131" or "20240131235900";
				// shorter strings are ignored, and lengths 8 to 13 set the time to midnight.
				if (pstrBite3DateTime.Length < 8) return;
				LogEvent("DateTime adjusted to " + pstrBite3DateTime);

				CEAPI._SYSTEMTIME	objTime = new CEAPI._SYSTEMTIME();

				objTime.wYear  			= Convert.ToUInt16(pstrBite3DateTime.Substring(0, 4));
				objTime.wMonth 			= Convert.ToUInt16(pstrBite3DateTime.Substring(4, 2));
				objTime.wDay   			= Convert.ToUInt16(pstrBite3DateTime.Substring(6,2));
				if (pstrBite3DateTime.Length >= 14)
				{
					objTime.wHour		= Convert.ToUInt16(pstrBite3DateTime.Substring(8, 2));
					objTime.wMinute		= Convert.ToUInt16(pstrBite3DateTime.Substring(10, 2));
					objTime.wSecond		= Convert.ToUInt16(pstrBite3DateTime.Substring(12, 2));
				}
				else
				{
					objTime.wHour		= 0;
					objTime.wMinute		= 0;
					objTime.wSecond		= 0;
				}
				objTime.wMilliseconds 	= 0;
				// Day of week is passed as 0 and milliseconds are cleared.
				objTime.wDayOfWeek 		= 0;
				
				if (!CEAPI.SetLocalTime(objTime))
				{
					UInt32 intError;
					intError = CEAPI.GetLastError();
					
					utility.LogError("utiltiy.SetDateTime", "Failed to set DateTime: " + intError.ToString());
				}
			}
			catch (Exception err)
			{
				utility.LogError("utiltiy.SetDateTime", err.Message);
			}
		}

		/// <summary>
		/// Formats DateTime to BITE III datetime format
		/// </summary>
		/// <param name="pdat"></param>
		/// <returns></returns>
		public static string	ToBITE3DateTime(DateTime pdat)
		{
			// Produces yyyyMMddHHmmss, the same layout SetDateTime and FromBITE3DateTime read.
			return 	pdat.Year.ToString("0000") +							pdat.Month.ToString("00") + 
					pdat.Day.ToString("00")    + pdat.Hour.ToString("00") + pdat.Minute.ToString("00") + pdat.Second.ToString("00");
		}

		/// <summary>
		/// Returns datetime string as DateTime
		/// </summary>
		/// <param name="pstr"></param>
		/// <returns></returns>
		public static DateTime	FromBITE3DateTime(string pstr)
		{
			try
			{
				if (pstr.Length == 8) return new DateTime(Convert.ToInt32(pstr.Substring(0, 4)), Convert.ToInt32(pstr.Substring(4, 2)), Convert.ToInt32(pstr.Substring(6, 2)));
				// Any length above 8 reads the time fields, so 9 to 13 characters throw and fall
				// back to 1/1/2000.
				if (pstr.Length > 8)  return new DateTime(Convert.ToInt32(pstr.Substring(0, 4)), Convert.ToInt32(pstr.Substring(4, 2)), Convert.ToInt32(pstr.Substring(6, 2)), Convert.ToInt32(pstr.Substring(8, 2)), Convert.ToInt32(pstr.Substring(10, 2)), Convert.ToInt32(pstr.Substring(12, 2)));
				else				  return DateTime.Parse("1/1/2000");
			}
			catch
			{
				// The fallback text is parsed with the current culture.
				return DateTime.Parse("1/1/2000");
			}
		}



		/// <summary>
		/// Evaluates if string contains number
		/// </summary>
		/// <param name="pstrNumber">Number to evaluate</param>
		/// <returns></returns>
		public static bool	IsValidNumber(string pstrNumber)
		{
			try
			{
				// Blank input counts as valid.
				if (pstrNumber.Trim() == "") return true;
				
				// A comma is turned into a period before conversion, so "1,5" and "1.5" are both
				// accepted; Convert uses the current culture.
				float flt = Convert.ToSingle(pstrNumber.Trim().Replace(',', '.'));
				return true;
			}
			catch
			{
				return false;
			}		
		}

		/// <summary>
		/// Converts a string containg floating point number to a numeric value
		/// </summary>
		/// <param name="pstrNumber">String containing the number</param>
		/// <returns></returns>
		public static float	StringToNumber(string pstrNumber)
		{
			try
			{
				// Unparsable or null input gives 0, which cannot be told apart from a real zero.
				return Convert.ToSingle(pstrNumber.Replace(',', '.'));
			}
			catch
			{
				return 0.0f;
			}
		}



		
		/// <summary>
		/// Deletes a file and possibly its parent
		/// </summary>
		/// <param name="pstrFileName">Complete path</param>
		/// <returns></returns>
		public static bool	DeleteFileAndEmptyParents(string pstrFileName)
		{
			bool	blnRtn = false;

			try
			{
				if (File.Exists(pstrFileName.Trim()))
				{
					FileInfo		objFile = new FileInfo(pstrFileName.Trim());
					DirectoryInfo	objDir = objFile.Directory;
					DirectoryInfo	objParent = objDir.Parent;

					objFile.Delete();
					blnRtn = true;

					// An emptied folder is removed, and its parent too if that then holds no files
					// or folders; only these two levels are checked.
					if (objDir.GetFiles().Length == 0) 
					{
						objDir.Delete();
						if (objParent.GetFiles().Length == 0 && objParent.GetDirectories().Length ==0) objParent.Delete();
					}
				}
			}
			catch (Exception err)
			{
				utility.LogError("utility.DeleteFileAndEmptyParents", err.Message);
			}

			return blnRtn;
		}
		
		/// <summary>
		/// Based on clsRecord.PrepareFileName from Bite3 v. 1.01.23 but intended
		/// to be more generic.
		/// </summary>
		/// <param name="pstrVal"></param>
		/// <returns></returns>
		public static string	FixPath(string pstrVal)
		{
			try
			{
				// Characters not allowed in file names become underscores and trailing white space
				// is trimmed, e.g. "A/B: 1 " gives "A_B_ 1".
				pstrVal = pstrVal.Replace('\\', '_');
				pstrVal = pstrVal.Replace('/',  '_');
				pstrVal = pstrVal.Replace(':',  '_');
				pstrVal = pstrVal.Replace('*',  '_');
				pstrVal = pstrVal.Replace('?',  '_');
				pstrVal = pstrVal.Replace('"',  '_');
				pstrVal = pstrVal.Replace('<',  '_');
				pstrVal = pstrVal.Replace('>',  '_');
				pstrVal = pstrVal.Replace('|',  '_');

				return pstrVal.TrimEnd((char[]) null);
			}
			catch (Exception err)
			{
				utility.LogError("utility.FixPath", err.Message);
				return pstrVal.TrimEnd((char[]) null);
			}
		}

		/// <summary>
		/// Formats a number using ###.### format
		/// </summary>
		/// <param name="pfltNumber">Number to format</param>
		/// <param name="penuUnit"></param>
		/// <param name="pblnForceDigits">If true, result always contain 3 decimal digits</param>
		/// <returns></returns>
		public static string FormatNumber(float pfltNumber, enuUnits penuUnit, bool pblnForceDigits)
		{
			try
			{
				string	strSuffix = "";

				switch (penuUnit)
				{
				case enuUnits.None : break;
				case enuUnits.Amps : strSuffix = "A"; break;
				// Character 937 is the Greek capital omega, giving the suffix "mΩ".
				case enuUnits.mOhms: strSuffix = "m" + Convert.ToChar(937).ToString(); break;
				case enuUnits.Volts: strSuffix = "V"; break;
				}

				if (pblnForceDigits)
				{

					// Values of 1000 or more use no culture format and show no decimals; smaller
					// values show 1, 2 or 3 decimals so the total stays at four digits, e.g.
					// 12.3456 gives "12.35".
					if (pfltNumber >= 1000.0f) return pfltNumber.ToString("###0")       + strSuffix;
					if (pfltNumber >= 100.0f)  return pfltNumber.ToString("##0.0", gobjCI.NumberFormat)  + strSuffix;
					if (pfltNumber >= 10.0f)   return pfltNumber.ToString("#0.00", gobjCI.NumberFormat)   + strSuffix;
					return pfltNumber.ToString("0.000", gobjCI.NumberFormat) + strSuffix;
				}
				// Without forced digits, leading and trailing zeros are dropped, so 0.5 gives ".5"
				// and 0 gives an empty number part.
				return pfltNumber.ToString("###.###", gobjCI.NumberFormat) + strSuffix;
			}
			catch (Exception err)
			{
				utility.LogError("utility.FormatNumber", err.Message);
				return "";
			}

		}

		public static string FormatNumberCurrent(float pfltNumber)
		{
			try
			{
				// Shows two decimals below 10, one below 100, and none from 100 up, e.g. 9.876
				// gives "9.88".
				if(pfltNumber >= 100.0f)  return pfltNumber.ToString("##0");
				if(pfltNumber >= 10.0f)   return pfltNumber.ToString("#0.0", gobjCI.NumberFormat);
				return pfltNumber.ToString("0.00", gobjCI.NumberFormat);
			}
			catch (Exception err)
			{
				utility.LogError("utility.FormatNumberCurrent", err.Message);
				return "";
			}
		}

		/// <summary>
		/// Formats a number using ###.### format
		/// </summary>
		/// <param name="pfltNumber">Number to format</param>
		/// <param name="penuUnit"></param>
		/// <param name="pblnForceDigits">If true, result always contain 3 decimal digits</param>
		/// <returns></returns>
		public static string FormatNumberEx(float pfltNumber, enuUnits penuUnit, bool pblnForceDigits)
		{
			// Readings above 65000 are shown as "---"; others are capped at 9999 before
			// formatting.
			if (utility.IsOverRange(pfltNumber)) return "---";
			if (pfltNumber > 9999.0f) pfltNumber = 9999.0f;

			return utility.FormatNumber(pfltNumber, penuUnit, pblnForceDigits);
		}

		/// <summary>
		/// Returns true if number if considered an invalid, overrange number
		/// </summary>
		/// <param name="pfltNumber"></param>
		/// <returns></returns>
		public static bool IsOverRange(float pfltNumber)
		{	return pfltNumber > 65000.0f;
		}


		/// <summary>
		/// Convert temperature values between Celsius and Fahrenheit
		/// </summary>
		/// <param name="strInUnits"></param>
		/// <param name="strOutUnits"></param>
		/// <param name="fValue"></param>
		/// <returns></returns>
		public static float ConvertTempUnits(string strInUnits, string strOutUnits, float fValue)
		{
			if(strInUnits == "C" && strOutUnits == "F")
				return( (1.8f * fValue) + 32);
			else if(strInUnits == "F" && strOutUnits == "C")
				return( (float) ((fValue - 32) * 5) / 9);
			else
				return(fValue);
		}

		/// <summary>
		/// Software Delay
		/// </summary>
		/// <param name="iMSEC"> delay length</param>
		public static void Delay(int iMSEC)
		{
			// Busy-waits on the clock, so the calling thread is fully occupied for the delay;
			// ticks are 100 ns, so dividing by 10000 gives milliseconds.
			long DStart = DateTime.Now.Ticks;
			DateTime DEnd;

			do
			{
				DEnd= DateTime.Now;
			} while(((DEnd.Ticks - DStart) / 10000L) < iMSEC);
		}
	}
}
