/*
 * Holds one configured string: its site, name, GUID, baseline and four percentage thresholds, plus
 * the HasData and IsReal flags that clsConfigStrings sets. New instances take their baseline and
 * thresholds from the defaults in utility.gobjInfo. Instances sort by site and then by name, and
 * XML converts the settings to and from a BITE3.STRING element.
 */
using System;
using System.Windows.Forms;
using System.Xml;


namespace Bite3
{
    public class clsString : IComparable
    {
        /// <summary>
        /// ID is not part of the XML; it comes from the file name or from AddString.
        /// </summary>
        public int ID;
        public string Site;
        public string Name;
        public string GUID;
        public float Baseline;
        public int WarnPerc;
        public int FailPerc;
        public int ChangePerc;
        public int DevPerc;
        /// <summary>
        /// HasData and IsReal exist only in memory; IsReal false marks placeholders built from
        /// tests that have no configuration.
        /// </summary>
        public bool HasData;
        public bool IsReal;

        public clsString(int pintID)
        {
            ID = pintID;
            Site = "";
            Name = "";
            GUID = "";
            Baseline = utility.gobjInfo.DefaultBaseline;
            WarnPerc = utility.gobjInfo.DefaultWarnPerc;
            FailPerc = utility.gobjInfo.DefaultFailPerc;
            ChangePerc = utility.gobjInfo.DefaultChangePerc;
            DevPerc = utility.gobjInfo.DefaultDevPerc;
            HasData = false;
            IsReal = true;
        }

        /// <summary>
        /// Only the name is shown, so entries from different sites with the same name look alike.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Orders by Site, then by Name, using culture-sensitive string comparison. Returns 0,
        /// treating the entries as equal, when obj is null or not a clsString, or when this entry's
        /// Site is null.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            try
            {
                int temp = Site.CompareTo(((clsString)(obj)).Site);
                if (temp == 0)
                {
                    return Name.CompareTo(((clsString)(obj)).Name);
                }
                else
                {
                    return temp;
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// The getter writes eight child elements inside BITE3.STRING and leaves out ID, HasData
        /// and IsReal. Numbers are written with ToString, and the setter reads them back with
        /// Convert; both use the current culture.
        /// </summary>
        public string XML
        {
            get
            {
                string strStuff;

                strStuff = "";
                strStuff += clsXMLUtil.xmlBuildElement("SITE", Site);
                strStuff += clsXMLUtil.xmlBuildElement("NAME", Name);
                strStuff += clsXMLUtil.xmlBuildElement("GUID", GUID);
                strStuff += clsXMLUtil.xmlBuildElement("BASELINE", Baseline.ToString());
                strStuff += clsXMLUtil.xmlBuildElement("WARNPERC", WarnPerc.ToString());
                strStuff += clsXMLUtil.xmlBuildElement("FAILPERC", FailPerc.ToString());
                strStuff += clsXMLUtil.xmlBuildElement("CHANGEPERC", ChangePerc.ToString());
                strStuff += clsXMLUtil.xmlBuildElement("DEVPERC", DevPerc.ToString());


                return clsXMLUtil.xmlBuildElement("BITE3.STRING", strStuff);

            }
            set
            {
                try
                {
                    XmlDocument xmlDoc = new System.Xml.XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(value);
                    XmlNode xmlRespNode = xmlDoc.GetElementsByTagName("BITE3.STRING").Item(0);
                    // Fields are assigned in order, so a conversion error logs the input, keeps
                    // the fields already updated and leaves the later ones unchanged.
                    Site = utility.FixPath(clsXMLUtil.xmlReadElement(xmlRespNode, "SITE"));
                    Name = utility.FixPath(clsXMLUtil.xmlReadElement(xmlRespNode, "NAME"));
                    GUID = clsXMLUtil.xmlReadElement(xmlRespNode, "GUID");
                    Baseline = Convert.ToSingle(clsXMLUtil.xmlReadElement(xmlRespNode, "BASELINE"));
                    WarnPerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(xmlRespNode, "WARNPERC"));
                    FailPerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(xmlRespNode, "FAILPERC"));
                    ChangePerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(xmlRespNode, "CHANGEPERC"));
                    DevPerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(xmlRespNode, "DEVPERC"));
                }
                catch (Exception ex)
                {
                    utility.LogError("stString.XML.set", ex.Message + " - " + value);
                }
            }
        }


    }
}
