/*
 * Holds the instrument's settings and runtime information in one object, and moves them between
 * memory, XML text and files. The constructor fills in defaults, reads version data from the
 * assembly, the OS and version.xml, and builds the option lists shown on option screens. Refresh
 * re-reads the environment and loads a configuration XML. That XML comes from the argument, from
 * instr.xml, or from its backup copy. Refresh then prepares the data folders and rebuilds the
 * status messages, and checks free disk space at its end. XMLFile is the persisted round-trip form
 * that Save and Backup write, while XMLFull adds versions, option lists, disk, status and log
 * content for reporting.
 */
using System;

using System.IO;

using System.Reflection;

using System.Runtime.InteropServices;



using System.Globalization;



using System.Xml;



using System.Windows.Forms;







namespace Bite3

{

	/// <summary>
	/// Single store for configuration, version strings, device status flags and option-screen
	/// lists. Most members are public fields read and written directly by other code, and several
	/// methods reach the shared instances through utility.gobjInfo and utility.gobjSystem.
	/// </summary>
	public class clsInfo

	{
		/// <summary>
		/// Format template whose {0} placeholder SetGlobalStrings fills; it is written to XML as
		/// is, but the XMLFile setter never reads it back.
		/// </summary>
		private string Copyright = "© MMV Dalleno. All rights reserved.";

		public string CopyrightF;


		public string Catalog = "BITE3";

		public string Vendor = "Dalleno";

		public string Product = "BITE 3";

		private string Description = "BATTERY IMPEDANCE TEST EQUIPMENT";
		
		/// <summary>
		/// Localized Description, cut to at most 32 characters by SetGlobalStrings.
		/// </summary>
		public string DescriptionF;


		/// <summary>
		/// Root for the Config and Data subfolders and for the Backup folder that Backup creates.
		/// Refresh resets it to Location when it is empty or names a folder that does not exist.
		/// </summary>
		public string DataPath;
		

		/// <summary>
		/// Folder of the running assembly, where instr.xml, the splash file, version.xml and the
		/// debug and trace marker files are looked up.
		/// </summary>
		public string Location;

		/// <summary>
		/// Stored as plain integers and round-tripped through XML; the constructor defaults them to
		/// 2 and 1.
		/// </summary>
		public int COMInternal;

		public int COMPC;

		public string COMEncoding;

		public int DateFormat;

		public string[] DecimalSeparatorOptions;

		public int DecimalSeparator;

		/// <summary>
		/// Filled by GetCultureOptions, with entry 0 always en-US / English and one more entry per
		/// accepted two-letter language folder.
		/// </summary>
		public stCultureOptions[] CultureOptions;

		public string Culture;



		public string CEVersion;

		public string NKBinVersion;

		public string DotNetVersion;

		public string InstrVersion;

		public string AppVersion;

		private string _FriendlyName;
		/// <summary>
		/// The getter returns at most 15 characters, while the setter stores the whole value. For
		/// example, a 20-character name reads back as its first 15. Because XMLFile writes the
		/// getter's result, the saved name is truncated.
		/// </summary>
		public string FriendlyName
		{
			get
			{
				if (_FriendlyName.Length > 15)
				{
					return _FriendlyName.Substring(0, 15);
				}
				else
				{
					return _FriendlyName;
				}
			}
			set
			{
				_FriendlyName = value;
			}
		}
		
		public string	SerialNumber;

		/// <summary>
		/// Free bytes measured the first time GetFreeDiskSpace runs; 0 means not yet recorded, and
		/// that triggers a fresh measurement and a Save.
		/// </summary>
		public long InitialSpace;

		public int tempSuspendSec = 4;

		public bool remoteTesting = false;

		public bool manualFrequency = false;

		public int manualPowerDbSetting = 0;

		public int liveTest;

		public float manualFrequencySingle;

		public string tempDouble = "";

		public bool bRemote = false;

		public bool bRemoteValue = false;

		public string fRemote;
		
		public bool bCancelTesting = false;

		public bool bRedButton = false;

		public bool bTestInfo = false;

		public string state;

		public string subState;

		public bool bSpectrum = false;

		public bool bSpectrumCancelTesting = false;

		public int gErrCnt = 0;

		public string gErr = "No err";

		public bool m_memoryLow;

		public bool localCultureSetting = false;

		public string FWVersionMinimum;

		/// <summary>
		/// Sets every default first, then reads runtime data, then builds the option lists.
		/// Location must be set before GetVersion and GetCultureOptions, because both read files
		/// under it. The whole body is one try, so an exception part way through is only logged and
		/// leaves the later fields at their type defaults.
		/// </summary>
		public clsInfo()

