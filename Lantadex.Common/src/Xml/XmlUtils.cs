/*
 * Reads values out of XML elements and turns a <parameters> block into a flat dictionary.
 * GetParametersFromXml finds the first descendant named "parameters" through getNodeByTagName and
 * passes it to GetNodesAsDictionary, which recurses through child elements and joins nested names
 * with dots. When there is no such block, the result is an empty Hashtable.
 */
using System.Xml;
using System.Xml.XPath;

namespace Lantadex.Common.Xml
{
	public class XmlUtils
	{

		public static string GetAttribute(XmlElement xElement, string attribName)
		{
			// Returns null rather than an empty string when the attribute is absent.
			XmlNode node = xElement.Attributes.GetNamedItem(attribName);
			if (node != null)
				return node.Value;
			return null;
		}
		
		public static System.Collections.IDictionary GetParametersFromXml(XmlElement element)
		{
			System.Collections.IDictionary parameters;
			XmlNode paramNode = getNodeByTagName(element, "parameters");
			if (paramNode != null)
			{
				parameters = XmlUtils.GetNodesAsDictionary(paramNode);
			}
			else
			{
				parameters = new System.Collections.Hashtable();
			}
			return parameters;
		}

		/// <summary>
		/// Only element children count; text and comment nodes are ignored.
		/// </summary>
		private static bool HasChildNodes(XmlNode param) 
		{
			foreach(XmlNode xNode in param.ChildNodes) 
			{
				if (xNode.NodeType == XmlNodeType.Element)
					return true;
			}
			return false;
		}

		/// <summary>
		/// For
		/// &lt;parameters&gt;&lt;db&gt;&lt;host&gt;h&lt;/host&gt;&lt;/db&gt;&lt;port&gt;1&lt;/port&gt;&lt;/parameters&gt;
		/// the result is {"db.host": "h", "port": "1"}. Attributes are ignored, and a repeated
		/// element name overwrites the earlier entry.
		/// </summary>
		public static System.Collections.IDictionary GetNodesAsDictionary(XmlNode parameterNode)
		{
			System.Collections.Hashtable output = new System.Collections.Hashtable();
			System.Xml.XmlNodeList parameters = parameterNode.ChildNodes;
			
			
			foreach (XmlNode param in parameters)
			{
				if (param.NodeType == XmlNodeType.Element)
				{
					if (!HasChildNodes(param)) 
					{
						// Only leaf elements store their own text; an element with element
						// children contributes only its dotted child keys.
						output[param.Name] = param.InnerText;
					}

					// For a leaf the recursive call returns an empty dictionary, so the loop below
					// adds nothing.
					System.Collections.IDictionary nestedDictionary = GetNodesAsDictionary(param);
					foreach(string key in nestedDictionary.Keys) 
					{
						output[param.Name + "." + key] = nestedDictionary[key];
					}
				}
			}
			return output;
		}

		
		/// <summary>
		/// Gets the element's child node that has the given name and reads it's value.
		/// </summary>
		public static string getValue(XmlElement element, string subTagName)
		{
			// GetElementsByTagName searches all descendants, not only direct children, and the
			// first match in document order is used.
			XmlNodeList nodeList = element.GetElementsByTagName(subTagName);
			if (nodeList.Count > 0) {
				// InnerText joins all text beneath the node, including text in nested elements.
				return nodeList.Item(0).InnerText;
			}
				
			return null;
		}
		/// <summary>
		/// Gets the element's child node that has the given name
		/// </summary>
		public static XmlNode getNodeByTagName(XmlElement xmlElement, string tagName)
		{
			// Like getValue, this matches descendants at any depth and returns the first one.
			XmlNodeList nodeList = xmlElement.GetElementsByTagName(tagName);
			if (nodeList.Count > 0) 
			{
				return nodeList.Item(0);
			}
			
			return null;
		}
	}
}
