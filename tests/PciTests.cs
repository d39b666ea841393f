using System;
using aelink.Connection;
using Xunit;

namespace tests
{
    /// <summary>
    /// The PCI board through PciAelinkAdpter and the HLSCPCI stand-in (stubs/hlscpci.c).
    /// </summary>
    public class PciTests
    {
        const uint BaseAdr = 0x400;

        // PciAelinkAdpter is internal: its public static memory calls are reached through the adapter's type.
        static uint Get4(CommunicationManager cm, uint address)
        {
            return (uint)cm.Adpter.GetType().GetMethod("get4").Invoke(null, new object[] { address });
        }

        static void Set4(CommunicationManager cm, uint address, uint data)
        {
            cm.Adpter.GetType().GetMethod("set4").Invoke(null, new object[] { address, data });
        }

        [Fact]
        public void SendOverTheBoardGetsTheAnswerPacket()
        {
            var cm = new CommunicationManager(new NullAdpterLog());
            cm.Setup("PCI Ch1 Board1", "");
            cm.Open();
            Assert.True(cm.IsOpen);

            byte[] recv = null;
            cm.Send(new byte[] { 0x01, 0x05, 0x12, 0x34 }, ref recv, new PacketAttributes("test"));
            Assert.Equal(new byte[] { 0x06, 0x01, 0x00, 0x12, 0x34, 0x4D }, recv);

            cm.Close();
            Assert.False(cm.IsOpen);
        }

        [Fact]
        public void OpenWrites500AndKeepsTheWordsAfterIt()
        {
            var cm = new CommunicationManager(new NullAdpterLog());
            cm.Setup("PCI Ch1 Board1", "");
            // 0x3E0 + 0x400 = 0x7E0 is set before Open; Setup alone is enough for Adpter to have
            // its type.
            Set4(cm, 0x3E0 + BaseAdr, 0x12345678);
            cm.Open();

            // Open writes 500 at 0x7DC and leaves the word after it, at 0x7E0, as it was.
            Assert.Equal(500u, Get4(cm, 0x3DC + BaseAdr));
            Assert.Equal(0x12345678u, Get4(cm, 0x3E0 + BaseAdr));
            cm.Close();
        }

        [Fact]
        public void NoAnswerFromTheBoardIsAnError()
        {
            var cm = new CommunicationManager(new NullAdpterLog());
            cm.Setup("PCI Ch1 Board1", "");

            byte[] recv = null;
            var att = new PacketAttributes("test");
            // Without Open the send throws plain Exception; Assert.Throws would fail on a
            // subclass.
            Assert.Throws<Exception>(() => cm.Send(new byte[] { 0x01, 0x05 }, ref recv, att));
            Assert.Null(att.RecvByteCode);
        }
    }
}