		{

			try

			{

				Copyright = "© {0} Dalleno. All rights reserved.";

				CopyrightF = "© 2005 Dalleno. All rights reserved.";



				Catalog = "BITE3";

				Vendor = "Dalleno";

				Product = "BITE 3";

				Description = "BATTERY IMPEDANCE TEST EQUIPMENT";

				DescriptionF = "BATTERY IMPEDANCE TEST EQUIPMENT";



				SystemState = enuSystemState.Initializing;

				StatusMessages = new System.Collections.ArrayList(2);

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

				DefaultBaseline = 0.0f;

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

				ReportTitle = "BITE 3 Battery Analysis Report";

				ReportTitleF = "BITE 3 Battery Analysis Report";



				Temperature = 0;

				

				// Get runtime info

				Location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

				// Only the presence of an empty-named marker file matters; its content is never
				// read.
				DebugMode = File.Exists(Location + "\\debug");

				TraceMode = File.Exists(Location + "\\trace");



				// Starts at Location; a DataPath element in the loaded XML can later replace it.
				DataPath = Location;



				DateFormat = 0;

				Culture = "en-US";

				DecimalSeparatorOptions = new string[2];

				DecimalSeparatorOptions[0] = ".";

				DecimalSeparatorOptions[1] = ",";

				DecimalSeparator = 0;



				AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

				// Reads version.xml under Location and falls back to "N/A" if that file is absent
				// or unreadable.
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



				// Choices for the option screens are stored as strings; UpdateInfo can extend the
				// frequency list later.
				mcolSuspendItems = new System.Collections.ArrayList();
				mcolSuspendItems.Add("0");
				mcolSuspendItems.Add("30");
				mcolSuspendItems.Add("60");
				mcolSuspendItems.Add("120");
				mcolSuspendItems.Add("300");

				mcolFrequencyItems = new System.Collections.ArrayList();
				mcolFrequencyItems.Add("50");
				mcolFrequencyItems.Add("60");

				// Left empty here; nothing in this class fills these two lists.
				mcolAutoItems = new System.Collections.ArrayList();

				mcolCTModeItems = new System.Collections.ArrayList();

				mcolTempUnitsItems = new System.Collections.ArrayList();
				mcolTempUnitsItems.Add("C");
				mcolTempUnitsItems.Add("F");

				mcolLanguagesItems = new System.Collections.ArrayList();
				// Must run before the loop below, which reads CultureOptions. If CultureOptions is
				// still null, the foreach throws and the constructor's catch logs it, so the
				// date-format and decimal lists after it stay unset.
				GetCultureOptions();
				foreach(stCultureOptions obj in CultureOptions)
				{
					mcolLanguagesItems.Add(obj.Description);
				}

				mcolDateFormatItems = new System.Collections.ArrayList();
				mcolDateFormatItems.Add("M/d/yyyy");
				mcolDateFormatItems.Add("dd/MM/yyyy");
				mcolDateFormatItems.Add("yyyy-MM-dd");
				mcolDateFormatItems.Add("yyyy/MM/dd");
				mcolDateFormatItems.Add("MMMM dd, yyyy");
				mcolDateFormatItems.Add("dd MMMM yyyy");
				mcolDateFormatItems.Add("d MMMM yyyy");
				// The single quotes mark literal text inside the .NET date pattern, so " de " is
				// printed as is between the day, month and year.
				mcolDateFormatItems.Add("d\' de \'MMMM\' de \'yyyy");

				mcolDecimalItems = new System.Collections.ArrayList();
				foreach(string s in DecimalSeparatorOptions)
				{
					mcolDecimalItems.Add(s);
				}
			}

			catch (Exception ex)
			{
				utility.LogError("clsInfo.ctor", ex.Message);
			}
			



		}



		public void SetGlobalStrings()
		{
			CopyrightF = String.Format(utility.GetGlobalString(Copyright), "2005");
			DescriptionF = utility.GetGlobalString(Description);
			if(DescriptionF.Length > 32)
			{
				DescriptionF = DescriptionF.Substring(0, 32);
			}
			
			ReportTitleF = utility.GetGlobalString(ReportTitle);
		}



