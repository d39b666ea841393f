using System;
using System.Threading;

namespace aelink.AEScript
{


  /// <summary>
  /// タイマーコマンド
  /// </summary>
  public class CommandTime : CommandElement
  {
    /// <summary>
    /// タイマー値
    /// </summary>
    private int timer;

    /// <summary>
    /// Abort用イベントハンドル
    /// </summary>
    private ManualResetEvent ev = new ManualResetEvent(false);

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="cmd">コマンド文字列</param>
    public CommandTime(ExecStream es, string cmd)
      : base(es, cmd)
    {
      // The command text needs a space before its argument; "time" alone fails to parse.
      if(cmd.IndexOf(' ') < 0) {
        throw new Exception(Properties.Resource.ParserError3);
      }
      // Substring keeps the space, so the value is trimmed before conversion.
      string t = cmd.Substring(cmd.IndexOf(' '));
      t = t.Trim();
      try {
        timer = Convert.ToInt32(t);
      } catch {
        throw new Exception(Properties.Resource.ParserError3);
      }
    }

    /// <summary>
    /// コマンド文字列
    /// </summary>
    public override string Command => "time";

    /// <summary>
    /// コマンドの実行
    /// 
    /// ExecCommand is Command Executer
    /// 
    /// </summary>
    /// <param name="cm">通信管理</param>
    /// <returns>成功/失敗</returns>
    public override bool ExecCommand(Connection.CommunicationManager cm, ExecStream execStream)
    {
      if(execStream != null) {
        execStream.WriteLine(); execStream.Write(string.Format("Timer {0} start - ", timer));
      }
      // Reset first so an Abort left over from an earlier run does not skip this wait.
      ev.Reset();
      // The argument counts in 10 ms units, so "time 150" waits 1.5 s; Abort sets the event to end
      // the wait early.
      ev.WaitOne(timer * 10);
      if(execStream != null) {
        execStream.WriteLine("end");
      }
      return true;
    }

    /// <summary>
    /// 実行中断
    /// </summary>
    public override void Abort()
    {
      ev.Set();
    }

  }
}
