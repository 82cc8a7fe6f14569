/*
 * Copies an XmlElement into a simple tree: its name, its own trimmed text, and its child elements
 * in document order. The constructor builds the tree recursively. Attributes and comments are
 * dropped. Name lookups compare names exactly, case included.
 */
using System.Collections.Generic;
using System.Xml;

public class XML_NODE
{
	#region private fields
	List<XML_NODE> ChildArray;
	#endregion

	public XML_NODE(XmlElement element)
	{
		string value = string.Empty;

		Name = element.Name;
		ChildArray = new List<XML_NODE>();

		foreach (XmlNode child in element.ChildNodes)
		{
			if (child is XmlElement)
			{
				ChildArray.Add(new XML_NODE((XmlElement)child));
			}
			else if (child is XmlText || child is XmlCDataSection)
			{
				//Only the element's own text, not the text of its children
				value += child.Value;
			}
		}

		// For example, <a> hi <b>x</b> there </a> gets the value "hi  there", and its child b gets
		// "x".
		Value = value.Trim();
	}

	#region public methods
	public List<XML_NODE> GetChildernByName(string name)
	{
		List<XML_NODE> children = new List<XML_NODE>();
		foreach (XML_NODE child in ChildArray)
		{
			if (child.Name == name)
			{
				children.Add(child);
			}
		}
		return children;
	}
	/// <summary>
	/// Only the first child with that name is returned, or null if there is none.
	/// </summary>
	public XML_NODE GetChildNodeByName(string name)
	{
		foreach (XML_NODE child in ChildArray)
		{
			if (child.Name == name)
			{
				return child;
			}
		}
		return null;
	}
	public List<XML_NODE> GetChildTable()
	{
		// This returns the node's own list, so changing it changes the node.
		return ChildArray;
	}
	#endregion

	#region properties
	public string Name { get; private set; }
	public string Value { get; private set; }
	#endregion
}
