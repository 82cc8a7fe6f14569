using System.Xml;

public static class XML_PARSER
{
	#region public methods
	// Returns the root element of the document, or null when the text is not valid XML
	public static XML_NODE Parse(string text)
	{
		XmlDocument document = new XmlDocument();

		try
		{
			document.LoadXml(text);
		}
		catch (XmlException)
		{
			return null;
		}

		return new XML_NODE(document.DocumentElement);
	}
	#endregion
}
