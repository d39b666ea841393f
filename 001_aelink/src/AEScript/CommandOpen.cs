using System;
using aelink.Connection;

namespace aelink.AEScript
{
    /// <summary>
    /// Script command "open". It opens the link, and any exception becomes a false result.
    /// </summary>
    class CommandOpen : CommandElement
    {
        public CommandOpen(ExecStream es, string cmd)
            : base(es, cmd)
        {
            if (cmd != Command)
                throw new Exception(Properties.Resource.ParserError2);
        }

        public override string Command { get { return "open"; } }

        public override bool ExecCommand(CommunicationManager cm, ExecStream execStream)
        {
            try
            {
                cm.Open();
            }
            catch
            {
                return false;
            }
            return true;
        }

    }
}
