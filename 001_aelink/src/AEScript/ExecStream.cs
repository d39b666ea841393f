/*
 * Collects script output and error text in memory-backed streams, so commands can use the familiar
 * Write and WriteLine overloads. Each write goes through a writer with AutoFlush on, so its bytes
 * reach the MemoryStream at once, and then calls a virtual hook. The base hooks read the buffered
 * text as UTF-8 and empty the buffer, so text does not pile up unless a subclass overrides them to
 * pass it on. BarLine and WriteSesionLine build centered banner lines. TagExecStream passes its
 * tag to From, and NullExecStream uses the tag "null".
 */
using System.Text;
using System.IO;

namespace aelink.AEScript
{
  /// <summary>
  /// Standard Stream に対応する IO ストリーム
  /// </summary>
  public class ExecStream
  {
    /// <summary>
    /// These are private buffers; output and error text stay here only until the next
    /// GetStdoutString or GetErrorString call drains them.
    /// </summary>
    private MemoryStream errorStream;
    private MemoryStream stdoutStream;
    private MemoryStream stdinStream;

    private StreamWriter errorWriter;
    private StreamWriter stdoutWriter;
    private StreamReader stdinReader;
    /// <summary>
    /// stdinWriter and stdinReader wrap the same MemoryStream, so writes and reads move one shared
    /// position.
    /// </summary>
    private StreamWriter stdinWriter;

    /// <summary>
    /// Tag for the source of the output; CommandWait passes it into PacketAttributes for each
    /// packet it sends.
    /// </summary>
    private string from;

    public ExecStream(string f)
    {
      from = f;
      errorStream = new MemoryStream();
      stdoutStream = new MemoryStream();
      stdinStream = new MemoryStream();

      errorWriter = new StreamWriter(errorStream);
      // AutoFlush pushes every write into the MemoryStream at once, which GetErrorString and
      // GetStdoutString rely on because they read the stream's bytes and not the writer's internal
      // buffer.
      errorWriter.AutoFlush = true;

      stdoutWriter = new StreamWriter(stdoutStream);
      stdoutWriter.AutoFlush = true;

      stdinWriter = new StreamWriter(stdinStream);
      stdinWriter.AutoFlush = true;
      stdinReader = new StreamReader(stdinStream);
    }
    /// <summary>
    /// 出力のソース
    /// </summary>
    public string From
    {
      get { return from; }
    }

    #region IO Write Methods
    /// <summary>
    /// Each overload forwards to stdoutWriter and then calls Writed, so a subclass sees every write
    /// right after its text is in the buffer.
    /// </summary>
    public void Write(bool value)
    {
      stdoutWriter.Write(value);
      Writed();
    }
    public void Write(char value)
    {
      stdoutWriter.Write(value);
      Writed();
    }
    public void Write(decimal value)
    {
      stdoutWriter.Write(value);
      Writed();
    }
    public void Write(double value)
    {
      stdoutWriter.Write(value);
      Writed();
    }
    public void Write(int value)
    {
      stdoutWriter.Write(value);
      Writed();
    }
    public void Write(long value)
    {
      stdoutWriter.Write(value);
      Writed();
    }
    public void Write(object value)
    {
      stdoutWriter.Write(value);
      Writed();
    }
    public void Write(float value)
    {
      stdoutWriter.Write(value);
      Writed();
    }
    public void Write(string value)
    {
      stdoutWriter.Write(value);
      Writed();
    }
    public void Write(uint value)
    {
      stdoutWriter.Write(value);
      Writed();
    }
    public void Write(ulong value)
    {
      stdoutWriter.Write(value);
      Writed();
    }
    /// <summary>
    /// Composite format overloads follow string.Format rules; for example, Write("Timer {0}", 5)
    /// writes "Timer 5".
    /// </summary>
    public void Write(string value, object arg0)
    {
      stdoutWriter.Write(value, arg0);
      Writed();
    }
    public void Write(string value, object[] arg)
    {
      stdoutWriter.Write(value, arg);
      Writed();
    }
    public void Write(char[] buffer, int index, int count)
    {
      stdoutWriter.Write(buffer, index, count);
      Writed();
    }
    public void Write(string value, object arg0, object arg1)
    {
      stdoutWriter.Write(value, arg0, arg1);
      Writed();
    }
    public void Write(string value, object arg0, object arg1, object arg2)
    {
      stdoutWriter.Write(value, arg0, arg1, arg2);
      Writed();
    }
    #endregion

    #region IO Write_Line Methods

