/*
 * Keeps two lists: the configured strings, each stored as one XML file named string_<ID>.xml under
 * the Config folder of the data path, and the recorded tests, found as *.xml* files under
 * Data\<site>\<string> folders. Both lists are loaded on first use and cached in fields.
 * RefreshAllTests drops the test cache so the next access rescans the disk. A string's HasData
 * flag is set from the test list when the string is loaded, added or modified, and a string with
 * data cannot be deleted. Both lists can be sent as XML responses over a DallenoControl port.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using Dalleno.CE.Control;

namespace Dalleno.CE.BITE3
{
	public class clsConfigStrings	{
		#region Variables
		/// <summary>
		/// Cached configured strings, null until AllStrings first loads them, kept sorted by site
		/// then name.
		/// </summary>
		private ArrayList mcolStrings;
		private ArrayList mcolTests;
		/// <summary>
		/// Largest ID seen so far; AddString increments it to number each new string. ClearConfig
		/// does not reset it, so IDs keep rising after a clear.
		/// </summary>
		private int mintHighestID;
		#endregion

		#region AllStrings
		public ArrayList AllStrings(bool pblnInclData)
		{
			try
			{
				if (mcolStrings == null)
				{
					mcolStrings = new System.Collections.ArrayList();
					string strXml = "";
					DirectoryInfo myDI = new DirectoryInfo(utility.gobjInfo.DataPath + @"\Config");
					if (!myDI.Exists) myDI.Create();
					foreach(FileInfo myFile in myDI.GetFiles())
					{
						try
						{
							StreamReader myReader = myFile.OpenText();
							strXml = myReader.ReadToEnd();
							myReader.Close();

							// The ID is the text between the first underscore and .xml, so
							// string_12.xml gives 12. A name without that pattern makes Substring
							// or Convert throw; the inner catch logs this and moves on to the next
							// file.
							string strID = myFile.Name.Substring(myFile.Name.IndexOf("_", 0) + 1);
							strID = strID.Substring(0, strID.IndexOf(".xml", 0));

							clsString newString = new clsString(Convert.ToInt32(strID));
							newString.XML = strXml;
							// Runs after XML is set, so Site and Name are already filled; this is
							// also where the first AllTests scan happens.
							newString.HasData = this.StringHasData(newString.Site, newString.Name);
							mcolStrings.Add(newString);
							if(newString.ID > mintHighestID)
								mintHighestID = newString.ID;
						}
						catch (Exception ex)
						{
							utility.LogError("clsStrings.AllStrings.loop", myFile.FullName + " - " + ex.Message);
						}
					}

					mcolStrings.Sort();
				}
				// With false, the cached list itself is returned, and AddString, DeleteString and
				// ModifyString change it in place through this path.
				if (!pblnInclData)
					return mcolStrings;

				// get a clone of the mcolstrings
				ArrayList tmpcolStrings = (ArrayList)mcolStrings.Clone();
				// add a string for each tested string that is not configured
				clsString tempString;
				// The clone is shallow: placeholders added below stay out of the cache, but
				// configured entries are the same objects as in it. Each test whose site and name
				// match no entry adds a placeholder with ID 0, IsReal false and HasData true.
				// Several tests of one pair add only one placeholder, because later tests find the
				// earlier one.
				bool isAlreadyInList = false;
				foreach (clsStringTestStub tempTest in this.AllTests)
				{
					// check for string already in list
					isAlreadyInList = false;
					// create string from test
					tempString = new clsString(0);
					tempString.HasData = true;
					tempString.IsReal = false;
					tempString.Site = tempTest.Site;
					tempString.Name = tempTest.String;

					// cycle through all strings to check this one doesn't exist
					foreach (clsString checkString in tmpcolStrings)
					{
						// if it exists, continue, then go onto the next test
						if ((checkString.Name == tempString.Name)
							&& (checkString.Site == tempString.Site))
						{
							isAlreadyInList = true;
							break;
						}
					}
					// if the string doesn't already exist, then add it
					if (!isAlreadyInList)
						tmpcolStrings.Add(tempString);
				}

				tmpcolStrings.Sort();
				return tmpcolStrings;
			}
			catch (Exception ex)
			{
				utility.LogError("clsStrings.AllStrings", ex.Message);
				// Any failure is logged and returns null instead of a list.
				return null;
			}
		}
		#endregion

		#region StringHasData
		/// <summary>
		/// Linear search over AllTests for an exact site and string match, run once for each string
		/// loaded, added or modified.
		/// </summary>
		private bool StringHasData(string pstrSite, string pstrString)
		{
			try
			{
				foreach(clsStringTestStub myTest in this.AllTests)
					if (myTest.Site == pstrSite && myTest.String == pstrString)
						return true;

				return false;
			}
			catch (Exception ex)
			{
				utility.LogError("clsStrings.StringHasData", ex.Message);
				return false;
			}
		}
		#endregion

		#region AllTests
		/// <summary>
		/// Each subfolder of Data is a site, and each of its subfolders is a string. The list is
		/// sorted by site, then string, then newest date first.
		/// </summary>
		public ArrayList AllTests
		{
			get
			{
				try
				{
					if (mcolTests == null)
					{
						mcolTests = new System.Collections.ArrayList();

						DirectoryInfo myRoot = new DirectoryInfo(utility.gobjInfo.DataPath + @"\Data");
						foreach(DirectoryInfo mySite in myRoot.GetDirectories())
						{
							foreach(DirectoryInfo myString in mySite.GetDirectories())
							{
								foreach(FileInfo myTestFile in myString.GetFiles("*.xml*"))
									mcolTests.Add(new clsStringTestStub(mySite.Name, myString.Name, myTestFile.Name, myTestFile.FullName));
							}
						}
						mcolTests.Sort();
					}
					return mcolTests;
				}
				catch(Exception ex)
				{
					utility.LogError("clsStrings.AllTests", ex.Message);
					return null;
				}
			}
		}
		#endregion

		#region NumberOfTests
		/// <summary>
		/// Counts the same files as AllTests, reading them from disk on every call without using or
		/// filling the cache.
		/// </summary>
		public int NumberOfTests
		{
			get
			{
				try
				{
					int numberOfTests = 0;
					DirectoryInfo myRoot = new DirectoryInfo(utility.gobjInfo.DataPath + @"\Data");
					foreach(DirectoryInfo mySite in myRoot.GetDirectories())
					{
						foreach(DirectoryInfo myString in mySite.GetDirectories())
						{
							numberOfTests += myString.GetFiles("*.xml*").Length;
						}
					}
					return numberOfTests;
				}
				catch(Exception ex)
				{
					utility.LogError("clsStrings.NumberOfTests", ex.Message);
					return 0;
				}
			}
		}
		#endregion

		#region Constructors
		public clsConfigStrings()
		{
			try
			{
				this.mcolStrings = null;
				this.mintHighestID = 0;
				this.mcolTests = null;
			}
			catch (Exception ex)
			{
				utility.LogError("clsStrings.Ctor", ex.Message);
			}
		}
		#endregion

		#region FindClosestSite
		/// <summary>
		/// Returns the first site, in sorted order and including placeholders, that starts with the
		/// search text without being equal to it. Example: searching "AB" over sites A, ABC and ABD
		/// gives ABC; if the only match is exact, the result is an empty string.
		/// </summary>
		public string FindClosestSite(string pstrSearchText)
		{
			try
			{
				foreach(clsString myString in this.AllStrings(true))
					if (myString.Site.IndexOf(pstrSearchText) == 0 
						&& pstrSearchText != myString.Site)
						return myString.Site;

				return "";
			}
			catch (Exception ex)
			{
				utility.LogError("clsStrings.FindClosestSite", ex.Message);
				return "";
			}
		}
		#endregion

		#region RefreshAllTests
		public void RefreshAllTests()
		{
			this.mcolTests = null;
		}
		#endregion

		#region AllStringsXML
		public string AllStringsXML
		{
			set
			{
				try
				{
					XmlDocument XmlDoc = new XmlDocument();
					XmlDoc.LoadXml(value);
		
					// Expects the BITE3.STRINGS element that SendAllStringsXML emits, where each
					// child's InnerXml is one BITE3.STRING block. Each string goes through
					// AddString, so it gets a new ID, and a Site and Name pair already present is
					// skipped.
					XmlNode Node = XmlDoc.GetElementsByTagName("BITE3.STRINGS").Item(0);

					clsString myString;
					foreach(XmlNode myNode in Node.ChildNodes)
					{
						myString = new clsString(0);
						myString.XML = myNode.InnerXml;
						this.AddString(myString);
					}
				}
				catch(Exception ex)
				{
					utility.LogError("clsConfigAll.StringsXML.set", ex.Message);
				}
			}
		}
		#endregion

		#region SendAllStringsXML
		public bool SendAllStringsXML(DallenoControl pobjControl)
		{
			try
			{
				if (pobjControl == null)
					return false;

				// The response is written in pieces: the opening tags, then one STRING element for
				// each entry of AllStrings(true), placeholders included, then the closing tags.
				pobjControl.WritePort("<DALLENO.RESPONSE> <CMD>STRINGCONFIG_GET</CMD> <ERROR>0</ERROR> <DATA> <BITE3.STRINGS>");

				foreach(clsString myString in this.AllStrings(true))
					pobjControl.WritePort(clsXMLUtil.xmlBuildElement("STRING", myString.XML));
	
				pobjControl.WritePort("</BITE3.STRINGS> </DATA> </DALLENO.RESPONSE> ");

				return true;
			}
			catch(Exception ex)
			{
				utility.LogError("clsConfig.SendAllStringsXML", ex.Message);
				return false;
			}
		}
		#endregion

		#region ClearConfig
		public void ClearConfig()
		{
			try
			{
				DirectoryInfo myDI = new DirectoryInfo(utility.gobjInfo.DataPath + @"\Config");

				// Deletes every file in Config, not only the string_ files; a missing folder
				// throws, and the error is logged.
				foreach(FileInfo myFile in myDI.GetFiles())
					myFile.Delete();

				if (this.mcolStrings != null) 
					this.mcolStrings.Clear();
			}
			catch(Exception ex)
			{
				utility.LogError("clsConfig.ClearConfig", ex.Message);
			}
		}
		#endregion

		#region SendTestsXML
		public bool SendTestsXML(DallenoControl pobjControl)
		{
			try
			{
				if (pobjControl == null)
					return false;

				pobjControl.WritePort("<DALLENO.RESPONSE> <CMD>DATA_GETLIST</CMD> <ERROR>0</ERROR> <DATA> <BITE3.TESTS>");

				foreach(clsStringTestStub myTest in this.AllTests)
					pobjControl.WritePort(clsXMLUtil.xmlBuildElement("TEST", myTest.XML));
	
				pobjControl.WritePort("</BITE3.TESTS> </DATA> </DALLENO.RESPONSE> ");

				return true;
			}
			catch(Exception ex)
			{
				utility.LogError("clsConfig.SendTestsXML", ex.Message);
				return false;
			}
		}
		#endregion

		#region AddString
		public bool AddString(clsString pstString)
		{
			try
			{
				// Check if the string already exists, so we don't get dupe entries
				foreach (clsString str in this.AllStrings(false))
					if ((str.Name == pstString.Name) && (str.Site == pstString.Site))
						return false;

				// The ID is assigned only after the duplicate check, so a rejected string uses no
				// number. Example: with a highest ID of 7, the new string gets 8 and is saved as
				// string_8.xml.
				this.mintHighestID++;
				pstString.ID = this.mintHighestID;
				this.AllStrings(false).Add(pstString);
				pstString.HasData = this.StringHasData(pstString.Site, pstString.Name);
				this.AllStrings(false).Sort();
				FileInfo myFileInfo = new FileInfo(utility.gobjInfo.DataPath +  @"\Config\string_" + pstString.ID + ".xml");
				if (myFileInfo.Exists)
					return false;

				StreamWriter tempStreamWriter = myFileInfo.CreateText();

				tempStreamWriter.WriteLine(pstString.XML);
				tempStreamWriter.Close();
				return true;
			}
			catch(Exception ex)
			{
				utility.LogError("clsStrings.AddString", ex.Message);
				return false;
			}
		}
		#endregion

		#region DeleteString
		public bool DeleteString(clsString pstString)
		{
			// A string that has test data is refused before any file is touched.
			if (pstString.HasData) return false;

			try
			{
				string FileName = utility.gobjInfo.DataPath + @"\Config\string_" + pstString.ID + ".xml";
				utility.LogUserAction("Configuration", "Deleting "+ FileName);
 				System.IO.File.Delete(FileName);
				// Remove matches by reference, because clsString does not override Equals, so
				// pstString must be the object held in the cached list.
				this.AllStrings(false).Remove(pstString);
				this.AllStrings(false).Sort();
				return true;
			}
			catch(Exception ex)
			{
				utility.LogError("clsStrings.DeleteString", ex.Message);
				return false;
			}
		}
		#endregion

		#region ModifyString
		public bool ModifyString(clsString pstString)
		{
			try
			{
				// Site or Name may have changed on this object, so HasData is recomputed and the
				// cache re-sorted before the file for its ID is rewritten.
				pstString.HasData = this.StringHasData(pstString.Site, pstString.Name);
				this.AllStrings(false).Sort();

				FileInfo myFileInfo = new FileInfo(utility.gobjInfo.DataPath + @"\Config\string_" + pstString.ID + ".xml");
				if (myFileInfo.Exists)
					myFileInfo.Delete();

				StreamWriter tempStreamWriter = myFileInfo.CreateText();

				tempStreamWriter.WriteLine(pstString.XML);
				tempStreamWriter.Close();
				return true;
			}
			catch(Exception ex)
			{
				utility.LogError("clsStrings.ModifyString", ex.Message);
				return false;
			}
		}
		#endregion
	}
}
