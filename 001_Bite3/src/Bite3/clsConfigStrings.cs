/*
 * Keeps the unit's configured strings and its recorded tests in memory, loading both lazily from
 * disk. Configured strings are stored as one XML file per entry under DataPath\Config, named
 * string_<ID>.xml. Tests are found as *.xml* files in DataPath\Data\<site>\<string>. Both lists
 * are cached on first access and reused until RefreshAllTests or ClearConfig changes them.
 * AddString, ModifyString and DeleteString update the cache and the Config files together, HasData
 * marks strings that have at least one matching test, and the Send methods stream either list to a
 * DallenoControl port as a response document.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using Dalleno.CE.Control;

namespace Bite3
{
    public class clsConfigStrings
    {
        /// <summary>
        /// Cache of clsString entries from Config, kept sorted by site then name; null until the
        /// first AllStrings call fills it.
        /// </summary>
        private ArrayList mcolStrings;
        /// <summary>
        /// Cache of test stubs from the Data tree; null means the next AllTests read rescans disk.
        /// </summary>
        private ArrayList mcolTests;
        /// <summary>
        /// Largest ID seen while loading or adding; AddString hands out the next value so each new
        /// entry gets its own file name.
        /// </summary>
        private int mintHighestID;

        /// <summary>
        /// Returns the cache itself when pblnInclData is false, so AddString and DeleteString edit
        /// it through this call. With pblnInclData it returns a shallow copy that also holds a
        /// placeholder for each site/string pair that has tests but no configuration. Returns null
        /// when an error is logged.
        /// </summary>
        public ArrayList AllStrings(bool pblnInclData)
        {
            try
            {
                if (mcolStrings == null)
                {
                    mcolStrings = new ArrayList();

                    string strTempFile;
                    strTempFile = "";

                    // enumarate all the string files

                    DirectoryInfo cDI;
                    cDI = new DirectoryInfo(utility.gobjInfo.DataPath + @"\Config");

                    // Creating the folder lets a fresh unit start with an empty list instead of
                    // failing in GetFiles.
                    if (!cDI.Exists)
                    {
                        cDI.Create();
                    }

                    foreach (FileInfo fi in cDI.GetFiles())
                    {
                        try
                        {
                            // parse each one
                            StreamReader sr = fi.OpenText();
                            strTempFile = sr.ReadToEnd();
                            sr.Close();

                            // get the id
                            string strID = fi.Name.Substring(fi.Name.IndexOf("_", 0) + 1);
                            // The ID is the text between the first underscore and ".xml":
                            // string_12.xml gives 12.xml, then 12. A name without ".xml" makes
                            // Substring throw, so that file is logged and skipped while the rest
                            // still load.
                            strID = strID.Substring(0, strID.IndexOf(".xml", 0));

                            clsString s = new clsString(Convert.ToInt32(strID));
                            s.XML = strTempFile;
                            // HasData reads AllTests, so loading strings also scans the Data tree.
                            s.HasData = StringHasData(s.Site, s.Name);
                            mcolStrings.Add(s);

                            if (s.ID > this.mintHighestID) { mintHighestID = s.ID; }

                        }
                        catch (Exception ex)
                        {
                            utility.LogError("clsStrings.AllStrings.loop", fi.FullName + " - " + ex.Message);
                        }
                    }

                    // Sorting uses clsString's IComparable, so the order is by site, then by name.
                    mcolStrings.Sort();
                }

                if (!pblnInclData)
                {
                    return mcolStrings;
                }

                //return combo array
                ArrayList aryCombo = (ArrayList)(mcolStrings.Clone());

                bool blnFound = false;

                // Each test yields a placeholder with ID 0, IsReal false and HasData true. The
                // inner search also covers placeholders added earlier, so several tests for the
                // same pair add only one entry.
                foreach (clsStringTestStub cst in AllTests)
                {
                    blnFound = false;
                    clsString tempS = new clsString(0);
                    tempS.HasData = true;
                    tempS.IsReal = false;
                    tempS.Site = cst.Site;
                    tempS.Name = cst.String;

                    foreach (clsString S in aryCombo)
                    {
                        if (S.Name == tempS.Name && S.Site == tempS.Site)
                        {
                            blnFound = true;
                            break;
                        }
                    }

                    if (!blnFound)
                    {
                        aryCombo.Add(tempS);
                    }
                }

                // Re-sorting merges the placeholders into site/name order.
                aryCombo.Sort();
                return aryCombo;

            }
            catch (Exception ex)
            {
                utility.LogError("clsStrings.AllStrings", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// True when any test stub has the same site and string name, found by a linear scan of
        /// AllTests; false when the scan throws, for example when AllTests returned null.
        /// </summary>
        private bool StringHasData(string pstrSite, string pstrString)
        {
            // determine if given site and string have data
            try
            {
                foreach (clsStringTestStub t in this.AllTests)
                {
                    if (t.Site == pstrSite && t.String == pstrString)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                utility.LogError("clsStrings.StringHasData", ex.Message);
                return false;
            }
        }

        public ArrayList AllTests
        {
            get
            {
                // enumerate all the tests on the unit
                try
                {
                    if (mcolTests == null)
                    {
                        mcolTests = new ArrayList();

                        // Only two directory levels below Data are read, site folders and then
                        // string folders, so files at any other level are ignored. The *.xml*
                        // pattern also matches extensions that merely begin with .xml.
                        DirectoryInfo cDI = new DirectoryInfo(utility.gobjInfo.DataPath + @"\Data");

                        foreach (DirectoryInfo diSite in cDI.GetDirectories())
                        {
                            foreach (DirectoryInfo diString in diSite.GetDirectories())
                            {
                                foreach (FileInfo fi in diString.GetFiles("*.xml*"))
                                {
                                    mcolTests.Add(new clsStringTestStub(diSite.Name, diString.Name, fi.Name, fi.FullName));
                                }
                            }
                        }

                        this.mcolTests.Sort();
                    }

                    return mcolTests;
                }
                catch (Exception ex)
                {
                    utility.LogError("clsStrings.AllTests", ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Counts the same files AllTests would list, but rescans disk on every read and ignores
        /// the cache, so it can differ from AllTests.Count after files change. Returns 0 if the
        /// scan fails, including when Data is absent.
        /// </summary>
        public int NumberOfTests
        {
            get
            {
                try
                {
                    // count the number of tests on the unit
                    int intReturn = 0;
                    DirectoryInfo di = new DirectoryInfo(utility.gobjInfo.DataPath + @"\Data");

                    foreach (DirectoryInfo diSite in di.GetDirectories())
                    {
                        foreach (DirectoryInfo diString in diSite.GetDirectories())
                        {
                            intReturn += diString.GetFiles("*.xml*").Length;
                        }
                    }

                    return intReturn;
                }
                catch (Exception ex)
                {
                    utility.LogError("clsStrings.NumberOfTests", ex.Message);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Both caches start null so the first access loads them from disk.
        /// </summary>
        public clsConfigStrings()
        {
            try
            {
                mcolStrings = null;
                mintHighestID = 0;
                mcolTests = null;
            }
            catch (Exception ex)
            {
                utility.LogError("clsStrings.Ctor", ex.Message);
            }
        }

        /// <summary>
        /// Returns the first site, in site/name order and including test-only sites, that starts
        /// with the search text and is longer than it. For example, with sites AB and ABC,
        /// searching AB gives ABC. Returns an empty string when nothing matches or on error.
        /// </summary>
        public string FindClosestSite(string pstrSearchText)
        {
            try
            {
                foreach (clsString s in AllStrings(true))
                {
                    if (s.Site.IndexOf(pstrSearchText) == 0 && pstrSearchText != s.Site)
                    {
                        return s.Site;
                    }
                }

                return "";
            }
            catch (Exception ex)
            {
                utility.LogError("clsStrings.FindClosestSite", ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Forces the next AllTests access to rescan disk, and recomputes HasData on cached strings.
        /// </summary>
        public void RefreshAllTests()
        {
            mcolTests = null;
            foreach (clsString s in AllStrings(false))
                s.HasData = StringHasData(s.Site, s.Name);
        }

        /// <summary>
        /// Each child of the first BITE3.STRINGS element goes through AddString, so pairs that
        /// already exist are skipped and new ones get fresh IDs, since the serialized form carries
        /// no ID. A parse error stops the loop and is logged, keeping any entries added before it.
        /// </summary>
        public string AllStringsXML
        {
            set
            {
                // set config from xml
                try
                {
                    XmlDocument xmlDoc = new System.Xml.XmlDocument();
                    // With no resolver, external resources referenced by the input are not
                    // fetched.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(value);
                    XmlNode xmlRespNode = xmlDoc.GetElementsByTagName("BITE3.STRINGS").Item(0);

                    foreach (XmlNode n in xmlRespNode.ChildNodes)
                    {
                        clsString s = new clsString(0);
                        // InnerXml expects each child to wrap a BITE3.STRING element, the same
                        // shape SendAllStringsXML writes.
                        s.XML = n.InnerXml;
                        AddString(s);
                    }
                }
                catch (Exception ex)
                {
                    utility.LogError("clsConfigAll.StringsXML.set", ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes a STRINGCONFIG_GET response in pieces: a header, one STRING element per entry of
        /// AllStrings(true) with placeholders included, and then the closing tags. Returns false
        /// when the control is null or a write throws.
        /// </summary>
        public bool SendAllStringsXML(DallenoControl pobjControl)
        {
            // sends all strings in response
            try
            {
                if (pobjControl == null)
                {
                    return false;
                }

                pobjControl.WritePort(@"<DALLENO.RESPONSE> " +
                  "<CMD>STRINGCONFIG_GET</CMD> " +
                  "<ERROR>0</ERROR> <DATA> <BITE3.STRINGS>");

                foreach (clsString tempS in this.AllStrings(true))
                {
                    pobjControl.WritePort(clsXMLUtil.xmlBuildElement("STRING", tempS.XML));
                }

                pobjControl.WritePort("</BITE3.STRINGS> </DATA> </DALLENO.RESPONSE> ");

                return true;
            }
            catch (Exception ex)
            {
                utility.LogError("clsConfig.SendAllStringsXML", ex.Message);
                return false;
            }
        }

        public void ClearConfig()
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(utility.gobjInfo.DataPath + @"\Config");
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }

                // The cache is emptied rather than set to null, so AllStrings(false) then returns
                // an empty list instead of reloading from disk.
                if (mcolStrings != null)
                {
                    mcolStrings.Clear();
                }
            }
            catch (Exception ex)
            {
                utility.LogError("clsConfig.ClearConfig", ex.Message);
            }
        }

        /// <summary>
        /// Same framing as SendAllStringsXML, but for a DATA_GETLIST response built from the cached
        /// test list.
        /// </summary>
        public bool SendTestsXML(DallenoControl pobjControl)
        {
            // sends all tests in response
            try
            {
                if (pobjControl == null)
                {
                    return false;
                }

                pobjControl.WritePort(@"<DALLENO.RESPONSE> " +
                  "<CMD>DATA_GETLIST</CMD> " +
                  "<ERROR>0</ERROR>" + " <DATA> <BITE3.TESTS>");

                foreach (clsStringTestStub cst in this.AllTests)
                {
                    pobjControl.WritePort(clsXMLUtil.xmlBuildElement("TEST", cst.XML));
                }

                pobjControl.WritePort("</BITE3.TESTS> </DATA> </DALLENO.RESPONSE> ");

                return true;
            }
            catch (Exception ex)
            {
                utility.LogError("clsConfig.SendTestsXML", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the cache already holds the same site/name pair;
        /// otherwise it caches the entry and writes its XML to Config.
        /// </summary>
        public bool AddString(clsString pstString)
        {
            try
            {
                // see if string exists in data already
                foreach (clsString s in this.AllStrings(false))
                {
                    if (s.Name == pstString.Name && s.Site == pstString.Site)
                    {
                        return false;
                    }
                }

                // IDs grow from the highest known one: after loading string_3.xml and
                // string_7.xml, the next entry gets 8.
                mintHighestID += 1;
                pstString.ID = mintHighestID;
                AllStrings(false).Add(pstString);
                pstString.HasData = this.StringHasData(pstString.Site, pstString.Name);
                AllStrings(false).Sort();

                FileInfo fi = new FileInfo(utility.gobjInfo.DataPath + @"\Config\string_" + pstString.ID + ".xml");

                if (fi.Exists)
                {
                    return false;
                }

                StreamWriter w = fi.CreateText();
                w.WriteLine(pstString.XML);
                w.Close();
                return true;

            }
            catch (Exception ex)
            {
                utility.LogError("clsStrings.AddString", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The refusal relies on the HasData value stored on the object. Removal from the cache is
        /// by reference, because clsString does not override Equals, so a separate copy with the
        /// same fields is not removed.
        /// </summary>
        public bool DeleteString(clsString pstString)
        {
            if (pstString.HasData)
            {
                return false;
            }

            try
            {
                string tempFile;
                tempFile = utility.gobjInfo.DataPath + @"\Config\string_" + pstString.ID + ".xml";
                utility.LogUserAction("Configuration", "Deleting " + tempFile);
                // File.Delete does not throw for a missing file, so the cache entry is still
                // removed in that case.
                File.Delete(tempFile);
                AllStrings(false).Remove(pstString);
                AllStrings(false).Sort();
                return true;
            }
            catch (Exception ex)
            {
                utility.LogError("clsStrings.DeleteString", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Rewrites the file for the entry's existing ID with its current XML and recomputes
        /// HasData. Re-sorting keeps the cache ordered when the caller has changed the site or name
        /// of a cached entry.
        /// </summary>
        public bool ModifyString(clsString pstString)
        {
            try
            {
                pstString.HasData = this.StringHasData(pstString.Site, pstString.Name);
                AllStrings(false).Sort();

                FileInfo fi = new FileInfo(utility.gobjInfo.DataPath + @"\Config\string_" + pstString.ID + ".xml");

                if (fi.Exists)
                {
                    fi.Delete();
                }

                StreamWriter w = fi.CreateText();
                w.WriteLine(pstString.XML);
                w.Close();
                return true;

            }
            catch (Exception ex)
            {
                utility.LogError("clsStrings.ModifyString", ex.Message);
                return false;
            }
        }
    }
}