		/// <summary>
		/// Makes two passes over the subfolders of Location. The first counts the folders that pass
		/// the test, and the second fills the array. For example, folders "de", "fr" and "abc"
		/// count 2 and give an array of 3: English, then de-DE and fr-FR. Errors outside the
		/// per-folder tests are logged, and CultureOptions keeps its previous value.
		/// </summary>
		private void GetCultureOptions()
		{
			try
			{
				int i = 0;
				DirectoryInfo di = new DirectoryInfo(Location);
				foreach(DirectoryInfo dir in di.GetDirectories())
				{
					// Only two-letter names are tried; a name CultureInfo rejects throws and is
					// skipped by the empty catch.
					if(dir.Name.Length == 2)
					{
						try
						{
							CultureInfo ci = new CultureInfo(dir.Name);
							i++;
						}
						catch
						{}
					}
				}
				
				// Slot 0 is reserved for English, so the array is one longer than the count of
				// accepted folders.
				CultureOptions = new stCultureOptions[1 + i];
				CultureOptions[0].Name = "en-US";
				CultureOptions[0].Description = "English";

				if(i > 0)
				{
					// Restarts at 1 so the folder entries fill the slots after English, in the
					// same order as the first pass.
					i = 1;
					foreach(DirectoryInfo dir in di.GetDirectories())
					{
						if(dir.Name.Length == 2)
						{
							try
							{
								CultureInfo ci = new CultureInfo(dir.Name);
								// Each folder takes the specific culture of its language, so "de"
								// becomes "de-DE" and "vi" becomes "vi-VN".
								CultureOptions[i].Name = CultureInfo.CreateSpecificCulture(ci.Name).Name;
								// The language's own name for itself is what mcolLanguagesItems
								// shows.
								CultureOptions[i].Description = ci.NativeName;
								i++;
							}
							catch
							{}
						}
					}
				}
			}

			catch (Exception ex)
			{
				utility.LogError("clsInfo.ctor.CultureOptions", ex.Message);
			}
		}



		/// <summary>
		/// Does the full reload only when a non-empty XML string is given or pblnComplete is true.
		/// Otherwise it only re-checks disk space. It returns false only when an exception reaches
		/// the outer catch. In that case disk space is not checked either.
		/// </summary>
		public bool Refresh(string pstrXML, bool pblnComplete)

		{

			try

			{

				// Local xml

				if((pstrXML != null && pstrXML != "") || pblnComplete)

				{



					try

					{
                        // Environment reads sit in their own try, so a failure here is logged and
                        // the configuration load below still runs.
                        Location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

						DebugMode = File.Exists(Location + "\\debug");

						TraceMode = File.Exists(Location + "\\trace");



						AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

						InstrVersion = GetVersion();

						CEVersion = System.Environment.OSVersion.Version.ToString();

						DotNetVersion = System.Environment.Version.ToString();

						// The NK version is read only here, never in the constructor, so it stays
						// "N/A" until a full Refresh.
						NKBinVersion = ReadNKBinVersion();

						GetCultureOptions();
					}

					catch (Exception ex)

					{

						utility.LogError("clsInfo.Refresh:set from environment", ex.Message);

					}



					// Sources are tried in order: the argument, then instr.xml under Location,
					// then the copy in its Backup subfolder. If none exists, the current field
					// values stay as they are.
					if((pstrXML != null) && (pstrXML != ""))

					{

						XMLFile = pstrXML;

					}

					else if(File.Exists(Location + "\\instr.xml"))

					{

						FileInfo fi = new FileInfo(Location + "\\instr.xml");

						StreamReader sr = fi.OpenText();

						string pstrTemp = sr.ReadToEnd();

						sr.Close();

						XMLFile = pstrTemp;

					}

					else if(File.Exists(Location + "\\Backup\\instr.xml"))

					{

						utility.LogEvent("Restoring backup instr.xml");

						FileInfo fi = new FileInfo(Location + "\\Backup\\instr.xml");

						StreamReader sr = fi.OpenText();

						string pstrTemp = sr.ReadToEnd();

						sr.Close();

						XMLFile = pstrTemp;

					}



					// Status messages are rebuilt on each full refresh; the checks below and
					// GetFreeDiskSpace add the current ones.
					StatusMessages.Clear();



						// DataPath falls back to Location when it is empty or when no folder exists
						// at that path.
						if(DataPath == "")

						{

							DataPath = Location;

						}

						else if(!Directory.Exists(DataPath))

						{

							DataPath = Location;

						}



						// The Config and Data subfolders under the resolved DataPath are created
						// when missing, with a log entry for each folder created.
						DirectoryInfo di = new DirectoryInfo(DataPath + "\\Config");

						if(!di.Exists)

						{

							utility.LogEvent(di.FullName + " created.");

							di.Create();

						}



						di = new DirectoryInfo(DataPath + "\\Data");

						if(!di.Exists)

						{

							utility.LogEvent(di.FullName + " created.");

							di.Create();

						}



					// Runs after the configuration XML has been applied.
					utility.SetCultureInfo();



					// A serial number that is empty or only whitespace raises a severity-15
					// message.
					if(SerialNumber.Trim().Length == 0)

					{

						AddStatusMessage(15, "No serial number.");

					}



					// Each link is null-checked first; the message goes into the list of
					// utility.gobjInfo rather than through AddStatusMessage.
					if(utility.gobjSystem != null)

					{

						if(utility.gobjSystem.Calibration != null)

						{

							if(!utility.gobjSystem.Calibration.IsCalibrated())

							{

								utility.gobjInfo.StatusMessages.Add(new stStatusMessages(15, "Instrument not calibrated."));

							}

						}

					}



				}



				// Runs on every call that reaches this point, including calls that skip the
				// reload.
				GetFreeDiskSpace();

				return true;

			}

			catch (Exception ex)

			{

				utility.LogError("clsInfo.Refresh", ex.Message);

				return false;

			}

		}
		
