/*
 * Frames a message for transport. The 32-byte header holds the ASCII bytes of TransmitIdentify, a
 * protocol version, two 8-byte address slots, an opcode and a payload size, and the payload
 * follows it. The byte-array constructor parses this layout and ToBytes builds it. Both treat each
 * address slot as an IPv4 address in its first four bytes followed by four padding bytes. Version,
 * opcode and size are in the machine's byte order.
 */
using System;
using System.Text;
using System.Net;

namespace CalriNo.CommonLib.Protocol
{
	public class TransmitPacket
	{																																						// fixed size
		public const int  IPLength = 8;
		public const string TransmitIdentify = "LECt";																		// 4
		public readonly byte[] Protocol = (new ASCIIEncoding().GetBytes(TransmitIdentify));// 4
		/// <summary>
		/// 4 + 4 + 8 + 8 + 4 + 4 = 32 header bytes before the payload.
		/// </summary>
		public static int FixedPacketSize = TransmitIdentify.Length + 4 + IPLength + IPLength + 4 + 4;
        public byte[] Data;

		uint   m_uiProtocolVersion;
		IPAddress m_ipAddress;
		IPAddress m_ipRequestAddress;
		uint   m_uiOpcode;
		uint   m_uiDataSize; 

		void Initialize()
		{
			m_uiProtocolVersion	= 1;
			m_uiOpcode = 0;
			m_uiDataSize = 0;
			m_ipAddress = null;
			m_ipRequestAddress = null;
		}

		public TransmitPacket()
		{
			Initialize();
		}

		/// <summary>
		/// Parsing stops at the first field that does not fit in the stream, leaving that field and
		/// all later ones at their Initialize values: version 1, opcode 0, size 0, null addresses
		/// and null Data. A stream that does not begin with the identifier is left unparsed. No
		/// exception signals either case, so callers must check the fields.
		/// </summary>
		public TransmitPacket(byte[] pbPacketStream)
		{
			Initialize();
			int i = 0;

			if (i >= pbPacketStream.Length)
				return;

			//check Protocol
			if (!Extension.ArrayEx.CompareTo(pbPacketStream, this.Protocol, this.Protocol.Length))
				return;
			i += Protocol.Length; // 4

			if (i + 4 > pbPacketStream.Length)
				return;

			m_uiProtocolVersion	= BitConverter.ToUInt32(pbPacketStream, i);
			i += 4;

			if (i + 4 > pbPacketStream.Length)
				return;

			// The address is built from the first four bytes of its slot as a dotted IPv4 string,
			// and i then skips the whole 8-byte slot.
			string strAddr = "{0}.{1}.{2}.{3}";
			string strIPAddress = string.Format(strAddr, 
				Convert.ToInt32(pbPacketStream[i]), Convert.ToInt32(pbPacketStream[i+1]), 
				Convert.ToInt32(pbPacketStream[i+2]), Convert.ToInt32(pbPacketStream[i+3]));
			m_ipAddress = System.Net.IPAddress.Parse(strIPAddress);
			i += IPLength; // 8

			if (i + 4 > pbPacketStream.Length)
				return;
			string strReq = "{0}.{1}.{2}.{3}";
			string strIPReq = string.Format(strReq, 
				Convert.ToInt32(pbPacketStream[i]), Convert.ToInt32(pbPacketStream[i+1]), 
				Convert.ToInt32(pbPacketStream[i+2]), Convert.ToInt32(pbPacketStream[i+3]));

			m_ipRequestAddress = System.Net.IPAddress.Parse(strIPReq); // 8
			i += IPLength;

			if (i + 4 > pbPacketStream.Length)
				return;

      m_uiOpcode = BitConverter.ToUInt32(pbPacketStream, i);
			i += 4;

			if (i + 4 > pbPacketStream.Length)
				return;

      m_uiDataSize = BitConverter.ToUInt32(pbPacketStream, i);
      i += 4;

      // For a packet that is only a header, Data stays null even when DataSize is nonzero. The
      // payload is copied only when the declared size fits in the bytes that remain.
      if (i >= pbPacketStream.Length)
        return;

      if (m_uiDataSize > 0)
      {
        if (m_uiDataSize > (uint)(pbPacketStream.Length - i))
          return;
        Data = new byte[m_uiDataSize];
        Array.Copy(pbPacketStream, i, Data, 0, (int)m_uiDataSize);
        i += (int)m_uiDataSize;
      }
		}

