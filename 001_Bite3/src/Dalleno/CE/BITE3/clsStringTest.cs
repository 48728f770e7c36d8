/*
 * Holds one impedance test of a battery string: header values, per-cell and per-strap records in
 * mcolRecords, and the statistics derived from them. A test is built either from a clsString, from
 * a saved .xml or .xmlz file, or from the scratch files in the tmp folder. All three routes end in
 * the same public fields. Results go out as XML in one of three ways: to a per-site, per-string
 * folder as one file per test, streamed through a DallenoControl port, or spread over one tmp file
 * per record while a test is in progress. CalcStats compares each record with the test average,
 * the configured Baseline and the matching record of the previous saved test of the same site and
 * string, which PreviousTest finds through utility.gobjConfigStrings.AllTests.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml; 
using Microsoft.Win32; 
using Microsoft.Win32.SafeHandles; 
using System.Runtime.InteropServices; 
using Dalleno.CE.Control; 
using System.Windows.Forms;
using Dalleno.CE.DataAccess; 

namespace Dalleno.CE.BITE3 
{
    /// <summary>
    /// Almost every member reads paths, instrument identity or date formats from utility.gobjInfo,
    /// so that object must be set up before any instance is built.
    /// </summary>
    public class clsStringTest
    {
        public string CatalogNumber;
        public string SerialNumber;
        public string Version;
        public string Site;
        /// <summary>
        /// The string's name within Site; together with Site it picks the folder a test is saved in
        /// and the history PreviousTest searches.
        /// </summary>
        public string String;
        public string Guid;
        /// <summary>
        /// Reference impedance for the Warn and Fail checks in CalcStats; a value of 0 switches
        /// those checks off.
        /// </summary>
        public float Baseline;
        /// <summary>
        /// Percent limits used by CalcStats; each check runs only when its limit is above 0.
        /// </summary>
        public int WarnPerc;
        public int FailPerc;
        public int ChangePerc;
        public int DevPerc;
        public DateTime TestDate;
        public string AmbientTemperature;
        public float FloatCurrent;
        public float RippleCurrent;
        public string Comments;
        /// <summary>
        /// Holds stDataRecord items, one per measured cell or strap, keyed by their Number string;
        /// every reader and writer in this class casts its items to stDataRecord.
        /// </summary>
        public ArrayList mcolRecords;
        /// <summary>
        /// Cache behind PreviousTest; it stays null until a matching earlier test has been found
        /// and loaded.
        /// </summary>
        private clsStringTest mobjPreviousTest;
        /// <summary>
        /// Set only by ReadStringTest from the file extension, so that SaveStringTest and
        /// DeleteStringTest use the same .xml or .xmlz name the test was read from; new tests are
        /// never compressed.
        /// </summary>
        private bool mblnWithCompression;
        /// <summary>
        /// When true, the ROhm, Rct, Cdl and Z1 to Z4 values of each record are written inside an
        /// ADVANCED element.
        /// </summary>
        public bool mblnStoreAdvanced;
        /// <summary>
        /// True after a successful read or a final save; DeleteStringTest refuses to act while it
        /// is false.
        /// </summary>
        public bool Loaded;

        /// <summary>
        /// Static, so setting it through SortByCell or SortByImpedance on one test changes the
        /// value every instance sees.
        /// </summary>
        public static byte SortOrder;
        
        /// <summary>
        /// Loads the nearest earlier test lazily, on first use, and keeps it for later calls; when
        /// no candidate exists the scan is repeated on every access and null is returned.
        /// </summary>
        public clsStringTest PreviousTest
        {
            get
            {
                if (mobjPreviousTest == null)
                {
                    // Candidates must be dated after this floor and before this test's own
                    // TestDate, so the test itself and anything later are skipped.
                    DateTime dtmMinDate = DateTime.Parse("1/1/1990");
                    string strPreviousFile = "";

                    // Among matching stubs the last one met in AllTests order wins, because each
                    // match overwrites strPreviousFile; the result is the latest earlier test only
                    // if AllTests is in date order.
                    foreach (clsStringTestStub objTest in utility.gobjConfigStrings.AllTests)
                    {
                        if (objTest.Site == Site && objTest.String == String)
                        {
                            if (objTest.TestDate > dtmMinDate && objTest.TestDate < TestDate)
                            {
                                strPreviousFile = objTest.FilePath;
                            }
                        }
                    }

                    // Reading goes through the file constructor, so a path containing "tmp" would
                    // load the tmp scratch files instead.
                    if (strPreviousFile != "") 
                        mobjPreviousTest = new clsStringTest(strPreviousFile);
                }
                return mobjPreviousTest;
            }
        }



        /// <summary>
        /// Date in the user's chosen format from the mcolDateFormatItems lookup, followed by a
        /// 24-hour time, so 14:05 prints as "14:05" whatever the date format.
        /// </summary>
        public string TestDateF
        {
            get{ return TestDate.ToString((string)(utility.gobjInfo.mcolDateFormatItems[utility.gobjInfo.DateFormat])) + " " + TestDate.ToString("HH:mm"); }
        }

        public string TestDateD
        {
            get{ return TestDate.ToString((string)(utility.gobjInfo.mcolDateFormatItems[utility.gobjInfo.DateFormat])); }
        }
        
        public string TestDateT
        {
            get{ return TestDate.ToString("HH:mm"); }
        }

        /// <summary>
        /// Filled by CalcStats; impedance figures come only from non-strap records and
        /// strap-resistance figures only from strap records, and all six are 0 when no usable value
        /// exists.
        /// </summary>
        public float ImpedanceAvg;
        public float ImpedanceMax;
        public float ImpedanceMin;
        public float StrapResistanceAvg;
        public float StrapResistanceMax;
        public float StrapResistanceMin;

        /// <summary>
        /// Starts an empty test stamped with the current time and the instrument's identity, and
        /// makes sure the Data folder exists under DataPath.
        /// </summary>
        public clsStringTest()
        {
            Comments = "";
            Guid = "";
            AmbientTemperature = "";
            FloatCurrent = 0;
            RippleCurrent = 0;
            Site = "";
            String = "";
            mobjPreviousTest = null;
            Loaded = false;
            mcolRecords = new ArrayList();
            TestDate = DateTime.Now;
            mblnWithCompression = false;
            mblnStoreAdvanced = false;
            Version = utility.gobjInfo.InstrVersion;
            SerialNumber = utility.gobjInfo.SerialNumber;
            CatalogNumber = utility.gobjInfo.Catalog; 
            // Only this constructor and the clsString one create the Data folder; the file
            // constructor assumes the file already exists.
            DirectoryInfo objDir = new DirectoryInfo(utility.gobjInfo.DataPath + @"\Data"); 
            if (!objDir.Exists) objDir.Create();  
        }
        
        /// <summary>
        /// Loads a saved test; Loaded reports whether reading succeeded, and the other fields keep
        /// their defaults when it fails.
        /// </summary>
        public clsStringTest(string pstrFile)
        {
            Comments = "";
            Guid = "";
            AmbientTemperature = "";
            FloatCurrent = 0;
            RippleCurrent = 0;
            Site = "";
            String = "";
            mobjPreviousTest = null;
            Loaded = false;
            mcolRecords = new ArrayList();
            TestDate = DateTime.Now;
            mblnWithCompression = false;
            mblnStoreAdvanced = false;
            Version = utility.gobjInfo.InstrVersion;
            SerialNumber = utility.gobjInfo.SerialNumber;
            CatalogNumber = utility.gobjInfo.Catalog; 
            // Any path with "tmp" after its first character is treated as a request for the
            // scratch files, and the path itself is then ignored; a path starting with "tmp" goes
            // to ReadStringTest.
            if(pstrFile.IndexOf("tmp") > 0)
                Loaded = TmpLoadTest(); 
            else
                Loaded = ReadStringTest(pstrFile); 
        }


        /// <summary>
        /// Prepares a new test for the given string, copying its name, GUID, Baseline and all four
        /// percent limits. Comments is not set here, so it stays null until assigned.
        /// </summary>
        public clsStringTest(clsString pstString)
        {
            mobjPreviousTest = null;
            Loaded = false;
            mcolRecords = new ArrayList();
            AmbientTemperature = "";
            FloatCurrent = 0;
            RippleCurrent = 0;
            TestDate = DateTime.Now;
            mblnWithCompression = false;
            mblnStoreAdvanced = false;
            
            Version = utility.gobjInfo.InstrVersion;
            SerialNumber = utility.gobjInfo.SerialNumber;
            CatalogNumber = utility.gobjInfo.Catalog;
            Site = pstString.Site;
            String = pstString.Name;
            Guid = pstString.GUID;
            Baseline = pstString.Baseline;
            WarnPerc = pstString.WarnPerc;
            FailPerc = pstString.FailPerc;
            ChangePerc = pstString.ChangePerc;
            DevPerc = pstString.DevPerc;
           
            DirectoryInfo objDir = new DirectoryInfo(utility.gobjInfo.DataPath + @"\Data"); 
            if (!objDir.Exists) objDir.Create(); 
        }  

        /// <summary>
        /// Streams the test over the control port in pieces instead of building one string, wrapped
        /// in a DALLENO.RESPONSE envelope for the DATA_GETFILE command. Returns false for a null
        /// control or any exception; by then the port has already received whatever was written.
        /// </summary>
        public bool SendTestXML(DallenoControl pobjControl)
        {
            string strText, strTemp;
            try
            {
                
                if (pobjControl == null) return false;
                // The opening tags written here are closed together by the final WritePort, so the
                // pieces in between must keep this nesting.
                pobjControl.WritePort("<DALLENO.RESPONSE> <CMD>DATA_GETFILE</CMD> <ERROR>0</ERROR> <DATA> <BITE3.DATA>");          
 
                strText = clsXMLUtil.xmlBuildElement("CatalogNumber", CatalogNumber);
                strText += clsXMLUtil.xmlBuildElement("SerialNumber", SerialNumber);
                strText += clsXMLUtil.xmlBuildElement("Version", Version);
                strText += clsXMLUtil.xmlBuildElement("Site", Site);
                strText += clsXMLUtil.xmlBuildElement("String", String);
                strText += clsXMLUtil.xmlBuildElement("GUID", Guid);
                strText += clsXMLUtil.xmlBuildElement("Baseline", Baseline.ToString());
                strText += clsXMLUtil.xmlBuildElement("WarnPerc", WarnPerc.ToString());
                strText += clsXMLUtil.xmlBuildElement("FailPerc", FailPerc.ToString());
                strText += clsXMLUtil.xmlBuildElement("ChangePerc", ChangePerc.ToString());
                strText += clsXMLUtil.xmlBuildElement("DevPerc", DevPerc.ToString());
                // TestDate goes out in the BITE3 date-time form that FromBITE3DateTime reads back;
                // TestDateF is a display copy only and is never parsed on load.
                strText += clsXMLUtil.xmlBuildElement("TestDate", utility.ToBITE3DateTime(TestDate));
                strText += clsXMLUtil.xmlBuildElement("TestDateF", TestDateF);
                strText += clsXMLUtil.xmlBuildElement("AmbientTemperature", AmbientTemperature);
                strText += clsXMLUtil.xmlBuildElement("FloatCurrent", FloatCurrent.ToString());
                strText += clsXMLUtil.xmlBuildElement("RippleCurrent", RippleCurrent.ToString());
                strText += clsXMLUtil.xmlBuildElement("Comments", Comments);

                pobjControl.WritePort(clsXMLUtil.xmlBuildElement("HEADER", strText));
                pobjControl.WritePort(" <DATA> ");

                // Unlike the XML property, this record layout has no Frequency element, but its
                // ADVANCED block adds the four test frequencies F1 to F4.
                foreach (stDataRecord data in mcolRecords)
                {
                    
                    strText = clsXMLUtil.xmlBuildElement("Number", data.Number);
                    strText += clsXMLUtil.xmlBuildElement("RecordDateTime", utility.ToBITE3DateTime(data.RecordDateTime));
                    strText += clsXMLUtil.xmlBuildElement("RecordDateTimeF", data.RecordDateTimeF);
                    strText += clsXMLUtil.xmlBuildElement("Impedance", data.Impedance.ToString());
                    strText += clsXMLUtil.xmlBuildElement("DCVolts", data.DCVolts.ToString());
                    strText += clsXMLUtil.xmlBuildElement("StrapResistance", data.StrapResistance.ToString());

                    if (mblnStoreAdvanced)
                    {
                        strTemp = clsXMLUtil.xmlBuildElement("ROhm", data.ROhm.ToString());
                        strTemp += clsXMLUtil.xmlBuildElement("Rct", data.Rct.ToString());
                        strTemp += clsXMLUtil.xmlBuildElement("Cdl", data.Cdl.ToString());
                        strTemp += clsXMLUtil.xmlBuildElement("Z1", data.Z1.ToString());
                        strTemp += clsXMLUtil.xmlBuildElement("Z2", data.Z2.ToString());
                        strTemp += clsXMLUtil.xmlBuildElement("Z3", data.Z3.ToString());
                        strTemp += clsXMLUtil.xmlBuildElement("Z4", data.Z4.ToString());
                        // A record without TestParams still sends F1 to F4, each as "0", so the
                        // receiver always sees the same element set.
                        if (data.TestParams != null)
                        {
                            strTemp += clsXMLUtil.xmlBuildElement("F1", data.TestParams.Freq1.ToString());
                            strTemp += clsXMLUtil.xmlBuildElement("F2", data.TestParams.Freq2.ToString());
                            strTemp += clsXMLUtil.xmlBuildElement("F3", data.TestParams.Freq3.ToString());
                            strTemp += clsXMLUtil.xmlBuildElement("F4", data.TestParams.Freq4.ToString());
                        }
                        else
                        {
                            strTemp += clsXMLUtil.xmlBuildElement("F1", "0");
                            strTemp += clsXMLUtil.xmlBuildElement("F2", "0");
                            strTemp += clsXMLUtil.xmlBuildElement("F3", "0");
                            strTemp += clsXMLUtil.xmlBuildElement("F4", "0");
                        }


                        // The advanced values are wrapped only after all of them, F1 to F4
                        // included, have been collected.
                        strTemp = clsXMLUtil.xmlBuildElement("ADVANCED", strTemp);
                    }
                    else
                        strTemp = "";

                    // With mblnStoreAdvanced false, strTemp is empty and the record holds only the
                    // basic six elements.
                    pobjControl.WritePort(clsXMLUtil.xmlBuildElement("RECORD", strText + strTemp));
                }


                pobjControl.WritePort(" </DATA> </BITE3.DATA> </DATA> </DALLENO.RESPONSE> ");
                return true;
                
            }
            catch(Exception ex)
            {
                utility.LogError("clsStringTest.SendTestXML", ex.Message);
                return false;
            }


        }

        /// <summary>
        /// Full XML form of the test as written to disk: BITE3.DATA holding a HEADER and a DATA
        /// element with one RECORD per item in mcolRecords. The setter reads the same layout back.
        /// </summary>
        public string XML
        {
            get
            {

                // strTemp3 is always empty and adds nothing to a record.
                string strText, strTemp, strRecord, strTemp2, strTemp3;

                strText = clsXMLUtil.xmlBuildElement("CatalogNumber", CatalogNumber);
                strText += clsXMLUtil.xmlBuildElement("SerialNumber", SerialNumber);
                strText += clsXMLUtil.xmlBuildElement("Version", Version);
                strText += clsXMLUtil.xmlBuildElement("Site", Site);
                strText += clsXMLUtil.xmlBuildElement("String", String);
                strText += clsXMLUtil.xmlBuildElement("GUID", Guid);
                strText += clsXMLUtil.xmlBuildElement("Baseline", Baseline.ToString());
                strText += clsXMLUtil.xmlBuildElement("WarnPerc", WarnPerc.ToString());
                strText += clsXMLUtil.xmlBuildElement("FailPerc", FailPerc.ToString());
                strText += clsXMLUtil.xmlBuildElement("ChangePerc", ChangePerc.ToString());
                strText += clsXMLUtil.xmlBuildElement("DevPerc", DevPerc.ToString());
                strText += clsXMLUtil.xmlBuildElement("TestDate", utility.ToBITE3DateTime(TestDate));
                strText += clsXMLUtil.xmlBuildElement("TestDateF", TestDateF);
                strText += clsXMLUtil.xmlBuildElement("AmbientTemperature", AmbientTemperature);
                strText += clsXMLUtil.xmlBuildElement("FloatCurrent", FloatCurrent.ToString());
                strText += clsXMLUtil.xmlBuildElement("RippleCurrent", RippleCurrent.ToString());
                strText += clsXMLUtil.xmlBuildElement("Comments", Comments);

                strText = clsXMLUtil.xmlBuildElement("HEADER", strText);

                strRecord = "";
                foreach (stDataRecord data in mcolRecords)
                {

                    strTemp = clsXMLUtil.xmlBuildElement("Number", data.Number);
                    strTemp += clsXMLUtil.xmlBuildElement("RecordDateTime", utility.ToBITE3DateTime(data.RecordDateTime));
                    strTemp += clsXMLUtil.xmlBuildElement("RecordDateTimeF", data.RecordDateTimeF);
                    strTemp += clsXMLUtil.xmlBuildElement("Impedance", data.Impedance.ToString());
                    strTemp += clsXMLUtil.xmlBuildElement("DCVolts", data.DCVolts.ToString());
                    strTemp += clsXMLUtil.xmlBuildElement("StrapResistance", data.StrapResistance.ToString());
                    // Frequency is written here and read back by the setter, while the ADVANCED
                    // block here has no F1 to F4.
                    strTemp += clsXMLUtil.xmlBuildElement("Frequency", data.Frequency.ToString());
                    
                    if (mblnStoreAdvanced)
                    {
                        strTemp2 = clsXMLUtil.xmlBuildElement("ROhm", data.ROhm.ToString());
                        strTemp2 += clsXMLUtil.xmlBuildElement("Rct", data.Rct.ToString());
                        strTemp2 += clsXMLUtil.xmlBuildElement("Cdl", data.Cdl.ToString());
                        strTemp2 += clsXMLUtil.xmlBuildElement("Z1", data.Z1.ToString());
                        strTemp2 += clsXMLUtil.xmlBuildElement("Z2", data.Z2.ToString());
                        strTemp2 += clsXMLUtil.xmlBuildElement("Z3", data.Z3.ToString());
                        strTemp2 += clsXMLUtil.xmlBuildElement("Z4", data.Z4.ToString());

                        strTemp2 = clsXMLUtil.xmlBuildElement("ADVANCED", strTemp2);
                    }
                    else
                        strTemp2 = "";

                    strTemp3 = "";

                    strRecord += clsXMLUtil.xmlBuildElement("RECORD", strTemp + strTemp2 + strTemp3);
                }

                strRecord = clsXMLUtil.xmlBuildElement("DATA", strRecord);

                return clsXMLUtil.xmlBuildElement("BITE3.DATA", strText + strRecord );
            }
            // Reading fills the fields from the document and appends records to mcolRecords
            // without clearing it first. Any exception is logged with the whole input and
            // swallowed, so fields read before the failure keep their new values.
            set
            {
                try
                {
                    XmlDocument objDoc;
                    XmlNode objNode;

                    objDoc = new XmlDocument();
                    // With no resolver the document cannot pull in external resources while
                    // loading.
                    objDoc.XmlResolver = null;
                    objDoc.LoadXml(value);

                    objNode = objDoc.GetElementsByTagName("BITE3.DATA").Item(0);

                    // Each header read passes the field's current value as the fallback, so a
                    // missing element leaves the constructor default in place.
                    CatalogNumber = clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "CatalogNumber", CatalogNumber);
                    SerialNumber = clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "SerialNumber", SerialNumber);
                    Version = clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "Version", Version);
                    Site = clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "Site", Site);
                    String = clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "String", String);
                    Guid = clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "GUID", Guid);
                    Baseline = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "Baseline", Baseline));
                    WarnPerc = Convert.ToInt32(clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "WarnPerc", WarnPerc));
                    FailPerc = Convert.ToInt32(clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "FailPerc", FailPerc));
                    ChangePerc = Convert.ToInt32(clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "ChangePerc", ChangePerc));
                    DevPerc = Convert.ToInt32(clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "DevPerc", DevPerc));
                    // Only TestDate is read from the header; TestDateF is derived from it and
                    // needs no storing.
                    TestDate = utility.FromBITE3DateTime(clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "TestDate", TestDate));
                    AmbientTemperature = clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "AmbientTemperature", AmbientTemperature);
                    FloatCurrent = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "FloatCurrent", FloatCurrent));
                    RippleCurrent = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "RippleCurrent", RippleCurrent));
                    Comments = clsXMLUtil.xmlReadElementL2(objNode, "HEADER", "Comments", Comments);

                    stDataRecord objData; 

                    // Record values missing from the file become "0" before conversion;
                    // RecordDateTimeF is not read back.
                    foreach (XmlNode objRecord in clsXMLUtil.xmlSelectNodes(objNode, "DATA") )
                    {
                        objData = new stDataRecord();              
 
                        objData.Number = clsXMLUtil.xmlReadElement(objRecord, "Number");
                        objData.RecordDateTime = utility.FromBITE3DateTime(clsXMLUtil.xmlReadElement(objRecord, "RecordDateTime"));
                        objData.Impedance = Convert.ToSingle( clsXMLUtil.xmlReadElement(objRecord, "Impedance", "0") );
                        objData.DCVolts = Convert.ToSingle( clsXMLUtil.xmlReadElement(objRecord, "DCVolts","0") );
                        objData.StrapResistance = Convert.ToSingle( clsXMLUtil.xmlReadElement(objRecord, "StrapResistance", "0") );
                        objData.Frequency = Convert.ToSingle( clsXMLUtil.xmlReadElement(objRecord, "Frequency", "0") ); 
                        // Advanced values are read only when the record has an ADVANCED element,
                        // so files saved without them load with those fields at their record
                        // defaults.
                        if (clsXMLUtil.xmlNodeExists(objRecord, "ADVANCED"))
                        {
                            objData.ROhm = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objRecord, "ADVANCED", "ROhm", "0"));
                            objData.Rct = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objRecord, "ADVANCED", "Rct", "0")); 
                            objData.Cdl = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objRecord, "ADVANCED", "Cdl", "0"));
                            objData.Z1 = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objRecord, "ADVANCED", "Z1", "0"));
                            objData.Z2 = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objRecord, "ADVANCED", "Z2", "0"));
                            objData.Z3 = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objRecord, "ADVANCED", "Z3", "0"));
                            objData.Z4 = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objRecord, "ADVANCED", "Z4", "0"));          
                        }
                        mcolRecords.Add(objData); 
                    }
                }
                catch(Exception ex)
                {
                    // The whole input text is logged with the error, which can make the log entry
                    // as long as a test file.
                    utility.LogError("clsStringTest.XML.set (" + value + ")", ex.Message);
                }
            }
        }

        /// <summary>
        /// Sets the static SortOrder and then sorts mcolRecords with the records' own default
        /// comparison; the order that results depends on how stDataRecord compares itself.
        /// </summary>
        public void SortByCell()
        {
            SortOrder = 0;
            mcolRecords.Sort();
        }

        public void SortByImpedance()
        {
            SortOrder = 1;
            mcolRecords.Sort();
        }
        
        /// <summary>
        /// Linear search with exact, case-sensitive matching of Number; returns the first match, or
        /// null when none matches or the scan throws.
        /// </summary>
        public stDataRecord RecordByNumber(string pstrNumber)
        {
            try
            {
                foreach (stDataRecord objRecord in mcolRecords)
                {
                    if (objRecord.Number == pstrNumber)
                        return objRecord; 
                }
                return null; 
            }
            catch(Exception ex)
            {
                utility.LogError("clsStringTest.RecordByNumber", ex.Message); 
                return null; 
            }
        }


        /// <summary>
        /// Works in three passes over mcolRecords: gather min, max and average; flag each cell
        /// against the average and the Baseline; then compare each record with the same-numbered
        /// record of PreviousTest. Any exception is logged and the remaining work is skipped.
        /// </summary>
        public void CalcStats()
        {
            try
            {
                int intCntStrap, intCntImp;
                intCntStrap = 0;
                intCntImp = 0;
                // All results are reset first, so a run on a changed record list never mixes with
                // figures from an earlier run.
                ImpedanceAvg = 0;
                ImpedanceMax = 0;
                ImpedanceMin = 0;
                StrapResistanceAvg = 0;
                StrapResistanceMax = 0;
                StrapResistanceMin = 0;
                
                //Calculate Stats
                foreach (stDataRecord objRecord in mcolRecords)
                {
                    // Every record's flags and percentages are cleared here, so records the later
                    // passes skip end up with 0 and false.
                    objRecord.PercDev = 0;
                    objRecord.PercChange = 0;
                    objRecord.PercVar = 0;
                    objRecord.Warn = false;
                    objRecord.Fail = false;
                    objRecord.ChangeFailed = false;
                    objRecord.DevFailed = false;

                    // Values that utility.IsOverRange flags are left out of all totals and counts,
                    // so they neither raise the maximum nor pull down the average.
                    if (objRecord.IsStrap)
                    {
                        if (!utility.IsOverRange(objRecord.StrapResistance))
                        {
                            // The running total doubles as a first-value flag: while it is still
                            // 0, the current value seeds both max and min. With resistances 2.0,
                            // 3.0 and 4.0 the first seeds max=min=2.0, and the total ends at 9.0.
                            if (StrapResistanceAvg == 0)
                            {
                                StrapResistanceMax = objRecord.StrapResistance;
                                StrapResistanceMin = objRecord.StrapResistance;
                            }
                            if (objRecord.StrapResistance > StrapResistanceMax)
                                StrapResistanceMax = objRecord.StrapResistance;
                            if (objRecord.StrapResistance < StrapResistanceMin)
                                StrapResistanceMin = objRecord.StrapResistance;

                            // The field holds a sum until the division after the loop turns it
                            // into an average.
                            StrapResistanceAvg += objRecord.StrapResistance;
                            intCntStrap++;
                        }
                    }
                    else
                    {
                        if (!utility.IsOverRange(objRecord.Impedance))
                        {
                            if (ImpedanceAvg == 0)
                            {
                                ImpedanceMax = objRecord.Impedance;
                                ImpedanceMin = objRecord.Impedance;
                            }
                            if (objRecord.Impedance > ImpedanceMax)
                                ImpedanceMax = objRecord.Impedance;
                            if (objRecord.Impedance < ImpedanceMin)
                                ImpedanceMin = objRecord.Impedance;


                            ImpedanceAvg += objRecord.Impedance;
                            intCntImp++;
                        }
                    }

                }
                // The counts guard the division; with no usable values the averages stay 0.
                // Example: impedances 2.0, 3.0, 4.0 give a total of 9.0 and ImpedanceAvg 3.0.
                if (intCntImp > 0) ImpedanceAvg = ImpedanceAvg / intCntImp; 
                if (intCntStrap > 0) StrapResistanceAvg = StrapResistanceAvg / intCntStrap; 

                //Compare with Average & BaseLine 
                foreach (stDataRecord objRecord in mcolRecords)
                {
                    // Only cells with an in-range impedance are checked; straps get no deviation
                    // or baseline flags.
                    if (!objRecord.IsStrap && !utility.IsOverRange(objRecord.Impedance))
                    {
                        //Compare with Average 
                        objRecord.PercDev = (float)System.Math.Round((((objRecord.Impedance - ImpedanceAvg) * 100) / ImpedanceAvg), 1);
                        // PercDev is rounded to one decimal: with an average of 3.0, a cell at 4.0
                        // gives (1.0*100)/3.0 = 33.3, which sets DevFailed when DevPerc is, say,
                        // 25.
                        if (System.Math.Abs(objRecord.PercDev) >= DevPerc && DevPerc > 0)
                            objRecord.DevFailed = true;
                        //Compare with BaseLine 
                        if (Baseline != 0)
                        {
                            // With Baseline 3.5 a cell at 4.0 gives (0.5*100)/3.5 = 14.29, rounded
                            // to 14.3.
                            objRecord.PercVar = (float)System.Math.Round((((objRecord.Impedance - Baseline) * 100) / Baseline), 1);
                            // Fail is tested first and Warn only in the else branch, so a record
                            // is never both: 14.3 with FailPerc 20 and WarnPerc 10 sets Warn only.
                            if (System.Math.Abs(objRecord.PercVar) >= FailPerc && FailPerc > 0)
                                objRecord.Fail = true;
                            else if (System.Math.Abs(objRecord.PercVar) >= WarnPerc && WarnPerc > 0)
                                objRecord.Warn = true;

                        }
                    }
                }

                //Compare with the prvious 
                if (PreviousTest != null)
                {
                    // Records are paired with the previous test by Number, so a record with no
                    // same-numbered partner keeps PercChange 0 and no change flag.
                    stDataRecord objRecPrv;
                    foreach (stDataRecord objRecord in mcolRecords)
                    {
                        // The first access may load a file from disk; later ones reuse the cached
                        // test.
                        objRecPrv = PreviousTest.RecordByNumber(objRecord.Number);
                        if (objRecPrv != null)
                        {
                            if (objRecord.IsStrap)
                            {
                                // Straps compare strap resistance and cells compare impedance, and
                                // both values must be in range; otherwise PercChange stays 0.
                                if (!utility.IsOverRange(objRecord.StrapResistance) && !utility.IsOverRange(objRecPrv.StrapResistance))
                                    objRecord.PercChange = (float)System.Math.Round((((objRecord.StrapResistance - objRecPrv.StrapResistance) * 100) 
                                        / objRecPrv.StrapResistance), 1);
                            }
                            else if (!utility.IsOverRange(objRecord.Impedance) && !utility.IsOverRange(objRecPrv.Impedance))
                            {
                                // Example: previous 2.0, now 2.5 gives (0.5*100)/2.0 = 25.0.
                                objRecord.PercChange = (float)System.Math.Round((((objRecord.Impedance - objRecPrv.Impedance) * 100) 
                                    / objRecPrv.Impedance), 1);
                            }
                            // Because ChangePerc must be above 0, a PercChange left at 0 can never
                            // set ChangeFailed; 25.0 with ChangePerc 20 does.
                            if (System.Math.Abs(objRecord.PercChange) >= ChangePerc && ChangePerc > 0)
                               objRecord.ChangeFailed = true;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                utility.LogError("clsStringTest.CalcStats", ex.Message); 
            }
        }

        /// <summary>
        /// Deletes the file of a test that was loaded or saved, then tidies up folders the deletion
        /// left empty. Returns false when not Loaded or on any exception.
        /// </summary>
        public bool DeleteStringTest()
        {
            if (!Loaded)
                return false;
            else
            {
                string strFileName = "";
                string strDirSite = "";
                string strDirString = ""; 
                try
                {
                    // The path is built the same way as in SaveStringTest, with "__" standing in
                    // for an empty Site, so both name the same file.
                    if (Site == "") strDirSite = utility.gobjInfo.DataPath + @"\Data\__";
                    else strDirSite = utility.gobjInfo.DataPath + @"\Data\" + Site;
                    strDirString = strDirSite + @"\" + String;
                    strFileName = strDirString + @"\" + utility.ToBITE3DateTime(TestDate);   
                    // The extension follows mblnWithCompression, which ReadStringTest set from the
                    // file actually loaded.
                    if (mblnWithCompression) strFileName += ".xmlz"; else strFileName += ".xml";
                    if (File.Exists(strFileName))
                    {
                        utility.LogUserAction("StringTest", "Deleting " + strFileName); 
                        File.Delete(strFileName);
                    }

                    //if the folder name underneath the site folder is empty this folder should be also deleted
                    DirectoryInfo objDirStr = new DirectoryInfo(strDirString); 
                    // The string folder is removed only when it holds no files, and the site
                    // folder only when no string folders remain under it.
                    if (objDirStr.GetFiles().Length <= 0)
                    {
                        // The non-recursive Delete throws if the folder still has subfolders; the
                        // catch then logs all three paths and returns false, even though the file
                        // itself is already gone.
                        objDirStr.Delete(); 
                        DirectoryInfo objDirSite = new DirectoryInfo(strDirSite);
                        if (objDirSite.GetDirectories().Length <= 0)
                            objDirSite.Delete(); 
                    }
                    return true;
                }
                catch(Exception ex)
                {
                    utility.LogError("clsStringTest.DeleteStringTest", strFileName + ", " + strDirString + ", " + strDirSite
                        + " : " + ex.Message); 
                    return false;
                }
            }
        }

        /// <summary> 
        /// Save test to file
        /// </summary>
        public bool SaveStringTest(bool pblnTemp)
        {
            string strFile = "";
            try
            {
                // A test with no string name cannot be saved, since the name forms the folder.
                if (String == "") return false; 
                // The temporary branch returns TmpCreateFiles' result straight away and leaves
                // Loaded unchanged.
                if (pblnTemp)
                {
                    // Temporary tests are stored as per-record files in the tmp directory
                    return TmpCreateFiles();
                }
                else
                {
                    // An empty Site maps to the "__" folder, matching DeleteStringTest.
                    if (Site == "")
                        strFile = utility.gobjInfo.DataPath + @"\Data\__\" + String;
                    else
                        strFile = utility.gobjInfo.DataPath + @"\Data\" + Site + @"\" + String;
                    if (!Directory.Exists(strFile))
                        Directory.CreateDirectory(strFile);

                    // The file name is the BITE3 form of TestDate, so saving a second test of the
                    // same string with the same timestamp replaces the first.
                    strFile = strFile + @"\" + utility.ToBITE3DateTime(TestDate);
                    if (mblnWithCompression) strFile += ".xmlz"; else strFile += ".xml";
                }
                // Compression is used only for final saves.
                if (mblnWithCompression)
                    CompressionHelper.WriteCompressedFile(XML, strFile);
                else
                {
                    // An existing file is deleted before the new text is written.
                    FileInfo objFile = new FileInfo(strFile);
                    if (objFile.Exists)
                        objFile.Delete();
                    StreamWriter objFileWr = objFile.CreateText();
                    objFileWr.WriteLine(XML);
                    objFileWr.Close();
                }
                // Set after a final save so that the test can later be deleted through
                // DeleteStringTest.
                Loaded = true;
                return true; 

            }
            catch (Exception ex)
            {
                utility.LogError("clsStringTest.SaveStringTest", strFile + " : " + ex.Message);
                return false;
            }
        }

        
        /// <summary>
        /// Reads a saved file into this instance; .xmlz files go through CompressionHelper, other
        /// files are read as plain text. Missing files are logged and give false.
        /// </summary>
        private bool ReadStringTest(string pstrFile)
        {
            try
            {

                FileInfo objFile;
                objFile = new FileInfo(pstrFile);
                if (!objFile.Exists)
                {
                    utility.LogError("clsStringTest.ReadStringTest", pstrFile + " not found.");
                    return false;
                }

                mblnWithCompression = (objFile.Extension == ".xmlz");
 
                string strText = "";
                if (objFile.Extension == ".xmlz")
                    strText = CompressionHelper.GetUncompressedFile(pstrFile);
                else
                {
                    StreamReader sr = objFile.OpenText();
                    strText = sr.ReadToEnd();
                    sr.Close();
                }
                // Text of five characters or fewer counts as empty. Longer text goes to the XML
                // setter, which swallows its own parse errors, so true here does not prove every
                // field was read.
                if (strText.Length > 5)
                {
                    XML = strText;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                utility.LogError("clsStringTest.ReadStringTest", ex.Message);
                return false;
            }

        }
         
        /// <summary>
        /// Reports whether a test in progress has left scratch files under Location\Data\tmp.
        /// </summary>
        public static bool TmpExists()
        {
            try
            {
                // The scratch folder sits under gobjInfo.Location, while final saves go under
                // gobjInfo.DataPath.
                return Directory.Exists(utility.gobjInfo.Location + @"\Data\tmp");   
            }
            catch(Exception ex)
            {
                utility.LogError("clsStringTest.TmpExists", ex.Message); 
                return false;
            }
        }

        //Purpose - read the test back from the temporary files.
        public bool TmpLoadTest()
        {
            try
            {
                // tmp.xml holds the header as written by TmpCreateFiles or TmpModifyRecord("").
                string strFile = utility.gobjInfo.Location + @"\Data\tmp\tmp.xml";

                
                if (File.Exists(strFile))
                {
                    string strText = "";                     
                    //Load Test HEADER from first file 

                    FileInfo objFile = new FileInfo(strFile);
                    StreamReader sr = objFile.OpenText();
                    strText = sr.ReadToEnd();
                    sr.Close();
                     
                    XmlDocument objDoc = new XmlDocument();
                    objDoc.XmlResolver = null;
                    objDoc.LoadXml(strText);
                    // Header children are read by position, not by name, so this relies on the
                    // element order TmpCreateFiles writes.
                    XmlNode objNode = objDoc.GetElementsByTagName("HEADER").Item(0);
                    CatalogNumber = objNode.ChildNodes.Item(0).InnerText;
                    SerialNumber = objNode.ChildNodes.Item(1).InnerText;
                    Version = objNode.ChildNodes.Item(2).InnerText;
                    Site = objNode.ChildNodes.Item(3).InnerText;
                    String = objNode.ChildNodes.Item(4).InnerText;
                    Guid = objNode.ChildNodes.Item(5).InnerText;
                    Baseline = Convert.ToSingle(objNode.ChildNodes.Item(6).InnerText);
                    WarnPerc = Convert.ToInt32(objNode.ChildNodes.Item(7).InnerText);
                    FailPerc = Convert.ToInt32(objNode.ChildNodes.Item(8).InnerText);
                    ChangePerc = Convert.ToInt32(objNode.ChildNodes.Item(9).InnerText);
                    DevPerc = Convert.ToInt32(objNode.ChildNodes.Item(10).InnerText);
                    TestDate = utility.FromBITE3DateTime(objNode.ChildNodes.Item(11).InnerText);
                    // Position 12 is TestDateF, a display copy of TestDate, so it is skipped.
                    AmbientTemperature = objNode.ChildNodes.Item(13).InnerText;
                    FloatCurrent = Convert.ToSingle(objNode.ChildNodes.Item(14).InnerText);
                    RippleCurrent = Convert.ToSingle(objNode.ChildNodes.Item(15).InnerText);
                    Comments = objNode.ChildNodes.Item(16).InnerText;

                    //Load Test Records 
                    bool blnEnd = false;
                    // Record files are probed in numbering order starting at "0A", using NextTest
                    // to step from one number to the next.
                    string strTest = "0A"; 
                    // After a record is found, the next number probed is one step along with
                    // NextTest(..., false). When a file is missing, a missing strap number jumps
                    // to the next cell, while a missing cell number ends the loop. The first gap
                    // in cell numbers therefore stops loading, even if later files exist.
                    while (!blnEnd)
                    {
                        strFile = utility.gobjInfo.Location + @"\Data\tmp\tmp" + strTest + ".xml";
                        if (File.Exists(strFile))
                        {
                            strText = "";
                            objFile = new FileInfo(strFile);
                            sr = objFile.OpenText();
                            strText = sr.ReadToEnd();
                            sr.Close();

                            objDoc = new XmlDocument();
                            objDoc.XmlResolver = null;
                            objDoc.LoadXml(strText);
                            // Record children are read by position as well; position 2 is
                            // RecordDateTimeF and is skipped.
                            objNode = objDoc.GetElementsByTagName("RECORD").Item(0);

                            stDataRecord objData = new stDataRecord();

                            objData.Number = objNode.ChildNodes.Item(0).InnerText;
                            objData.RecordDateTime = utility.FromBITE3DateTime(objNode.ChildNodes.Item(1).InnerText);
                            objData.Impedance = Convert.ToSingle(objNode.ChildNodes.Item(3).InnerText);
                            objData.DCVolts = Convert.ToSingle(objNode.ChildNodes.Item(4).InnerText);
                            objData.StrapResistance = Convert.ToSingle(objNode.ChildNodes.Item(5).InnerText);
                            objData.Frequency = Convert.ToSingle(objNode.ChildNodes.Item(6).InnerText);

                            mcolRecords.Add(objData);
                            strTest = NextTest(strTest , false );
                        }
                        else
                        {
                            // IsCell decides whether this gap ends the scan: it returns true for a
                            // number without a trailing letter, and false for a strap such as
                            // "0A".
                            blnEnd = IsCell(strTest);
                            strTest = NextTest(strTest, true);
                        }
                    }
                }
                else
                    return false;
                return true;
            }
            catch(Exception ex)
            {
                utility.LogError("clsStringTest.TmpLoadTest", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the whole test into the scratch folder: the header in tmp.xml and each record in
        /// tmp&lt;Number&gt;.xml. Returns false on any exception, after logging it.
        /// </summary>
        public bool TmpCreateFiles()
        {
            try
            {
                // Same folder and names that TmpLoadTest reads from, so the two must stay in step.
                string strFile = utility.gobjInfo.Location + @"\Data\tmp";
                if (!Directory.Exists(strFile)) Directory.CreateDirectory(strFile);

                // The header elements are written in the exact order TmpLoadTest reads by
                // position; inserting or reordering one would shift every later field on load.
                strFile = strFile + @"\tmp.xml";
                string strText = "<HEADER>";

                strText = strText + "<CatalogNumber>" + CatalogNumber + "</CatalogNumber>";
                strText = strText + "<SerialNumber>" + SerialNumber + "</SerialNumber>";
                strText = strText + "<Version>" + Version + "</Version>";
                strText = strText + "<Site>" + Site + "</Site>";
                strText = strText + "<String>" + String + "</String>";
                strText = strText + "<GUID>" + Guid + "</GUID>";
                strText = strText + "<Baseline>" + Baseline.ToString() + "</Baseline>";
                strText = strText + "<WarnPerc>" + WarnPerc.ToString() + "</WarnPerc>";
                strText = strText + "<FailPerc>" + FailPerc.ToString() + "</FailPerc>";
                strText = strText + "<ChangePerc>" + ChangePerc.ToString() + "</ChangePerc>";
                strText = strText + "<DevPerc>" + DevPerc.ToString() + "</DevPerc>";
                strText = strText + "<TestDate>" + utility.ToBITE3DateTime(TestDate) + "</TestDate>";
                strText = strText + "<TestDateF>" + TestDateF + "</TestDateF>";
                strText = strText + "<AmbientTemperature>" + AmbientTemperature + "</AmbientTemperature>";
                strText = strText + "<FloatCurrent>" + FloatCurrent.ToString() + "</FloatCurrent>";
                strText = strText + "<RippleCurrent>" + RippleCurrent.ToString() + "</RippleCurrent>";
                strText = strText + "<Comments>" + Comments + "</Comments>";

                strText += "</HEADER>" ; 


                FileInfo objFile = new FileInfo(strFile);
                if (objFile.Exists)
                    objFile.Delete();
                StreamWriter objFileWr = objFile.CreateText();
                objFileWr.WriteLine(strText);
                objFileWr.Close();

                for (int intPos = 0; intPos < mcolRecords.Count; intPos++)
                {
                    // Each record's file name comes from its Number, so two records with the same
                    // Number share one file and the later one wins.
                    strFile = utility.gobjInfo.Location + @"\Data\tmp" + @"\tmp" + ((stDataRecord)mcolRecords[intPos]).Number + ".xml";
                 
                    strText = "<RECORD>";
                    strText = strText + "<Number>" + ((stDataRecord)mcolRecords[intPos]).Number + "</Number>";
                    strText = strText + "<RecordDateTime>" + utility.ToBITE3DateTime(((stDataRecord)mcolRecords[intPos]).RecordDateTime) + "</RecordDateTime>";
                    strText = strText + "<RecordDateTimeF>" + ((stDataRecord)mcolRecords[intPos]).RecordDateTimeF + "</RecordDateTimeF>";
                    strText = strText + "<Impedance>" + ((stDataRecord)mcolRecords[intPos]).Impedance.ToString() + "</Impedance>";
                    strText = strText + "<DCVolts>" + ((stDataRecord)mcolRecords[intPos]).DCVolts.ToString() + "</DCVolts>";
                    strText = strText + "<StrapResistance>" + ((stDataRecord)mcolRecords[intPos]).StrapResistance.ToString() + "</StrapResistance>";
                    strText = strText + "<Frequency>" + ((stDataRecord)mcolRecords[intPos]).Frequency.ToString() + "</Frequency>";

                    strText += "</RECORD>";

                    objFile = new FileInfo(strFile);
                    if (objFile.Exists)
                        objFile.Delete();
                    objFileWr = objFile.CreateText();
                    objFileWr.WriteLine(strText);
                    objFileWr.Close();
                }
                return true;
            }
            catch(Exception ex)
            {
                utility.LogError("clsStringTest.TmpCreateFiles", ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Removes the scratch folder and everything in it; a missing folder throws, and that error
        /// is logged, not passed on.
        /// </summary>
        public static void TmpDeleteAll()
        {
            try
            {
                Directory.Delete(utility.gobjInfo.Location + @"\Data\tmp", true);
            }
            catch(Exception ex)
            {
                utility.LogError("clsStringTest.TmpDeleteAll", ex.Message); 
            }

        }

        /// <summary>
        /// Same as TmpModifyRecord, since that method deletes and rewrites the file whether or not
        /// it exists.
        /// </summary>
        public void TmpAddRecord(string strNumber)
        {
            try
            {
                TmpModifyRecord(strNumber);
            }
            catch(Exception ex)
            {
                utility.LogError("clsStringTest.TmpAddRecord", ex.Message); 
            }
        }

        /// <summary>
        /// Rewrites one scratch file: an empty strNumber rewrites the header, because "tmp" + "" +
        /// ".xml" is the tmp.xml that TmpLoadTest reads. Any other value rewrites that record's
        /// file.
        /// </summary>
        public void TmpModifyRecord(string strNumber)
        {
            try
            {
                string strDir = utility.gobjInfo.Location + @"\Data\tmp";
                string strFile = strDir + @"\tmp" + strNumber + ".xml";

                string strText = "";
                int intIndex;

                // Only the header branch creates the scratch folder, so record files can be
                // written only once the header has been written or the folder already exists.
                if (strNumber == "")
                {
                    strText = "<HEADER>";

                    strText = strText + "<CatalogNumber>" + CatalogNumber + "</CatalogNumber>";
                    strText = strText + "<SerialNumber>" + SerialNumber + "</SerialNumber>";
                    strText = strText + "<Version>" + Version + "</Version>";
                    strText = strText + "<Site>" + Site + "</Site>";
                    strText = strText + "<String>" + String + "</String>";
                    strText = strText + "<GUID>" + Guid + "</GUID>";
                    strText = strText + "<Baseline>" + Baseline.ToString() + "</Baseline>";
                    strText = strText + "<WarnPerc>" + WarnPerc.ToString() + "</WarnPerc>";
                    strText = strText + "<FailPerc>" + FailPerc.ToString() + "</FailPerc>";
                    strText = strText + "<ChangePerc>" + ChangePerc.ToString() + "</ChangePerc>";
                    strText = strText + "<DevPerc>" + DevPerc.ToString() + "</DevPerc>";
                    strText = strText + "<TestDate>" + utility.ToBITE3DateTime(TestDate) + "</TestDate>";
                    strText = strText + "<TestDateF>" + TestDateF + "</TestDateF>";
                    strText = strText + "<AmbientTemperature>" + AmbientTemperature + "</AmbientTemperature>";
                    strText = strText + "<FloatCurrent>" + FloatCurrent.ToString() + "</FloatCurrent>";
                    strText = strText + "<RippleCurrent>" + RippleCurrent.ToString() + "</RippleCurrent>";
                    strText = strText + "<Comments>" + Comments + "</Comments>";
                    strText += "</HEADER>";
                    if (!Directory.Exists(strDir))
                        Directory.CreateDirectory(strDir);
                }
                else
                {
                    // When no record has that Number, strText stays empty and the file is still
                    // rewritten, holding only a line break.
                    intIndex = NumberToIndex(strNumber);
                    if (intIndex >= 0)
                    {
                        strText = "<RECORD>";

                        strText = strText + "<Number>" + ((stDataRecord)mcolRecords[intIndex]).Number + "</Number>";
                        strText = strText + "<RecordDateTime>" + utility.ToBITE3DateTime(((stDataRecord)mcolRecords[intIndex]).RecordDateTime) + "</RecordDateTime>";
                        strText = strText + "<RecordDateTimeF>" + ((stDataRecord)mcolRecords[intIndex]).RecordDateTimeF + "</RecordDateTimeF>";
                        strText = strText + "<Impedance>" + ((stDataRecord)mcolRecords[intIndex]).Impedance.ToString() + "</Impedance>";
                        strText = strText + "<DCVolts>" + ((stDataRecord)mcolRecords[intIndex]).DCVolts.ToString() + "</DCVolts>";
                        strText = strText + "<StrapResistance>" + ((stDataRecord)mcolRecords[intIndex]).StrapResistance.ToString() + "</StrapResistance>";
                        strText = strText + "<Frequency>" + ((stDataRecord)mcolRecords[intIndex]).Frequency.ToString() + "</Frequency>";

                        strText += "</RECORD>";
                    }

                }
                // Deleting before CreateText means a failure part-way leaves no old copy of the
                // file behind.
                FileInfo objFile = new FileInfo(strFile);
                if (objFile.Exists)
                    objFile.Delete();
                StreamWriter objFileWr = objFile.CreateText();
                objFileWr.WriteLine(strText);
                objFileWr.Close();

            }
            catch(Exception ex)
            {
                utility.LogError("clsStringTest.TmpModifyRecord", ex.Message); 
            }
        }

        /// <summary>
        /// Removes the scratch file for one record number; errors are logged and not passed on.
        /// </summary>
        public void TmpDeleteRecord(string strNumber)
        {
            try
            {
                File.Delete(utility.gobjInfo.Location + @"\Data\tmp\tmp" + strNumber + ".xml");
            }
            catch(Exception ex)
            {
                utility.LogError("clsStringTest.TmpDeleteRecord1", ex.Message); 
            }

        }

        /// <summary>
        /// Maps a position in mcolRecords to its Number first; a position out of range throws
        /// inside IndexToNumber, and that error is logged here.
        /// </summary>
        public void TmpDeleteRecord(int iIndex)
        {
            try
            {
                TmpDeleteRecord(IndexToNumber(iIndex));
            }
            catch(Exception ex)
            {
                utility.LogError("clsStringTest.TmpDeleteRecord2", ex.Message); 
            }

        }
        /// <summary>
        /// Gives the number after strPrev. Numbers are a cell part with an optional trailing letter
        /// for a strap. With bToCell, or after a "Z" strap, the cell part is advanced by
        /// stDataRecord.IncrementCell. Otherwise the letter is advanced by
        /// stDataRecord.IncrementStrap and kept on the same cell. Example: "0A" with bToCell false
        /// gives "0" plus IncrementStrap("A").
        /// </summary>
        private string NextTest(string strPrev, bool bToCell)
        {
            string strSubstring = "";
            string strLast = "";

            if (strPrev.Length > 0)
            {
                // A number without a trailing letter is a cell, so its whole text becomes the cell
                // part and the letter part is empty.
                strLast = strPrev.Substring(strPrev.Length - 1, 1);
                if (char.IsLetter(Convert.ToChar(strLast)))
                    strSubstring = strPrev.Substring(0, strPrev.Length - 1);
                else
                {
                    strSubstring = strPrev;
                    strLast = "";
                }

            }

            // An empty or one-letter input has no cell part; it restarts at "1" when moving to
            // cells, or at "0A" otherwise.
            if (strSubstring == "")
                return bToCell ? "1" : "0A";
            else if (bToCell || strLast == "Z")
                return stDataRecord.IncrementCell(strSubstring);
            else
                return strSubstring + stDataRecord.IncrementStrap(strLast);
        }

        /// <summary>
        /// True when the number has no trailing letter; an empty string also counts as a cell.
        /// </summary>
        private bool IsCell(string strTest)
        {
            if (strTest.Length > 0 && char.IsLetter(Convert.ToChar(strTest.Substring(strTest.Length - 1, 1))))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Position of the first record whose Number equals strNumber, or -1 when there is none;
        /// callers must check for -1 before indexing.
        /// </summary>
        private int NumberToIndex(string strNumber)
        {
            for(int i=0; i < mcolRecords.Count; i++)
            {
                if (((stDataRecord)mcolRecords[i]).Number == strNumber)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// No range check: an out-of-range index throws from the ArrayList indexer.
        /// </summary>
        private string IndexToNumber(int iIndex)
        {
            return ((stDataRecord)mcolRecords[iIndex]).Number;
        }
    }
}
