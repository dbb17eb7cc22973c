using System;
using System.IO;
using System.Xml;

namespace CalriNoLecSupport
{
	/// <summary>
	/// The loader's log, and the reads and writes of single values in its XML data.
	/// </summary>
	public class ECUtils
	{
		private static readonly object m_oLogLock = new object();

		/// <summary>
		/// Appends the text and a line end to Loader.log beside the program.
		/// </summary>
		public static void LogWrite(string pstrText)
		{
			lock (m_oLogLock)
			{
				File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Loader.log"), pstrText + Environment.NewLine);
			}
		}

		/// <summary>
		/// The attribute's value, or the text where pstrAttribute is null, of the piRow-th element
		/// named pstrElement; "" where there is none.
		/// </summary>
		public static void ReadFromXML(string pstrXml, int piRow, string pstrElement, string pstrAttribute, out string pstrValue)
		{
			pstrValue = "";
			XmlDocument oDoc = new XmlDocument();
			oDoc.LoadXml(pstrXml);
			XmlNodeList oElements = oDoc.GetElementsByTagName(pstrElement);
			if (piRow >= oElements.Count)
				return;
			XmlElement oElement = (XmlElement)oElements[piRow];
			pstrValue = (pstrAttribute == null) ? oElement.InnerText : oElement.GetAttribute(pstrAttribute);
		}

		/// <summary>
		/// Sets the same in the piRow-th element named pstrElement whose parent is a pstrRecord
		/// element (any parent where pstrRecord is ""). Where there is no such element or
		/// attribute, the data is left as it is.
		/// </summary>
		public static void WriteToXML(ref string pstrXml, int piRow, string pstrRecord, string pstrElement, string pstrAttribute, string pstrValue)
		{
			XmlDocument oDoc = new XmlDocument();
			oDoc.PreserveWhitespace = true;
			oDoc.LoadXml(pstrXml);
			int iRow = 0;
			foreach (XmlElement oElement in oDoc.GetElementsByTagName(pstrElement))
			{
				if (pstrRecord.Length > 0 && oElement.ParentNode.Name != pstrRecord)
					continue;
				if (iRow++ < piRow)
					continue;
				if (pstrAttribute == null)
					oElement.InnerText = pstrValue;
				else if (oElement.HasAttribute(pstrAttribute))
					oElement.SetAttribute(pstrAttribute, pstrValue);
				else
					return;
				pstrXml = oDoc.OuterXml;
				return;
			}
		}
	}
}
