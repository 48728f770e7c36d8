/*
 * Helpers that build XML element strings by concatenation and look up child nodes by exact,
 * case-sensitive name, returning the first match. Lookups log exceptions and fall back to null,
 * false, "" or a caller default instead of throwing.
 */
using System;
using System.Xml;

namespace Bite3
{
	public class clsXMLUtil
	{
		public static string xmlBuildElement(string pstrName, string pstrValue)
		{
			string strReturn = "";

			// No escaping is done, and a space trails the closing tag: ("A", "1") gives "<A>1</A>
			// ".
			strReturn = "<" + pstrName + ">" + pstrValue + "</" + pstrName + "> ";

			return strReturn;
		}

		public static string xmlBuildElement(string pstrName, string pstrValue, string pstrAttributes)
		{
			string strReturn = "";

			// Attributes are inserted verbatim after one space: ("A", "1", "k='v'") gives "<A
			// k='v'>1</A> ".
			strReturn = "<" + pstrName + " " + pstrAttributes + ">" + pstrValue + "</" + pstrName + "> ";

			return strReturn;
		}

		public static XmlNode xmlSelectNode(XmlNodeList pNodeList, string pstrName)
		{
			try
			{
				foreach(XmlNode objNode in pNodeList)
				{
					if(objNode.Name == pstrName)
					{
						return objNode;
					}
				}
				return null;
			}
			catch(Exception e)
			{
				utility.LogError("clsXMLUtil.xmlSelectNode", e.Message);
				return null;
			}
		}
		public static XmlNode xmlSelectNode(XmlNode pNode, string pstrName)
		{
			try
			{
				foreach(XmlNode objNode in pNode.ChildNodes)
				{
					if(objNode.Name == pstrName)
					{
						return objNode;
					}
				}
				return null;
			}
			catch(Exception e)
			{
				utility.LogError("clsXMLUtil.xmlSelectNode2", e.Message);
			}
			return null;
		}

		public static XmlNodeList xmlSelectNodes(XmlNode pNode, string pstrName)
		{
			try
			{
				foreach(XmlNode objNode in pNode.ChildNodes)
				{
					if(objNode.Name == pstrName)
					{
						// Returns the children of the first node with that name, not the matching
						// nodes themselves.
						return objNode.ChildNodes;
					}
				}
				return null;
			}
			catch(Exception e)
			{
				utility.LogError("clsXMLUtil.xmlSelectNodes", e.Message);
			}
			return null;
		}

		public static bool xmlNodeExists(XmlNode pNode, string pstrName)
		{
			try
			{
				foreach(XmlNode objNode in pNode.ChildNodes)
				{
					if(objNode.Name == pstrName)
					{
						return true;
					}
				}
				return false;
			}
			catch(Exception e)
			{
				utility.LogError("clsXMLUtil.xmlNodeExists", e.Message);
			}
			return false;
		}

		public static string xmlReadElement(XmlNode pxmlNode, string pstrElement, string pstrDefault)
		{
			try
			{
				XmlNode objNodeElement = xmlSelectNode(pxmlNode.ChildNodes, pstrElement);
				if(objNodeElement != null)
				{
					// InnerXml keeps child markup and entity escapes, so "a&amp;b" comes back as
					// written.
					return objNodeElement.InnerXml;
				}
				return pstrDefault;
			}
			catch
			{
				return pstrDefault;
			}
		}

		public static string xmlReadElement(XmlNode pxmlNode, string pstrElement)
		{
			try
			{
				XmlNode objNodeElement = xmlSelectNode(pxmlNode.ChildNodes, pstrElement);
				if(objNodeElement != null)
				{
					return objNodeElement.InnerXml;
				}
				return "";
			}
			catch
			{
				return "";
			}
		}

		public static string xmlReadElementL2(XmlNode pxmlNode, string pstrChildNode, string pstrElement)
		{
			try
			{
				XmlNode objNodeElement = xmlSelectNode(pxmlNode.ChildNodes, pstrChildNode);
				// If the child is missing, xmlSelectNode gets null, logs the
				// NullReferenceException and returns null. Reading InnerXml then throws, and the
				// catch returns "".
				return xmlSelectNode(objNodeElement, pstrElement).InnerXml;
			}
			catch
			{
				return "";
			}
		}

		public static string xmlReadElementL2(XmlNode pxmlNode, string pstrChildNode, string pstrElement, object pobjDefault)
		{
			try
			{
				XmlNode objNodeElement = xmlSelectNode(pxmlNode.ChildNodes, pstrChildNode);
				return xmlSelectNode(objNodeElement, pstrElement).InnerXml;
			}
			catch
			{
				// The default is used on any failure, including a missing node; a null default
				// gives null.
				if(pobjDefault != null)
				{
					return pobjDefault.ToString();
				}
				else
				{
					return null;
				}
			}
		}
	}
}
