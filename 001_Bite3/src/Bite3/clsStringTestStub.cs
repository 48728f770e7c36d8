/*
 * Holds the identifying fields of one saved string test (site, string name, test date, file path)
 * without its results. It renders them as a BITE3.DATA XML fragment, sorts against other stubs,
 * and can delete its file. The test date is taken from the test file's name, and Delete also
 * removes folders left empty.
 */
using System;
using System.IO;

namespace Bite3
{
	/// <summary>
	/// Stub data and associated xml that is merely for identification, not string test results.
	/// </summary>
	public class clsStringTestStub : IComparable
	{
		public string Site;
		public string String;
		public DateTime TestDate;
		public string FilePath;

		public string DisplayDate
		{
			get
			{
				return TestDate.ToString((string)utility.gobjInfo.mcolDateFormatItems[utility.gobjInfo.DateFormat])
					+ " "
					+ TestDate.ToString("HH:mm"); // 24 hour "XX:XX"
			}
		}

		public clsStringTestStub(string pstrSite, string pstrString, string pstrTestFile, string pstrPath)
		{
			FilePath = pstrPath;
			String = pstrString;
			// A site of "__" is stored as an empty string, so such stubs sort before any named
			// site.
			if(pstrSite != "__")
				Site = pstrSite;
			else
				Site = "";
			// The test file name must contain ".xml". The part before it goes to FromBITE3DateTime
			// as year, month and day digits, with optional hour, minute and second digits.
			TestDate = utility.FromBITE3DateTime(pstrTestFile.Substring(0,pstrTestFile.IndexOf(".xml")));
		}

		public string XML
		{
			get
			{
				string strXML=""; 
				
				//mstrSite
				strXML += clsXMLUtil.xmlBuildElement("SITE", Site);
				
				//mstrString
				strXML += clsXMLUtil.xmlBuildElement("STRING", String);
				
				//mstrTestDate
				strXML += clsXMLUtil.xmlBuildElement("TESTDATE", utility.ToBITE3DateTime(TestDate));
				
				//File
				strXML += clsXMLUtil.xmlBuildElement("FILE", FilePath);

				return clsXMLUtil.xmlBuildElement("BITE3.DATA", strXML);
			}
		}

		#region IComparable Members

		int IComparable.CompareTo(object obj)
		{
			try
			{
				// Orders by site, then by string, then newest test first because the date
				// comparison is negated. Any exception, such as obj not being a stub, yields -1.
				int intRet = Site.CompareTo(((clsStringTestStub)obj).Site);
				if(intRet == 0)
					intRet = String.CompareTo(((clsStringTestStub)obj).String);
				else
					return intRet;
				if(intRet == 0)
					return -TestDate.CompareTo(((clsStringTestStub)obj).TestDate);
				else
					return intRet;
			}
			catch
			{
				return -1;
			}
		}

		#endregion

		public bool Delete()
		{
			try
			{
				if(utility.DeleteFileAndEmptyParents(FilePath))
				{
					utility.LogUserAction("StringTest", "Deleted " + FilePath);
					return true;
				}
				else
					return false;
			}
			catch(Exception err)
			{
				utility.LogError("clsStringTestStub.Delete", err.Message);
				return false;
			}
		}
	}
}