		public uint ProtocolVersion
		{
			set { m_uiProtocolVersion = value; }
			get { return m_uiProtocolVersion; }
		}
		public IPAddress Address
		{
			get { return m_ipAddress; } 
			set { m_ipAddress = value; }
		}

		public IPAddress RequestAddress
		{
			get { return m_ipRequestAddress; }
			set { m_ipRequestAddress = value; }
		}

		public uint Opcode
		{
			get { return m_uiOpcode; }
			set { m_uiOpcode = value; }
		}
    
		public uint DataSize
		{
			get { return m_uiDataSize; }
			set { m_uiDataSize = value; }
		}

		/// <summary>
		/// A null address becomes eight zero bytes. A 4-byte IPv4 address fills the first half of
		/// its slot, and the other four bytes stay zero because iIndex skips over them in the
		/// zero-filled array.
		/// </summary>
		public byte[] ToBytes()
		{
			byte[] arbyteProtocolVersion = BitConverter.GetBytes(m_uiProtocolVersion);

			byte[] arbyteAddress = new byte[IPLength];
			if (m_ipAddress != null)
				arbyteAddress = m_ipAddress.GetAddressBytes();

			byte[] arbyteRequestAddress = new byte[IPLength];
			if (m_ipRequestAddress != null)
			  arbyteRequestAddress = m_ipRequestAddress.GetAddressBytes();

			byte[] arbyteOpcode = BitConverter.GetBytes(m_uiOpcode);
			byte[] arbyteDataSize = BitConverter.GetBytes(m_uiDataSize);

			// The buffer is sized from Data.Length, but the payload copy below depends on DataSize
			// being nonzero, so DataSize and Data are expected to be set together.
			byte[] arTransmitPkt = new byte[Protocol.Length 
				+ arbyteProtocolVersion.Length
				+ arbyteAddress.Length 
				+ ((arbyteAddress.Length < IPLength)?(IPLength-arbyteAddress.Length):0)
				+ arbyteRequestAddress.Length 
				+ ((arbyteRequestAddress.Length < IPLength)?(IPLength-arbyteRequestAddress.Length):0)
				+ arbyteOpcode.Length
				+ arbyteDataSize.Length
        + (Data!=null?Data.Length:0)
				];

			int iIndex = 0;
			Array.Copy(Protocol, 0, arTransmitPkt, iIndex, Protocol.Length);
			iIndex += Protocol.Length;

			Array.Copy(arbyteProtocolVersion, 0, arTransmitPkt, iIndex, arbyteProtocolVersion.Length);
			iIndex += arbyteProtocolVersion.Length;

			Array.Copy(arbyteAddress, 0, arTransmitPkt, iIndex, arbyteAddress.Length);
			iIndex += arbyteAddress.Length;
			if (arbyteAddress.Length < IPLength)	// For Pad 8 bytes
				iIndex += IPLength - arbyteAddress.Length;

			Array.Copy(arbyteRequestAddress, 0, arTransmitPkt, iIndex, arbyteRequestAddress.Length);
			iIndex += arbyteRequestAddress.Length;
			if (arbyteRequestAddress.Length < IPLength) // For Pad 8 bytes
				iIndex += IPLength - arbyteRequestAddress.Length;

			Array.Copy(arbyteOpcode, 0, arTransmitPkt, iIndex, arbyteOpcode.Length);
			iIndex += arbyteOpcode.Length;

			Array.Copy(arbyteDataSize, 0, arTransmitPkt, iIndex, arbyteDataSize.Length);
			iIndex += arbyteDataSize.Length;
			if (m_uiDataSize > 0)
			{
				Array.Copy(Data, 0, arTransmitPkt, iIndex, Data.Length);
				iIndex += Data.Length;
			}
			return arTransmitPkt;
		}
	}
}
