using System.Xml;

public class NoFileXML
{
	
	/// <summary>
	/// Get a Xml.
	/// 
	/// Example:
	///	XmlDocument xml = NoFileXML.GetXml("<root/>");
	/// </summary>
	public static XmlDocument GetXml(string inText)
	{
		XmlDocument doc = new XmlDocument();
		try
		{
			doc.LoadXml(inText);
		}
		catch
		{
			return null;
		}
		
		return doc;
	}
	
	/// <summary>
	/// Get the inner text of the first node with the tag name from the Xml.
	/// 
	/// Example:
	/// 
	/// XmlDocument xml = NoFileXML.GetXml("<root><inner>Blip!</inner></root>");
	/// string inner_string = NoFileXML.GetXmlNodeString("inner", xml);
	///	
	/// </summary>
	public static string GetXmlNodeString(string inTagName, XmlDocument inXml)
	{
		if(IsTagInXML(inTagName, inXml))
		{
            return inXml.GetElementsByTagName(inTagName)[0].InnerText;
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Get an xml node list
	/// </summary>
	public static XmlNodeList GetXmlNodeList(string inTagName, XmlDocument inXml)
	{
		return inXml.GetElementsByTagName(inTagName);
	}
	
	/// <summary>
	/// Returns whether the tag is in the xml.
	/// 
	/// True if it is, false it is not.
	/// </summary>
	public static bool IsTagInXML(string inTagName, XmlDocument inXml)
	{
	    return inXml.GetElementsByTagName(inTagName)[0] != null;
	}
}