    /// <summary>
    /// The WriteLine variants behave like the Write ones but add the writer's NewLine after the
    /// value.
    /// </summary>
    public void WriteLine()
    {
      stdoutWriter.WriteLine();
      Writed();
    }
    public void WriteLine(bool value)
    {
      stdoutWriter.WriteLine(value);
      Writed();
    }
    public void WriteLine(char value)
    {
      stdoutWriter.WriteLine(value);
      Writed();
    }
    public void WriteLine(decimal value)
    {
      stdoutWriter.WriteLine(value);
      Writed();
    }
    public void WriteLine(double value)
    {
      stdoutWriter.WriteLine(value);
      Writed();
    }
    public void WriteLine(int value)
    {
      stdoutWriter.WriteLine(value);
      Writed();
    }
    public void WriteLine(long value)
    {
      stdoutWriter.WriteLine(value);
      Writed();
    }
    public void WriteLine(object value)
    {
      stdoutWriter.WriteLine(value);
      Writed();
    }
    public void WriteLine(float value)
    {
      stdoutWriter.WriteLine(value);
      Writed();
    }
    public void WriteLine(string value)
    {
      stdoutWriter.WriteLine(value);
      Writed();
    }
    public void WriteLine(uint value)
    {
      stdoutWriter.WriteLine(value);
      Writed();
    }
    public void WriteLine(ulong value)
    {
      stdoutWriter.WriteLine(value);
      Writed();
    }
    public void WriteLine(string value, object arg0)
    {
      stdoutWriter.WriteLine(value, arg0);
      Writed();
    }
    public void WriteLine(string value, object[] arg)
    {
      stdoutWriter.WriteLine(value, arg);
      Writed();
    }
    public void WriteLine(char[] buffer, int index, int count)
    {
      stdoutWriter.WriteLine(buffer, index, count);
      Writed();
    }
    public void WriteLine(string value, object arg0, object arg1)
    {
      stdoutWriter.WriteLine(value, arg0, arg1);
      Writed();
    }
    public void WriteLine(string value, object arg0, object arg1, object arg2)
    {
      stdoutWriter.WriteLine(value, arg0, arg1, arg2);
      Writed();
    }
    /// <summary>
    /// Writes the centered banner and then the local short date and long time on the same line; the
    /// width and fill character default to 20 and '*'.
    /// </summary>
    public void WriteSesionLine(string txt, int w = 20, char c = '*')
    {
      System.DateTime d = System.DateTime.Now;
      WriteLine(BarLine(txt, w, c) + d.ToShortDateString() + " " + d.ToLongTimeString());
    }
    #endregion

    #region IO Write Methods
    /// <summary>
    /// The error overloads mirror the stdout ones, but they write through errorWriter and call the
    /// ErrorWrited hook instead.
    /// </summary>
    public void ErrorWrite(bool value)
    {
      errorWriter.Write(value);
      ErrorWrited();
    }
    public void ErrorWrite(char value)
    {
      errorWriter.Write(value);
      ErrorWrited();
    }
    public void ErrorWrite(decimal value)
    {
      errorWriter.Write(value);
      ErrorWrited();
    }
    public void ErrorWrite(double value)
    {
      errorWriter.Write(value);
      ErrorWrited();
    }
    public void ErrorWrite(int value)
    {
      errorWriter.Write(value);
      ErrorWrited();
    }
    public void ErrorWrite(long value)
    {
      errorWriter.Write(value);
      ErrorWrited();
    }
    public void ErrorWrite(object value)
    {
      errorWriter.Write(value);
      ErrorWrited();
    }
    public void ErrorWrite(float value)
    {
      errorWriter.Write(value);
      ErrorWrited();
    }
    public void ErrorWrite(string value)
    {
      errorWriter.Write(value);
      ErrorWrited();
    }
    public void ErrorWrite(uint value)
    {
      errorWriter.Write(value);
      ErrorWrited();
    }
    public void ErrorWrite(ulong value)
    {
      errorWriter.Write(value);
      ErrorWrited();
    }
    public void ErrorWrite(string value, object arg0)
    {
      errorWriter.Write(value, arg0);
      ErrorWrited();
    }
    public void ErrorWrite(string value, object[] arg)
    {
      errorWriter.Write(value, arg);
      ErrorWrited();
    }
    public void ErrorWrite(char[] buffer, int index, int count)
    {
      errorWriter.Write(buffer, index, count);
      ErrorWrited();
    }
    public void ErrorWrite(string value, object arg0, object arg1)
    {
      errorWriter.Write(value, arg0, arg1);
      ErrorWrited();
    }
    public void ErrorWrite(string value, object arg0, object arg1, object arg2)
    {
      errorWriter.Write(value, arg0, arg1, arg2);
      ErrorWrited();
    }
    #endregion
    #region IO Write_Line Methods

