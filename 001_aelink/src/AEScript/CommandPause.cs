/*
 * Script command "pause": only the bare keyword, in any case, is accepted, and running it does
 * nothing but report success.
 */
using System;
using aelink.Connection;

namespace aelink.AEScript
{
    class CommandPause : CommandElement
    {
        public override string Command { get { return "pause"; } }

        public CommandPause(ExecStream es, string cmd)
            : base(es, cmd)
        {
            if (string.Compare(cmd, Command, true) != 0)
                throw new Exception(Properties.Resource.ParserError2);
        }

        public override bool ExecCommand(CommunicationManager cm, ExecStream execStream)
        {
            return true;
        }
    }
}
