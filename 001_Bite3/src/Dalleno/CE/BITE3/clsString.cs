/*
 * Holds one configured string: its site, name, identifier, baseline and percentage thresholds,
 * with defaults taken from utility.gobjInfo. The XML property converts it to a BITE3.STRING block
 * and back; this is the form stored in each Config file and sent over the port. Sorting orders by
 * site, then by name.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using Dalleno.CE.Control;

namespace Dalleno.CE.BITE3
{
	public class clsString : System.IComparable
	{
		#region Variables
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
		/// HasData means a recorded test exists for this site and name. IsReal is false for
		/// placeholders that clsConfigStrings builds from tests with no configured string.
		/// </summary>
		public bool HasData;
		public bool IsReal;
		#endregion

		#region Constructors
		public clsString(int pintID)
		{
			this.ID = pintID;
			this.Site = "";
			this.Name = "";
			this.GUID = "";
			this.Baseline = utility.gobjInfo.DefaultBaseline;
			this.WarnPerc = utility.gobjInfo.DefaultWarnPerc;
			this.FailPerc = utility.gobjInfo.DefaultFailPerc;
			this.ChangePerc = utility.gobjInfo.DefaultChangePerc;
			this.DevPerc = utility.gobjInfo.DefaultDevPerc;
			this.HasData = false;
			this.IsReal = true;
		}
		#endregion

		#region ToString
		public override string  ToString()
		{
			return Name;
		}
		#endregion

		#region IComparable
		int IComparable.CompareTo(object obj)
		{
			try
			{
				int intResult = this.Site.CompareTo(((clsString)obj).Site);
				if (intResult == 0) 
					return this.Name.CompareTo(((clsString)obj).Name);
				else 
					return intResult; 
			}
			catch 
			{
				// A null Site or Name, or an object of another type, makes the comparison report
				// equal instead of throwing.
				return 0;
			}
		}
		#endregion

		#region XML
		public string XML
		{
			get
			{
				string strResult = "";
						
				strResult += clsXMLUtil.xmlBuildElement("SITE", this.Site);
				strResult += clsXMLUtil.xmlBuildElement("NAME", this.Name);
				strResult += clsXMLUtil.xmlBuildElement("GUID", this.GUID);
				// Baseline is formatted here and parsed by Convert.ToSingle in the setter, both
				// using the current culture's number format.
				strResult += clsXMLUtil.xmlBuildElement("BASELINE", this.Baseline.ToString());
				strResult += clsXMLUtil.xmlBuildElement("WARNPERC", this.WarnPerc.ToString());
				strResult += clsXMLUtil.xmlBuildElement("FAILPERC", this.FailPerc.ToString());
				strResult += clsXMLUtil.xmlBuildElement("CHANGEPERC", this.ChangePerc.ToString());
				strResult += clsXMLUtil.xmlBuildElement("DEVPERC", this.DevPerc.ToString());

				return clsXMLUtil.xmlBuildElement("BITE3.STRING", strResult);
			}
			set
			{
				try
				{
					XmlDocument XmlDoc = new XmlDocument();
					XmlDoc.LoadXml(value);
		
					XmlNode Node = XmlDoc.GetElementsByTagName("BITE3.STRING").Item(0);
					// Fields are assigned in order, and a parse failure stops at that field:
					// earlier fields keep their new values, later ones keep their old values, and
					// the error is logged along with the input text.
					this.Site = utility.FixPath(clsXMLUtil.xmlReadElement(Node, "SITE"));
					this.Name = utility.FixPath(clsXMLUtil.xmlReadElement(Node, "NAME"));
					this.GUID = clsXMLUtil.xmlReadElement(Node, "GUID");
					this.Baseline = Convert.ToSingle(clsXMLUtil.xmlReadElement(Node, "BASELINE"));
					this.WarnPerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(Node, "WARNPERC"));
					this.FailPerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(Node, "FAILPERC"));
					this.ChangePerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(Node, "CHANGEPERC"));
					this.DevPerc = Convert.ToInt32(clsXMLUtil.xmlReadElement(Node, "DEVPERC"));

				}
				catch(Exception ex)
				{
					utility.LogError("stString.XML.set", ex.Message + (" - " + value));
				}
			}
		}
		#endregion
	}
}
