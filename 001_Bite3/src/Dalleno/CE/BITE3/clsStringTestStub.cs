/*
 * Describes one recorded test file: its site, string, date and full path, with the date read from
 * the file name. clsConfigStrings.AllTests builds and sorts these stubs, and each stub can be
 * shown, sent as a BITE3.DATA block or deleted from disk.
 */
using System;
using System.Windows.Forms;
using Dalleno.CE.Control;

namespace Dalleno.CE.BITE3
{
	public class clsStringTestStub : System.IComparable
	{
		#region Variables
		public string Site;
		public string String;
		public DateTime TestDate;
		public string FilePath;
		#endregion

		#region DisplayDate
		public string DisplayDate
		{
			get
			{
				return this.TestDate.ToString((string)utility.gobjInfo.mcolDateFormatItems[utility.gobjInfo.DateFormat]) +
					" " + this.TestDate.ToString("HH:mm");
			}
		}
		#endregion

		#region Constructors
		public clsStringTestStub(string pstrSite, string pstrString, string pstrTestFile, string pstrPath)
		{
			this.FilePath = pstrPath;
			this.String = pstrString;
			// A site folder named __ stands for an empty site.
			if (pstrSite != "__")
				this.Site = pstrSite;
			else
				this.Site = "";

			// The date text is everything before the first .xml in the file name, so any text
			// after .xml is ignored; a name without .xml makes Substring throw.
			this.TestDate = utility.FromBITE3DateTime(pstrTestFile.Substring(0, pstrTestFile.IndexOf(".xml")));
		}
		#endregion

		#region XML
		public string XML
		{
			get
			{
				string strResult = "";
				strResult += clsXMLUtil.xmlBuildElement("SITE", this.Site);
				strResult += clsXMLUtil.xmlBuildElement("STRING", this.String);
				strResult += clsXMLUtil.xmlBuildElement("TESTDATE", utility.ToBITE3DateTime(this.TestDate));
				strResult += clsXMLUtil.xmlBuildElement("FILE", this.FilePath);
				return clsXMLUtil.xmlBuildElement("BITE3.DATA", strResult);
			}
		}
		#endregion

		#region IComparable
		int IComparable.CompareTo(object obj)
		{
			try
			{
				// sort by site then string then date, with newest at the top
				int intResult = this.Site.CompareTo(((clsStringTestStub)obj).Site);
				if (intResult == 0) 
					intResult = this.String.CompareTo(((clsStringTestStub)obj).String);
				else 
					return intResult;
				if (intResult == 0) 
					return -this.TestDate.CompareTo(((clsStringTestStub)obj).TestDate);
				else 
					return intResult; 
			}
			catch 
			{
				// Any exception, such as a null Site or an object of another type, sorts this stub
				// first.
				return -1;
			}
		}
		#endregion

		#region Delete
		public bool Delete()
		{
			try
			{
				// Only a true result from utility.DeleteFileAndEmptyParents is logged as a user
				// action. No cached test list is changed here, so RefreshAllTests is needed before
				// AllTests reflects the deletion.
				if (utility.DeleteFileAndEmptyParents(FilePath))
				{ 
					utility.LogUserAction("StringTest", "Deleted " + this.FilePath);
					return true;
				}
				else
					return false;
			}
			catch (Exception ex)
			{
				utility.LogError("clsStringTestStub.Delete", ex.Message);
				return false;
			}
		}
		#endregion
	}
}
