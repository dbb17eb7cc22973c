/*
 * Checks both forms of the restart message: ToBytes gives exactly the bytes that BitConverter
 * makes of AtRestartReader.ID, and FromXML accepts just one document.
 */
using System;
using CalriNo.CommonLib.Protocol;
using Xunit;

namespace Tests
{
	public class AtRestartTests
	{
		[Fact]
		public void ToBytesWritesTheMessageId()
		{
			Assert.Equal(BitConverter.GetBytes(AtRestartReader.ID), new AtRestart().ToBytes());
		}

		[Fact]
		public void FromXmlAcceptsOnlyTheRestartMessage()
		{
			AtRestart restart = new AtRestart();
			Assert.True(restart.FromXML("<?xml version=\"1.0\"?><Data type=\"ServiceData\" version=\"1.0\"><Msg id=\"Restart\"/></Data>"));
			// Each rejected document changes one part: first the Msg id, then the Data type while
			// the id stays Restart.
			Assert.False(restart.FromXML("<Data type=\"ServiceData\" version=\"1.0\"><Msg id=\"Shutdown\"/></Data>"));
			Assert.False(restart.FromXML("<Data type=\"LaserConfigData\" version=\"1.0\"><Msg id=\"Restart\"/></Data>"));
		}
	}
}
