/*
 * Script command "gostart": only the bare keyword, in any case, is accepted, and running it just
 * forces a garbage collection and reports success.
 */
using System;
using aelink.Connection;

namespace aelink.AEScript
{
    public class CommandGostart : CommandElement
    {
        public CommandGostart(ExecStream es, string cmd)
            : base(es, cmd)
        {
            if (string.Compare(cmd, Command, true) != 0)
                throw new Exception(Properties.Resource.ParserError2);
        }

        public override string Command { get { return "gostart"; } }

        public override bool ExecCommand(CommunicationManager cm, ExecStream execStream)
        {
            GC.Collect();
            return true;
        }

    }
}
