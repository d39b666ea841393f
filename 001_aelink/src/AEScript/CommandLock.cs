/*
 * Script command "lock": only the bare keyword, in any case, is accepted, and running it asks the
 * communication manager to lock for the current thread.
 */
using System;
using aelink.Connection;
using System.Threading;

namespace aelink.AEScript
{
    class CommandLock : CommandElement
    {
        public CommandLock(ExecStream es, string cmd)
            : base(es, cmd)
        {
            if (string.Compare(cmd, Command, true) != 0)
                throw new Exception(Properties.Resource.ParserError2);
        }

        public override string Command { get { return "lock"; } }

        public override bool ExecCommand(CommunicationManager cm, ExecStream execStream)
        {
            // Any exception becomes a false result, with nothing written to the stream.
            try
            {
                cm.Lock(Thread.CurrentThread);
            }
            catch
            {
                return false;
            }
            return true;
        }

    }
}
