/*
 * Static helpers for the serial command handler: path expansion, append-only log files, and XML
 * lookups and builders that match child names exactly. The log files sit under LogPath, or under
 * MainPath when LogPath is empty; both default to the directory of the executing assembly. The
 * readers return an empty string or a default instead of throwing when an element is missing, and
 * the request handlers rely on this for argument checks. The builders upper-case tag names and
 * insert values without escaping.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;

namespace Dalleno.CE.Control
{
	/// <summary>
	/// Summary description for Utility.
	/// </summary>
	public class Utility
	{

		// Additional variables...
        public static string MainPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// The host can change LogPath to move the log files; an empty string makes them fall back
        /// to MainPath.
        /// </summary>
        public static string LogPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public Utility()
        {
        }

        /// <summary>
        /// Replaces every [APPPATH] token with MainPath. For example, "[APPPATH]\data.xml" becomes
        /// the assembly directory followed by "\data.xml". A null name throws inside, is logged,
        /// and null is returned.
        /// </summary>
        public static string GetCompleteFileName(string pstrFileName)
        {
            try
            {
                return pstrFileName.Replace("[APPPATH]", Utility.MainPath);
            }
            catch (Exception ex)
            {
                Utility.LogError("Utility.GetCompleteFileName", ex);
                return pstrFileName;
            }
        }

        /// <summary>
        /// Retrieves the global string for the specific Global ID
        /// </summary>
        /// <param name="pstrName">Global ID</param>
        /// <returns>Returns the global string</returns>
        public static string GetGlobalString(string pstrName)
        {
            try
            {
                // The ID is returned unchanged; no lookup takes place.
                return pstrName;
            }
            catch (Exception ex)
            {
                Utility.LogError("Utility.GetGlobalString", ex);
                return pstrName;
            }
        }

        /// <summary>
        /// Appends one line with the date, time, location and exception message. Any file error is
        /// swallowed. The 100 ms pause runs after every call, whether or not the write succeeded,
        /// so every logged error slows its caller.
        /// </summary>
        public static void LogError(string pstrWhere, Exception ex)
        {
            try
            {
                FileInfo objName;
                if (Utility.LogPath != "")
                    objName = new FileInfo(Utility.LogPath + @"\~Dalleno.CE.Control.error.log");
                else
                    objName = new FileInfo(Utility.MainPath + @"\~Dalleno.CE.Control.error.log");
                StreamWriter objWriter = objName.AppendText();
                objWriter.WriteLine(System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + ":\t" + pstrWhere + ";\t" + ex.Message);
                objWriter.Close();
            }
            catch
            {
                //If we cannot write to the file system then just skip it
            }
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Same line format and pause as the exception overload, but it logs a plain message.
        /// </summary>
        public static void LogError(string pstrWhere, string pstrMessage)
        {
            try
            {
                FileInfo objName;
                if (Utility.LogPath != "")
                    objName = new FileInfo(Utility.LogPath + @"\~Dalleno.CE.Control.error.log");
                else
                    objName = new FileInfo(Utility.MainPath + @"\~Dalleno.CE.Control.error.log");
                StreamWriter objWriter = objName.AppendText();
                objWriter.WriteLine(System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + ":\t" + pstrWhere + ";\t" + pstrMessage);
                objWriter.Close();
            }
            catch
            {
                //If we cannot write to the file system then just skip it
            }
            System.Threading.Thread.Sleep(100);
        }

		/// <summary>
		/// Writes to the event log in the same format, without a location field and without the
		/// pause.
		/// </summary>
		public static void LogEvent( string pstrMessage )
		{
            try
            {
                FileInfo objName;
                if (Utility.LogPath != "")
                    objName = new FileInfo(Utility.LogPath + @"\~Dalleno.CE.Control.event.log");
                else
                    objName = new FileInfo(Utility.MainPath + @"\~Dalleno.CE.Control.event.log");
                StreamWriter objWriter = objName.AppendText();
                objWriter.WriteLine(System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + ":\t" + pstrMessage);
                objWriter.Close();
            }
            catch
            {
                //If we cannot write to the file system then just skip it
            }
		}

        /// <summary>
        /// Writes to a separate trace file in the same format as LogEvent; failures are ignored.
        /// </summary>
        public static void LogTrace(string pstrMessage)
        {
            try
            {
                FileInfo objName;
                if (Utility.LogPath != "")
                    objName = new FileInfo(Utility.LogPath + @"\~Dalleno.CE.Control.trace.log");
                else
                    objName = new FileInfo(Utility.MainPath + @"\~Dalleno.CE.Control.trace.log");
                StreamWriter objWriter = objName.AppendText();
                objWriter.WriteLine(System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + ":\t" + pstrMessage);
                objWriter.Close();
            }
            catch
            {
                //If we cannot write to the file system then just skip it
            }
        }

        /// <summary>
        /// Returns the first node whose Name matches exactly, with case counted, or null. A null
        /// list throws inside, is logged, and yields null.
        /// </summary>
        public static XmlNode xmlSelectNode(XmlNodeList pNodeList, string pstrName)
        {
            try
            {
                foreach (XmlNode node in pNodeList)
                    if (node.Name == pstrName)
                        return node;
                return null;
            }
            catch (Exception ex)
            {
                Utility.LogError("Utility.xmlSelectNode", ex);
                return null;
            }
        }

        /// <summary>
        /// Searches only the direct children of pNode; a null pNode is logged and yields null.
        /// </summary>
        public static XmlNode xmlSelectNode(XmlNode pNode, string pstrName)
        {
            try
            {
                foreach (XmlNode node in pNode.ChildNodes)
                    if (node.Name == pstrName)
                        return node;
                return null;
            }
            catch (Exception ex)
            {
                Utility.LogError("Utility.xmlSelectNode2", ex);
                return null;
            }
        }

        /// <summary>
        /// Two-level lookup. If the first name is missing, the null is passed on, and the outer
        /// lookup logs its exception and returns null.
        /// </summary>
        public static XmlNode xmlSelectNode(XmlNode pNode, string pstrName1, string pstrName2)
        {
            try
            {
                return Utility.xmlSelectNode(Utility.xmlSelectNode(pNode, pstrName1), pstrName2);
            }
            catch (Exception ex)
            {
                Utility.LogError("Utility.xmlSelectNode3", ex);
                return null;
            }
        }

        /// <summary>
        /// Upper-cases the tag, inserts the value unescaped and appends a trailing space. For
        /// example, ("crc", "513") gives "&lt;CRC&gt;513&lt;/CRC&gt; ".
        /// </summary>
        public static string xmlBuildElement(string pstrName, string pstrValue)
        {
            string strRetVal = "";
            strRetVal =
                "<" + pstrName.ToUpper() + ">" + pstrValue +
                "</" + pstrName.ToUpper() + "> ";
            return strRetVal;
        }

		/// <summary>
		/// pstrAttributes is copied into the opening tag as raw text; an empty string gives the
		/// same result as the two-argument overload.
		/// </summary>
		public static string xmlBuildElement( string pstrName, string pstrValue, string pstrAttributes )
		{
            string strRetVal = "";
            if (pstrAttributes != "")
            {
                strRetVal =
                    "<" + pstrName.ToUpper() + " " + pstrAttributes + ">" + pstrValue +
                    "</" + pstrName.ToUpper() + "> ";
            }
            else
            {
                strRetVal =
                    "<" + pstrName.ToUpper() + ">" + pstrValue +
                    "</" + pstrName.ToUpper() + "> ";
            }
            return strRetVal;
		}

		/// <summary>
		/// Parses a whole XML string and takes the first pstrMain element anywhere in it. It
		/// returns the inner XML of that element's DATA child named pstrElement. Any parse or
		/// lookup failure gives "".
		/// </summary>
		public static string xmlReadDataElement(string pstrXML, string pstrMain, string pstrElement)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(pstrXML);
				XmlNode node = doc.GetElementsByTagName(pstrMain.ToUpper()).Item(0);
				return Utility.xmlSelectNode(Utility.xmlSelectNode(node.ChildNodes, "DATA")
                    .ChildNodes, pstrElement.ToUpper()).InnerXml;
			}
            catch
			{
				return "";
			}
		}

		/// <summary>
		/// A null node, a missing DATA or a missing element all end in a caught null dereference
		/// and return "".
		/// </summary>
		public static string xmlReadDataElement( XmlNode pxmlNode, string pstrElement )
		{
            try
            {
                return Utility.xmlSelectNode(Utility.xmlSelectNode(pxmlNode.ChildNodes, "DATA")
                    .ChildNodes, pstrElement.ToUpper()).InnerXml;
            }
            catch
            {
                return "";
            }
		}

		/// <summary>
		/// Reads a direct child rather than one under DATA, and returns "" when it is absent.
		/// </summary>
		public static string xmlReadElement( XmlNode pxmlNode, string pstrElement )
		{
            try
            {
                return Utility.xmlSelectNode(pxmlNode.ChildNodes, pstrElement.ToUpper()).InnerXml;
            }
            catch
            {
                return "";
            }
		}

        /// <summary>
        /// Returns pstrDefault both when the element is missing and when it is present but empty.
        /// </summary>
        public static string xmlReadElement(XmlNode pxmlNode, string pstrElement, string pstrDefault)
        {
            string str = "";
            try
            {
                str = Utility.xmlSelectNode(pxmlNode.ChildNodes, pstrElement.ToUpper()).InnerXml;
                if (str != "")
                    return str;
                else
                    return pstrDefault;
            }
            catch
            {
                return pstrDefault;
            }
        }

		/// <summary>
		/// Reads the same value as xmlReadElement, but logs the failure before returning "".
		/// </summary>
		public static string xmlReadElementXML( XmlNode pxmlNode, string pstrElement )
		{
            try
            {
                return Utility.xmlSelectNode(pxmlNode.ChildNodes, pstrElement.ToUpper()).InnerXml;
            }
            catch (Exception ex)
            {
                Utility.LogError("Utility.xmlReadElementXML", ex);
                return "";
            }
		}

	}
}
