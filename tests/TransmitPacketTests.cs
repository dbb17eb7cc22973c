/*
 * Packs a TransmitPacket into bytes and parses it back, checking both addresses, the opcode and
 * the data. Then checks what parsing keeps from a stream cut short, and from one whose first byte
 * is changed: the fields left unread keep their defaults.
 */
using System.Linq;
using System.Net;
using CalriNo.CommonLib.Protocol;
using Xunit;

namespace Tests
{
	public class TransmitPacketTests
	{
		[Fact]
		public void PacketGoesToBytesAndParsesBack()
		{
			TransmitPacket packet = new TransmitPacket();
			packet.Address = IPAddress.Parse("192.168.10.20");
			packet.RequestAddress = IPAddress.Parse("10.0.0.7");
			packet.Opcode = 0x1234;
			packet.Data = new byte[] { 1, 2, 3, 250 };
			// DataSize is set by hand to match the four data bytes.
			packet.DataSize = 4;

			TransmitPacket parsed = new TransmitPacket(packet.ToBytes());

			Assert.Equal(IPAddress.Parse("192.168.10.20"), parsed.Address);
			Assert.Equal(IPAddress.Parse("10.0.0.7"), parsed.RequestAddress);
			Assert.Equal(0x1234u, parsed.Opcode);
			Assert.Equal(4u, parsed.DataSize);
			Assert.Equal(new byte[] { 1, 2, 3, 250 }, parsed.Data);
		}

		[Fact]
		public void ShortOrUnmarkedStreamLeavesTheDefaults()
		{
			// Only Address and Opcode are set, so RequestAddress and the data stay at their
			// defaults.
			byte[] stream = new TransmitPacket { Opcode = 9, Address = IPAddress.Parse("1.2.3.4") }.ToBytes();
			// Cut inside the request address: the fields before it are read
			TransmitPacket cut = new TransmitPacket(stream.Take(18).ToArray());
			Assert.Equal(IPAddress.Parse("1.2.3.4"), cut.Address);
			Assert.Null(cut.RequestAddress);
			// Opcode 9 comes after the cut and is not read, so it stays 0.
			Assert.Equal(0u, cut.Opcode);

			// A changed first byte makes the stream unrecognised. Address and Opcode stay unset,
			// and ProtocolVersion keeps its default of 1.
			stream[0] = (byte)'X';

			TransmitPacket parsed = new TransmitPacket(stream);

			Assert.Null(parsed.Address);
			Assert.Equal(0u, parsed.Opcode);
			Assert.Equal(1u, parsed.ProtocolVersion);
		}
	}
}
