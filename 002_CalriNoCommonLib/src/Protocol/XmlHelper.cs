using System.IO;
using System.Xml;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Writes an IBaseXmlWriter as the element &lt;Data type=".." version=".."&gt; that holds its
	/// body, the form that AtRestart.FromXML reads.
	/// </summary>
	public class XmlHelper
	{
		public static string ToXML(IBaseXmlWriter poData, uint puiTabIndent)
		{
			return ToXML(poData, puiTabIndent, true);
		}

		// pbDeclaration: whether the XML declaration is written before the Data element.
		// LaserConfigData passes false, so its XML can stand inside another document.
		public static string ToXML(IBaseXmlWriter poData, uint puiTabIndent, bool pbDeclaration)
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			if (pbDeclaration)
				xmlWriter.WriteStartDocument();
			poData.ToXMLHeader(xmlWriter);
			poData.ToXML(xmlWriter, puiTabIndent);
			poData.ToXMLFooter(xmlWriter);
			xmlWriter.Close();
			return stringWriter.ToString();
		}

		public static string ToXMLHeader(IBaseXmlWriter poData)
		{
			string strElement = ToXMLEmpty(poData);
			return strElement.Substring(0, strElement.LastIndexOf("</"));
		}

		public static string ToXMLFooter(IBaseXmlWriter poData)
		{
			string strElement = ToXMLEmpty(poData);
			return strElement.Substring(strElement.LastIndexOf("</"));
		}

		// The Data element with no body: its start tag, then its end tag.
		private static string ToXMLEmpty(IBaseXmlWriter poData)
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			poData.ToXMLHeader(xmlWriter);
			poData.ToXMLFooter(xmlWriter);
			xmlWriter.Close();
			return stringWriter.ToString();
		}

		public static void ToXMLHeader(XmlTextWriter poWrite, string pstrType, string pstrVersion)
		{
			poWrite.WriteStartElement("Data");
			poWrite.WriteAttributeString("type", pstrType);
			poWrite.WriteAttributeString("version", pstrVersion);
		}

		public static void ToXMLFooter(XmlTextWriter poWrite)
		{
			poWrite.WriteFullEndElement();
		}

		public static string Indent(uint puiTabIndent)
		{
			return new string('\t', (int)puiTabIndent);
		}
	}
}
