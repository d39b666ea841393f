using System;
using System.Linq;
using System.Threading.Tasks;
using aelink.AEScript;
using aelink.Connection;
using Xunit;

namespace tests
{
    /// <summary>
    /// The device on a pseudo terminal in each line mode, serving address 1.
    /// </summary>
    public class SerialDevices : IDisposable
    {
        /// <summary>
        /// Started in array order when the fixture is built; each constructor waits up to 5 s for
        /// its ready line and throws if none comes.
        /// </summary>
        readonly Device[] devices =
        {
            new Device("COM81 aelink 1"), new Device("COM82 ce 1"), new Device("COM83 loopback 1"), new Device("COM84 pi 1"),
        };

        public void Dispose()
        {
            foreach (var d in devices)
                d.Dispose();
        }
    }

    /// <summary>
    /// COMn links opened by Mono's SerialPort: needs the serial-line stand-in preloaded (tests.runsettings).
    /// </summary>
    public class SerialTests : IClassFixture<SerialDevices>
    {
        readonly CommunicationManager cm = new CommunicationManager(new NullAdpterLog());

        [Fact]
        public void GetPortsListsTheLinkWithItsSettings()
        {
            var port = CommunicationManager.GetPorts().Single(p => p.Name == "COM81");

            Assert.EndsWith("(COM81)", port.Message);
            Assert.Equal(new[] { "38400", "115200", "153600", "307200", "614400", "38400 loopback", "115200 loopback", "307200 loopback", "PI", "etc" }, port.SettingList);
        }

        /// <summary>
        /// In CE mode the same frame gains the leading STX 0x02; the other modes show the plain
        /// frame.
        /// </summary>
        [Theory]
        [InlineData("COM81", "38400", "06 01 05 12 34 52 ", "06 01 00 12 34 4D ")]
        [InlineData("COM82", "38400 ce", "02 06 01 05 12 34 52 ", "02 06 01 00 12 34 4D ")]
        [InlineData("COM83", "38400 loopback", "06 01 05 12 34 52 ", "06 01 00 12 34 4D ")]
        [InlineData("COM84", "PI", "06 01 05 12 34 52 ", "06 01 00 12 34 4D ")]
        public void ScriptSendsGoThroughThePort(string port, string setting, string sent, string received)
        {
            var es = new CollectStream();
            cm.Setup(port, setting);
            cm.Open();
            CommandParser.ExecCommands(cm, es, "send 1,5,&h1234\nsend 1,4");
            cm.Close();

            Assert.Equal("", es.Error.ToString());
            var lines = es.Out.ToString().Replace("\r", "").Split('\n');
            Assert.Equal("[S]:" + sent, lines[0]);
            Assert.Equal("[R]:" + received, lines[1]);
            Assert.EndsWith("41 45 4C 49 4E 4B 2D 44 45 56 49 43 45 A3 ", lines[3]);
        }

        [Theory]
        [InlineData("COM85 aelink 1", "38400")]
        [InlineData("COM86 pi 1", "PI")]
        public async Task EverySendToADeviceThatIsGoneFails(string device, string setting)
        {
            var gone = new Device(device);
            // Ready is the COMn link name the device printed, so the port is opened while the
            // device runs and only then is the device killed.
            cm.Setup(gone.Ready, setting);
            cm.Open();
            gone.Dispose();

            // Sent twice, so a send after the first failure must also fail rather than wait.
            for (int i = 0; i < 2; i++)
            {
                var send = Task.Run(() => { byte[] recv = null; cm.Send(new byte[] { 1, 5 }, ref recv, new PacketAttributes("test")); });
                // WhenAny returns the first task to finish; it must be the send, not the 5 s
                // delay, so a hanging send fails the test.
                Assert.Same(send, await Task.WhenAny(send, Task.Delay(5000)));
                Assert.True(send.IsFaulted);
            }
            cm.Close();
        }

        [Fact]
        public void UnansweredRequestGivesTheReceiveError()
        {
            PacketAttributes sended = null;
            cm.Sended += a => sended = a;
            var es = new CollectStream();
            cm.Setup("COM81", "38400");
            cm.Open();
            // Address 2 is not served, so the serial adapter reports a bad packet where the IP
            // adapter gave its own error text.
            CommandParser.ExecCommand(cm, es, "send 2,5");
            cm.Close();

            Assert.Null(sended.RecvByteCode);
            Assert.Equal("Invalid packet received.", sended.RecvByteCodeString);
        }
    }
}
