using System;
using aelink.Connection;

namespace aelink.AEScript
{
    /// <summary>
    /// Script command "close". It closes the link; a failure is written to the stream as an error
    /// and reported as false instead of throwing.
    /// </summary>
    class CommandClose : CommandElement
    {
        public CommandClose(ExecStream es, string cmd)
            : base(es, cmd)
        {
            if (string.Compare(cmd, Command, true) != 0)
                throw new Exception(Properties.Resource.ParserError2);
        }

        public override string Command { get { return "close"; } }

        public override bool ExecCommand(CommunicationManager cm, ExecStream execStream)
        {
            try
            {
                cm.Close();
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
