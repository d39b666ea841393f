using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace aelink.AEScript
{
  /// <summary>
  /// スクリプト実行スレッド 
  /// </summary>
  public class ScriptExecThread
  {

    /// <summary>
    /// 実行エラーの発生時のイベント
    /// </summary>
    public event Action<ScriptExecEventArgs> OnError;
    /// <summary>
    /// コマンド読み込み時のイベント
    /// </summary>
    public event Action<ScriptExecEventArgs> OnCommand;
    /// <summary>
    /// ポーズ開始時のイベント
    /// </summary>
    public event Action<ScriptExecEventArgs> OnPause;
    /// <summary>
    /// ポーズ終了時のイベント
    /// </summary>
    public event Action<ScriptExecEventArgs> OnPauseExit;
    /// <summary>
    /// Gostart の検出時のイベント
    /// </summary>
    public event Action<ScriptExecEventArgs> OnGostart;
    /// <summary>
    /// スクリプトの開始時
    /// </summary>
    public event Action<ScriptExecEventArgs> ScriptStart;
    /// <summary>
    /// スクリプトの終了時
    /// </summary>
    public event Action<ScriptExecEventArgs> ScriptExit;

    /// <summary>
    /// 空の実行出力ストリームで実行スレッドを作成する。
    /// </summary>
    public ScriptExecThread()
    {
      Stream = new NullExecStream();
      Init();
    }
    /// <summary>
    /// 指定の出力ストリームで実行スレッドを作成する。
    /// </summary>
    /// <param name="es"></param>
    public ScriptExecThread(ExecStream es)
    {
      Stream = es;
      Init();
    }

    /// <summary>
    /// The worker thread starts here at once and blocks on startHandle until Start is called.
    /// </summary>
    private void Init()
    {
      startHandle = new ManualResetEvent(false);
      // pauseHandle set means running; reset means paused.
      pauseHandle = new ManualResetEvent(true);
      AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);

      if(Application.Current != null) {
        Application.Current.Exit += new ExitEventHandler(Current_Exit);
      }


      exec = new Thread(new ThreadStart(ExecProc));
      exec.Priority = ThreadPriority.AboveNormal;
      exec.Start();
    }

    private void Current_Exit(object sender, ExitEventArgs e)
    {
      // Aborts the worker so it cannot keep the process alive after the WPF application exits.
      exec.Abort();
    }
    private void CurrentDomain_ProcessExit(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// 実行スレッドを解放する
    /// </summary>
    public void Close()
    {
      exec.Abort();
    }
    /// <summary>
    /// スクリプト実行中なら true
    /// </summary>
    public bool IsExec
    {
      get {
        if(startHandle == null) { return false; }
        // Polls with a zero timeout, so this never blocks.
        return startHandle.WaitOne(0);
      }
    }
    /// <summary>
    /// スクリプトがポーズ中なら true
    /// </summary>
    public bool IsPause
    {
      get {
        if(pauseHandle == null) { return false; }
        return pauseHandle.WaitOne(0);
      }
    }
    /// <summary>
    /// スクリプトの実行
    /// </summary>
    /// <param name="src"></param>
    public void Start(string src)
    {
      // Character 0x1A at the end of some text files is turned into a space so it does not break
      // parsing.
      src = src.Replace((char)0x1A, ' ');// SUBの半角空白化:ファイルの読み込みエラー回避
      ScriptText = src;
      // The parser marks a bad line with a null entry; any null stops the start with a syntax
      // error.
      Commands = CommandParser.LineParsers(Stream, src); // スクリプト解析
      foreach(CommandElement c in Commands) {
        if(c == null) {
          throw new Exception(Properties.Resource.ScriptSyntaxError);
        }
      }

      // Flags are cleared before the handles are set, so the worker does not see an old exit
      // request.
      scriptRestart = false;
      exitScript = false;
      startHandle.Set();
      pauseHandle.Set();
    }
    /// <summary>
    /// スクリプトの実行再開
    /// </summary>
    /// <param name="src"></param>
    public void Restart(string src)
    {
      // Keeps aborting the active command until the worker leaves its loop, then parses and starts
      // the new text.
      Exit();
      while(IsExec) {
        ActiveCommand.Abort();
        Thread.Sleep(10);
      }
      Start(src);
    }
    /// <summary>
    /// スクリプトの実行中 なら、ポーズ要求 と、なってたら解除
    /// </summary>
    public void Pause()
    {
      // IsPause is true when the handle is set, which means running, so this call toggles between
      // running and paused.
      if(IsPause) {
        pauseHandle.Reset();
        return;
      }
      pauseHandle.Set();
    }
    /// <summary>
    /// スクリプトの実行を強制終了する
    /// </summary>
    public void Exit()
    {
      // Setting pauseHandle frees a paused worker so it can notice exitScript and leave the loop.
      // The worker resets startHandle itself once it has left the loop, so IsExec stays true
      // until then and Restart waits for it.
      exitScript = true;
      pauseHandle.Set();
    }


    /// <summary>
    /// スクリプトの文字列
    /// </summary>
    public string ScriptText
    {
      get;
      private set;
    }
    /// <summary>
    /// スクリプトのループ回数
    /// </summary>
    public uint LoopCount
    {
      get;
      private set;
    }


    /// <summary>
    /// RS-485通信管理 Comminication Manager
    /// </summary>
    public Connection.CommunicationManager CommunicationManager
    {
      get;
      set;
    }

    /// <summary>
    /// スクリプト の行カウンタ
    /// </summary>
    public int LineCount
    {
      get;
      private set;
    }
    /// <summary>
    /// 現在実行しているコマンド
    /// </summary>
    public string ExecCommand
    {
      get;
      private set;
    }
    /// <summary>
    /// スクリプトのエラー無視 true で無視
    /// </summary>
    public bool ScriptComErrorIgnore
    {
      get;
      set;
    }

    /// <summary>
    /// 解析された命令の集合
    /// </summary>
    public List<CommandElement> Commands
    {
      get;
      private set;
    }

    /// <summary>
    /// アクティブなコマンドの取得
    /// </summary>
    public CommandElement ActiveCommand
    {
      get;
      private set;
    }

    #region ScriptStream
    /// <summary>
    /// 出力ストリーム
    /// </summary>
    public ExecStream Stream
    {
      get {
        return execStream;
      }
      set {
        // The stream cannot be swapped while a script runs; the worker reads this property on
        // every command.
        if(IsExec) {
          throw new Exception();
        }
        execStream = value;
      }
    }
    #endregion Stream

    /// <summary>
    /// 実行スレッド の プロシージャ
    /// </summary>
    private void ExecProc()
    {
      bool executePausing = false;
      while(true) {
        Global.ForcedGC();
        // Blocks here between runs until Start or Restart sets the handle.
        startHandle.WaitOne();
        LoopCount = 0;

        if(ScriptStart != null) { ScriptStart(new ScriptExecEventArgs()); }

        // 解析されたスクリプトの内容順に実行
        for(int i = 0; i < Commands.Count; i++) {
          if(exitScript) {
            // スクリプトの強制終了
            break;
          }

          LineCount = i;
          ActiveCommand = Commands[i];


          string c = ActiveCommand.Command;
          Thread.Sleep(0);

          // A failed command ends the run unless ScriptComErrorIgnore is set.
          if(!ActiveCommand.ExecCommand(CommunicationManager, Stream)) {
            // スクリプトの実行結果が失敗なら、
            // スクリプト無視設定で無視する
            if(!ScriptComErrorIgnore) {
              break;
            }
          }

          #region
          // The pause command pauses after itself; the thread waits at the pause handle below.
          if(c == "pause") {
            Global.ForcedGC(); // 指定コマンド
            pauseHandle.Reset(); Stream.Flash();
          }
          if(c == "gostart") {
            // -1 so the loop increment comes back to the first command; handlers get -1 as the
            // line.
            i = -1;

            Stream.WriteSesionLine(Properties.Resource.ScriptGostart, 20, '*'); // ループ位置を出力
            Stream.Flash(); Stream.Clear();

            if(OnGostart != null) {
              OnGostart(new ScriptExecEventArgs(i, c));
            }
            Global.ForcedGC();
            LoopCount++;
          }
          if(scriptRestart) {
            i = -1;
            LoopCount = 0;
            Stream.WriteSesionLine(Properties.Resource.ScriptReStart, 20, '*'); // ループ位置を出力
            Stream.Flash();
            Global.ForcedGC();
            scriptRestart = false;
          }
          #endregion

          if(OnCommand != null) { OnCommand(new ScriptExecEventArgs(i, c)); }

          // This result is discarded; the next line makes the real check.
          pauseHandle.WaitOne(0); // フラグが set ならポーズ状態
          if(!pauseHandle.WaitOne(0)) {
            executePausing = true;
            if(OnPause != null) {
              OnPause(new ScriptExecEventArgs(i, c));
            }
          }
          // Blocks while paused; Exit sets the handle so a paused script can end.
          pauseHandle.WaitOne(); // フラグが set でないならスクリプト実行が一時止まる
          if(executePausing) {
            if(OnPauseExit != null) {
              OnPauseExit(new ScriptExecEventArgs(i, c));
            }
          }
          executePausing = false;
        }

        startHandle.Reset();

        // スクリプトの実行/停止とスレッドの
        if(ScriptExit != null) {
          ScriptExecEventArgs e = new ScriptExecEventArgs();
          ScriptExit(e);// 終了イベント発行
          // A handler asks the thread to end for good by setting CloseScript; otherwise it goes
          // back to waiting for the next Start.
          if(e.CloseScript) {
            Stream.WriteSesionLine(Properties.Resource.ScriptStop, 20, '*');
            Stream.Flash();
            return;
          }
        }
        Stream.WriteSesionLine(Properties.Resource.ScriptStop, 20, '*');
        Stream.Flash();
      }
    }


    /// <summary>
    /// 実行スレッド
    /// </summary>
    private Thread exec;
    /// <summary>
    /// 実行開始ハンドル
    /// </summary>
    private ManualResetEvent startHandle;
    /// <summary>
    /// ポーズハンドル
    /// </summary>
    private ManualResetEvent pauseHandle;

    /// <summary>
    /// ストップフラグ 正で 強制停止
    /// </summary>
    private bool exitScript;
    /// <summary>
    /// 再スタートフラグ （Script Restart命令に依存） 
    /// </summary>
    private bool scriptRestart;

    private ExecStream execStream;
  }
}
