/*
 * Checks telvito helpers: the expression evaluator, reply field extraction, trace logging of
 * packets, sipping session files, script encoding detection and the command history.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using aelink.AETrace;
using aelink.Connection;
using telvito;
using Xunit;

namespace tests
{
    public class TelvitoTests
    {
        [Fact]
        public void EvaluatorDecidesAnIfConditionAndRefusesABadOne()
        {
            var eval = new JScriptEvaluator();
            // True gives 1 and false 0; 0x10 / 2 - 1 = 16 / 2 - 1 = 7.
            Assert.Equal(1, Convert.ToInt32(eval.Eval("0x1234 > 255")));
            Assert.Equal(0, Convert.ToInt32(eval.Eval("(3 & 4) != 0")));
            Assert.Equal(7, Convert.ToInt32(eval.Eval("0x10 / 2 - 1")));
            Assert.ThrowsAny<Exception>(() => eval.Eval("5 >"));
        }

        [Fact]
        public void OutputAttributesPickTheirReplyLineAndBytes()
        {
            var reply = string.Join(Environment.NewLine, "[S]:05 01 05 07 12 ", "[R]:05 01 00 07 0D ",
                                    "[S]:05 01 06 09 15 ", "[R]:05 01 00 09 0F ", "");
            // The trailing comma adds no field. In 3!1.1, 3 is the byte offset in a reply line
            // counting the length byte as 0, !1 the byte count and .1 the second reply line.
            var fields = AECmdOutputAttribute.FormCollection("first:3!1,second:3!1.1@Hex,third:3!1.2,");

            Assert.Equal(new[] { "first", "second", "third" }, fields.Select(f => f.Name));
            // Byte 3 of the first [R] line is 07, shown as a number.
            Assert.Equal("7", fields[0].MakeupText(reply));
            Assert.Equal("09 ", fields[1].MakeupText(reply));
            // There is no third reply line, so this field throws.
            Assert.ThrowsAny<Exception>(() => fields[2].MakeupText(reply));
            // A reply with no [R] line gives an empty string instead.
            Assert.Equal("", fields[0].MakeupText("[S]:05 01 05 07 12 " + Environment.NewLine));

            // No count takes the rest of the reply; a reply too short for its count gives "".
            var rest = AECmdOutputAttribute.FormCollection("all:3,hex:3@Hex,text:3!9@ASCII");
            // all:3 takes 07 0D and reads it low byte first: 0x0D07 = 3335.
            Assert.Equal(new[] { "3335", "07 0D ", "" }, rest.Select(f => f.MakeupText(reply)));
        }

        [Fact]
        public void ExitPacketWritesTheTraceRowAndNamesTheStatusBits()
        {
            var log = new MyAdpterLog();
            // The log path is fixed and may already hold rows, so counts are compared with the one
            // taken first.
            var db = new AETraceDB(MyAdpterLog.LogSaveFilePath);
            var rows = db.GetAllRowCount();
            string snd = null, rcv = null;
            log.InsPacket += (s, r, a) => { snd = s; rcv = r; };

            log.ExitPacket(new byte[] { 4, 1, 5, 10 }, new byte[] { 4, 1, 0x21, 0x26 }, null, new PacketAttributes("test"));
            Assert.Equal("04 01 05 0A ", snd);
            // The status byte 0x21 is followed by the two names the log gives it.
            Assert.Equal("04 01 21 26 : [Running] [Command error]", rcv);
            Assert.Equal(rows + 1, db.GetAllRowCount());

            log.ExitPacket(new byte[] { 4, 1, 5, 10 }, null, new Exception("Time out."), new PacketAttributes("test"));
            // A failed exchange gives the exception message with empty brackets and still adds a
            // row.
            Assert.Equal("Time out.[]", rcv);
            Assert.Equal(rows + 2, db.GetAllRowCount());
        }

        [Fact]
        public void SippingSessionsAreWrittenAndReadBack()
        {
            var path = Path.GetTempFileName();
            try
            {
                // Loading a path with no file gives an empty set to fill; the file GetTempFileName
                // made is the one written.
                var sp = sipping.Load(path + ".none");
                sp.sessions.Add(new sippingSessionsSession { key = "1", name = "motor", enable = true, value = "send 1,5" });
                sp.sessions.Add(new sippingSessionsSession { key = "2", enable = false });
                sp.Save(path);

                var back = sipping.Load(path).sessions;
                Assert.Equal("send 1,5", back.GetSession("1").value);
                Assert.True(back.IsKeyEnable("1"));
                Assert.False(back.IsKeyEnable("2"));
                Assert.False(back.IsKeyEnable("3"));
                // The title is key:name, or the key alone when no name is set.
                Assert.Equal("1:motor", back.GetTitle("1"));
                Assert.Equal("2", back.GetTitle("2"));
                Assert.Null(back.GetSession("3"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ScriptEncodingIsTakenFromTheBytes()
        {
            var text = "send 1,5 ' 送信";
            Assert.Same(Encoding.UTF8, ScriptFile.GetCode(Encoding.UTF8.GetBytes(text)));
            Assert.Equal(932, ScriptFile.GetCode(Encoding.GetEncoding(932).GetBytes(text)).CodePage);
            Assert.Same(Encoding.ASCII, ScriptFile.GetCode(Encoding.ASCII.GetBytes("send 1,5")));
            // Pure ASCII bytes give Encoding.ASCII rather than UTF-8, though they are valid in
            // both, and a byte run the method cannot place gives null.
            Assert.Null(ScriptFile.GetCode(new byte[] { 0x73, 0x01, 0x80, 0x81 }));
        }

        [Fact]
        public void HistoryGivesTheNewestFirstAndKeepsOneCopy()
        {
            var history = new CommandHistory();
            history.Add("send 1,5");
            history.Add("send 1,6");
            history.Add("send 1,5");

            Assert.Equal("send 1,5", history.GetHistoryUp());
            Assert.Equal("send 1,6", history.GetHistoryUp());
            // The first copy of send 1,5 was dropped when it was added again, so the third step
            // does not reach it.
            Assert.NotEqual("send 1,5", history.GetHistoryUp());
            history.Add("");
            // After Add of an empty line, Up starts again from the newest entry, and Down from
            // there also gives it.
            Assert.Equal("send 1,5", history.GetHistoryUp());
            Assert.Equal("send 1,5", history.GetHistoryDown());
        }
    }
}
