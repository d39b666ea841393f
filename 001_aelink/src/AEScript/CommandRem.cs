/*
 * Defines a script command that does nothing when executed, reporting success and naming itself
 * "nop".
 */
namespace aelink.AEScript
{
    /// <summary>
    /// NOP命令
    /// </summary>
	internal class CommandRem : CommandElement
	{
		public CommandRem( ExecStream es, string cmd ) : base( es, cmd ) { }

		public override string Command { 
			get { return "nop"; }
		}

		public override bool ExecCommand( Connection.CommunicationManager cm, ExecStream execStream ) {
			return true;
		}

	}
}
