using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using	CEAPI = BITE3.API.ACEIA.MTI.CEAPI;
namespace Dalleno.CE.BITE3
{
	public class clsInfo
	{
		/// <summary>
		/// Sets defaults before any file is read, so settings that XML never supplies keep a usable
		/// value. Every step shares one try block: an exception partway through, for example while
		/// scanning culture folders, is only logged, and the lists built after that point stay
		/// null.
		/// </summary>
		public clsInfo(){
			try{
				Copyright = "© {0} Dalleno. All rights reserved.";
				CopyrightF = "© 2005 Dalleno. All rights reserved.";
				Catalog = "BITE3";
				Vendor = "Dalleno";
				Product = "BITE 3";
				Description = "BATTERY IMPEDANCE TEST EQUIPMENT";
				DescriptionF = "BATTERY IMPEDANCE TEST EQUIPMENT";
				SystemState = enuSystemState.Initializing;
				StatusMessages = new ArrayList(2);
				ActionMessage = "";
				SuspendSeconds = 4;
				COMInternal = 2;
				COMPC = 1;
				COMEncoding = "UTF8";
				DebugMode = false;
				TraceMode = false;
				FactoryMode = false;
				FWVersionMinimum = "0.0.0.0";
				DiskSpace = 0;
				StorageRemainingPerc = 0;
				BatteryRemainingPerc = 100;
				DefaultBaseline = 0;
				DefaultFailPerc = 30;
				DefaultWarnPerc = 15;
				DefaultDevPerc = 5;
				DefaultChangePerc = 20;
				InitialSpace = 0;
				SerialNumber = "";
				_FriendlyName = "";
				CEVersion = "N/A";
				DotNetVersion = "N/A";
				NKBinVersion = "N/A";
				InstrVersion = "N/A";
				AppVersion = "N/A";
				AdjustedAverageFactor = 20;
				this.ReportTitle = "BITE 3 Battery Analysis Report";
				this.ReportTitleF = "BITE 3 Battery Analysis Report";
				Temperature = 0;
			
				// CodeBase gives the assembly path, and its directory becomes Location. Version
				// files, marker files, culture folders, instr.xml, the backup copy and the disk
				// check all build their paths from it.
				this.Location = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
				// Debug and trace modes depend only on whether files named debug and trace exist
				// in the program folder; their contents are never read.
				DebugMode = System.IO.File.Exists(this.Location + @"\debug");
				TraceMode = System.IO.File.Exists(this.Location + @"\trace");
				// DataPath starts at the program folder; the XML settings may move it, and Refresh
				// falls back to Location when it is empty or the folder is missing.
				this.DataPath = this.Location;
				DateFormat = 0;
				Culture = "en-US";
				DecimalSeparatorOptions = new string[2];
				DecimalSeparatorOptions[0] = ".";
				DecimalSeparatorOptions[1] = ",";
				DecimalSeparator = 0;
				AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
				// GetVersion reads version.xml from Location, so it must run after Location is set
				// above.
				InstrVersion = GetVersion();
				CEVersion = System.Environment.OSVersion.Version.ToString();
				DotNetVersion = System.Environment.Version.ToString();

				Frequency = 1;
				AutoTrigger = 0;
				CTMode = 0;
				BatteryVoltage = 6.0f;
				InternalTemperature = 25.0f;
				liveTest = 1;
				manualPowerDbSetting = 0;
				bRemote = false;

				// Choice lists hold strings for display; the matching numeric settings such as
				// SuspendSeconds and Frequency are set separately and are not checked against
				// these lists.
				mcolSuspendItems = new System.Collections.ArrayList();
				mcolSuspendItems.Add("0");
				mcolSuspendItems.Add("30");
				mcolSuspendItems.Add("60");
				mcolSuspendItems.Add("120");
				mcolSuspendItems.Add("300");
				mcolFrequencyItems = new System.Collections.ArrayList();
				mcolFrequencyItems.Add("50");
				mcolFrequencyItems.Add("60");
				mcolAutoItems = new System.Collections.ArrayList();
				mcolCTModeItems = new System.Collections.ArrayList();
				mcolTempUnitsItems = new System.Collections.ArrayList();
				mcolTempUnitsItems.Add("C");
				mcolTempUnitsItems.Add("F");
				mcolLanguagesItems = new System.Collections.ArrayList();

				// CultureOptions must exist before the next loop reads it; the loop fills the
				// language list in the same order, so list position n names CultureOptions[n].
				this.GetCultureOptions();

				foreach(stCultureOptions CultureOption in this.CultureOptions)this.mcolLanguagesItems.Add(utility.GetGlobalString(CultureOption.Description));

				mcolDateFormatItems = new System.Collections.ArrayList();
				mcolDateFormatItems.Add("M/d/yyyy");
				mcolDateFormatItems.Add("dd/MM/yyyy");
				mcolDateFormatItems.Add("yyyy-MM-dd");
				mcolDateFormatItems.Add("yyyy/MM/dd");
				mcolDateFormatItems.Add("MMMM dd, yyyy");
				mcolDateFormatItems.Add("dd MMMM yyyy");
				mcolDateFormatItems.Add("d MMMM yyyy");
				mcolDateFormatItems.Add("d' de 'MMMM' de 'yyyy");
				mcolDecimalItems = new System.Collections.ArrayList();
				// The decimal choice list copies DecimalSeparatorOptions in array order, so its
				// entries line up with that array.
				foreach(String OptionDecimalSeparator in DecimalSeparatorOptions)this.mcolDecimalItems.Add(OptionDecimalSeparator);
			}
			catch(Exception ex){
				utility.LogError("clsInfo.ctor", ex.Message);
			}
		}
		public void SetGlobalStrings() {
			this.CopyrightF = string.Format(utility.GetGlobalString(this.Copyright), "2005");
			this.DescriptionF = utility.GetGlobalString(this.Description);
			if(this.DescriptionF.Length > 32) this.DescriptionF = this.DescriptionF.Substring(0, 32);
			ReportTitleF = utility.GetGlobalString(this.ReportTitle);
		}
		/// <summary>
		/// Makes two passes over the subdirectories of Location. The first counts two-letter names
		/// that the runtime accepts as a culture. The second fills an array of 1 + count entries,
		/// where slot 0 is always en-US English. For folders de, fr and bin, bin fails the length
		/// test, the count is 2 and the array holds en-US followed by de and fr in directory order.
		/// A rejected two-letter name is skipped by the empty catch.
		/// </summary>
		private void GetCultureOptions(){
			try {
				int Count = 0;
				System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(this.Location);
				foreach(System.IO.DirectoryInfo Subdirectory in dir.GetDirectories()) {
					if(Subdirectory.Name.Length == 2) {
						try {
							System.Globalization.CultureInfo	objRESInfo = new System.Globalization.CultureInfo(Subdirectory.Name);
							Count++;
						}
						catch{}
					}
				}
				this.CultureOptions = new stCultureOptions[1 + Count];
				CultureOptions[0].Name = "en-US";
				CultureOptions[0].Description = "English";
				if(Count>0){
					// Count is reused as the write index and starts after the fixed English slot.
					Count = 1;
					foreach(System.IO.DirectoryInfo Subdirectory in dir.GetDirectories()) {
						if(Subdirectory.Name.Length == 2) {
							try {
								System.Globalization.CultureInfo	objRESInfo = new System.Globalization.CultureInfo(Subdirectory.Name);
								// The name is the specific culture for the language, e.g. a "de"
								// folder gives "de-DE".
								CultureOptions[Count].Name = System.Globalization.CultureInfo.CreateSpecificCulture(objRESInfo.Name).Name;
								// NativeName gives the language's name in that language, which
								// becomes the text shown in the language list.
								CultureOptions[Count].Description = objRESInfo.NativeName;
								Count++;
							}
							catch{}
						}
					}
				}
			}
			catch(Exception ex){
				utility.LogError("clsInfo.ctor.CultureOptions", ex.Message);
			}
		}
		public bool Refresh(string pstrXML, bool pblnComplete){
			try {
				// && binds tighter than ||, so this block runs when the XML is non-empty or a
				// complete refresh is requested; with neither, only the disk check at the end
				// runs.
				if(pstrXML != null && pstrXML != "" || pblnComplete) {
					try {
						// Environment facts are re-read in their own try block, so a failure here
						// is logged and loading the settings still goes ahead.
						this.Location = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
						DebugMode = System.IO.File.Exists(this.Location + @"\debug");
						TraceMode = System.IO.File.Exists(this.Location + @"\trace");
						AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
						InstrVersion = GetVersion();
						CEVersion = System.Environment.OSVersion.Version.ToString();
						DotNetVersion = System.Environment.Version.ToString();
						NKBinVersion = this.ReadNKBinVersion();
						this.GetCultureOptions();
					}
					catch(Exception ex) {
						utility.LogError("clsInfo.Refresh:set from environment", ex.Message);
					}
					// Sources are tried in this order: the passed XML, instr.xml in the program
					// folder, then the copy that Backup writes. If none is present, the current
					// values stay.
					if(pstrXML != null && pstrXML != "") {
						this.XMLFile = pstrXML;
					}
					else if(System.IO.File.Exists(this.Location + @"\instr.xml")) {
						System.IO.FileInfo XmlFile = new System.IO.FileInfo(this.Location + @"\instr.xml");
						System.IO.StreamReader TextFromFile = XmlFile.OpenText();
						string	xmlContent = TextFromFile.ReadToEnd();
						TextFromFile.Close();
						this.XMLFile = xmlContent;
					}
					else if(System.IO.File.Exists(this.Location + @"\Backup\instr.xml")) {
						utility.LogEvent("Restoring backup instr.xml");
						System.IO.FileInfo XmlFile = new System.IO.FileInfo(this.Location + @"\Backup\instr.xml");
						System.IO.StreamReader TextFromFile = XmlFile.OpenText();
						string	xmlContent = TextFromFile.ReadToEnd();
						TextFromFile.Close();
						this.XMLFile = xmlContent;
					}

					// The list is cleared only on this path. GetFreeDiskSpace adds its messages
					// afterwards, so a call that skips this block appends to the messages left
					// from the previous call.
					StatusMessages.Clear();

					// The fallback happens before the subfolders are created, so Config and Data
					// always land in a folder that exists.
					if(this.DataPath == "") this.DataPath = this.Location;
					else if(!System.IO.Directory.Exists(this.DataPath)) this.DataPath = this.Location;

					System.IO.DirectoryInfo objConfig = new System.IO.DirectoryInfo(this.DataPath + @"\Config");
					if(!objConfig.Exists) {
						utility.LogEvent(objConfig.FullName + " created.");
						objConfig.Create();
					}
					System.IO.DirectoryInfo objData = new System.IO.DirectoryInfo(this.DataPath + @"\Data");
					if(!objData.Exists) {
						utility.LogEvent(objData.FullName + " created.");
						objData.Create();
					}

					// SetCultureInfo runs before the lists below are rebuilt through
					// GetGlobalString.
					utility.SetCultureInfo();

					// A serial number that is empty or all blanks adds a status message.
					if(SerialNumber.Trim().Length == 0) this.AddStatusMessage((Byte)15, "No serial number.");
					// Clearing before adding keeps repeated refreshes from listing Off and On or
					// the two CT modes twice.
					this.mcolAutoItems.Clear();
					this.mcolAutoItems.Add(utility.GetGlobalString("Off"));
					this.mcolAutoItems.Add(utility.GetGlobalString("On"));
					this.mcolCTModeItems.Clear();
					this.mcolCTModeItems.Add(utility.GetGlobalString("Escape Current"));
					this.mcolCTModeItems.Add(utility.GetGlobalString("Impedance"));
				}
				// Runs on every call, even when the block above was skipped; on the first run,
				// while InitialSpace is still 0, it also rewrites instr.xml through Save.
				this.GetFreeDiskSpace();
				return true;
			}
			catch(Exception ex) {
				utility.LogError("clsInfo.Refresh", ex.Message);
				// False is returned only when an exception escapes the inner steps; failures in
				// the environment block and in the XMLFile setter are logged there and still
				// return true.
				return false;
			}
		}
		public string XMLFile {
			get{
				try {
					string strXML = "";
					strXML += clsXMLUtil.xmlBuildElement("Copyright", this.Copyright);
					strXML += clsXMLUtil.xmlBuildElement("Catalog", this.Catalog);
					strXML += clsXMLUtil.xmlBuildElement("Vendor", this.Vendor);
					strXML += clsXMLUtil.xmlBuildElement("Product", this.Product);
					strXML += clsXMLUtil.xmlBuildElement("Description", this.Description);
					strXML += clsXMLUtil.xmlBuildElement("DataPath", this.DataPath);
					strXML += clsXMLUtil.xmlBuildElement("COMInternal", this.COMInternal.ToString());
					strXML += clsXMLUtil.xmlBuildElement("COMPC", this.COMPC.ToString());
					strXML += clsXMLUtil.xmlBuildElement("COMEncoding", COMEncoding);
					strXML += clsXMLUtil.xmlBuildElement("DateFormat", this.DateFormat.ToString());
					strXML += clsXMLUtil.xmlBuildElement("DecimalSeparator", this.DecimalSeparator.ToString());
					strXML += clsXMLUtil.xmlBuildElement("Culture", this.Culture);
					strXML += clsXMLUtil.xmlBuildElement("FriendlyName", this.FriendlyName);
					strXML += clsXMLUtil.xmlBuildElement("SerialNumber", this.SerialNumber);
					strXML += clsXMLUtil.xmlBuildElement("InitialSpace", this.InitialSpace.ToString());
					strXML += clsXMLUtil.xmlBuildElement("FWVersionMinimum", this.FWVersionMinimum);
					strXML += clsXMLUtil.xmlBuildElement("SuspendSeconds", this.SuspendSeconds.ToString());
					strXML += clsXMLUtil.xmlBuildElement("AdjustedAverageFactor", this.AdjustedAverageFactor.ToString());
					strXML += clsXMLUtil.xmlBuildElement("DefaultBaseline", this.DefaultBaseline.ToString());
					strXML += clsXMLUtil.xmlBuildElement("DefaultWarnPerc", this.DefaultWarnPerc.ToString());
					strXML += clsXMLUtil.xmlBuildElement("DefaultFailPerc", this.DefaultFailPerc.ToString());
					strXML += clsXMLUtil.xmlBuildElement("DefaultChangePerc", this.DefaultChangePerc.ToString());
					strXML += clsXMLUtil.xmlBuildElement("DefaultDevPerc", this.DefaultDevPerc.ToString());
					strXML += clsXMLUtil.xmlBuildElement("ReportTitle", this.ReportTitle);
					strXML += clsXMLUtil.xmlBuildElement("Temperature", this.Temperature.ToString());
					strXML += clsXMLUtil.xmlBuildElement("Frequency", this.Frequency.ToString());
					strXML += clsXMLUtil.xmlBuildElement("AutoTrigger", this.AutoTrigger.ToString());
					strXML += clsXMLUtil.xmlBuildElement("CTMode", this.CTMode.ToString());
					return clsXMLUtil.xmlBuildElement("BITE3.CONFIG", strXML);
				}
				catch(Exception ex) {
					utility.LogError("clsInfo.XMLFile.get", ex.Message);
					return "";
				}
			}
			// Each element is read with the current value as its default, so a missing element
			// leaves that setting unchanged. All reads share one try block: if a number fails to
			// convert, say COMPC holds abc, the setter stops there, the fields read earlier are
			// already changed and every later one keeps its old value.
			set {
				try {
					XmlDocument objXML = new XmlDocument();
					// A null resolver stops loading from fetching external resources such as a
					// referenced DTD.
					objXML.XmlResolver = null;
					objXML.LoadXml(value);
				    XmlNode objRoot = objXML.GetElementsByTagName("BITE3.CONFIG").Item(0);
					this.Catalog = clsXMLUtil.xmlReadElement(objRoot, "Catalog", Catalog);
					this.Vendor = clsXMLUtil.xmlReadElement(objRoot, "Vendor", Vendor);
					this.Product = clsXMLUtil.xmlReadElement(objRoot, "Product", Product);
					this.Description = clsXMLUtil.xmlReadElement(objRoot, "Description", Description);
					this.DataPath = clsXMLUtil.xmlReadElement(objRoot, "DataPath", DataPath);
					this.COMInternal = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "COMInternal", COMInternal.ToString()));
					this.COMPC = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "COMPC", COMPC.ToString()));
					COMEncoding = clsXMLUtil.xmlReadElement(objRoot, "COMEncoding", COMEncoding);
					this.DateFormat = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "DateFormat", DateFormat.ToString()));
					this.DecimalSeparator = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "DecimalSeparator", DecimalSeparator.ToString()));
					this.Culture = clsXMLUtil.xmlReadElement(objRoot, "Culture", Culture);
					this.FriendlyName = clsXMLUtil.xmlReadElement(objRoot, "FriendlyName", FriendlyName);
					this.SerialNumber = clsXMLUtil.xmlReadElement(objRoot, "SerialNumber", SerialNumber);
					string	strInitialSpace = clsXMLUtil.xmlReadElement(objRoot, "InitialSpace", this.InitialSpace.ToString());
					// An empty InitialSpace becomes 0, which makes the next GetFreeDiskSpace take
					// the current free space as a new starting figure and save it.
					if(strInitialSpace == "") this.InitialSpace = 0; else this.InitialSpace = Convert.ToInt64(strInitialSpace);
					this.FWVersionMinimum = clsXMLUtil.xmlReadElement(objRoot, "FWVersionMinimum", this.FWVersionMinimum);
					this.SuspendSeconds = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "SuspendSeconds", SuspendSeconds.ToString()));
					this.AdjustedAverageFactor = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "AdjustedAverageFactor", AdjustedAverageFactor.ToString()));
					this.DefaultBaseline = Convert.ToSingle(clsXMLUtil.xmlReadElement(objRoot, "DefaultBaseline", DefaultBaseline.ToString()));
					this.DefaultWarnPerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "DefaultWarnPerc", DefaultWarnPerc.ToString()));
					this.DefaultFailPerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "DefaultFailPerc", DefaultFailPerc.ToString()));
					this.DefaultChangePerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "DefaultChangePerc", DefaultChangePerc.ToString()));
					this.DefaultDevPerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "DefaultDevPerc", DefaultDevPerc.ToString()));
					this.ReportTitle = clsXMLUtil.xmlReadElement(objRoot, "ReportTitle", this.ReportTitle);
					this.Temperature = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "Temperature", Temperature.ToString()));
					this.Frequency = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "Frequency", Frequency.ToString()));
					this.AutoTrigger = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "AutoTrigger", AutoTrigger.ToString()));
					this.CTMode = Convert.ToInt32(clsXMLUtil.xmlReadElement(objRoot, "CTMode", CTMode.ToString()));
					// No field stores DateTime; when the element is present it sets the device
					// clock instead. XMLFull writes the current time under this name, so passing
					// XMLFull output into this setter also sets the clock.
					string	strDateTime = clsXMLUtil.xmlReadElement(objRoot, "DateTime", "");
					if(strDateTime != "") {
						DateTime	dtmCurrent = utility.FromBITE3DateTime(strDateTime);
						// Only date, hour and minute are copied; seconds, milliseconds and day of
						// week go in as zero, so a parsed 14:37 sets the clock to 14:37:00.
						CEAPI._SYSTEMTIME SysTime = new CEAPI._SYSTEMTIME();
						SysTime.wYear = (UInt16)dtmCurrent.Year;
						SysTime.wMonth = (UInt16)dtmCurrent.Month;
						SysTime.wDay = (UInt16)dtmCurrent.Day;
						SysTime.wHour = (UInt16)dtmCurrent.Hour;
						SysTime.wMinute = (UInt16)dtmCurrent.Minute;
						SysTime.wSecond = (UInt16)0;
						SysTime.wMilliseconds = (UInt16)0;
						SysTime.wDayOfWeek = (UInt16)0;

						// SetLocalTime reports failure by returning false, so the error code is
						// logged rather than thrown, and the settings already read stay applied.
						if(!CEAPI.SetLocalTime(SysTime))utility.LogError("clsInfo.XMLFile.set", CEAPI.GetLastError().ToString());
					}
				}
				catch(Exception ex) {
					utility.LogError("clsInfo.XMLFile.set", ex.Message + "\r\n" + value);
				}
			}
		}
		/// <summary>
		/// Builds the same elements as XMLFile plus read-only facts: Location, the option lists,
		/// versions, calibration date, disk and battery figures, the current time, status messages
		/// and log content. Save and Backup write XMLFile, not this.
		/// </summary>
		public string XMLFull{
			get{
				try {
					string strXML = "";
					strXML += clsXMLUtil.xmlBuildElement("Copyright", this.Copyright);
					strXML += clsXMLUtil.xmlBuildElement("Catalog", this.Catalog);
					strXML += clsXMLUtil.xmlBuildElement("Vendor", this.Vendor);
					strXML += clsXMLUtil.xmlBuildElement("Product", this.Product);
					strXML += clsXMLUtil.xmlBuildElement("Description", this.Description);
					strXML += clsXMLUtil.xmlBuildElement("DataPath", this.DataPath);
					strXML += clsXMLUtil.xmlBuildElement("Location", this.Location);
					strXML += clsXMLUtil.xmlBuildElement("COMInternal", this.COMInternal.ToString());
					strXML += clsXMLUtil.xmlBuildElement("COMPC", this.COMPC.ToString());
					strXML += clsXMLUtil.xmlBuildElement("COMEncoding", this.COMEncoding);
					strXML += clsXMLUtil.xmlBuildElement("DateFormat", this.DateFormat.ToString());
					string	strDecimalSeparatorOptions = "";
					// Each separator becomes an Option child, in array order.
					foreach(string OptionDecimalSeparator in this.DecimalSeparatorOptions) strDecimalSeparatorOptions += clsXMLUtil.xmlBuildElement("Option", OptionDecimalSeparator);
					strXML += clsXMLUtil.xmlBuildElement("DecimalSeparatorOptions", strDecimalSeparatorOptions);
					strXML += clsXMLUtil.xmlBuildElement("DecimalSeparator", this.DecimalSeparator.ToString());

					// CultureOptions is still null if GetCultureOptions failed before creating the
					// array, and the element is then left out. Each Option holds the culture name
					// as text and the native name in a DISPLAY attribute.
					if(this.CultureOptions != null) {
						string	strCultureOptions = "";
						foreach(stCultureOptions CultureOption in this.CultureOptions) strCultureOptions += clsXMLUtil.xmlBuildElement("Option", CultureOption.Name, "DISPLAY=\"" + CultureOption.Description + "\"");
						strXML += clsXMLUtil.xmlBuildElement("CultureOptions", strCultureOptions);
					}
					strXML += clsXMLUtil.xmlBuildElement("Culture", this.Culture);
					strXML += clsXMLUtil.xmlBuildElement("FriendlyName", this.FriendlyName);
					strXML += clsXMLUtil.xmlBuildElement("SerialNumber", this.SerialNumber);
					strXML += clsXMLUtil.xmlBuildElement("CEVersion", CEVersion);
					strXML += clsXMLUtil.xmlBuildElement("NKBinVersion", NKBinVersion);
					strXML += clsXMLUtil.xmlBuildElement("DotNetVersion", DotNetVersion);
					strXML += clsXMLUtil.xmlBuildElement("AppVersion", AppVersion);
					strXML += clsXMLUtil.xmlBuildElement("FWVersion", utility.gobjSystem.Toshiba.FWVersion);
					strXML += clsXMLUtil.xmlBuildElement("FPGAVersion", utility.gobjSystem.Toshiba.FPGAVersion);
					strXML += clsXMLUtil.xmlBuildElement("InitialSpace", this.InitialSpace.ToString());
					strXML += clsXMLUtil.xmlBuildElement("FWVersionMinimum", this.FWVersionMinimum);
					strXML += clsXMLUtil.xmlBuildElement("SuspendSeconds", this.SuspendSeconds.ToString());
					strXML += clsXMLUtil.xmlBuildElement("AdjustedAverageFactor", this.AdjustedAverageFactor.ToString());
					strXML += clsXMLUtil.xmlBuildElement("CalibrationDate", utility.ToBITE3DateTime(utility.gobjSystem.Calibration.CalibDate));

					strXML += clsXMLUtil.xmlBuildElement("DiskSpace", this.DiskSpace.ToString());
					strXML += clsXMLUtil.xmlBuildElement("StorageRemainingPerc", this.StorageRemainingPerc.ToString());
					strXML += clsXMLUtil.xmlBuildElement("BatteryRemainingPerc", this.BatteryRemainingPerc.ToString());
					strXML += clsXMLUtil.xmlBuildElement("DefaultBaseline", this.DefaultBaseline.ToString());
					strXML += clsXMLUtil.xmlBuildElement("DefaultWarnPerc", this.DefaultWarnPerc.ToString());
					strXML += clsXMLUtil.xmlBuildElement("DefaultFailPerc", this.DefaultFailPerc.ToString());
					strXML += clsXMLUtil.xmlBuildElement("DefaultChangePerc", this.DefaultChangePerc.ToString());
					strXML += clsXMLUtil.xmlBuildElement("DefaultDevPerc", this.DefaultDevPerc.ToString());
					strXML += clsXMLUtil.xmlBuildElement("DateTime", utility.ToBITE3DateTime(System.DateTime.Now));
					strXML += clsXMLUtil.xmlBuildElement("ReportTitle", this.ReportTitle);
					strXML += clsXMLUtil.xmlBuildElement("Temperature", this.Temperature.ToString());
					strXML += clsXMLUtil.xmlBuildElement("Frequency", this.Frequency.ToString());
					strXML += clsXMLUtil.xmlBuildElement("AutoTrigger", this.AutoTrigger.ToString());
					strXML += clsXMLUtil.xmlBuildElement("CTMode", this.CTMode.ToString());
					string xmlStatus = "";
					// Only the message texts are written; severities stay in memory.
					foreach(stStatusMessages StatusMessage in this.StatusMessages) xmlStatus += clsXMLUtil.xmlBuildElement("Message", StatusMessage.Message);
					strXML += clsXMLUtil.xmlBuildElement("StatusMessages", xmlStatus);
					strXML += clsXMLUtil.xmlBuildElement("LogFiles", utility.GetLogFileContent(false));
					return clsXMLUtil.xmlBuildElement("BITE3.CONFIG", strXML);
				}
				catch(Exception ex) {
					utility.LogError("clsInfo.XMLFull.get", ex.Message);
					return "";
				}
			}
		}
		/// <summary>
		/// Writes the XMLFile subset to Backup\instr.xml under the program folder and creates that
		/// folder first if needed; Refresh reads this copy only when the main instr.xml is missing.
		/// Errors are logged, not thrown.
		/// </summary>
		public void Backup() {
			try {
				System.IO.DirectoryInfo objConfig = new System.IO.DirectoryInfo(this.Location + @"\Backup");
				if(!objConfig.Exists) {
					utility.LogEvent(objConfig.FullName + " created.");
					objConfig.Create();
				}
				System.IO.FileInfo XmlFile = new System.IO.FileInfo(this.Location + @"\Backup\instr.xml");
				if(XmlFile.Exists) XmlFile.Delete();
				System.IO.StreamWriter TextToFile = XmlFile.CreateText();
				TextToFile.Write(this.XMLFile);
				TextToFile.Close();
			}
			catch(Exception ex) {
				utility.LogError("clsInfo.Backup", ex.Message);
			}
		}
		/// <summary>
		/// Writes the XMLFile subset to instr.xml in the program folder, then writes a splash file
		/// whose first line is the vendor and whose second is the product. Both writes share one
		/// try block, so a failure on instr.xml also skips the splash file.
		/// </summary>
		public void Save() {
			try {
				System.IO.FileInfo XmlFile = new System.IO.FileInfo(this.Location + @"\instr.xml");
				if(XmlFile.Exists) XmlFile.Delete();
				System.IO.StreamWriter TextToFile = XmlFile.CreateText();
				TextToFile.Write(this.XMLFile);
				TextToFile.Close();
				XmlFile = new System.IO.FileInfo(this.Location + @"\splash");
				if(XmlFile.Exists) XmlFile.Delete();
				TextToFile = XmlFile.CreateText();
				TextToFile.WriteLine(this.Vendor);
				TextToFile.WriteLine(this.Product);
				TextToFile.Close();
			}
			catch(Exception ex) {
				utility.LogError("clsInfo.Save", ex.Message);
			}
		}
		/// <summary>
		/// Appends with no duplicate check; only the full path of Refresh clears the list.
		/// </summary>
		public void AddStatusMessage(Byte pintSeverity, string pstrMessage) => this.StatusMessages.Add(new stStatusMessages(pintSeverity, pstrMessage));
		/// <summary>
		/// Looks for NKVersion under the vendor key in HKEY_LOCAL_MACHINE first, then in
		/// HKEY_CURRENT_USER, and returns the value from the first key that opens; a zero handle
		/// means the key did not open. Returns N/A when neither opens or a call throws.
		/// </summary>
		private string ReadNKBinVersion() {
			try {
				int RootKey = CEAPI.OpenKey(CEAPI.RootKey.HKEY_LOCAL_MACHINE, @"Dalleno");
				if(RootKey != 0) {
					string strNKVersion = CEAPI.QueryValueString(RootKey, "NKVersion");
					CEAPI.RegCloseKey((uint)RootKey);
					return strNKVersion;
				}
				RootKey = CEAPI.OpenKey(CEAPI.RootKey.HKEY_CURRENT_USER, @"Dalleno");
				if(RootKey != 0) {
					string strNKVersion = CEAPI.QueryValueString(RootKey, "NKVersion");
					CEAPI.RegCloseKey((UInt32)RootKey);
					return strNKVersion;
				}
				return "N/A";
			}
			catch(Exception ex) {
				utility.LogError("clsInfo.ReadNKBinVersion", ex.Message);
				return "N/A";
			}
		}
		/// <summary>
		/// Queries the volume of the program folder. DiskSpace gets the first out value in
		/// kilobytes, and StorageRemainingPerc gets that value times 100 divided by the second.
		/// With 3,000,000 and 50,000,000 bytes, DiskSpace is 2929 and the percentage is 6, which
		/// adds the low-space message. Below 3 the state becomes FatalError with the out-of-space
		/// message.
		/// </summary>
		private void GetFreeDiskSpace() {
		    long	pbytesAvail, pbytesTotal, ptotalFreeBytes;
			try {
				ptotalFreeBytes = 0L;
				CEAPI.GetDiskFreeSpaceEx(
					this.Location,
					out ptotalFreeBytes,
					out pbytesAvail,
					out pbytesTotal);
				// InitialSpace of 0 means no starting figure yet, so the current free bytes are
				// stored and written to instr.xml at once.
				if(this.InitialSpace == 0L) {
					this.InitialSpace = ptotalFreeBytes;
					this.Save();
				}
				this.DiskSpace = (int)(ptotalFreeBytes / 1024L);
				if(ptotalFreeBytes > 0) {
					// The multiply is done in long before dividing, so byte counts above the int
					// range don't overflow, and integer division truncates. A zero second value
					// throws, and the catch logs it.
					this.StorageRemainingPerc = (int)(ptotalFreeBytes * 100L / pbytesAvail);
					if(this.StorageRemainingPerc < 3) {
						this.SystemState = enuSystemState.FatalError;
						this.AddStatusMessage((Byte)70, "Out of storage space.");
					}
					else if(this.StorageRemainingPerc < 10) this.AddStatusMessage((Byte)20, "Storage space low.");
				}
				else this.StorageRemainingPerc = 0;
			}
			catch(Exception ex) {
				utility.LogError("clsInfo.GetFreeDiskSpace", ex.Message);
			}
		}
		/// <summary>
		/// Reads the Instrument element under BITE3.VERSION in version.xml beside the program. A
		/// missing file, bad XML or any other failure returns N/A without logging.
		/// </summary>
		private string GetVersion(){
			string	strInstrVersion = "N/A";
			try{
				System.IO.FileInfo VersionXML = new System.IO.FileInfo(this.Location + @"\version.xml");
				System.IO.StreamReader VersionText = VersionXML.OpenText();
				string	xmlContent = VersionText.ReadToEnd();
				VersionText.Close();
				XmlDocument objXML = new XmlDocument();
				objXML.LoadXml(xmlContent);
				XmlNode objVersion = objXML.GetElementsByTagName("BITE3.VERSION").Item(0);
				strInstrVersion = clsXMLUtil.xmlReadElement(objVersion, "Instrument", strInstrVersion);
				return strInstrVersion;
			}
			catch{
				return strInstrVersion;
			}
		}
		/// <summary>
		/// Adds the extra frequency choices only in factory mode. Each call appends again, so
		/// calling it twice lists them twice. This class never sets FactoryMode to true.
		/// </summary>
		public void UpdateInfo(){
			if(this.FactoryMode){
				this.mcolFrequencyItems.Add("20");
				this.mcolFrequencyItems.Add("30");
				this.mcolFrequencyItems.Add("40");
				this.mcolFrequencyItems.Add("70");
				this.mcolFrequencyItems.Add("80");
				this.mcolFrequencyItems.Add("90");
				this.mcolFrequencyItems.Add("100");
			}
		}
		#region Class Variables
		private string	Copyright;
		public	string	Catalog;
		public	string	Vendor;
		public	string	Product;
		private string	Description;
		public	string	DataPath;
		public	string	Location;
		public	int		COMInternal;
		public	int		COMPC;
		public string COMEncoding;
		public	int		DateFormat;
		/// <summary>
		/// Always holds the two entries set in the constructor, point then comma.
		/// </summary>
		public	string[]DecimalSeparatorOptions;
		public	int		DecimalSeparator;
		/// <summary>
		/// Slot 0 is always en-US; the other entries follow the culture folders found next to the
		/// program.
		/// </summary>
		public stCultureOptions[] CultureOptions;
		public	string	Culture;
		public	string	CEVersion;
		public	string	NKBinVersion;
		public	string	DotNetVersion;
		public	string	InstrVersion;
		public	string	AppVersion;
		private String _FriendlyName;
		/// <summary>
		/// Stores the full value but returns at most 15 characters. A 20-character name comes back
		/// as its first 15, and XMLFile writes that short form, so the rest is lost once the
		/// settings are saved and reloaded.
		/// </summary>
		public	string	FriendlyName{
			get{
				if(this._FriendlyName.Length > 15) return this._FriendlyName.Substring(0, 15);
				else return this._FriendlyName;
			}
			set { this._FriendlyName = value; }
		}
		public	string	SerialNumber;
		/// <summary>
		/// Free bytes recorded on the first disk check; 0 means none have been recorded yet.
		/// </summary>
		public	long	InitialSpace;
		public	bool	remoteTesting = false;
		public	bool	manualFrequency = false;
		public	int		manualPowerDbSetting;
		public	int		tempSuspendSec = 4;
		public	int		liveTest;
		public	float	manualFrequencySingle;
		public	string	tempDouble = "";
		public	bool	bRemote;
		public	bool	bRemoteValue;
		public	string	fRemote;
		public	string	state;
		public	string	subState;
		public	bool	bSpectrum;
		public	bool	bCancelTesting = false;
		public	bool	bSpectrumCancelTesting;
		public	bool	bRedButton = false;
		public	bool	bTestInfo = false;
		public	string	FWVersionMinimum;

		public	enuSystemState	SystemState;
		/// <summary>
		/// Holds stStatusMessages items added through AddStatusMessage; XMLFull writes only their
		/// texts.
		/// </summary>
		public	ArrayList	StatusMessages;

		public	string	gErr = "No err";
		public	int		gErrCnt = 0;
		public	bool	m_memoryLow = false;


		public	string	ActionMessage;
		public	bool	DebugMode;
		public	bool	TraceMode;
		public	bool	FactoryMode;
		public	int		Temperature;
		public	int		DiskSpace;
		/// <summary>
		/// GetFreeDiskSpace checks this against 3 (fatal) and 10 (low) after each query, and sets
		/// it to 0 when the free byte count is not positive.
		/// </summary>
		public	int		StorageRemainingPerc;
		public	int		BatteryRemainingPerc;
		public	float	DefaultBaseline;
		public	int		DefaultWarnPerc;
		public	int		DefaultFailPerc;
		public	int		DefaultChangePerc;
		public	int		DefaultDevPerc;

		public	int		SuspendSeconds;
		public	int		Frequency;
		public	int		AutoTrigger;
		public	int		CTMode;
		public	int		AdjustedAverageFactor;
		public	float	BatteryVoltage;
		public	float	InternalTemperature;

		public	System.Collections.ArrayList	mcolSuspendItems;
		public	System.Collections.ArrayList	mcolFrequencyItems;
		public	System.Collections.ArrayList	mcolAutoItems;
		public	System.Collections.ArrayList	mcolCTModeItems;
		public	System.Collections.ArrayList	mcolTempUnitsItems;
		public	System.Collections.ArrayList	mcolLanguagesItems;
		public	System.Collections.ArrayList	mcolDateFormatItems;
		public	System.Collections.ArrayList	mcolDecimalItems;
		private string	ReportTitle;
		public string	CopyrightF;
		public string	DescriptionF;
		public string	ReportTitleF;
		#endregion
	}
}
