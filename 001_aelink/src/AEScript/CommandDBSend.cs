/*
 * Sends a script command's byte stream through the DB channel, logs the sent and received bytes as
 * text to the execution stream, and returns the received text; also defines a command that does
 * nothing and returns true.
 */
namespace aelink.AEScript
{
    /// <summary>
    /// DB通信送信
    /// </summary>
	public class CommandDBSend : CommandSend
	{
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="cmd">設定文字列</param>
        /// <param name="es">スクリプト実行ストリーム</param>
        public CommandDBSend( ExecStream es, string cmd ) : base( es, cmd ) { }

		protected override string Comm( Connection.CommunicationManager cm, ExecStream es ) {
			string str;
			// 255-byte buffer passed by ref to DbSend, which may fill or replace it; the reply
			// text is built from it.
			byte[] buf = new byte[255];
			str = Global.ChgBin2String( ByteStreem );
			es.WriteLine( string.Format( "[S]:{0}", str ) );
			var pattr = new Connection.PacketAttributes( es.From, 0 );
			pattr.SendCommand = this.CommandText;
			pattr.CommandElement = this;
			cm.DbSend( ByteStreem, ref buf, pattr );
			str = Global.ChgBin2String( buf );
			pattr.RecvByteCodeString = str;
			es.WriteLine( string.Format( "[R]:{0}", str ) );
			return str;
		}
	}

	/// <summary>
	/// NOP命令
	/// </summary>
	public class CommandNop : CommandElement
	{
		public CommandNop( ExecStream es, string cmd ) : base( es, cmd ) { }

		public override string Command {
			get { return "nop"; }
		}

		public override bool ExecCommand( Connection.CommunicationManager cm, ExecStream execStream ) {
			return true;
		}

	}


}