    public void ErrorWriteLine()
    {
      errorWriter.WriteLine();
      ErrorWrited();
    }
    public void ErrorWriteLine(bool value)
    {
      errorWriter.WriteLine(value);
      ErrorWrited();
    }
    public void ErrorWriteLine(char value)
    {
      errorWriter.WriteLine(value);
      ErrorWrited();
    }
    public void ErrorWriteLine(decimal value)
    {
      errorWriter.WriteLine(value);
      ErrorWrited();
    }
    public void ErrorWriteLine(double value)
    {
      errorWriter.WriteLine(value);
      ErrorWrited();
    }
    public void ErrorWriteLine(int value)
    {
      errorWriter.WriteLine(value);
      ErrorWrited();
    }
    public void ErrorWriteLine(long value)
    {
      errorWriter.WriteLine(value);
      ErrorWrited();
    }
    public void ErrorWriteLine(object value)
    {
      errorWriter.WriteLine(value);
      ErrorWrited();
    }
    public void ErrorWriteLine(float value)
    {
      errorWriter.WriteLine(value);
      ErrorWrited();
    }
    public void ErrorWriteLine(string value)
    {
      errorWriter.WriteLine(value);
      ErrorWrited();
    }
    public void ErrorWriteLine(uint value)
    {
      errorWriter.WriteLine(value);
      ErrorWrited();
    }
    public void ErrorWriteLine(ulong value)
    {
      errorWriter.WriteLine(value);
      ErrorWrited();
    }
    public void ErrorWriteLine(string value, object arg0)
    {
      errorWriter.WriteLine(value, arg0);
      ErrorWrited();
    }
    public void ErrorWriteLine(string value, object[] arg)
    {
      errorWriter.WriteLine(value, arg);
      ErrorWrited();
    }
    public void ErrorWriteLine(char[] buffer, int index, int count)
    {
      errorWriter.WriteLine(buffer, index, count);
      ErrorWrited();
    }
    public void ErrorWriteLine(string value, object arg0, object arg1)
    {
      errorWriter.WriteLine(value, arg0, arg1);
      ErrorWrited();
    }
    public void ErrorWriteLine(string value, object arg0, object arg1, object arg2)
    {
      errorWriter.WriteLine(value, arg0, arg1, arg2);
      ErrorWrited();
    }
    #endregion

    /// <summary>
    /// Centers txt between runs of c so the result is w characters long, counting each char as one
    /// column; if txt plus two spaces is wider than w, txt is returned unchanged.
    /// </summary>
    public string BarLine(string txt, int w = 20, char c = '*')
    {
      string str;
      int l = txt.Length + 2;// 全角が含まれると知らん
      if(w < l) { return txt; }


      // For txt "abc" and w 20: l is 5 and e is 7, and 7*2+5 is 19, not 20, so two spaces follow
      // txt and the line is 7+1+3+2+7 = 20 characters. For "ab": l is 4, e is 8 and 8*2+4 is 20,
      // so one space is used.
      int e = (w - l) / 2;
      str = new string(c, e);
      str += " ";
      str += txt;
      if(e * 2 + l == w) { str += " "; }
      else { str += "  "; }
      str += new string(c, e);
      return str;
    }



    /// <summary>
    /// The base hook drains stdout by reading it and dropping the string, which keeps the buffer
    /// empty; an override can forward the text instead.
    /// </summary>
    protected virtual void Writed()
    {
      GetStdoutString();
    }
    protected virtual void ErrorWrited()
    {
      GetErrorString();
    }
    /// <summary>
    /// Flash and Clear do nothing here; ScriptExecThread calls them at pause, loop and stop points
    /// so that subclasses can act there.
    /// </summary>
    public virtual void Flash()
    {

    }
    public virtual void Clear()
    {

    }

    /// <summary>
    /// エラードキュメントに書き出された文字列を取得
    /// </summary>
    /// <returns></returns>
    public string GetErrorString()
    {
      // ToArray copies every byte written so far, and SetLength(0) empties the stream and moves
      // its position back to zero, so each call returns only the text written since the previous
      // call, and the writer starts again at the front.
      string str = Encoding.UTF8.GetString(errorStream.ToArray());
      errorStream.SetLength(0);
      return str;
    }
    /// <summary>
    /// 標準出力ドキュメントに書き出された文字列を取得
    /// </summary>
    /// <returns></returns>
    public string GetStdoutString()
    {
      string str = Encoding.UTF8.GetString(stdoutStream.ToArray());
      stdoutStream.SetLength(0);
      return str;
    }

  }

  /// <summary>
  /// タグ付きの実行ストリーム
  /// </summary>
  public class TagExecStream : ExecStream
  {
    /// <summary>
    /// Only passes the tag to From; its hook overrides drain the buffers in the same way as the
    /// base class.
    /// </summary>
    public TagExecStream(string tag)
      : base(tag)
    {
    }
    protected override void ErrorWrited()
    {
      GetErrorString();
    }
    protected override void Writed()
    {
      GetStdoutString();
    }
  }
  /// <summary>
  /// ScriptExecThread's parameterless constructor uses this stream, so output is drained and
  /// dropped.
  /// </summary>
  public class NullExecStream : TagExecStream
  {
    public NullExecStream()
      : base("null")
    {
    }
  }
}
