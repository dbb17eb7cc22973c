using System.Xml;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Data that writes itself as one Data element: header, body and footer.
	/// </summary>
	public interface IBaseXmlWriter
	{
		string ToXML();
		string ToXML(uint puiTabIndent);
		string ToXMLHeader();
		string ToXMLFooter();
		void ToXML(XmlTextWriter poWrite, uint puiTabIndent);
		void ToXMLHeader(XmlTextWriter poWrite);
		void ToXMLFooter(XmlTextWriter poWrite);
	}
}
