/*
 * xUnit tests for the trace tools, each test working in its own temporary folder that Dispose
 * removes. Data comes from two sources built here: a telvito-style .aetrs2 file written through
 * AETraceDB, and stack files in Getter's record format that a Scanning run turns into trace rows
 * and a dump text. The rows are then checked through MyDb, along with address filtering, export
 * formats, reply swapping and saving.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using aelink.AETrace;
using aetrace;
using Xunit;

namespace tests
{
    public class AetraceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets a fresh folder named with 32 hex
        /// digits.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "aetrace-tests-" + Guid.NewGuid().ToString("N"));

        public AetraceTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        // An AE-LINK packet: length, body, sum of the bytes before it.
        static byte[] Pk(params byte[] body)
        {
            var p = new byte[body.Length + 2];
            p[0] = (byte)p.Length;
            body.CopyTo(p, 1);
            // Pk(0x01, 0x10, 0x20) gives 05 01 10 20 36, since 5+1+16+32 = 54 = 0x36; the int sum
            // is cast to byte and wraps modulo 256, as does the length byte for bodies over 253
            // bytes.
            p[p.Length - 1] = (byte)p.Take(p.Length - 1).Sum(b => b);
            return p;
        }

        // A trace file as telvito writes it, through the library's AETraceDB.
        string TelvitoTrace()
        {
            string path = Path.Combine(dir, "log.aetrs2");
            var log = new AETraceDB(path);
            // Three exchanges, to addresses 1, 3 and 1; the last reply carries the data bytes 34
            // 12.
            log.InsPacket(Pk(0x01, 0x10, 0x20), Pk(0x01, 0x00, 0x20), "");
            log.InsPacket(Pk(0x03, 0x11, 0x04, 0x03, 0x02, 0x01), Pk(0x03, 0x00), "");
            log.InsPacket(Pk(0x01, 0x12), Pk(0x01, 0x04, 0x34, 0x12), "");
            log.DBOptimisation();
            return path;
        }

        // Stack file records as Getter writes them: a timestamp string, an Int32 count, the bytes.
        static void WriteStack(string path, params (string time, byte[] bytes)[] records)
        {
            // BinaryWriter puts a 7-bit-encoded length before the string and writes the count as
            // four little-endian bytes.
            using (var w = new BinaryWriter(File.Create(path)))
            {
                foreach (var r in records)
                {
                    w.Write(r.time);
                    w.Write(r.bytes.Length);
                    w.Write(r.bytes);
                }
            }
        }

        // Runs the scan to its end (the dump file closed) and reads the trace rows back.
        static System.Collections.Generic.List<TracePaket> Scan(Scanning scanning)
        {
            scanning.Start();
            // Polls every 100 ms for about 10 seconds at most, until the dump writer exists and
            // has been closed (a closed StreamWriter's BaseStream is null); on timeout the rows
            // are read anyway and the assertions decide.
            for (int i = 0; i < 100 && (scanning.streamWriter == null || scanning.streamWriter.BaseStream != null); i++)
            {
                Thread.Sleep(100);
            }
            return scanning.DB.EachReader("select * from trace;").ToList();
        }

        [Fact]
        public void ScanningKeepsLongRecordsAndUnansweredCommands()
        {
            var scanning = new Scanning { DumpFolder = dir, DB = new MyDb(Path.Combine(dir, "scan.aetrs")) };
            byte[] ten = Enumerable.Range(0, 10).SelectMany(n => Pk(0x01, 0x05, (byte)n).Concat(Pk(0x01, 0x00, (byte)n))).ToArray();
            // ten is 100 bytes in one record: address 1, command 5, data n, each answered with
            // status 0. rest is the 5-byte command to address 9 plus the first two exchanges (25
            // bytes), split 8 and 17, so exchange 0's command straddles two records.
            byte[] rest = Pk(0x09, 0x05, 0x00).Concat(ten.Take(20)).ToArray();
            // The command to address 9 is never answered and shares its record with the start of the next exchange.
            WriteStack(scanning.GetTempFilePath(0), ("2026/01/02 10:00:00.0001", ten),
                                                    ("2026/01/02 10:00:00.0002", rest.Take(8).ToArray()),
                                                    ("2026/01/02 10:00:00.0003", rest.Skip(8).ToArray()));

            var rows = Scan(scanning);
            File.Delete(dir + @"\dump.txt");
            // Ten rows, one for the unanswered command, and the two repeated exchanges make 13.
            Assert.Equal(13, rows.Count);
            Assert.Equal(Enumerable.Range(0, 10).Select(n => n.ToString("X2") + " 0"), rows.Take(10).Select(r => r.SndData.Substring(0, 2) + " " + r.RcvStatus));
            // The unanswered command appears with an empty send side and the packet in the receive
            // columns, length 5 and address 9.
            Assert.Equal(new[] { 0, 0, 5, 9 }, new int[] { rows[10].SndPaketLength, rows[10].SndAddress, rows[10].RcvPaketLength, rows[10].RcvAddress });
            // Substring(20) keeps the four-digit fraction; each row takes the time of the record
            // in which it completes.
            Assert.Equal(new[] { "0001", "0002", "0003", "0003" }, rows.Skip(9).Select(r => r.DateTime.Substring(20)));
            Assert.Equal(new[] { "00", "01" }, rows.Skip(11).Select(r => r.SndData.Substring(0, 2)));
        }

        [Fact]
        public void ScanningTurnsADumpFolderIntoTraceRowsAndDumpText()
        {
            var db = new MyDb(Path.Combine(dir, "scan.aetrs"));
            var scanning = new Scanning { DumpFolder = dir, DB = db };
            byte[] s2 = Pk(0x02, 0x11, 0x04, 0x03, 0x02, 0x01);
            // line is 5+5+8+4 = 22 bytes; records take bytes 0-2 and 3-12, and the second file
            // takes 13-21, so s2 at bytes 10-17 starts in the first file and ends in the second.
            byte[] line = Pk(0x01, 0x10, 0x20).Concat(Pk(0x01, 0x00, 0x20)).Concat(s2).Concat(Pk(0x02, 0x00)).ToArray();
            // The second command is split across records and across stack files.
            WriteStack(scanning.GetTempFilePath(0), ("2026/01/02 10:00:00.0001", line.Take(3).ToArray()),
                                                    ("2026/01/02 10:00:00.0002", line.Skip(3).Take(10).ToArray()));
            WriteStack(scanning.GetTempFilePath(1), ("2026/01/02 10:00:01.0003", line.Skip(13).ToArray()));

            var rows = Scan(scanning);
            Assert.Equal(new[] { 1, 2 }, rows.Select(r => r.No));
            // The first exchange completes in the second record; stored dates have their slashes
            // turned into dashes.
            Assert.Equal("2026-01-02 10:00:00.0002", rows[0].DateTime);
            Assert.Equal("2026-01-02 10:00:01.0003", rows[1].DateTime);
            Assert.Equal(new[] { 8, 2, 0x11, 4, 2, 0 }, new int[] { rows[1].SndPaketLength, rows[1].SndAddress, rows[1].SndCommand,
                                                                   rows[1].RcvPaketLength, rows[1].RcvAddress, rows[1].RcvStatus });
            Assert.Equal("04 03 02 01 " + Global.ChgBin2String(s2, 7).Trim(), rows[1].SndData);
            string dump = File.ReadAllText(dir + @"\dump.txt");
            File.Delete(dir + @"\dump.txt");
            Assert.Contains(Global.ChgBin2String(s2), dump);
            Assert.Contains(Global.ChgBin2String(Pk(0x02, 0x00)), dump);
        }

        [Fact]
        public void TelvitoTraceFileListsItsAddressesAndFiltersRowsByAddress()
        {
            var db = new MyDb(TelvitoTrace());
            // A null entry comes ahead of the addresses 1 and 3 found in the file.
            Assert.Equal(new byte?[] { null, 1, 3 }, db.SlaveList.Select(s => s?.Address));

            var item = new TraceAddressSearchItem("", "send_axis", "");
            item.Update(db);
            // SelectionList[1] is address 1, after the null entry, and condition 0 keeps rows sent
            // to it: rows 1 and 3. Condition 1 gives an inequality, and a null value gives no
            // fragment.
            string where = item.GetWhere(0, item.SelectionList[1].Address);
            var rows = db.EachReader("select * from trace where " + where + ";").ToList();
            Assert.Equal(new[] { 1, 3 }, rows.Select(r => r.No));
            Assert.Equal("34 12 " + Global.ChgBin2String(Pk(0x01, 0x04, 0x34, 0x12), 5).Trim(), rows[1].RcvData);
            Assert.Equal("(send_axis != 3)", item.GetWhere(1, 3));
            Assert.Null(item.GetWhere(0, null));
        }

        static TracePaket Row(byte command, string sndData, string rcvData = "00")
        {
            return new TracePaket { No = 1, DateTime = "D", SndPaketLength = 8, SndAddress = 1, SndCommand = command,
                                    SndData = sndData, RcvPaketLength = 5, RcvAddress = 1, RcvData = rcvData };
        }

        [Fact]
        public void PacketWithAZeroLengthByteIsRefused()
        {
            Assert.Null(AELinkPaket.Convert(new byte[] { 0, 1, 2, 3 }, 0));
        }

        [Fact]
        public void RowsCopyAsSpreadsheetTerminalScriptAndC()
        {
            Assert.Equal("1\tD\t8\t1\t16\t04 03 02 01 2A\t5\t1\t0\t07 33\t16909060\t\t7\t\t",
                         Row(0x10, "04 03 02 01 2A", "07 33").ToXlsString());

            // The final byte of SndData is left out; the rest is read little-endian in 4- and
            // 2-byte groups, e.g. 04 03 02 01 gives 0x01020304 = 16909060 and 06 05 gives 0x0506 =
            // 1286, while three bytes come out one by one as &h values.
            Assert.Equal("send &h01,&h10,b4(16909060)", Row(0x10, "04 03 02 01 2A").ToTelviToString());
            Assert.Equal("send &h01,&h10,b2(4660)", Row(0x10, "34 12 5A").ToTelviToString());
            Assert.Equal("send &h01,&h10,b4(16909060),b2(1286)", Row(0x10, "04 03 02 01 06 05 3E").ToTelviToString());
            Assert.Equal("send &h01,&h20", Row(0x20, "04 03 02 01 06 05 3E").ToTelviToString());
            Assert.Equal("send &h01,&h10,&h01,&h02,&h03", Row(0x10, "01 02 03 1D").ToTelviToString());

            // SendVal carries the value and its byte count, 4, 1 or 0 when there is no data; three
            // bytes become an escaped SendAry string.
            Assert.Equal("SendVal(0x01,0x10,16909060,4);", Row(0x10, "04 03 02 01 2A").ToCLanguage());
            Assert.Equal("SendVal(0x01,0x10,7,1);", Row(0x10, "07 1F").ToCLanguage());
            Assert.Equal("SendVal(0x01,0x10,0,0);", Row(0x10, "18").ToCLanguage());
            Assert.Equal("SendAry(0x01,0x10,\"\\x01\\x02\\x03\",3);", Row(0x10, "01 02 03 1D").ToCLanguage());
        }

        [Fact]
        public void SendReceiveExchangePairsEachReplyWithTheNextCommand()
        {
            var db = new MyDb(TelvitoTrace());
            var before = db.EachReader("select * from trace;").ToList();

            // From row 2 on, each reply moves into the command side of a new row and the following
            // command becomes its reply, so 3 rows become 4.
            db.SendReceiveExchange(2);

            var after = db.EachReader("select * from trace;").ToList();
            Assert.Equal(new[] { 1, 2, 3, 4 }, after.Select(r => r.No));
            Assert.Equal(before[0].SndData, after[0].SndData);
            Assert.Equal(before[1].SndData, after[1].SndData);
            Assert.Equal("<<edit exchange>>", after[1].RcvData);
            Assert.Equal(before[1].RcvData, after[2].SndData);
            Assert.Equal(before[2].SndData, after[2].RcvData);
            // In the moved packet the status position holds what was the command byte.
            Assert.Equal(before[2].SndCommand, after[2].RcvStatus);
            // The last reply is kept as a command with no reply.
            Assert.Equal(before[2].RcvData, after[3].SndData);
            Assert.Equal(new byte[] { 0, 0 }, new[] { after[3].RcvPaketLength, after[3].RcvAddress });
        }

        [Fact]
        public void SaveWritesAFileThatReopensWithTheRows()
        {
            var db = new MyDb(TelvitoTrace());
            db.SendReceiveExchange(2);
            string copy = Path.Combine(dir, "copy.aetrs");

            db.Save(copy);
            // Saving over the file the database was opened from must also succeed.
            db.Save(db.Path);

            var saved = new MyDb(copy);
            Assert.Equal(db.EachReader("select * from trace;").Select(r => r.No + r.DateTime + r.SndData + r.RcvData),
                         saved.EachReader("select * from trace;").Select(r => r.No + r.DateTime + r.SndData + r.RcvData));
            Assert.Equal(new byte?[] { null, 1, 3 }, saved.SlaveList.Select(s => s?.Address));
        }
    }
}
