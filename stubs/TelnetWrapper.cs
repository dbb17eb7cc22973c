// Stand-in for the third-party telnet client (De.Mud.Telnet) that LoaderTelnet uses: only the
// members that it calls, over a plain TCP connection. Every telnet option the server asks for is
// refused.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Net.Graphite.Telnet
{
	public class DataAvailableEventArgs : EventArgs
	{
		public DataAvailableEventArgs(string pstrData)
		{
			Data = pstrData;
		}

		public string Data { get; private set; }
	}
}

namespace De.Mud.Telnet
{
	public delegate void DataAvailableEventHandler(object sender, Net.Graphite.Telnet.DataAvailableEventArgs e);
	public delegate void DisconnectedEventHandler(object sender, EventArgs e);

	public class TelnetWrapper
	{
		private const byte IAC = 255, DONT = 254, DO = 253, WONT = 252, WILL = 251, SB = 250, SE = 240;

		private TcpClient m_oClient;
		private NetworkStream m_oStream;

		public event DataAvailableEventHandler DataAvailable;
		public event DisconnectedEventHandler Disconnected;

		public string Hostname { get; set; }
		public int Port { get; set; }
		public string TerminalType { get; set; }
		public string CRLF { get { return "\r\n"; } }

		public void Connect()
		{
			m_oClient = new TcpClient();
			m_oClient.Connect(Hostname, Port);
			m_oStream = m_oClient.GetStream();
		}

		/// <summary>
		/// Reads in the background: each piece of text raises DataAvailable, the end of the
		/// connection raises Disconnected.
		/// </summary>
		public void Receive()
		{
			Thread oThread = new Thread(ReceiveLoop);
			oThread.IsBackground = true;
			oThread.Start();
		}

		public void Send(string pstrText)
		{
			byte[] arbyteText = Encoding.ASCII.GetBytes(pstrText);
			m_oStream.Write(arbyteText, 0, arbyteText.Length);
		}

		public void Disconnect()
		{
			if (m_oClient != null)
				m_oClient.Close();
		}

		private void ReceiveLoop()
		{
			byte[] arbyteBuffer = new byte[4096];
			// Telnet commands may be split between two reads, so the state carries over.
			int iState = 0;
			byte byteCommand = 0;
			try
			{
				int iRead;
				while ((iRead = m_oStream.Read(arbyteBuffer, 0, arbyteBuffer.Length)) > 0)
				{
					StringBuilder sbText = new StringBuilder();
					for (int i = 0; i < iRead; i++)
					{
						byte byteIn = arbyteBuffer[i];
						switch (iState)
						{
							case 0:	// text
								if (byteIn == IAC)
									iState = 1;
								else
									sbText.Append((char)byteIn);
								break;
							case 1:	// after IAC
								if (byteIn == IAC)
								{
									sbText.Append((char)byteIn);
									iState = 0;
								}
								else if (byteIn == DO || byteIn == DONT || byteIn == WILL || byteIn == WONT)
								{
									byteCommand = byteIn;
									iState = 2;
								}
								else
									iState = (byteIn == SB) ? 3 : 0;
								break;
							case 2:	// the option of DO, DONT, WILL or WONT
								if (byteCommand == DO)
									m_oStream.Write(new byte[] { IAC, WONT, byteIn }, 0, 3);
								else if (byteCommand == WILL)
									m_oStream.Write(new byte[] { IAC, DONT, byteIn }, 0, 3);
								iState = 0;
								break;
							case 3:	// subnegotiation, up to IAC SE
								if (byteIn == IAC)
									iState = 4;
								break;
							case 4:
								iState = (byteIn == SE) ? 0 : 3;
								break;
						}
					}
					if (sbText.Length > 0 && DataAvailable != null)
						DataAvailable(this, new Net.Graphite.Telnet.DataAvailableEventArgs(sbText.ToString()));
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			if (Disconnected != null)
				Disconnected(this, EventArgs.Empty);
		}
	}
}
