using System;
using System.Linq;
using aelink.AEScript;
using aelink.Connection;
using telvito;
using Xunit;

namespace tests
{
    public class TelvitoCommandButtonTests : IClassFixture<IpDevice>
    {
        readonly IpDevice device;

        public TelvitoCommandButtonTests(IpDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// A command button short of the window: its command line, as CommandButtonFramework makes
        /// it, runs through a SimpleExecStream, and the reply goes to the fields named in AERecv.
        /// </summary>
        [Fact]
        public void ReplyBytesGoToTheFieldsInEachMode()
        {
            var cm = new CommunicationManager(new MyAdpterLog());
            cm.Setup("IP:127.0.0.1:" + device.Ready, "");
            cm.Open();
            var mes = new SimpleExecStream("button");
            CommandParser.ExecCommands(cm, mes, "send 1,5,&h4142" + Environment.NewLine);
            cm.Close();

            var fields = AECmdOutputAttribute.FormCollection("num:3!2,hex:3!2@Hex,text:3!2@ASCII");
            Assert.Equal("", mes.ErrorText);
            Assert.Equal(new[] { "16961", "41 42 ", "AB" }, fields.Select(f => f.MakeupText(mes.Text)));
        }
    }
}
