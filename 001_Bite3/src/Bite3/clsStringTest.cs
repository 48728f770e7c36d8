/*
 * Holds one string test: header values copied from a clsString or read from disk, plus an
 * ArrayList of stDataRecord measurements. It moves that test between memory, XML files under the
 * data directory, a per-record scratch area in Data\tmp, and a control port. The XML property does
 * the serialising: SaveStringTest writes its getter's text, and ReadStringTest feeds file text to
 * its setter. SendTestXML streams a similar layout one piece at a time. CalcStats derives
 * per-record deviation, baseline variation and change flags, reaching the earlier test through the
 * lazily loaded PreviousTest. The Tmp* methods keep an unfinished test as tmp.xml plus one
 * tmp<Number>.xml per record, and TmpLoadTest rebuilds the test from those files.
 */
using System;
using System.Collections ;
using System.Windows.Forms ;
using System.Drawing.Imaging ;
using System.Xml;
using System.IO ;

namespace Bite3
{
	/// <summary>
	/// Instances are built empty, from a clsString (copying its limits), or from a file path; only
	/// the file-path constructor can set Loaded from a read, and SaveStringTest sets it after a
	/// permanent save.
	/// </summary>
	public class clsStringTest
	{
		/// <summary>
		/// Every constructor fills CatalogNumber, SerialNumber and Version from utility.gobjInfo; a
		/// loaded test replaces them with the file's values.
		/// </summary>
		public string CatalogNumber;
		public string SerialNumber ;
		public string Version ;
		
		public string Site;
		public string String;
		public string Guid;
		public float Baseline;	// baseline, all percent value are relative to this baseline - not when the DC testing is performed
		/// <summary>
		/// WarnPerc, FailPerc, ChangePerc and DevPerc are percentage thresholds used by CalcStats;
		/// a value of 0 or less turns that check off, because each comparison also requires the
		/// threshold to be greater than 0.
		/// </summary>
		public int WarnPerc;
		public int FailPerc;
		public int ChangePerc;
		public int DevPerc;
		public System.DateTime TestDate;
		
		public string AmbientTemperature;
		public float FloatCurrent;
		public float RippleCurrent;

		public string Comments;
		
		
		/// <summary>
		/// Every loop in this class casts each element to stDataRecord, so anything else added here
		/// throws InvalidCastException inside those loops (caught and logged in most of them).
		/// </summary>
		public System.Collections.ArrayList mcolRecords;
		
		// Using compression Fails because the mobile 5.0 cpu isn't fast enough
		private bool mblnWithCompression;
		/// <summary>
		/// When true, the XML getter and SendTestXML add an ADVANCED block to each record; the XML
		/// setter reads ADVANCED whenever it is present, whatever this flag holds. Nothing in this
		/// class sets it to true.
		/// </summary>
		public bool mblnStoreAdvanced;

		/// <summary>
		/// Cache for PreviousTest; every constructor resets it to null, so each instance searches
		/// at most once per successful find.
		/// </summary>
		private clsStringTest mobjPreviousTest = null;	// this is the last test
		public clsStringTest PreviousTest{
			get {
				// Loaded lazily on first access. If no earlier test matches, the field stays null
				// and the search runs again on the next access.
				if ( mobjPreviousTest == null ){
					// load last test
					DateTime TestDateMin = DateTime.Parse("1/1/1990");
					// Holds the file path of the chosen earlier test; empty means none qualified.
					string	BestTest = "";
					
					// A stub qualifies when Site and String match exactly and its TestDate lies
					// strictly between the fixed lower bound and this test's TestDate. TestDateMin
					// is never raised, so the chosen stub is the last qualifying one in AllTests
					// order.
					foreach(clsStringTestStub aStub in utility.gobjConfigStrings.AllTests){
						if ( aStub.Site == Site && aStub.String == String && aStub.TestDate > TestDateMin && aStub.TestDate < TestDate ){
							BestTest = aStub.FilePath;
						}
					}
					// Loading goes through the file-path constructor, so a file that fails to read
					// still yields an object, with Loaded false and no records.
					if ( BestTest != "" )
						mobjPreviousTest = new clsStringTest(BestTest);
				}
				return mobjPreviousTest;
			}
		}
		public bool Loaded;

		
		/// <summary>
		/// Date part formatted with the pattern found in mcolDateFormatItems under the key
		/// DateFormat, then a space and 24-hour time. The text is written into the XML as TestDateF
		/// but never read back.
		/// </summary>
		public string TestDateF{
			get {
				return TestDate.ToString(( string )utility.gobjInfo.mcolDateFormatItems[ utility.gobjInfo.DateFormat ] ) +
					" " + TestDate.ToString("HH:mm");
			}
			
		}
		/// <summary>
		/// Date only, in the same user-selected pattern as TestDateF.
		/// </summary>
		public string TestDateD{
			get {
				return TestDate.ToString(( string )utility.gobjInfo.mcolDateFormatItems[ utility.gobjInfo.DateFormat ] );
			}
			
		}
		
		/// <summary>
		/// 24-hour time only, e.g. 14:05.
		/// </summary>
		public string TestDateT{
			get {
				return TestDate.ToString("HH:mm") ;
			}
			
		}
		
		/// <summary>
		/// Starts a new, unsaved test stamped with the current time. Baseline and the percentage
		/// thresholds are left at 0, which turns off every check in CalcStats until they are set.
		/// </summary>
		public clsStringTest()
		{
			Comments = "" ;
			Guid = "" ;
			AmbientTemperature = "" ;
			FloatCurrent = 0 ;
			RippleCurrent = 0 ;
			Site = "" ;
			String = "" ;
			
			mobjPreviousTest = null ;
			Loaded = false ;
			

			// Starts empty; records are added by callers or by the load paths.
			mcolRecords = new System.Collections.ArrayList() ;	// test data records
			
			// TestDate also names the saved file (see SaveStringTest), so it must stay unchanged
			// between saving and deleting.
			TestDate = System.DateTime.Now;
		
			mblnWithCompression = false ;
			mblnStoreAdvanced = false ;
			
			Version = utility.gobjInfo.InstrVersion ;
			SerialNumber = utility.gobjInfo.SerialNumber ;
			CatalogNumber = utility.gobjInfo.Catalog ;
			
			// Check if "Data" directory exists
			System.IO.DirectoryInfo objDir = new DirectoryInfo( utility.gobjInfo.DataPath + "\\Data" );
			if ( ! objDir.Exists ){
				objDir.Create();
			}
			
		}
		
