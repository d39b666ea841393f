using System;
using aelink.Connection;

namespace aelink.AEScript
{
    /// <summary>
    /// Script command "close". It closes the link and reports failure as false instead of throwing.
    /// </summary>
    class CommandClose : CommandElement
    {
        public CommandClose(ExecStream es, string cmd)
            : base(es, cmd)
        {
            if (cmd != Command)
                throw new Exception(Properties.Resource.ParserError2);
        }

        public override string Command { get { return "close"; } }

        public override bool ExecCommand(CommunicationManager cm, ExecStream execStream)
        {
            try
            {
                cm.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }

    }
}
