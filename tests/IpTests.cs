using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using aelink;
using aelink.AEScript;
using aelink.AETrace;
using aelink.Connection;
using Xunit;

namespace tests
{
    public class IpTests : IClassFixture<IpDevice>
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own manager and the
        /// Sended handlers one test adds do not reach another.
        /// </summary>
        readonly CommunicationManager cm = new CommunicationManager(new NullAdpterLog());

        public IpTests(IpDevice device)
        {
            cm.Setup("IP:127.0.0.1:" + device.Ready, "");
        }

        CollectStream Run(string script)
        {
            var es = new CollectStream();
            cm.Open();
            CommandParser.ExecCommands(cm, es, script);
            cm.Close();
            return es;
        }

        [Fact]
        public void ScriptExchangesPacketsWithTheDevice()
        {
            var es = Run("send 1,5,&h1234\ndbsend &h04010409\nwait 1\ntime 1");

            Assert.Equal("", es.Error.ToString());
            var lines = es.Out.ToString().Replace("\r", "").Split('\n');
            // Sum 06+01+05+12+34 = 0x52; the reply carries status 00 and the same data, so its sum
            // is 0x4D.
            Assert.Equal("[S]:06 01 05 12 34 52 ", lines[0]);
            Assert.Equal("[R]:06 01 00 12 34 4D ", lines[1]);
            Assert.Equal("[S]:04 01 04 09 ", lines[2]);
            // dbsend writes its bytes as given, checksum included; the reply's length byte 0x11
            // counts all 17 bytes shown.
            Assert.Equal("[R]:11 01 00 41 45 4C 49 4E 4B 2D 44 45 56 49 43 45 A3 ", lines[3]);
            Assert.Equal("Loop entry.ok", lines[4]);
            Assert.Equal("Timer 1 start - end", lines[6]);
        }

        [Fact]
        public void SendBeforeOpenIsReported()
        {
            var es = new CollectStream();
            // No Open has run on this test's manager, so the send fails and ExecCommand returns
            // false.
            Assert.False(CommandParser.LineParser(es, "send 1,5").ExecCommand(cm, es));
            Assert.Equal("", es.Out.ToString());
            Assert.Equal("Send parameter null error.", es.Error.ToString().Trim());
        }

        [Fact]
        public void RequestToAnUnservedAddressTimesOut()
        {
            PacketAttributes sended = null;
            cm.Sended += a => sended = a;
            var es = Run("send 2,5");

            // Address 2 is not served by the fixture, so no reply comes; 04+02+05 = 0x0B. Out is
            // trimmed, dropping the trailing space other frames show.
            Assert.Equal("[S]:04 02 05 0B", es.Out.ToString().Trim());
            Assert.Equal("Send parameter null error.", es.Error.ToString().Trim());
            Assert.Null(sended.RecvByteCode);
            // The event still fires, with the reply bytes null and the adapter's error text in
            // their place.
            Assert.Equal("IP Adpter Error.", sended.RecvByteCodeString);
        }

        [Fact]
        public void BadLineIsReportedAndTheNextLineRuns()
        {
            var es = Run("send 1,zz\nsend 1,5");

            // The bad line is reported without the line-number prefix LineParsers adds, and the
            // next line still runs.
            Assert.Equal("Invalid command.", es.Error.ToString().Trim());
            Assert.Contains("[R]:04 01 00 05 ", es.Out.ToString());
        }

        [Fact]
        public void SendValueGivesBackTheValueSentAndSimpleScriptRuns()
        {
            var recv = new System.Collections.Generic.List<string>();
            cm.Sended += a => recv.Add(a.RecvByteCodeString);
            cm.Open();
            // With size 2 the value goes out low byte first, as 34 12 in the reply recorded below,
            // and the echoed value comes back.
            Assert.Equal(0x1234, new SimpleCom(cm).SendValue(1, 5, 2, 0x1234));
            new SimpleScriptExec("send 1,6\nsend 1,7,8").Start(cm);
            cm.Close();

            // One reply per send, in order; a send without data gets status 00 alone, sum 4+1+0 =
            // 5.
            Assert.Equal(new[] { "06 01 00 34 12 4D ", "04 01 00 05 ", "05 01 00 08 0E " }, recv);
        }

        [Fact]
        public void SendsFromTwoThreadsEachGetTheirOwnReply()
        {
            cm.Open();
            int wrong = 0;
            var threads = new[] { 1, 2 }.Select(n => new Thread(() =>
            {
                // Each thread sends values only it uses, such as 2003 for thread 2 and i = 3, so a
                // reply handed to the wrong thread shows as a mismatch.
                for (int i = 0; i < 20; i++)
                    if (new SimpleCom(cm).SendValue(1, 5, 2, n * 1000 + i) != n * 1000 + i)
                        Interlocked.Increment(ref wrong);
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            cm.Close();

            Assert.Equal(0, wrong);
        }

        [Fact]
        public void LockHoldsAnotherThreadsSendUntilUnlock()
        {
            var es = new CollectStream();
            cm.Open();
            CommandParser.ExecCommand(cm, es, "lock");
            int value = 0;
            var other = new Thread(() => value = new SimpleCom(cm).SendValue(1, 5, 1, 7));
            other.Start();

            // After 300 ms the other thread is still inside SendValue, held by the lock taken
            // above.
            Assert.False(other.Join(300));
            CommandParser.ExecCommand(cm, es, "unlock");
            Assert.True(other.Join(5000));
            Assert.Equal(7, value);
            cm.Close();
        }
    }

    public class TraceDBTests
    {
        [Fact]
        public void InsertedPacketsReadBackWithTheirColumns()
        {
            var path = Path.GetTempFileName();
            // Only a free name is wanted, so the empty file GetTempFileName creates is removed
            // before AETraceDB gets the path.
            File.Delete(path);
            try
            {
                var db = new AETraceDB(path);
                db.InsPacket(new byte[] { 6, 1, 5, 0x12, 0x34, 0x52 }, new byte[] { 6, 1, 0, 0x12, 0x34, 0x4D }, "");
                Assert.Equal(1, db.GetLastID());
                db.InsPacket(new byte[] { 4, 2, 5, 0x0B }, null, "");
                Assert.Equal(2, db.GetLastID());
                Assert.Equal(2, db.GetAllRowCount());
                db.DBOptimisation();

                using (var c = new SQLiteConnection("Data Source=" + path))
                {
                    c.Open();
                    var cmd = c.CreateCommand();
                    cmd.CommandText = "select id,send_pkat,send_axis,send_cmd,send_data,recv_pkat,recv_axis,recv_sts,recv_data,err_id from trace order by id";
                    using (var r = cmd.ExecuteReader())
                    {
                        Assert.True(r.Read());
                        // Integer columns read back as long; send_data holds the bytes after the
                        // command byte, checksum included, as spaced hex.
                        Assert.Equal(new object[] { 1L, 6L, 1L, 5L, "12 34 52", 6L, 1L, 0L, "12 34 4D", 0L }, Row(r));
                        Assert.True(r.Read());
                        // With no reply the receive columns hold 0 and an empty string.
                        Assert.Equal(new object[] { 2L, 4L, 2L, 5L, "0B", 0L, 0L, 0L, "", 0L }, Row(r));
                    }
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        static object[] Row(SQLiteDataReader r)
        {
            var row = new object[r.FieldCount];
            r.GetValues(row);
            return row;
        }
    }
}
