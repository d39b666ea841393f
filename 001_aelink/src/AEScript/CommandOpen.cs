using System;
using aelink.Connection;

namespace aelink.AEScript
{
    /// <summary>
    /// Script command "open". It opens the link; a failure is written to the stream as an error
    /// and becomes a false result.
    /// </summary>
    class CommandOpen : CommandElement
    {
        public CommandOpen(ExecStream es, string cmd)
            : base(es, cmd)
        {
            if (string.Compare(cmd, Command, true) != 0)
                throw new Exception(Properties.Resource.ParserError2);
        }

        public override string Command { get { return "open"; } }

        public override bool ExecCommand(CommunicationManager cm, ExecStream execStream)
        {
            try
            {
                cm.Open();
            }
            catch (Exception e)
            {
                execStream.ErrorWriteLine(e.Message);
                return false;
            }
            return true;
        }

    }
}