		/// <summary>
		/// Loads an existing test. Any exception is logged and leaves Loaded false, so callers must
		/// check Loaded rather than catch. Unlike the other constructors, this one does not create
		/// the Data directory.
		/// </summary>
		public clsStringTest( string pstrFile ) 
		{
			
			try{
				Comments = "" ;
				Guid = "" ;
				AmbientTemperature = "" ;
				FloatCurrent = 0 ;
				RippleCurrent = 0 ;
				Site = "" ;
				String = "" ;
				
				mobjPreviousTest = null ;
				Loaded = false ;
				
				mcolRecords = new System.Collections.ArrayList() ;	// test data records
				
				TestDate = System.DateTime.Now;
				mblnWithCompression = false ;
				mblnStoreAdvanced = false ;
				
				Version = utility.gobjInfo.InstrVersion ;
				SerialNumber = utility.gobjInfo.SerialNumber ;
				CatalogNumber = utility.gobjInfo.Catalog ;
				

				// Only a path with "tmp" after its first character takes this branch. TmpLoadTest
				// then reads the fixed Data\tmp location and ignores pstrFile itself. A site or
				// string name containing "tmp" also lands here.
				if ( pstrFile.IndexOf( "tmp" ) > 0 ){
					Loaded = TmpLoadTest() ;
				}else{
					Loaded = ReadStringTest( pstrFile ) ;
				}
			}catch( Exception exErr ){
				utility.LogError("clsStringTest", "Constructor ~(1) " + exErr.Message );
			}
		}
		
		/// <summary>
		/// Begins a new test for a configured string, copying its identity, baseline and
		/// thresholds. Comments is not assigned here, so it stays null until a caller sets it.
		/// </summary>
		public clsStringTest( Bite3.clsString pstString ) 
		{
			
			mobjPreviousTest = null ;
			Loaded = false ;
			
			mcolRecords = new System.Collections.ArrayList() ;	// test data records
			AmbientTemperature = "" ;
			FloatCurrent = 0 ;
			RippleCurrent = 0 ;
			TestDate = System.DateTime.Now;
			
			mblnWithCompression = false ;
			mblnStoreAdvanced = false ;
			
				
			Version = utility.gobjInfo.InstrVersion ;
			SerialNumber = utility.gobjInfo.SerialNumber ;
			CatalogNumber = utility.gobjInfo.Catalog ;
			
			
			Site = pstString.Site ;
			String = pstString.Name ;
			Guid = pstString.GUID ;
			Baseline = pstString.Baseline ;
			WarnPerc = pstString.WarnPerc ;
			FailPerc = pstString.FailPerc ;
			ChangePerc = pstString.ChangePerc ;
			DevPerc = pstString.DevPerc ;
			
			
			// Check if "Data" directory exists
			System.IO.DirectoryInfo objDir = new DirectoryInfo( utility.gobjInfo.DataPath + "\\Data" );
			if ( ! objDir.Exists ){
				objDir.Create();
			}
			
		}


		/// <summary>
		/// Streams the test over the control port as a DATA_GETFILE response: opening envelope, one
		/// HEADER element, one RECORD per element of mcolRecords, then the closing tags. Returns
		/// false for a null control or on any exception; an exception mid-stream leaves the pieces
		/// already written on the port.
		/// </summary>
		public bool SendTestXML( Dalleno.CE.Control.DallenoControl pobjControl ){
			
			try{
				if ( pobjControl == null ){
					return false;
				}
				
				
				// Write header and data
				pobjControl.WritePort( "<DALLENO.RESPONSE> <CMD>DATA_GETFILE</CMD> <ERROR>0</ERROR> <DATA> <BITE3.DATA>" );
				
				// Header
				string strXML = clsXMLUtil.xmlBuildElement( "CatalogNumber", CatalogNumber ) ;
				strXML += clsXMLUtil.xmlBuildElement( "SerialNumber", SerialNumber ) ;
				strXML += clsXMLUtil.xmlBuildElement( "Version", Version ) ;
				strXML += clsXMLUtil.xmlBuildElement( "Site", Site ) ;
				strXML += clsXMLUtil.xmlBuildElement( "String", String ) ;
				strXML += clsXMLUtil.xmlBuildElement( "GUID", Guid ) ;
				strXML += clsXMLUtil.xmlBuildElement( "Baseline", Baseline.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "WarnPerc", WarnPerc.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "FailPerc", FailPerc.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "ChangePerc", ChangePerc.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "DevPerc", DevPerc.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "TestDate", utility.ToBITE3DateTime( TestDate ) ) ;
				strXML += clsXMLUtil.xmlBuildElement( "TestDateF", TestDateF ) ;
				strXML += clsXMLUtil.xmlBuildElement( "AmbientTemperature", AmbientTemperature ) ;
				strXML += clsXMLUtil.xmlBuildElement( "FloatCurrent", FloatCurrent.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "RippleCurrent", RippleCurrent.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "Comments", Comments ) ;
				pobjControl.WritePort( clsXMLUtil.xmlBuildElement( "HEADER", strXML ) );
				
				
				// Data
				pobjControl.WritePort( " <DATA> " );
				
				// Each record is written with its own WritePort call, so the whole data section is
				// never held in one string.
				string RECORD;
				string ADVANCED ;
				string strAll ;
				foreach ( stDataRecord objR in mcolRecords ){
					// Unlike the XML getter, the streamed record carries no Frequency element.
					RECORD = clsXMLUtil.xmlBuildElement( "Number", objR.Number ); 
					RECORD += clsXMLUtil.xmlBuildElement( "RecordDateTime",  utility.ToBITE3DateTime( objR.RecordDateTime ) ) ; 
					RECORD += clsXMLUtil.xmlBuildElement( "RecordDateTimeF",  objR.RecordDateTimeF ) ; 
					RECORD += clsXMLUtil.xmlBuildElement( "Impedance",  objR.Impedance.ToString() ) ; 
					RECORD += clsXMLUtil.xmlBuildElement( "DCVolts",  objR.DCVolts.ToString() ) ; 
					RECORD += clsXMLUtil.xmlBuildElement( "StrapResistance", objR.StrapResistance.ToString() ) ; 

					
					if ( mblnStoreAdvanced ) {
						ADVANCED = clsXMLUtil.xmlBuildElement( "ROhm", objR.ROhm.ToString() ) ;
						ADVANCED += clsXMLUtil.xmlBuildElement( "Rct", objR.Rct.ToString() ) ;
						ADVANCED += clsXMLUtil.xmlBuildElement( "Cdl", objR.Cdl.ToString() ) ;
						ADVANCED += clsXMLUtil.xmlBuildElement( "Z1", objR.Z1.ToString() ) ;
						ADVANCED += clsXMLUtil.xmlBuildElement( "Z2", objR.Z2.ToString() ) ;
						ADVANCED += clsXMLUtil.xmlBuildElement( "Z3", objR.Z3.ToString() ) ;
						ADVANCED += clsXMLUtil.xmlBuildElement( "Z4", objR.Z4.ToString() ) ;
						// Records without TestParams still get F1–F4, sent as "0", so the receiver
						// always sees four frequency elements.
						if ( objR.TestParams != null ) {
							ADVANCED += clsXMLUtil.xmlBuildElement( "F1", objR.TestParams.Freq1.ToString() ) ;
							ADVANCED += clsXMLUtil.xmlBuildElement( "F2", objR.TestParams.Freq2.ToString() ) ;
							ADVANCED += clsXMLUtil.xmlBuildElement( "F3", objR.TestParams.Freq3.ToString() ) ;
							ADVANCED += clsXMLUtil.xmlBuildElement( "F4", objR.TestParams.Freq4.ToString() ) ;
						} else {
							ADVANCED += clsXMLUtil.xmlBuildElement( "F1", "0" ) ;
							ADVANCED += clsXMLUtil.xmlBuildElement( "F2", "0" ) ;
							ADVANCED += clsXMLUtil.xmlBuildElement( "F3", "0" ) ;
							ADVANCED += clsXMLUtil.xmlBuildElement( "F4", "0" ) ;
						}
						ADVANCED = clsXMLUtil.xmlBuildElement( "ADVANCED", ADVANCED ) ;
					} else {
						ADVANCED = "" ;
					}

					strAll = clsXMLUtil.xmlBuildElement( "RECORD", RECORD + ADVANCED );
					pobjControl.WritePort( strAll ) ;
					
				}
				
				
				// Write footer
				pobjControl.WritePort(" </DATA> </BITE3.DATA> </DATA> </DALLENO.RESPONSE> ");
				
				return true;
			}catch( Exception exErr ){
				utility.LogError( "clsStringTest.SendTestXML", exErr.Message );
				return false;
			}
		}
		
