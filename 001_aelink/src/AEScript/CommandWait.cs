/*
 * Parses a "wait" command that names one axis. At run time it polls that axis through the
 * communication manager until the axis's busy bit clears, then writes "ok" to the execution
 * stream. The constructor rejects text with no argument or with one that is not a byte, and
 * ExecCommand needs a non-null stream.
 */
using System;
using aelink.Connection;

namespace aelink.AEScript
{
  /// <summary>
  /// WAITコマンド
  /// </summary>
  public class CommandWait : CommandElement
  {
    /// <summary>
    /// 待機する軸
    /// </summary>
    private byte axis;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="cmd">コマンド文字列</param>
    public CommandWait(ExecStream es, string cmd)
      : base(es, cmd)
    {
      if(cmd.IndexOf(' ') < 0) {
        throw new Exception(Properties.Resource.ParserError3);
      }
      // The substring starts at the first space, so "wait 3" gives " 3", which is trimmed to "3";
      // Convert.ToByte rejects non-digits and values above 255, and both are reported as
      // ParserError3.
      string w = cmd.Substring(cmd.IndexOf(' '));
      w = w.Trim();
      try {
        axis = Convert.ToByte(w);
      } catch {
        throw new Exception(Properties.Resource.ParserError3);
      }
      if(axis < 0 || axis > 255) {
        throw new Exception(Properties.Resource.ParserWaitMessage1);
      }
    }

    /// <summary>
    /// コマンドの表示
    /// </summary>
    public override string Command => "wait";

    /// <summary>
    /// コマンドの実行
    /// ExecCommand is Command Executer 
    /// </summary>
    /// <param name="cm">通信管理</param>
    /// <returns>実行の結果を返す</returns>
    public override bool ExecCommand(CommunicationManager cm, ExecStream execStream)
    {
      if(cm == null) {
        execStream.ErrorWriteLine(string.Format(Properties.Resource.ComError0, Properties.Resource.ComError1));
        return false;
      }

      byte[] rxData = new byte[255];
      execStream.Write(string.Format(Properties.Resource.ParserWaitMessage0, axis));

      do {
        // メモリのかき集めを強制

        GC.Collect();
        try {
          PacketAttributes a = new PacketAttributes(execStream.From, 0); a.IsStetusBarOutoput = false;
          // Each poll sends the axis and the value 2; the loop repeats while bit 0 of reply byte 2
          // is set, so 0x01 there keeps waiting and 0x00 ends it.
          cm.Send(new byte[] { axis, 2 }, ref rxData, a);
        } catch {
          execStream.ErrorWriteLine(Properties.Resource.CommunicationError);
          return false;
        }
      } while((rxData[2] & 0x01) == 0x01);
      execStream.WriteLine("ok");
      return true;
    }

  }
}
