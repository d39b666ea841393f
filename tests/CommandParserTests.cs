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
    }
}