		/// <summary>
		/// Builds BITE3.DATA containing HEADER followed by DATA, with one RECORD per element. Each
		/// call rebuilds the whole string from the current fields, so it always reflects the latest
		/// values.
		/// </summary>
		public string XML{
			
			get {
				
				// HEADER
				string strXML = clsXMLUtil.xmlBuildElement( "CatalogNumber", CatalogNumber ) ;
				strXML += clsXMLUtil.xmlBuildElement( "SerialNumber", SerialNumber ) ;
				strXML += clsXMLUtil.xmlBuildElement( "Version", Version ) ;
				strXML += clsXMLUtil.xmlBuildElement( "Site", Site ) ;
				strXML += clsXMLUtil.xmlBuildElement( "String", String ) ;
				strXML += clsXMLUtil.xmlBuildElement( "GUID", Guid ) ;
				strXML += clsXMLUtil.xmlBuildElement( "Baseline", Baseline.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "WarnPerc", WarnPerc.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "FailPerc", FailPerc.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "ChangePerc", ChangePerc.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "DevPerc", DevPerc.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "TestDate", utility.ToBITE3DateTime( TestDate ) ) ;
				strXML += clsXMLUtil.xmlBuildElement( "TestDateF", TestDateF ) ;
				strXML += clsXMLUtil.xmlBuildElement( "AmbientTemperature", AmbientTemperature ) ;
				strXML += clsXMLUtil.xmlBuildElement( "FloatCurrent", FloatCurrent.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "RippleCurrent", RippleCurrent.ToString() ) ;
				strXML += clsXMLUtil.xmlBuildElement( "Comments", Comments ) ;
				strXML = clsXMLUtil.xmlBuildElement( "HEADER", strXML );
				
				
				// DATA records
				string strData = "";
				string RECORD;
				string ADVANCED ;
				string TestParams ;
				foreach ( stDataRecord objR in mcolRecords ){
					RECORD = clsXMLUtil.xmlBuildElement( "Number", objR.Number ); 
					RECORD += clsXMLUtil.xmlBuildElement( "RecordDateTime",  utility.ToBITE3DateTime( objR.RecordDateTime ) ) ; 
					RECORD += clsXMLUtil.xmlBuildElement( "RecordDateTimeF",  objR.RecordDateTimeF ) ; 
					RECORD += clsXMLUtil.xmlBuildElement( "Impedance",  objR.Impedance.ToString() ) ; 
					RECORD += clsXMLUtil.xmlBuildElement( "DCVolts",  objR.DCVolts.ToString() ) ; 
					RECORD += clsXMLUtil.xmlBuildElement( "StrapResistance", objR.StrapResistance.ToString() ) ; 
					// Frequency is stored here and read back by the setter; the streamed form in
					// SendTestXML omits it.
					RECORD += clsXMLUtil.xmlBuildElement( "Frequency", objR.Frequency.ToString() ) ; 
					
					if ( mblnStoreAdvanced ) {
						ADVANCED = clsXMLUtil.xmlBuildElement( "ROhm", objR.ROhm.ToString() ) ;
						ADVANCED += clsXMLUtil.xmlBuildElement( "Rct", objR.Rct.ToString() ) ;
						ADVANCED += clsXMLUtil.xmlBuildElement( "Cdl", objR.Cdl.ToString() ) ;
						ADVANCED += clsXMLUtil.xmlBuildElement( "Z1", objR.Z1.ToString() ) ;
						ADVANCED += clsXMLUtil.xmlBuildElement( "Z2", objR.Z2.ToString() ) ;
						ADVANCED += clsXMLUtil.xmlBuildElement( "Z3", objR.Z3.ToString() ) ;
						ADVANCED += clsXMLUtil.xmlBuildElement( "Z4", objR.Z4.ToString() ) ;
						ADVANCED = clsXMLUtil.xmlBuildElement( "ADVANCED", ADVANCED ) ;
					} else {
						ADVANCED = "" ;
					}
					// Always empty, so saved files never contain the F1–F4 values that SendTestXML
					// can send.
					TestParams = "";
					strData += clsXMLUtil.xmlBuildElement( "RECORD", RECORD + ADVANCED + TestParams );
					
				}
				strData = clsXMLUtil.xmlBuildElement( "DATA", strData ) ;
				return clsXMLUtil.xmlBuildElement( "BITE3.DATA", strXML + strData ) ;
				
			}

			// Parses a full BITE3.DATA document into this object. Records are appended without
			// clearing mcolRecords, so assigning twice duplicates them. A parse or conversion
			// error is logged together with the whole input text; fields assigned before the error
			// keep their new values.
			set{
				
				
				try{
					XmlDocument objXML = new XmlDocument();
					// With no resolver, external entities and DTDs are not fetched while loading.
					objXML.XmlResolver = null ;
					objXML.LoadXml( value ) ;
					
					// Only the first BITE3.DATA element is used.
					XmlNode objNode = objXML.GetElementsByTagName( "BITE3.DATA").Item(0) ;
				
					// Each header read passes the field's current value as the fallback argument.
					CatalogNumber = clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "CatalogNumber", CatalogNumber ) ;
					SerialNumber = clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "SerialNumber", SerialNumber ) ;
					Version = clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "Version", Version ) ;
					Site = clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "Site", Site ) ;
					String = clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "String", String ) ;
					Guid = clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "GUID", Guid ) ;
					// Convert.ToSingle and ToInt32 use the current culture, as ToString() did when
					// writing, so files round-trip only under the same number format.
					Baseline = Convert.ToSingle( clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "Baseline", Baseline ) ) ;
					WarnPerc = Convert.ToInt32( clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "WarnPerc", WarnPerc ) ) ;
					FailPerc = Convert.ToInt32( clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "FailPerc", FailPerc ) ) ;
					ChangePerc = Convert.ToInt32( clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "ChangePerc", ChangePerc ) ) ;
					DevPerc = Convert.ToInt32( clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "DevPerc", DevPerc ) ) ;
					TestDate = utility.FromBITE3DateTime( clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "TestDate", TestDate ) ) ;
					AmbientTemperature = clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "AmbientTemperature", AmbientTemperature ) ;
					FloatCurrent = Convert.ToSingle( clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "FloatCurrent", FloatCurrent ) ) ;
					RippleCurrent = Convert.ToSingle( clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "RippleCurrent", RippleCurrent ) ) ;
					Comments = clsXMLUtil.xmlReadElementL2( objNode, "HEADER", "Comments", Comments ) ;
					
					
					foreach( XmlNode objTmp in clsXMLUtil.xmlSelectNodes( objNode, "DATA") ){
						stDataRecord objRecord = new stDataRecord() ;
						objRecord.Number = clsXMLUtil.xmlReadElement( objTmp, "Number" ) ;
						objRecord.RecordDateTime = utility.FromBITE3DateTime( clsXMLUtil.xmlReadElement( objTmp, "RecordDateTime" ) ) ;
						// Missing numeric elements fall back to "0" before conversion.
						objRecord.Impedance = Convert.ToSingle( clsXMLUtil.xmlReadElement( objTmp, "Impedance", "0" ) ) ;
						objRecord.DCVolts = Convert.ToSingle( clsXMLUtil.xmlReadElement( objTmp, "DCVolts", "0" ) ) ;
						objRecord.StrapResistance = Convert.ToSingle( clsXMLUtil.xmlReadElement( objTmp, "StrapResistance", "0" ) ) ;
						objRecord.Frequency = Convert.ToSingle( clsXMLUtil.xmlReadElement( objTmp, "Frequency", "0" ) ) ;
						// ADVANCED is optional; without it the record's advanced fields keep
						// whatever a new stDataRecord starts with.
						if ( clsXMLUtil.xmlNodeExists(  objTmp, "ADVANCED" ) ){
							objRecord.ROhm = Convert.ToSingle( clsXMLUtil.xmlReadElementL2( objTmp, "ADVANCED", "ROhm", "0" ) ) ;
							objRecord.Rct = Convert.ToSingle( clsXMLUtil.xmlReadElementL2( objTmp, "ADVANCED", "Rct", "0" ) ) ;
							objRecord.Cdl = Convert.ToSingle( clsXMLUtil.xmlReadElementL2( objTmp, "ADVANCED", "Cdl", "0" ) ) ;
							objRecord.Z1 = Convert.ToSingle( clsXMLUtil.xmlReadElementL2( objTmp, "ADVANCED", "Z1", "0" ) ) ;
							objRecord.Z2 = Convert.ToSingle( clsXMLUtil.xmlReadElementL2( objTmp, "ADVANCED", "Z2", "0" ) ) ;
							objRecord.Z3 = Convert.ToSingle( clsXMLUtil.xmlReadElementL2( objTmp, "ADVANCED", "Z3", "0" ) ) ;
							objRecord.Z4 = Convert.ToSingle( clsXMLUtil.xmlReadElementL2( objTmp, "ADVANCED", "Z4", "0" ) ) ;
						}
						// Records enter in document order; sorting is left to SortByCell or
						// SortByImpedance.
						mcolRecords.Add( objRecord ) ;
					}
					

				}catch( Exception exErr ){
					utility.LogError( "clsStringTest.XML.set (" + value + ")", exErr.Message );
				}
				
				
			}
		}
		
		/// <summary>
		/// ArrayList.Sort() orders by the records' own IComparable implementation. SortOrder is set
		/// first, and because it is static, the last call on any instance decides its value for all
		/// of them.
		/// </summary>
		public void SortByCell(){
			
			SortOrder = 0 ;
			mcolRecords.Sort();		

		}
		public void SortByImpedance(){
			SortOrder = 1 ;
			mcolRecords.Sort();		
		}

		/// <summary>
		/// Static and shared by every clsStringTest; 0 is set by SortByCell and 1 by
		/// SortByImpedance.
		/// </summary>
		public static byte SortOrder;

		
		/// <summary>
		/// Linear search comparing Number strings exactly (so "01" differs from "1"); returns the
		/// first match, or null if none matches. CalcStats uses it on PreviousTest to pair records
		/// across tests.
		/// </summary>
		public stDataRecord RecordByNumber( string pstrNumber ){
			try{
				foreach ( stDataRecord objRecord in mcolRecords ){
					if ( objRecord.Number == pstrNumber )
						return objRecord ;
				}
				return null ;
			}catch( Exception exErr ){
				utility.LogError( "clsStringTest.RecordByNumber", exErr.Message );
				return null ;
			}
		}
		
		
		/// <summary>
		/// The average, maximum and minimum fields are written only by CalcStats, and all six are
		/// reset to 0 at the start of each run.
		/// </summary>
		public float ImpedanceAvg;
		public float ImpedanceMax;
		public float ImpedanceMin;

		public float StrapResistanceAvg ;
		public float StrapResistanceMax ;
		public float StrapResistanceMin ;
			
		/// <summary>
		/// Three passes. First it resets every record's flags and percentages and accumulates min,
		/// max and sum of in-range values, separately for straps and cells. Second it sets
		/// deviation and baseline-variation flags on cells. Third it sets change flags against
		/// PreviousTest. Any exception is logged and leaves the results partly computed.
		/// </summary>
		public void CalcStats(){
			try{
				
				int iStrapCount = 0 ;
				int iCellCount = 0 ;
				ImpedanceAvg = 0 ;
				ImpedanceMax = 0 ;
				ImpedanceMin = 0 ;
				
				StrapResistanceAvg = 0 ;
				StrapResistanceMax = 0 ;
				StrapResistanceMin = 0 ;
			
				foreach ( stDataRecord objR in mcolRecords ){
					objR.PercDev = 0 ;
					objR.PercChange = 0 ;
					objR.PercVar = 0 ;
					objR.Warn = false ;
					objR.Fail = false ;
					objR.ChangeFailed = false ;
					objR.DevFailed = false ;
					if ( objR.IsStrap ){
						if ( ! utility.IsOverRange( objR.StrapResistance ) ) {
							// The running sum is still 0 here only before the first in-range strap
							// (or if earlier ones summed to 0), so that value seeds both Max and
							// Min.
							if ( StrapResistanceAvg == 0 ){
								StrapResistanceMax = objR.StrapResistance ;
								StrapResistanceMin = objR.StrapResistance ;
							}
							if ( objR.StrapResistance > StrapResistanceMax ) StrapResistanceMax = objR.StrapResistance ;
							if ( objR.StrapResistance < StrapResistanceMin ) StrapResistanceMin = objR.StrapResistance ;
							StrapResistanceAvg += objR.StrapResistance ;
							iStrapCount++ ;
						}
					}else{
						if ( ! utility.IsOverRange( objR.Impedance ) ) {
							// Same seeding as for straps: the first in-range impedance becomes
							// both Max and Min.
							if ( ImpedanceAvg == 0 ){
								ImpedanceMax = objR.Impedance ;
								ImpedanceMin = objR.Impedance ;
							}
							if ( objR.Impedance > ImpedanceMax ) ImpedanceMax = objR.Impedance ;
							if ( objR.Impedance < ImpedanceMin ) ImpedanceMin = objR.Impedance ;
							ImpedanceAvg += objR.Impedance ;
							iCellCount++ ;
							
						}
					}
				}
				
				// With no in-range cells the average stays 0; the same holds for straps.
				if ( iCellCount > 0 ){
					ImpedanceAvg /= iCellCount ;
				}
				if ( iStrapCount > 0 ){
					StrapResistanceAvg /= iStrapCount ;
				}
				
				foreach ( stDataRecord objR in mcolRecords ){
					if ( ! objR.IsStrap ){
						if ( ! utility.IsOverRange( objR.Impedance ) ) {
							// Example: ImpedanceAvg 0.50 and Impedance 0.55 give (0.05 × 100) /
							// 0.50 = 10.0. With DevPerc 10 that sets DevFailed, since the test is
							// >=.
							objR.PercDev = (float)Math.Round(( objR.Impedance - ImpedanceAvg ) * 100 / ImpedanceAvg, 1 ) ;
							if ( Math.Abs( objR.PercDev ) >= DevPerc && DevPerc > 0 ) {
								objR.DevFailed = true ;
							}
							// A zero Baseline skips variation entirely, so PercVar stays 0 and
							// neither Warn nor Fail can be set.
							if ( Baseline != 0 ) {
								// Example: Baseline 0.50 and Impedance 0.60 give 20.0. With
								// FailPerc 25 and WarnPerc 15, Fail stays false and Warn becomes
								// true. The else branch makes Fail and Warn mutually exclusive.
								objR.PercVar = (float)Math.Round(( objR.Impedance -  Baseline) * 100 / Baseline, 1 );
								if ( Math.Abs( objR.PercVar ) >= FailPerc && FailPerc > 0 ){
									objR.Fail = true ;
								}else{
									if ( Math.Abs( objR.PercVar ) >= WarnPerc && WarnPerc > 0 ){
										objR.Warn = true ;
									}
								}
							}
						}
					}
				}
			
				// The first access may read the earlier test's file from disk. Later accesses in
				// the loop return the cached object.
				if ( PreviousTest != null ){
					stDataRecord aOldTest ;
					foreach ( stDataRecord objR in mcolRecords ){
						// Records are paired by Number only, so a cell renumbered between tests
						// gets no change value.
						aOldTest = PreviousTest.RecordByNumber( objR.Number ) ;
						if ( aOldTest != null ) {
							if ( objR.IsStrap ){
								// Both readings must be in range. Example: old 0.40 and new 0.44
								// give (0.04 × 100) / 0.40 = 10.0.
								if ( ! utility.IsOverRange( objR.StrapResistance ) && ! utility.IsOverRange( aOldTest.StrapResistance ) ) {
									objR.PercChange = (float)Math.Round(( objR.StrapResistance -
										aOldTest.StrapResistance ) * 100 / aOldTest.StrapResistance, 1 ) ;
								}
							}else{
								if ( ! utility.IsOverRange( objR.Impedance ) && ! utility.IsOverRange( aOldTest.Impedance ) ) {
									objR.PercChange = (float)Math.Round(( objR.Impedance -
										aOldTest.Impedance ) * 100 / aOldTest.Impedance, 1 ) ;
								}
							}
							// When either reading was over range, PercChange stays 0, and with
							// ChangePerc above 0 the flag is not set.
							if ( Math.Abs( objR.PercChange ) >= ChangePerc && ChangePerc > 0 ) {
								objR.ChangeFailed = true ;
							}
						}
					}
				}
			}catch( Exception exErr ){
				utility.LogError( "clsStringTest.CalcStats", exErr.Message );
			}
		}
		/// <summary>
		/// Refuses unless Loaded. The file path is rebuilt from Site, String, TestDate and the
		/// compression flag exactly as SaveStringTest built it, so changing any of these after
		/// loading points at a different file. A missing file is not an error; the folder pruning
		/// still runs.
		/// </summary>
		public bool DeleteStringTest(){
			
			if (!Loaded)
				return false;
			
			string strFilePath = "" ;
			string strDir = "" ;
			string strSiteDir = "" ;
			try{
				
				// An empty Site maps to the "__" folder, matching SaveStringTest.
				if ( Site == "" ){
					strSiteDir = utility.gobjInfo.DataPath + "\\Data\\__";

				}else{
					strSiteDir = utility.gobjInfo.DataPath + "\\Data\\" + Site ;
				}
				strDir = strSiteDir + "\\" + String ;
				strFilePath = strDir + "\\" + utility.ToBITE3DateTime( TestDate ) ;
				if ( mblnWithCompression ){
					strFilePath +=  ".xmlz" ;
				}else{
					strFilePath +=  ".xml" ;
				}

				if ( File.Exists( strFilePath ) ) {
					utility.LogUserAction( "StringTest", "Deleting " + strFilePath ) ;
					File.Delete( strFilePath );
				}
			
				// If there are no other test in strDir, delete it
				DirectoryInfo objDir = new DirectoryInfo( strDir );
				// GetFiles throws when strDir does not exist, which ends in the catch and returns
				// false. The site folder is removed only when it has no subfolders left; the
				// non-recursive Delete throws if loose files remain there.
				if ( objDir.GetFiles().Length <= 0 ){
					objDir.Delete();
					
					// If there are no other strings in this site, delete the site
					objDir = new DirectoryInfo( strSiteDir );
					if ( objDir.GetDirectories().Length <= 0 ){
						objDir.Delete();
					}
					
				}
				return true ;
			}catch( Exception exErr ){
				utility.LogError( "clsStringTest.DeleteStringTest", strFilePath + ", " + strDir + ", " + strSiteDir + " : " + exErr.Message );
				return false ;
			}
			
		}
		// Writes the test into the filesystem as a XML file (with extension xmlz of it's compression is on)
		// Returns true if there are no errors
		public bool SaveStringTest( bool pblnTemp ){
			
			// An empty String refuses to save. A temporary save goes to TmpCreateFiles and leaves
			// Loaded unchanged. A permanent save lands at DataPath\Data\<Site or
			// __>\<String>\<ToBITE3DateTime(TestDate)>.xml or .xmlz.
			string strFilePath = "" ;
			try{
				
				if ( String == "" ){
					return false ;
				}
				if ( !pblnTemp ){
					if ( Site == "" ){
						strFilePath = utility.gobjInfo.DataPath + "\\Data\\__\\" + String ;

					}else{
						strFilePath = utility.gobjInfo.DataPath + "\\Data\\" + Site + "\\" + String ;
					}
					if ( !System.IO.Directory.Exists( strFilePath ) ) {
						// CreateDirectory builds every missing level, including Site and Data.
						System.IO.Directory.CreateDirectory( strFilePath );
					}
					strFilePath += "\\" + utility.ToBITE3DateTime( TestDate ) ;
					if ( mblnWithCompression ){
						strFilePath +=  ".xmlz" ;
					}else{
						strFilePath +=  ".xml" ;
					}
				}else{
					// Temporary tests are stored as per-record files in the tmp directory
					return TmpCreateFiles() ;
				}



				if ( mblnWithCompression ){
					// Creates a new file if it doesn't exist, overrides it if it already exists
					CompressionHelper.WriteCompressedFile( XML, strFilePath );
				}else{
					// Any existing file is deleted and recreated, so a save at the same TestDate
					// overwrites the earlier one.
					FileInfo aFile = new FileInfo( strFilePath);
					if ( aFile.Exists ){
						aFile.Delete();
					}
					StreamWriter objWtr = aFile.CreateText();
					objWtr.WriteLine( XML ) ;
					objWtr.Close();
				}
				// Marks the test as backed by a file, which DeleteStringTest requires.
				Loaded = true ;
				return true ;

			}catch( Exception exErr ){
				utility.LogError( "clsStringTest.SaveStringTest", strFilePath + " : " + exErr.Message );
				return false;
			}

		}

		// Reads the string file.
		// Reads a compressed file if the extension is xmlz
		// Updates XML
		// Returns true if everything is okay, false if file not found or string
		// corrupted.
		private bool ReadStringTest( string pstrFile ){
			// Remembers compression from the extension (compared case-sensitively) so that later
			// saves and deletes use the same extension. Text of 5 characters or fewer returns
			// false without touching any field. A malformed document still returns true, because
			// the XML setter logs its own errors instead of throwing.
			try{
				System.IO.FileInfo objFile = new System.IO.FileInfo( pstrFile );
				if ( ! objFile.Exists ) {
					utility.LogError( "clsStringTest.ReadStringTest", pstrFile + " not found." );
					return false;
				}
				mblnWithCompression = ( objFile.Extension == ".xmlz" );
				
				string strText = "" ;
				if ( objFile.Extension == ".xmlz" ){
					strText = CompressionHelper.GetUncompressedFile( pstrFile );
				}else{
					System.IO.StreamReader objRdr = objFile.OpenText() ;
					strText = objRdr.ReadToEnd() ;
					objRdr.Close();
				}
				
				if ( strText.Length > 5 ){
					XML = strText ;
				}else{
					return false;
				}
				return true;
			}catch( Exception exErr ){
				utility.LogError( "clsStringTest.ReadStringTest", exErr.Message );
				return false ;
			}
		}

		
		// # # # # # # # # # # # # # # # # # # # # # # # # # # # # 
		// TMP TEST - These are test not stored yet, but in the "tmp" directory
		// # # # # # # # # # # # # # # # # # # # # # # # # # # # # 


		public static bool TmpExists(){
			try{
				// The tmp area lives under gobjInfo.Location, while saved tests live under
				// DataPath.
				return Directory.Exists( utility.gobjInfo.Location + "\\Data\\tmp" ) ;
			}catch( Exception exErr ){
				utility.LogError( "clsStringTest.TmpExists", exErr.Message );
				return false ;
			}
		}

		// Loads a test from tmp directory
		// Uses XML (without lines and spaces)
		// Returns true if there are no errors
		// Returns false if test doesn't exist, xml is malformed, or other error
		public bool TmpLoadTest(){
			// The header is read by child position, not by element name, so it depends on the
			// exact order written by TmpCreateFiles and TmpModifyRecord. Position 12 (TestDateF)
			// is skipped.
			try{
				// Header
				
				string strFile = utility.gobjInfo.Location + "\\Data\\tmp\\tmp.xml" ;
				if ( File.Exists( strFile ) ) {
					
					
					string strXML = "" ;
				
					System.IO.FileInfo objFile = new System.IO.FileInfo( strFile );
					StreamReader objRdr = objFile.OpenText() ;
					strXML = objRdr.ReadToEnd() ;
					objRdr.Close();
					
					XmlDocument objXML = new XmlDocument();
					objXML.XmlResolver = null ;
					objXML.LoadXml( strXML ) ;
					
					XmlNode objNode = objXML.GetElementsByTagName( "HEADER").Item(0) ;
				
				
					CatalogNumber = objNode.ChildNodes.Item( 0 ).InnerText ;
					SerialNumber = objNode.ChildNodes.Item( 1 ).InnerText ;
					Version = objNode.ChildNodes.Item( 2 ).InnerText ;
					Site = objNode.ChildNodes.Item( 3 ).InnerText ;
					String = objNode.ChildNodes.Item( 4 ).InnerText ;
					Guid = objNode.ChildNodes.Item( 5 ).InnerText ;
					Baseline = Convert.ToSingle( objNode.ChildNodes.Item( 6 ).InnerText );
					WarnPerc = Convert.ToInt32( objNode.ChildNodes.Item( 7 ).InnerText );
					FailPerc = Convert.ToInt32( objNode.ChildNodes.Item( 8 ).InnerText ) ;
					ChangePerc = Convert.ToInt32( objNode.ChildNodes.Item( 9 ).InnerText );
					DevPerc = Convert.ToInt32( objNode.ChildNodes.Item( 10 ).InnerText );
					TestDate = utility.FromBITE3DateTime( objNode.ChildNodes.Item( 11 ).InnerText );
					AmbientTemperature = objNode.ChildNodes.Item( 13 ).InnerText ;
					FloatCurrent = Convert.ToSingle( objNode.ChildNodes.Item( 14 ).InnerText );
					RippleCurrent = Convert.ToSingle( objNode.ChildNodes.Item( 15 ).InnerText );
					Comments = objNode.ChildNodes.Item( 16 ).InnerText ;
					
					// Records
					bool bDone = false ;
					// The probe starts at "0A". A found file loads and advances to the next name
					// through NextTest(…, false). A missing file ends the loop only if it was a
					// cell number (no trailing letter); otherwise it jumps to the next cell.
					// Loading therefore stops at the first absent cell-numbered file.
					string strCur = "0A" ;
					while ( ! bDone ){
						strFile = utility.gobjInfo.Location + "\\Data\\tmp\\tmp" + strCur + ".xml" ;
						if ( File.Exists( strFile ) ) {
							
							strXML = "" ;
				
							System.IO.FileInfo objRecord = new System.IO.FileInfo( strFile );
							System.IO.StreamReader objRdr2 = objRecord.OpenText() ;
							strXML = objRdr2.ReadToEnd() ;
							objRdr2.Close();
					
							objXML = new XmlDocument();
							objXML.XmlResolver = null ;
							objXML.LoadXml( strXML ) ;
					
							// Position 2 (RecordDateTimeF) is skipped and position 6 is Frequency,
							// following the element order in TmpCreateFiles.
							objNode = objXML.GetElementsByTagName( "RECORD").Item(0) ;
						
							stDataRecord objR = new stDataRecord() ;
							objR.Number = objNode.ChildNodes.Item( 0 ).InnerText ;
							objR.RecordDateTime = utility.FromBITE3DateTime( objNode.ChildNodes.Item( 1 ).InnerText );
							objR.Impedance = Convert.ToSingle( objNode.ChildNodes.Item( 3 ).InnerText ) ;
							objR.DCVolts = Convert.ToSingle( objNode.ChildNodes.Item( 4 ).InnerText ) ;
							objR.StrapResistance = Convert.ToSingle( objNode.ChildNodes.Item( 5 ).InnerText );
							objR.Frequency = Convert.ToSingle( objNode.ChildNodes.Item( 6 ).InnerText ) ;
							mcolRecords.Add( objR );
							
							strCur = NextTest( strCur, false );
						}else{
							// The test is done unless we just loaded a strap
							bDone = IsCell( strCur );
							// Get the next test
							strCur = NextTest( strCur, true );
						}
	
					}
					
					
					
				}else{
					return false ;
				}
				return true ;
			}catch( Exception exErr ){
				utility.LogError( "clsStringTest.TmpLoadTest", exErr.Message );
				return false ;
			}
		}
		
		// Stores a string test (in tmp directory) including header
		// and all records. Uses the class ALL strignt info like header.cell number.
		public bool TmpCreateFiles(){
			try {
				string strDir = utility.gobjInfo.Location + "\\Data\\tmp";
				if ( ! Directory.Exists( strDir ) ) {
					Directory.CreateDirectory( strDir );
				}

				string strFile = strDir + "\\tmp.xml" ;
				
				// Element order here must match the fixed positions TmpLoadTest reads.
				string strXML = "<HEADER>";
				strXML = strXML + "<CatalogNumber>" + CatalogNumber + "</CatalogNumber>" ;
				strXML = strXML + "<SerialNumber>" + SerialNumber + "</SerialNumber>";
				strXML = strXML + "<Version>" + Version + "</Version>";
				strXML = strXML + "<Site>" + Site + "</Site>" ;
				strXML = strXML + "<String>" + String + "</String>" ;
				strXML = strXML + "<GUID>" + Guid + "</GUID>" ;
				strXML = strXML + "<Baseline>" + Baseline.ToString() + "</Baseline>" ;
				strXML = strXML + "<WarnPerc>" + WarnPerc.ToString() + "</WarnPerc>" ;
				strXML = strXML + "<FailPerc>" + FailPerc.ToString() + "</FailPerc>" ;
				strXML = strXML + "<ChangePerc>" + ChangePerc.ToString() + "</ChangePerc>" ;
				strXML = strXML + "<DevPerc>" + DevPerc.ToString() + "</DevPerc>" ;
				strXML = strXML + "<TestDate>" + utility.ToBITE3DateTime( TestDate ) + "</TestDate>" ;
				strXML = strXML + "<TestDateF>" + TestDateF + "</TestDateF>" ;
				strXML = strXML + "<AmbientTemperature>" + AmbientTemperature + "</AmbientTemperature>";
				strXML = strXML + "<FloatCurrent>" + FloatCurrent.ToString() + "</FloatCurrent>" ;
				strXML = strXML + "<RippleCurrent>" + RippleCurrent.ToString() + "</RippleCurrent>" ;
				strXML = strXML + "<Comments>" + Comments + "</Comments>" ;
				strXML += "</HEADER>";

				System.IO.FileInfo objFile = new System.IO.FileInfo( strFile );
					if ( objFile.Exists ){
						objFile.Delete();
					}
				StreamWriter objWtr = objFile.CreateText();
				objWtr.WriteLine( strXML ) ;
				objWtr.Close();

						
				for ( int i=0; i<mcolRecords.Count; i++){
					strFile = strDir + "\\tmp" + ((stDataRecord)mcolRecords[i]).Number + ".xml";
					
					strXML = "<RECORD>";
					strXML = strXML + "<Number>" + ((stDataRecord)mcolRecords[i]).Number + "</Number>" ;
					strXML = strXML + "<RecordDateTime>" + utility.ToBITE3DateTime( ( (stDataRecord)mcolRecords[i]).RecordDateTime ) + "</RecordDateTime>" ;
					strXML = strXML + "<RecordDateTimeF>" + ( (stDataRecord)mcolRecords[i]).RecordDateTimeF + "</RecordDateTimeF>" ;
					strXML = strXML + "<Impedance>" + ( (stDataRecord)mcolRecords[i]).Impedance.ToString() + "</Impedance>" ;
					strXML = strXML + "<DCVolts>" + ( (stDataRecord)mcolRecords[i]).DCVolts.ToString() + "</DCVolts>" ;
					strXML = strXML + "<StrapResistance>" + ( (stDataRecord)mcolRecords[i]).StrapResistance.ToString() + "</StrapResistance>" ;
					strXML = strXML + "<Frequency>" + ( (stDataRecord)mcolRecords[i]).Frequency.ToString() + "</Frequency>" ;
					strXML += "</RECORD>";

					objFile = new System.IO.FileInfo( strFile );
						if ( objFile.Exists ){
							objFile.Delete();
						}
					objWtr = objFile.CreateText();
					objWtr.WriteLine( strXML ) ;
					objWtr.Close();

				}
				return true ;
			}catch( Exception exErr ) {
				utility.LogError( "clsStringTest.TmpCreateFiles", exErr.Message );
				return false ;
			}
		}
		
		
		// Delete all tests in tmp
		public static void TmpDeleteAll(){
			try{
				// Recursive delete of the whole tmp area. A missing folder throws, and the error
				// is logged.
				System.IO.Directory.Delete( utility.gobjInfo.Location + "\\Data\\tmp", true );
			}catch( Exception exErr ){
				utility.LogError("clsStringTest.TmpDeleteAll 1st", exErr.Message ) ;
			}
		}
		
		// Occurs when performing a test after selecting a string, so the cell number is not set
		// signals teh startof a new test.
		public void TmpAddRecord( string strNumber ){
			// Delegates to TmpModifyRecord, which already catches its own errors.
			try{
				TmpModifyRecord( strNumber ) ;
			}catch( Exception exErr){
				utility.LogError("clsStringTest.TmpAddRecord 2nd", exErr.Message ) ;
			}
		}
		
		// Add or modify a record or the header to a temp test
		// Writes the record from the object
		// Pass in a null string to store the header
		public void TmpModifyRecord( string strNumber ){
			// The header branch is taken for an empty string, which makes the file name tmp.xml,
			// and only that branch creates the tmp folder. A record number not found in
			// mcolRecords leaves strXML empty, and the file is still rewritten holding just a line
			// break.
			try {
				string strDir = utility.gobjInfo.Location + "\\Data\\tmp";
				string strFile = strDir + "\\tmp" + strNumber + ".xml" ;
				string strXML = "" ;
				if ( strNumber == "" ){
					
					strXML = "<HEADER>";
					strXML = strXML + "<CatalogNumber>" + CatalogNumber + "</CatalogNumber>" ;
					strXML = strXML + "<SerialNumber>" + SerialNumber + "</SerialNumber>";
					strXML = strXML + "<Version>" + Version + "</Version>";
					strXML = strXML + "<Site>" + Site + "</Site>" ;
					strXML = strXML + "<String>" + String + "</String>" ;
					strXML = strXML + "<GUID>" + Guid + "</GUID>" ;
					strXML = strXML + "<Baseline>" + Baseline.ToString() + "</Baseline>" ;
					strXML = strXML + "<WarnPerc>" + WarnPerc.ToString() + "</WarnPerc>" ;
					strXML = strXML + "<FailPerc>" + FailPerc.ToString() + "</FailPerc>" ;
					strXML = strXML + "<ChangePerc>" + ChangePerc.ToString() + "</ChangePerc>" ;
					strXML = strXML + "<DevPerc>" + DevPerc.ToString() + "</DevPerc>" ;
					strXML = strXML + "<TestDate>" + utility.ToBITE3DateTime( TestDate ) + "</TestDate>" ;
					strXML = strXML + "<TestDateF>" + TestDateF + "</TestDateF>" ;
					strXML = strXML + "<AmbientTemperature>" + AmbientTemperature + "</AmbientTemperature>";
					strXML = strXML + "<FloatCurrent>" + FloatCurrent.ToString() + "</FloatCurrent>" ;
					strXML = strXML + "<RippleCurrent>" + RippleCurrent.ToString() + "</RippleCurrent>" ;
					strXML = strXML + "<Comments>" + Comments + "</Comments>" ;
					strXML += "</HEADER>";
					
					if ( !Directory.Exists( strDir ) ) {
						Directory.CreateDirectory( strDir );
					}
				}else {
					int iIndex = NumberToIndex( strNumber ) ;
					if ( iIndex >= 0 ){
						strXML = "<RECORD>";
						strXML = strXML + "<Number>" + ((stDataRecord)mcolRecords[iIndex]).Number + "</Number>" ;
						strXML = strXML + "<RecordDateTime>" + utility.ToBITE3DateTime( ( (stDataRecord)mcolRecords[iIndex]).RecordDateTime ) + "</RecordDateTime>" ;
						strXML = strXML + "<RecordDateTimeF>" + ( (stDataRecord)mcolRecords[iIndex]).RecordDateTimeF + "</RecordDateTimeF>" ;
						strXML = strXML + "<Impedance>" + ( (stDataRecord)mcolRecords[iIndex]).Impedance.ToString() + "</Impedance>" ;
						strXML = strXML + "<DCVolts>" + ( (stDataRecord)mcolRecords[iIndex]).DCVolts.ToString() + "</DCVolts>" ;
						strXML = strXML + "<StrapResistance>" + ( (stDataRecord)mcolRecords[iIndex]).StrapResistance.ToString() + "</StrapResistance>" ;
						strXML = strXML + "<Frequency>" + ( (stDataRecord)mcolRecords[iIndex]).Frequency.ToString() + "</Frequency>" ;
						strXML += "</RECORD>";
					}
				}
				


				System.IO.FileInfo objFile = new System.IO.FileInfo( strFile );
					if ( objFile.Exists ){
						objFile.Delete();
					}



				StreamWriter objWtr = objFile.CreateText();
				objWtr.WriteLine( strXML ) ;
				objWtr.Close();
				
			}catch( Exception exErr) {
				utility.LogError( "clsStringTest.TmpModifyRecord In", exErr.Message );
			}
		}
		
		// Delete a record or the header in the temp test
		// Doesn't delete the entire directory yet. That's by design.
		// ( So we can load the test form the directory if needed )
		public void TmpDeleteRecord( string strNumber ){
			try {
				// File.Delete does not throw for a missing file. Passing "" removes the header
				// file tmp.xml. The in-memory record is untouched.
				System.IO.File.Delete( utility.gobjInfo.Location + "\\Data\\tmp\\tmp" + strNumber + ".xml" ) ;
			}catch( Exception exErr){
				utility.LogError( "clsStringTest.TmpDeleteRecord1", exErr.Message );
			}
		}
		
		// Deletes a record in teh temp test
		public void TmpDeleteRecord( int iIndex ){
			try {
				// An out-of-range index throws inside IndexToNumber, and the error is logged here.
				// mcolRecords is not changed.
				TmpDeleteRecord( IndexToNumber( iIndex ) );
			}catch( Exception exErr){
				utility.LogError( "clsStringTest.TmpDeleteRecord2", exErr.Message ) ;
			}
		}
		
		// Returns the next test (used in TmpLoadTest to load all tests from a certain cell and the strap
		// if toStrap is false, we just want the next test
		// otherwise, this is the signal to start a test at the next cell.
		private string NextTest( string strPrev, bool bToCell ){
			
			// Splits strPrev into a number and a trailing-letter suffix. Example: "12B" gives
			// number "12" and suffix "B"; "12" gives number "12" with no suffix. An empty or
			// number-less input returns "1" when moving to a cell, else "0A". Moving to a cell, or
			// sitting on suffix "Z", returns stDataRecord.IncrementCell(number); otherwise it
			// returns number + IncrementStrap(suffix).
			string strNum = "" ;
			string strSuffix = "" ;
			if ( strPrev.Length > 0 ){
				strSuffix = strPrev.Substring( strPrev.Length - 1, 1 );
				// Convert.ToChar needs a one-character string, which Substring of length 1
				// guarantees.
				if ( char.IsLetter( System.Convert.ToChar( strSuffix) ) ){
					strNum = strPrev.Substring( 0, strPrev.Length - 1 );
				}else{
					// No strap
					strNum = strPrev ;
					strSuffix = "" ;
				}
			}
			
			if ( strNum == "" ){
				// Beginning
				if ( bToCell ){
					return "1" ;
				}else {
					return "0A" ;
				}
			}else{
				if ( bToCell || ( strSuffix == "Z" ) ) {
					return stDataRecord.IncrementCell( strNum );
				}else{
					return strNum + stDataRecord.IncrementStrap( strSuffix ) ;
				}
			}

		}
		
		
		// Returns true if the string passed in is a cell (a strap is a character after a digit)
		private bool IsCell( string strTest ){
			// A trailing letter marks a strap; anything else, including an empty string, counts as
			// a cell.
			if ( strTest.Length > 0 ){
				if ( char.IsLetter( System.Convert.ToChar( strTest.Substring( strTest.Length - 1, 1) ) ) ){
					return false ;
				}else{
					return true ;
				}
			}else{
				return true ;
			}
		}

		// Returns the index in the collection of a particular cell number
		// Returns -1 if not found
		private int NumberToIndex( string strNumber ){
				
			// Returns the position of the first record whose Number matches exactly;
			// TmpModifyRecord treats -1 as "write nothing".
			for ( int i=0; i<mcolRecords.Count; i++){
				if ( ( (stDataRecord)mcolRecords[i]).Number == strNumber ){
					return i;
				}
			}
			return -1 ;
		}
		
		// Returns the cell number for a particular position in the collection
		private string IndexToNumber( int iIndex ){
			// No bounds check; an invalid index throws ArgumentOutOfRangeException to the caller.
			return ( (stDataRecord)mcolRecords[iIndex]).Number ;
		}
	}
}
