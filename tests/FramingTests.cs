/*
 * Checks packet framing, and a send on the null adapter with no device behind it.
 */
using aelink.Connection;
using Xunit;

namespace tests
{
    public class FramingTests
    {
        [Fact]
        public void AelinkPacketCarriesLengthAndSum()
        {
            var cm = new CommunicationManager(new NullAdpterLog());
            // Two data bytes give length 4 (data plus the length and sum bytes) and sum 4+1+2 = 7.
            Assert.Equal(new byte[] { 0x04, 0x01, 0x02, 0x07 }, cm.MakePacketAelink(new byte[] { 0x01, 0x02 }));
        }

        [Fact]
        public void SendOnTheNullAdapterLeavesTheReplyEmpty()
        {
            var cm = new CommunicationManager(new NullAdpterLog());
            byte[] recv = null;
            var att = new PacketAttributes("test");
            cm.Send(new byte[] { 0x01, 0x05 }, ref recv, att);
            Assert.Null(recv);
            Assert.Equal("", att.RecvByteCodeString);
        }

        [Fact]
        public void CePacketStartsWithStxAndSumsFromLength()
        {
            var cm = new CommunicationManager(new NullAdpterLog());
            // The STX byte 0x02 comes first and is left out of both the length and the sum, which
            // starts at the length byte.
            Assert.Equal(new byte[] { 0x02, 0x04, 0x01, 0x02, 0x07 }, cm.MakePacketCE(new byte[] { 0x01, 0x02 }));
        }
    }
}
