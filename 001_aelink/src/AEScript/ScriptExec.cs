/*
 * Holds a script's text and an event surface for running it. ScriptExecEventArgs carries the
 * current line and command and lets a handler ask for the script to stop. Every event starts with
 * an empty handler, so raising one needs no null check.
 */
using System.Collections.Generic;

namespace aelink.AEScript
{
  /// <summary>
  /// スクリプト実行インスタンスのディレゲート
  /// </summary>
  /// <param name="e"></param>
  public delegate void ScriptExecEvent(ScriptExecEventArgs e);

  /// <summary>
  ///  スクリプト実行インスタンスの内容
  /// </summary>
  public class ScriptExecEventArgs
  {
    /// <summary>
    /// 実行中の行
    /// </summary>
    public int Line
    {
      get;
      private set;
    }

    /// <summary>
    /// 実行中のコマンド
    /// </summary>
    public string Command
    {
      get;
      private set;
    }

    /// <summary>
    /// スクリプトを停止させる場合 true を設定すること
    /// </summary>
    public bool CloseScript
    {
      get;
      set;
    }

    /// <summary>
    /// Leaves Line at 0 and Command null, for events that are not tied to a particular command.
    /// </summary>
    public ScriptExecEventArgs()
    {
      // CloseScript starts false in both constructors, so execution goes on unless a handler sets
      // it to true.
      CloseScript = false;
    }
    public ScriptExecEventArgs(int l, string command)
    {
      Line = l;
      Command = command;
      CloseScript = false;
    }
  }

  public class ScriptExec
  {
    public event ScriptExecEvent OnCommand = (ScriptExecEventArgs e) => { };
    public event ScriptExecEvent OnPause = (ScriptExecEventArgs e) => { };
    public event ScriptExecEvent OnGostart = (ScriptExecEventArgs e) => { };

    public event ScriptExecEvent ScriptStart = (ScriptExecEventArgs e) => { };
    public event ScriptExecEvent ScriptExit = (ScriptExecEventArgs e) => { };


    private string scriptText;
    private List<CommandElement> commands = new List<CommandElement>();



    public const string ScriptErrID = "srpterr"; //OutputStreamでの識別名

    public ScriptExec(string txt)
    {
      scriptText = txt;
    }

    /// <summary>
    /// 構文エラーが有った場合 true を設定する
    /// </summary>
    public bool IsSyntaxError { get; set; }

    /// <summary>
    /// パースされるスクリプトを格納
    /// </summary>
    public string ScriptText
    {
      get { return scriptText; }
    }


    /// <summary>
    /// True once the command list holds at least one element.
    /// </summary>
    public bool IsCommands
    {
      get { return commands.Count != 0; }
    }
  }
}