		/// <summary>
		/// Switches the branding fields between a generic set and the product's own set. The switch
		/// follows the flag on utility.gobjInfo, not necessarily on this instance. Description and
		/// DescriptionF are not touched.
		/// </summary>
		public void changeLocalCultureSettings()
		{
			if(utility.gobjInfo.localCultureSetting == true)
			{
				Copyright = " All rights reserved.";

				CopyrightF = "© 2005. All rights reserved.";

				Catalog = "*";

				Vendor = "*";

				Product = "*";

				ReportTitle = "Battery Analysis Report";
				ReportTitleF = "Battery Analysis Report";
			}
			else
			{
				Copyright = "© {0} Dalleno. All rights reserved.";

				CopyrightF = "© 2005 Dalleno. All rights reserved.";

				Catalog = "BITE3";

				Vendor = "Dalleno";

				Product = "BITE 3";

				ReportTitle = "BITE 3 Battery Analysis Report";
				ReportTitleF = "BITE 3 Battery Analysis Report";
			}

		}

	

		/// <summary>
		/// The getter joins the persisted settings into one BITE3.CONFIG element. The setter reads
		/// each one back, passing the current value as the default. Numbers are written with
		/// ToString and read with Convert, and both use the thread's current culture.
		/// </summary>
		public string	XMLFile

		{

			get

			{

				try

				{

					string pstrXML = "";

					pstrXML += clsXMLUtil.xmlBuildElement("Copyright", Copyright);

					pstrXML += clsXMLUtil.xmlBuildElement("Catalog", Catalog);

					pstrXML += clsXMLUtil.xmlBuildElement("Vendor", Vendor);

					pstrXML += clsXMLUtil.xmlBuildElement("Product", Product);

					pstrXML += clsXMLUtil.xmlBuildElement("Description", Description);

					pstrXML += clsXMLUtil.xmlBuildElement("DataPath", DataPath);

					pstrXML += clsXMLUtil.xmlBuildElement("COMInternal", COMInternal.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("COMPC", COMPC.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("COMEncoding", COMEncoding);

					pstrXML += clsXMLUtil.xmlBuildElement("DateFormat", DateFormat.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("DecimalSeparator", DecimalSeparator.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("Culture", Culture);

					pstrXML += clsXMLUtil.xmlBuildElement("FriendlyName", FriendlyName);

					pstrXML += clsXMLUtil.xmlBuildElement("SerialNumber", SerialNumber);

					pstrXML += clsXMLUtil.xmlBuildElement("InitialSpace", InitialSpace.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("FWVersionMinimum", FWVersionMinimum);

					pstrXML += clsXMLUtil.xmlBuildElement("SuspendSeconds", SuspendSeconds.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("AdjustedAverageFactor", AdjustedAverageFactor.ToString());

					// A float written under a culture with a comma separator reads back correctly
					// only under a culture with the same separator.
					pstrXML += clsXMLUtil.xmlBuildElement("DefaultBaseline", DefaultBaseline.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("DefaultWarnPerc", DefaultWarnPerc.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("DefaultFailPerc", DefaultFailPerc.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("DefaultChangePerc", DefaultChangePerc.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("DefaultDevPerc", DefaultDevPerc.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("ReportTitle", ReportTitle);

					pstrXML += clsXMLUtil.xmlBuildElement("Temperature", Temperature.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("Frequency", Frequency.ToString());
					pstrXML += clsXMLUtil.xmlBuildElement("AutoTrigger", AutoTrigger.ToString());
					pstrXML += clsXMLUtil.xmlBuildElement("CTMode", CTMode.ToString());

					pstrXML += clsXMLUtil.xmlBuildElement("CultureSetting", localCultureSetting.ToString());


					return clsXMLUtil.xmlBuildElement("BITE3.CONFIG", pstrXML);

				}

				catch (Exception ex)

				{

					utility.LogError("clsInfo.XMLFile.get", ex.Message);

					return "";

				}

			}

			// A parse or conversion failure is logged together with the whole XML text. Fields
			// assigned before the failing element keep their new values, and the ones after it
			// keep their old values.
			set

			{

				try

				{

					XmlDocument xDoc = new XmlDocument();

					xDoc.XmlResolver = null;

					xDoc.LoadXml(value);

					XmlNode xNode = xDoc.GetElementsByTagName("BITE3.CONFIG").Item(0);



					Catalog = clsXMLUtil.xmlReadElement(xNode, "Catalog", Catalog);

					Vendor = clsXMLUtil.xmlReadElement(xNode, "Vendor", Vendor);

					Product = clsXMLUtil.xmlReadElement(xNode, "Product", Product);

					Description = clsXMLUtil.xmlReadElement(xNode, "Description", Description);

					DataPath = clsXMLUtil.xmlReadElement(xNode, "DataPath", DataPath);

					COMInternal = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "COMInternal", COMInternal.ToString()));

					COMPC = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "COMPC", COMPC.ToString()));

					COMEncoding = clsXMLUtil.xmlReadElement(xNode, "COMEncoding", COMEncoding);

					DateFormat = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "DateFormat", DateFormat.ToString()));

					DecimalSeparator = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "DecimalSeparator", DecimalSeparator.ToString()));

					Culture = clsXMLUtil.xmlReadElement(xNode, "Culture", Culture);

					

					FriendlyName = clsXMLUtil.xmlReadElement(xNode, "FriendlyName", FriendlyName);

					SerialNumber = clsXMLUtil.xmlReadElement(xNode, "SerialNumber", SerialNumber);



					// An empty InitialSpace reads as 0, which makes the next GetFreeDiskSpace
					// record and save a new value.
					string s = (string)clsXMLUtil.xmlReadElement(xNode, "InitialSpace", InitialSpace.ToString());

					if(s == "")

					{

						InitialSpace = 0;

					}

					else

					{

						InitialSpace = Convert.ToInt64(s);

					}

					FWVersionMinimum = clsXMLUtil.xmlReadElement(xNode, "FWVersionMinimum", FWVersionMinimum);



					SuspendSeconds = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "SuspendSeconds", SuspendSeconds.ToString()));

					AdjustedAverageFactor = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "AdjustedAverageFactor", AdjustedAverageFactor.ToString()));

					DefaultBaseline = Convert.ToSingle(clsXMLUtil.xmlReadElement(xNode, "DefaultBaseline", DefaultBaseline.ToString()));

					DefaultWarnPerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "DefaultWarnPerc", DefaultWarnPerc.ToString()));

					DefaultFailPerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "DefaultFailPerc", DefaultFailPerc.ToString()));

					DefaultChangePerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "DefaultChangePerc", DefaultChangePerc.ToString()));

					DefaultDevPerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "DefaultDevPerc", DefaultDevPerc.ToString()));



					ReportTitle = clsXMLUtil.xmlReadElement(xNode, "ReportTitle", ReportTitle);



					Temperature = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "Temperature", Temperature.ToString()));



					Frequency = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "Frequency", Frequency.ToString()));
					AutoTrigger = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "AutoTrigger", AutoTrigger.ToString()));
					CTMode = Convert.ToInt32(clsXMLUtil.xmlReadElement(xNode, "CTMode", CTMode.ToString()));

					// Accepts the "True" and "False" text that bool.ToString writes.
					localCultureSetting = Convert.ToBoolean(clsXMLUtil.xmlReadElement(xNode, "CultureSetting", localCultureSetting.ToString()));

					

					// An optional DateTime element sets the device clock. XMLFile never writes it,
					// so a saved instr.xml never changes the clock. XML carrying one, such as
					// XMLFull output, does.
					string s2 = (string)clsXMLUtil.xmlReadElement(xNode, "DateTime", "");

					if(s2 != "")

					{

						DateTime dt = utility.FromBITE3DateTime(s2);



						CEAPI._SYSTEMTIME st = new CEAPI._SYSTEMTIME();

						st.wYear = (UInt16)dt.Year;

						st.wMonth = (UInt16)dt.Month;

						st.wDay = (UInt16)dt.Day;

						st.wHour = (UInt16)dt.Hour;

						st.wMinute = (UInt16)dt.Minute;

						// Seconds, milliseconds and day of week are set to zero, so the clock
						// lands on the start of the given minute.
						st.wSecond = (UInt16)0;

						st.wMilliseconds = (UInt16)0;

						st.wDayOfWeek = (UInt16)0;



						// A failed clock set logs the Win32 error code, and loading continues
						// without retrying.
						if(!CEAPI.SetLocalTime(st))

						{

							utility.LogError("clsInfo.XMLFile.set", Convert.ToString(CEAPI.GetLastError()));

						}

					}



				}

				catch (Exception ex)

				{

					utility.LogError("clsInfo.XMLFile.set", ex.Message + "\r\n" + value);

				}

			}

		}

		

		/// <summary>
		/// Builds the larger report form of BITE3.CONFIG. It calls changeLocalCultureSettings first
		/// and outside the try, so reading this property also rewrites the branding fields. It
		/// reads firmware and calibration data through utility.gobjSystem; any exception inside the
		/// try is logged and gives "".
		/// </summary>
		public string XMLFull

		{

			get

			{
				changeLocalCultureSettings();

				try

				{

					string xmlInfo = "";



					xmlInfo += clsXMLUtil.xmlBuildElement("Copyright", Copyright);

					xmlInfo += clsXMLUtil.xmlBuildElement("Catalog", Catalog);

					xmlInfo += clsXMLUtil.xmlBuildElement("Vendor", Vendor);

					xmlInfo += clsXMLUtil.xmlBuildElement("Product", Product);

					xmlInfo += clsXMLUtil.xmlBuildElement("Description", Description);

					xmlInfo += clsXMLUtil.xmlBuildElement("DataPath", DataPath);

					xmlInfo += clsXMLUtil.xmlBuildElement("Location", Location);

					xmlInfo += clsXMLUtil.xmlBuildElement("COMInternal", COMInternal.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("COMPC", COMPC.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("COMEncoding", COMEncoding);

					xmlInfo += clsXMLUtil.xmlBuildElement("DateFormat", DateFormat.ToString());



					string xmlTemp = "";

					foreach(string s in DecimalSeparatorOptions)

					{

						xmlTemp += clsXMLUtil.xmlBuildElement("Option", s);

					}

					xmlInfo += clsXMLUtil.xmlBuildElement("DecimalSeparatorOptions", xmlTemp);

				

					xmlInfo += clsXMLUtil.xmlBuildElement("DecimalSeparator", DecimalSeparator.ToString());

					// The culture list is skipped, not written empty, when CultureOptions was
					// never built.
					if(CultureOptions != null)

					{

						xmlTemp = "";

						foreach(stCultureOptions s in CultureOptions)

						{

							// Each option carries the culture name as its text and the native
							// description in a DISPLAY attribute.
							xmlTemp += clsXMLUtil.xmlBuildElement("Option", s.Name, "DISPLAY=\"" + s.Description + "\"");

						}

						xmlInfo += clsXMLUtil.xmlBuildElement("CultureOptions", xmlTemp);

					}

					xmlInfo += clsXMLUtil.xmlBuildElement("Culture", Culture);

					

					xmlInfo += clsXMLUtil.xmlBuildElement("FriendlyName", FriendlyName);

					xmlInfo += clsXMLUtil.xmlBuildElement("SerialNumber", SerialNumber);

					xmlInfo += clsXMLUtil.xmlBuildElement("CEVersion", CEVersion);

					xmlInfo += clsXMLUtil.xmlBuildElement("NKBinVersion", NKBinVersion);

					xmlInfo += clsXMLUtil.xmlBuildElement("DotNetVersion", DotNetVersion);

					xmlInfo += clsXMLUtil.xmlBuildElement("AppVersion", AppVersion);



					xmlInfo += clsXMLUtil.xmlBuildElement("FWVersion", utility.gobjSystem.Toshiba.FWVersion);

					xmlInfo += clsXMLUtil.xmlBuildElement("FPGAVersion", utility.gobjSystem.Toshiba.FPGAVersion);



					xmlInfo += clsXMLUtil.xmlBuildElement("InitialSpace", InitialSpace.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("FWVersionMinimum", FWVersionMinimum);

					xmlInfo += clsXMLUtil.xmlBuildElement("SuspendSeconds", SuspendSeconds.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("AdjustedAverageFactor", AdjustedAverageFactor.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("CalibrationDate", utility.ToBITE3DateTime(utility.gobjSystem.Calibration.CalibDate));

					xmlInfo += clsXMLUtil.xmlBuildElement("DiskSpace", DiskSpace.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("StorageRemainingPerc", StorageRemainingPerc.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("BatteryRemainingPerc", BatteryRemainingPerc.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("DefaultBaseline", DefaultBaseline.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("DefaultWarnPerc", DefaultWarnPerc.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("DefaultFailPerc", DefaultFailPerc.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("DefaultChangePerc", DefaultChangePerc.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("DefaultDevPerc", DefaultDevPerc.ToString());

					xmlInfo += clsXMLUtil.xmlBuildElement("DateTime", utility.ToBITE3DateTime(System.DateTime.Now));

					xmlInfo += clsXMLUtil.xmlBuildElement("ReportTitle", ReportTitle);



					xmlInfo += clsXMLUtil.xmlBuildElement("Temperature", Temperature.ToString());
	


					xmlInfo += clsXMLUtil.xmlBuildElement("Frequency", Frequency.ToString());
					xmlInfo += clsXMLUtil.xmlBuildElement("AutoTrigger", AutoTrigger.ToString());
					xmlInfo += clsXMLUtil.xmlBuildElement("CTMode", CTMode.ToString());



					xmlInfo += clsXMLUtil.xmlBuildElement("CultureSetting", localCultureSetting.ToString());



					xmlTemp = "";

					// Only the message text is written; the severity in each stStatusMessages
					// entry is left out.
					foreach(stStatusMessages s in StatusMessages)

					{

						xmlTemp += clsXMLUtil.xmlBuildElement("Message", s.Message);

					}

					xmlInfo += clsXMLUtil.xmlBuildElement("StatusMessages", xmlTemp);



					xmlInfo += clsXMLUtil.xmlBuildElement("LogFiles", utility.GetLogFileContent(false));



					return clsXMLUtil.xmlBuildElement("BITE3.CONFIG", xmlInfo);

				}

				catch (Exception ex)

				{

					utility.LogError("clsInfo.XMLFull.get", ex.Message);

					return "";

				}



			}

		}



		/// <summary>
		/// Ensures a Backup folder under DataPath, then writes XMLFile to
		/// Location\Backup\instr.xml, the same path Refresh falls back to. Any old file is deleted
		/// first, and errors are logged, not thrown.
		/// </summary>
		public void Backup()

		{

			try

			{

				DirectoryInfo di = new DirectoryInfo(DataPath + "\\Backup");

				if(!di.Exists)

				{

					utility.LogEvent(di.FullName + " created.");

					di.Create();

				}



				FileInfo fi = new FileInfo(Location + "\\Backup\\instr.xml");

				if(fi.Exists)

				{

					fi.Delete();

				}

				StreamWriter sw = fi.CreateText();

				sw.Write(XMLFile);

				sw.Close();

			}



			catch (Exception ex)

			{

				utility.LogError("clsInfo.Backup", ex.Message);

			}

		}



		/// <summary>
		/// Writes XMLFile to instr.xml under Location, replacing any old file. It then writes a
		/// splash file with Vendor and Product on two lines. If the splash step fails, instr.xml is
		/// already written, and the error is only logged.
		/// </summary>
		public void Save()

		{

			try

			{

				FileInfo fi = new FileInfo(Location + "\\instr.xml");

				if(fi.Exists)

				{

					fi.Delete();

				}

				StreamWriter sw = fi.CreateText();

				sw.Write(XMLFile);

				sw.Close();



				// Save splash screen

				fi = new FileInfo(Location + "\\splash");

				if(fi.Exists)

				{

					fi.Delete();

				}

				sw = fi.CreateText();

				sw.WriteLine(Vendor);

				sw.WriteLine(Product);

				sw.Close();

			}

			catch (Exception ex)

			{

				utility.LogError("clsInfo.Save", ex.Message);

			}

		}



		/// <summary>
		/// Appends without checking for duplicates; Refresh clears the list before its checks add
		/// new entries.
		/// </summary>
		public void AddStatusMessage(byte pintSeverity, string pstrMessage)

		{

			StatusMessages.Add(new stStatusMessages(pintSeverity, pstrMessage));

		}



		/// <summary>
		/// Opens the same key under HKEY_LOCAL_MACHINE first and under HKEY_CURRENT_USER only if
		/// that fails. A handle of 0 means the key did not open. The result is "N/A" when neither
		/// opens or an exception is raised.
		/// </summary>
		private string ReadNKBinVersion()

		{

			try

			{

				int h = CEAPI.OpenKey(CEAPI.RootKey.HKEY_LOCAL_MACHINE,  "Dalleno");

				if(h != 0)

				{

					string strTemp = CEAPI.QueryValueString(h, "NKVersion");

					int  r = CEAPI.RegCloseKey((uint)h);



					return strTemp;

				}

				else

				{

					h = CEAPI.OpenKey(CEAPI.RootKey.HKEY_CURRENT_USER,  "Dalleno");

					if(h != 0)

					{

						string strTemp = CEAPI.QueryValueString(h, "NKVersion");

						int  r = CEAPI.RegCloseKey((uint)h);



						return strTemp;

					}

				}



				return "N/A";

			}

			catch (Exception ex)

			{

				utility.LogError("clsInfo.ReadNKBinVersion", ex.Message);

				return "N/A";

			}

		}

		

		/// <summary>
		/// Records InitialSpace and saves on the first measurement. It then sets DiskSpace in
		/// kilobytes and StorageRemainingPerc as a whole percentage. For example, 5,000,000 free of
		/// 100,000,000 bytes gives DiskSpace 4882 and 5 percent, which raises the "Storage space
		/// low." message at severity 20.
		/// </summary>
		private void GetFreeDiskSpace()

		{

			try

			{

				Int64 i64TotalBytes, i64FreeBytes;

				Int64 i64FreeBytesToCaller = 0;

				// space available to the user (i64FreeBytesToCaller) and total bytes (i64TotalBytes)



				CEAPI.GetDiskFreeSpaceEx(Location, out i64FreeBytesToCaller, out i64TotalBytes, out i64FreeBytes);



				if(InitialSpace == 0)

				{

					InitialSpace = i64FreeBytesToCaller;

					this.Save();

				}



				DiskSpace = (int)(i64FreeBytesToCaller / 1024);

				if(i64FreeBytesToCaller > 0)

				{

					StorageRemainingPerc = (int)(i64FreeBytesToCaller * 100L / i64TotalBytes);

					// Below 3 percent the state becomes FatalError with a severity-70 message;
					// nothing in this method sets the state back when space recovers.
					if(StorageRemainingPerc < 3)

					{

						SystemState = enuSystemState.FatalError;

						AddStatusMessage(70, "Out of storage space.");

					}

					else if(StorageRemainingPerc < 10)

					{

						AddStatusMessage(20, "Storage space low.");

					}

				}

				else

				{

					StorageRemainingPerc = 0;

				}



			}

			catch (Exception ex)

			{

				utility.LogError("clsInfo.GetFreeDiskSpace", ex.Message);

			}

		}



		/// <summary>
		/// Returns the Instrument element under BITE3.VERSION in version.xml; a missing file or bad
		/// XML returns "N/A" without logging.
		/// </summary>
		private string GetVersion()

		{

			string pstrVersion = "N/A";

			try

			{

				FileInfo fi = new FileInfo(Location + "\\version.xml");

				StreamReader sr = fi.OpenText();

				string pstrTemp = sr.ReadToEnd();

				sr.Close();



				XmlDocument xDoc = new XmlDocument();

				xDoc.XmlResolver = null;

				xDoc.LoadXml(pstrTemp);

				XmlNode xNode = xDoc.GetElementsByTagName("BITE3.VERSION").Item(0);

				pstrVersion = clsXMLUtil.xmlReadElement(xNode, "Instrument", pstrVersion);

				return pstrVersion;

			}

			catch

			{

				return pstrVersion;

			}

		}

		
		
		
		/// <summary>
		/// Set to Initializing by the constructor and to FatalError by GetFreeDiskSpace.
		/// </summary>
		public enuSystemState SystemState;

		/// <summary>
		/// Holds stStatusMessages entries; XMLFull writes out only their Message text.
		/// </summary>
		public System.Collections.ArrayList StatusMessages;

		public string ActionMessage;



		// Debug
		//
		public bool DebugMode;

		public bool TraceMode;

		public bool FactoryMode;



		public int Temperature;



		// Storage Space
		//
		public int DiskSpace;

		public int StorageRemainingPerc;

		public int BatteryRemainingPerc;



		
		public int SuspendSeconds;
		public int Frequency;
		public int AutoTrigger;
		public int CTMode;



		/// <summary>
		/// Default thresholds are persisted in both XML forms; the constructor sets warn 15, fail
		/// 30, change 20, deviation 5 and baseline 0.
		/// </summary>
		public float DefaultBaseline;

		public int DefaultWarnPerc;

		public int DefaultFailPerc;

		public int DefaultChangePerc;

		public int DefaultDevPerc;



		public int AdjustedAverageFactor;



		public float BatteryVoltage;

		public float InternalTemperature;

		

		/// <summary>
		/// In factory mode, appends extra frequencies after 50 and 60, giving 50, 60, 20, 30, 40,
		/// 70, 80, 90, 100 in that order. Entries are appended on every call, with no check for
		/// ones already present.
		/// </summary>
		public void UpdateInfo()
		{
			if(FactoryMode)
			{
				mcolFrequencyItems.Add("20");
				mcolFrequencyItems.Add("30");
				mcolFrequencyItems.Add("40");

				mcolFrequencyItems.Add("70");
				mcolFrequencyItems.Add("80");
				mcolFrequencyItems.Add("90");
				mcolFrequencyItems.Add("100");
			}
		}

		//collections for option screens

		public System.Collections.ArrayList mcolSuspendItems;
		public System.Collections.ArrayList mcolFrequencyItems;
		public System.Collections.ArrayList mcolAutoItems;
		public System.Collections.ArrayList mcolCTModeItems;
		public System.Collections.ArrayList mcolTempUnitsItems;
		public System.Collections.ArrayList mcolLanguagesItems;
		public System.Collections.ArrayList mcolDateFormatItems;
		public System.Collections.ArrayList mcolDecimalItems;
	
		/// <summary>
		/// Raw title persisted in XML; ReportTitleF holds the localized copy made by
		/// SetGlobalStrings.
		/// </summary>
		private string ReportTitle;
		public string ReportTitleF;

	}

}
