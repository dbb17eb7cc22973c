/*
 * Restart message: its binary form is only its 4-byte message ID, and in XML it is recognised by a
 * Msg element whose id is Restart.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;

namespace CalriNo.CommonLib.Protocol
{
	public class AtRestart : AtRestartReader
	{
		public AtRestart()
		{
		}

		/// <summary>
		/// The ID goes through BitConverter, so it is in the machine's byte order.
		/// </summary>
		public byte[] ToBytes()
		{
			int iSize = 4;
			byte[] arbyteData = new byte[iSize];
			int iIndex = 0;

			//Msg
			Array.Copy(BitConverter.GetBytes(AtRestartReader.ID), 0, arbyteData, iIndex, 4);
			iIndex += 4;
			return arbyteData;
		}

		/// <summary>
		/// Returns true only on reaching a Msg element with id Restart. A Data element whose type
		/// is not ServiceData, or a Msg with another id, ends the scan with false, and text with no
		/// Msg element also gives false. With the resolver cleared, no external resources are
		/// loaded.
		/// </summary>
		public bool FromXML(string pstrData)
		{
			StringReader stringReader = new StringReader(pstrData);
			XmlTextReader xmlReader = new XmlTextReader(stringReader);
			xmlReader.XmlResolver = null;
			bool bRead = false;
			bool bMsg = xmlReader.Read();
			while (bMsg)
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name.CompareTo("Data") == 0)
					{
						if (xmlReader.GetAttribute("type").CompareTo("ServiceData") == 0)
						{
							bMsg = xmlReader.Read();
							continue;
						}
						//Not cmd's xml
						xmlReader.Close();
						stringReader.Close();
						return false;
					}
					if (xmlReader.Name.CompareTo("Msg") == 0)
					{
						if (xmlReader.GetAttribute("id").CompareTo("Restart") == 0)
							bRead = true;
						else
						{
							//Not restart's xml
							xmlReader.Close();
							stringReader.Close();
							return false;
						}
					}
					if (bRead == true)
						break;
				}
				bMsg = xmlReader.Read();
			}
			
			xmlReader.Close();
			stringReader.Close();
			return bRead;
		}
	}
}
