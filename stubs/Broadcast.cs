// Stand-in for the maker's discovery client for the controllers (CalriNo.LECBroadcast): only the
// members that ECBroadcast calls. It joins no multicast group: it listens for the controllers'
// announcements as UDP datagrams on the local address and port given to clientAttachBroadcast.
// An announcement is an XML element whose attributes name and type give the controller's name
// and the data type; the newest of each is kept and handed out as it came.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace CalriNo.LECBroadcast
{
	public interface ILecBroadcast
	{
		uint clientAttachBroadcast(string pstrMulticastAddress, string pstrLocalAddress, int piPort, ref int piClientId);
		uint clientDetachBroadcast(int piClientId);
		uint getLECServerList(int piClientId, out int piServerCount, out string pstrServerList);
		uint getBroadcastData(int piClientId, string pstrName, uint puiDataType, out string pstrData);
	}

	public class Broadcast : ILecBroadcast
	{
		private static readonly Broadcast m_oInstance = new Broadcast();
		private readonly Dictionary<int, UdpClient> m_Clients = new Dictionary<int, UdpClient>();
		// client id -> controller name -> data type -> the newest reply
		private readonly Dictionary<int, Dictionary<string, Dictionary<uint, string>>> m_Replies =
			new Dictionary<int, Dictionary<string, Dictionary<uint, string>>>();
		private int m_iNextClientId = 1;

		public static Broadcast Instance
		{
			get { return m_oInstance; }
		}

		public uint clientAttachBroadcast(string pstrMulticastAddress, string pstrLocalAddress, int piPort, ref int piClientId)
		{
			UdpClient oUdp;
			try
			{
				IPAddress oLocal = string.IsNullOrEmpty(pstrLocalAddress) ? IPAddress.Any : IPAddress.Parse(pstrLocalAddress);
				oUdp = new UdpClient(new IPEndPoint(oLocal, piPort));
			}
			catch (Exception)
			{
				return 1;
			}
			Dictionary<string, Dictionary<uint, string>> replies = new Dictionary<string, Dictionary<uint, string>>();
			lock (this)
			{
				piClientId = m_iNextClientId++;
				m_Clients[piClientId] = oUdp;
				m_Replies[piClientId] = replies;
			}
			Thread oThread = new Thread(() => ReceiveLoop(oUdp, replies));
			oThread.IsBackground = true;
			oThread.Start();
			return 0;
		}

		public uint clientDetachBroadcast(int piClientId)
		{
			lock (this)
			{
				if (!m_Clients.ContainsKey(piClientId))
					return 1;
				m_Clients[piClientId].Close();
				m_Clients.Remove(piClientId);
				m_Replies.Remove(piClientId);
			}
			return 0;
		}

		/// <summary>
		/// The names of the controllers heard, separated by ';'.
		/// </summary>
		public uint getLECServerList(int piClientId, out int piServerCount, out string pstrServerList)
		{
			piServerCount = 0;
			pstrServerList = "";
			lock (this)
			{
				if (!m_Replies.ContainsKey(piClientId))
					return 1;
				piServerCount = m_Replies[piClientId].Count;
				pstrServerList = string.Join(";", new List<string>(m_Replies[piClientId].Keys).ToArray());
			}
			return 0;
		}

		public uint getBroadcastData(int piClientId, string pstrName, uint puiDataType, out string pstrData)
		{
			pstrData = "";
			lock (this)
			{
				if (!m_Replies.ContainsKey(piClientId) || !m_Replies[piClientId].ContainsKey(pstrName)
					|| !m_Replies[piClientId][pstrName].ContainsKey(puiDataType))
					return 1;
				pstrData = m_Replies[piClientId][pstrName][puiDataType];
			}
			return 0;
		}

		private void ReceiveLoop(UdpClient poUdp, Dictionary<string, Dictionary<uint, string>> pReplies)
		{
			IPEndPoint oRemote = new IPEndPoint(IPAddress.Any, 0);
			while (true)
			{
				string strReply;
				try
				{
					strReply = Encoding.UTF8.GetString(poUdp.Receive(ref oRemote));
				}
				catch (Exception)
				{
					return;	// detached
				}
				try
				{
					XmlDocument oDoc = new XmlDocument();
					oDoc.LoadXml(strReply);
					string strName = oDoc.DocumentElement.GetAttribute("name");
					uint uiType = Convert.ToUInt32(oDoc.DocumentElement.GetAttribute("type"));
					lock (this)
					{
						if (!pReplies.ContainsKey(strName))
							pReplies[strName] = new Dictionary<uint, string>();
						pReplies[strName][uiType] = strReply;
					}
				}
				catch (Exception)
				{
					// not an announcement
				}
			}
		}
	}
}
