/*
 * Checks that script text becomes command objects, with bad lines reported on the stream's error
 * side.
 */
using aelink.AEScript;
using Xunit;

namespace tests
{
    public class CommandParserTests
    {
        [Fact]
        public void LineNumbersFollowTheTextAndUnknownCommandsAreReported()
        {
            var es = new CollectStream();
            var list = CommandParser.LineParsers(es, "' remark\n\nbogus 1\nnop");

            Assert.Equal(2, list.Count);
            Assert.Null(list[0]);
            Assert.IsType<CommandNop>(list[1]);
            Assert.Equal(4, list[1].Line);
            Assert.Equal("3 : Invalid command.", es.Error.ToString().Trim());
        }

        [Fact]
        public void BlocksMayFollowACommaAndASpaceAndKeywordsTakeAnyCase()
        {
            var es = new CollectStream();
            // 258 is 0x0102, so b2(258) gives two bytes low first, 02 then 01; &h0A is one hex
            // byte.
            var send = (CommandSend)CommandParser.LineParser(es, "send 1, b2(258), &h0A, 5");
            Assert.Equal(new byte[] { 1, 2, 1, 0x0A, 5 }, send.ByteStreem);

            var list = CommandParser.LineParsers(es, "Open\nLOCK\nUnLock\nPause\nGoStart\nCLOSE");
            Assert.DoesNotContain(null, list);
            Assert.Equal("", es.Error.ToString());
        }
    }
}
