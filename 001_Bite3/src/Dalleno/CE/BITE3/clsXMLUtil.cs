/*
 * Builds XML element text by joining strings, and looks up child nodes by exact name. The readers
 * return a matching node's inner XML, or a fallback value. Lookups scan only direct children and
 * take the first name match. The two-level readers chain two lookups, so a missing level raises an
 * exception that becomes the fallback. Most methods log exceptions and return null or false
 * instead of throwing.
 */
namespace Dalleno.CE.BITE3
{
	using System;
	using System.Windows.Forms;
	using System.Xml;
	using Dalleno.CE;

	public class clsXMLUtil
	{
		public static string xmlBuildElement( string pstrName, string pstrValue )
		{
			string strXML = "";
		
			// Name and value are inserted as given, and a space is appended, so results can be
			// concatenated: ("Id","7") gives "<Id>7</Id> ".
			strXML = "<" + pstrName + ">" + pstrValue + "</" + pstrName + "> ";

			return(strXML);
		}
		public static string xmlBuildElement( string pstrName, string pstrValue, string pstrAttributes )
		{
			string strXML = "";
		
			// pstrAttributes is inserted verbatim after one space, so it must already be written
			// as name="value" text.
			strXML = "<" + pstrName + " " + pstrAttributes + ">" + pstrValue + "</" + pstrName + "> ";

			return(strXML);
		}


		public static XmlNode xmlSelectNode(XmlNodeList pNodeList, string pstrName)
		{
			try
			{
				foreach(XmlNode lNode in pNodeList)
				{
					if(lNode.Name == pstrName)
						return(lNode);
				}

				return(null);
			}
			catch(System.Exception e1)
			{
				utility.LogError("clsXMLUtil.xmlSelectNode", e1.Message);
				return(null);
			}
		}
		public static XmlNode xmlSelectNode(XmlNode pNode, string pstrName)
		{
			try
			{
				foreach(XmlNode lNode in pNode.ChildNodes)
				{
					if(lNode.Name == pstrName)
						return(lNode);
				}

				return(null);
			}
			catch(System.Exception e1)
			{
				utility.LogError("clsXMLUtil.xmlSelectNode2", e1.Message);
				return(null);
			}
		}
		/// <summary>
		/// Returns the children of the first child named pstrName, not the matching children
		/// themselves; returns null when no child matches.
		/// </summary>
		public static XmlNodeList xmlSelectNodes(XmlNode pNode, string pstrName)
		{
			try
			{
				foreach(XmlNode lNode in pNode.ChildNodes)
				{
					if(lNode.Name == pstrName)
						return(lNode.ChildNodes);
				}

				return(null);
			}
			catch(System.Exception e1)
			{
				utility.LogError("clsXMLUtil.xmlSelectNodes", e1.Message);
				return(null);
			}
		}
		public static bool xmlNodeExists(XmlNode pNode, string pstrName)
		{
			try
			{
				foreach(XmlNode lNode in pNode.ChildNodes)
				{
					if(lNode.Name == pstrName)
						return(true);
				}

				return(false);
			}
			catch(System.Exception e1)
			{
				utility.LogError("clsXMLUtil.xmlNodeExists", e1.Message);
				return(false);
			}
		}
		public static string xmlReadElement(XmlNode pxmlNode, string pstrElement, string pstrDefault)
		{
			try
			{
				XmlNode lNode;

				// Inner XML, not inner text, so entity references and child markup come back as
				// they appear in the document.
				lNode = xmlSelectNode(pxmlNode.ChildNodes, pstrElement);

				if (lNode != null)
					return(lNode.InnerXml);
				else
					return(pstrDefault);
			}
			catch (Exception)
			{
				return(pstrDefault);
			}
		}
		public static string xmlReadElement(XmlNode pxmlNode, string pstrElement)
		{
			try
			{
				XmlNode lNode;

				lNode = xmlSelectNode(pxmlNode.ChildNodes, pstrElement);

				if (lNode != null)
					return(lNode.InnerXml);
				else
					return("");
			}
			catch (Exception)
			{
				return("");
			}
		}

		public static string xmlReadElementL2(XmlNode pxmlNode, string pstrChildNode, string pstrElement)
		{
			XmlNode lNode;
			XmlNode lL2Node;

			try
			{
				lNode = xmlSelectNode(pxmlNode.ChildNodes, pstrChildNode);
				// If the first level is missing, lNode is null. The XmlNode overload then fails
				// inside its own try, logs the error and returns null. The null access on the next
				// line lands in the catch and gives "".
				lL2Node = xmlSelectNode(lNode, pstrElement);
				return(lL2Node.InnerXml);
			}
			catch (Exception)
			{
				return("");
			}
		}
		public static string xmlReadElementL2(XmlNode pxmlNode, string pstrChildNode, string pstrElement, object pobjDefault)
		{
			XmlNode lNode;
			XmlNode lL2Node;

			try
			{
				lNode = xmlSelectNode(pxmlNode.ChildNodes, pstrChildNode);
				lL2Node = xmlSelectNode(lNode, pstrElement);
				return(lL2Node.InnerXml);
			}
			catch (Exception)
			{
				// Any failure, including a missing level at either depth, yields the default's
				// ToString, or null when no default was given.
				if (pobjDefault != null)
					return(pobjDefault.ToString());
				else
					return(null);
			}
		}
	}
}
