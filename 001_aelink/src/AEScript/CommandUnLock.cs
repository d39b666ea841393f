/*
 * Script command "unlock": only the bare keyword, in any case, is accepted, and running it
 * releases the communication manager's lock.
 */
using System;
using aelink.Connection;

namespace aelink.AEScript
{
    class CommandUnLock : CommandElement
    {
        public CommandUnLock(ExecStream es, string cmd)
            : base(es, cmd)
        {
            if (string.Compare(cmd, Command, true) != 0)
                throw new Exception(Properties.Resource.ParserError2);
        }

        public override string Command { get { return "unlock"; } }

        public override bool ExecCommand(CommunicationManager cm, ExecStream execStream)
        {
            // Failures are swallowed and show only as a false result.
            try
            {
                cm.UnLock();
            }
            catch
            {
                return false;
            }
            return true;
        }

    }
}
