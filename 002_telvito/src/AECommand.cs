/*
 * Attached properties turn a WPF Button into a command button. Setting AECmd hooks a click
 * handler, and when the button has no tooltip yet, a tooltip that previews the expanded command.
 * On click, the command text is expanded by CommandButtonFramework.MakeCommand and the controls
 * named in AERecv are blanked and redrawn. The command then runs through
 * CommandParser.ExecCommands, with a SimpleExecStream collecting the reply, and each named control
 * receives its own slice of that reply. AECmdOutputAttribute parses the AERecv list and turns the
 * reply's "[R]" lines into decimal, hex or ASCII text. All lookups go through the main window's
 * CommandButtonFramework, whose ActiveControl must be set before a click or a tooltip opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace telvito
{
  public class AECommand
  {
    private static aelink.Connection.CommunicationManager GetCommunicationManager()
    {
      // The as cast yields null when the "CommunicationManager" entry is missing or holds another
      // type.
      return Application.Current.Properties["CommunicationManager"] as aelink.Connection.CommunicationManager;
    }

    private static CommandButtonFramework GetCommandButtonFramework()
    {
      // Application.Current.MainWindow must be a MainWindow; otherwise the cast gives null and
      // reading CommandButtonFramework throws NullReferenceException.
      return (Application.Current.MainWindow as MainWindow).CommandButtonFramework;
    }

    // the helptext output, the tooltip only displays it
    public static readonly DependencyProperty CommandMessageTextBlockProperty =
      DependencyProperty.RegisterAttached("CommandMessageTextBlock",
                                          typeof(System.Windows.Controls.TextBlock),
                                          typeof(AECommand),
                                          new UIPropertyMetadata());

    [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.Button))]
    public static void SetCommandMessageText(UIElement element, System.Windows.Controls.TextBlock value)
    {
      // The TextBlock stored here is the tooltip content created by AddTooltip; btn_ToolTipOpening
      // reads it back to write the preview text.
      element.SetValue(CommandMessageTextBlockProperty, value);
    }

    [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.Button))]
    public static System.Windows.Controls.TextBlock GetCommandMessageText(UIElement element)
    {
      return (System.Windows.Controls.TextBlock)element.GetValue(CommandMessageTextBlockProperty);
    }


    //---------------------------------------------------------------
    // the command button command prameter
    public static readonly DependencyProperty AECmdProperty =
      DependencyProperty.RegisterAttached("AECmd", typeof(string),
      typeof(AECommand), new UIPropertyMetadata("", AECmdChanged));

    [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.Button))]
    public static void SetAECmd(UIElement element, string value)
    {
      element.SetValue(AECmdProperty, value);
    }
    [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.Button))]
    public static string GetAECmd(UIElement element)
    {
      return (string)element.GetValue(AECmdProperty);
    }
    private static void AECmdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
      // Elements other than Button accept an AECmd value but get no click or tooltip behaviour.
      if (btn == null)
      {
        return;
      }

      // attach exec click event handler.
      btn.Click -= ExecCommand_Click;
      // Removing the handler before adding it keeps exactly one subscription when AECmd changes
      // several times on the same button.
      btn.Click += ExecCommand_Click;

      // A tooltip already set in markup is kept as is, and then no command preview appears,
      // because btn_ToolTipOpening is only hooked inside AddTooltip.
      if (btn.ToolTip == null)
      {
        AddTooltip(btn);
      }
    }

    /// <summary>
    /// MakeTooltip with command button.
    /// </summary>
    /// <param name="btn"></param>
    private static void AddTooltip(System.Windows.Controls.Button btn)
    {
      // Builds a ToolTip holding a TextBlock and records that TextBlock on the button, so that the
      // opening handler can refill it every time.
      System.Windows.Controls.ToolTip tt = new System.Windows.Controls.ToolTip();

      System.Windows.Controls.TextBlock msg = new System.Windows.Controls.TextBlock();
      msg.Padding = new Thickness(0);
      msg.Margin = new Thickness(2);
      SetCommandMessageText(btn, msg);
      tt.Content = msg;
      tt.ClipToBounds = false;
      btn.ToolTip = tt;

      btn.ToolTipOpening -= btn_ToolTipOpening;
      btn.ToolTipOpening += btn_ToolTipOpening;
    }

    /// <summary>
    /// The command is expanded afresh on each opening, so the preview shows the current control
    /// values. MakeCommand can throw for an unknown bracketed name, and it recolours empty
    /// SmartTextEdit controls as a side effect.
    /// </summary>
    private static void btn_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
    {
      var bm = GetCommandButtonFramework();

      var ui = sender as System.Windows.Controls.Control;
      var cmd = GetAECmd(ui);

      var msg = GetCommandMessageText(ui);
      var tt = ui.ToolTip as System.Windows.Controls.ToolTip;

      msg.Text = Properties.Resources.ViewCommandInfo + Environment.NewLine + bm.MakeCommand(cmd, ui);
      var typeFace = new Typeface(msg.FontFamily, msg.FontStyle, msg.FontWeight, msg.FontStretch);
      var ft = new FormattedText(msg.Text, System.Globalization.CultureInfo.CurrentCulture, msg.FlowDirection, typeFace, msg.FontSize, msg.Foreground);
      // Example: text measured at 120 wide with the margin of 2 on each side and padding 0 gives a
      // Width of 120 + 2 + 2 + 0 + 0 + 10 = 134; the tooltip then adds its own padding on top.
      msg.Height = (ft.Height) + msg.Margin.Top + msg.Margin.Bottom + msg.Padding.Top + msg.Padding.Bottom + 10;
      msg.Width = (ft.Width) + msg.Margin.Left + msg.Margin.Right + msg.Padding.Left + msg.Padding.Right + 10;
      tt.Height = msg.Height + tt.Padding.Top + tt.Padding.Bottom;
      tt.Width = msg.Width + tt.Padding.Left + tt.Padding.Right;
    }

    private static Size MeasureString(string text, double fontSize, Typeface typeFace)
    {
      // The size depends only on the text, font size and typeface; the flow direction and brush
      // are fixed.
      var ft = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeFace, fontSize, Brushes.Black);
      var textSize = new Size(ft.Width, ft.Height);
      return textSize;
    }
    //---------------------------------------------------------------
    // 出力 AEResult
    public static readonly DependencyProperty AERecvProperty = DependencyProperty.RegisterAttached("AERecv",
      typeof(string), typeof(AECommand), new UIPropertyMetadata(""));

    [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.Button))]
    public static void SetAERecv(UIElement element, string value)
    {
      // Holds the comma-separated output list that AECmdOutputAttribute.FormCollection parses
      // again on every click.
      element.SetValue(AERecvProperty, value);
    }

    [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.Button))]
    public static string GetAERecv(UIElement element)
    {
      return (string)element.GetValue(AERecvProperty);
    }


    //---------------------------------------------------------------
    // コマンド・ボタンをクリックした時のイベントハンドラ
    static Action EmptyDelegate = delegate () { };
    private static void ExecCommand_Click(object sender, RoutedEventArgs e)
    {
      // 自分のすべてのコントロールにアクセス
      var communicationManager = GetCommunicationManager();

      var bm = GetCommandButtonFramework();
      var btn = sender as System.Windows.Controls.Control;
      var cmd = GetAECmd(btn);
      // Placeholders are resolved before execution, so an unresolved control name throws out of
      // the click handler and nothing is sent.
      cmd = bm.MakeCommand(cmd, btn);

      var lst = AECmdOutputAttribute.FormCollection(GetAERecv(btn));

      // Targets are cleared before the command runs, so an empty reply (the early return below)
      // leaves them blank rather than showing stale values.
      OutClear(lst);
      // 実行
      var mes = new SimpleExecStream("button");
      // The connection used here is MainWindow.CommunicationManager; the reply text accumulates in
      // mes.
      aelink.AEScript.CommandParser.ExecCommands((Application.Current.MainWindow as MainWindow).CommunicationManager, mes, cmd);
      if (null == mes || mes.Text == "")
      {
        return;
      }
      OutData(bm, lst, mes);
    }

    // 流し込み
    private static void OutData(CommandButtonFramework bm, List<AECmdOutputAttribute> lst, SimpleExecStream mes)
    {
      foreach (AECmdOutputAttribute item in lst)
      {
        var txt = item.MakeupText(mes.Text);
        var targ = GetCommandButtonFramework().GetTargetControl(item.Name);
        var tbox = targ as System.Windows.Controls.TextBox;
        var tblk = targ as System.Windows.Controls.TextBlock;
        // Dispatch uses the exact runtime type name, so only plain TextBlock and TextBox targets
        // are written; other types and subclasses with different names are skipped.
        switch (targ.GetType().Name)
        {
          case "TextBlock":
            tblk.Text = "";
            // Each target is set to empty and the ActiveControl layout is updated before the new
            // text is assigned, so the control passes through an empty state first.
            bm.ActiveControl.UpdateLayout();
            tblk.Text = txt;
            break;

          case "TextBox":
            tbox.Text = "";
            bm.ActiveControl.UpdateLayout();
            tbox.Text = txt;
            break;
        }
      }
    }

    // クリア
    private static void OutClear(List<AECmdOutputAttribute> lst)
    {
      // After each target is blanked, an Invoke of an empty delegate at Render priority waits
      // until the dispatcher has processed the pending render work, so the blank state is drawn
      // before the command starts.
      foreach (AECmdOutputAttribute item in lst)
      {
        var targ = GetCommandButtonFramework().GetTargetControl(item.Name);
        var tbox = targ as System.Windows.Controls.TextBox;
        var tblk = targ as System.Windows.Controls.TextBlock;
        switch (targ.GetType().Name)
        {
          case "TextBlock":
            tblk.Text = "";
            break;
          case "TextBox":
            tbox.Text = "";

            break;
        }

        // 強制リフレッシュ
        targ.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
      }
    }
  }


  /// <summary>
  /// One output target parsed from AERecv. The entries are comma-separated, in the form
  /// name:skip!count.line@mode. For example, "val:3!2.1@Hex" gives Name val, SkipCount 3, Size 2,
  /// Line 1 and Mode Hex.
  /// </summary>
  public class AECmdOutputAttribute
  {
    public static List<AECmdOutputAttribute> FormCollection(string txt)
    {
      List<AECmdOutputAttribute> cxts = new List<AECmdOutputAttribute>();
      string[] targetAttributes = txt.Split(',');
      foreach (string targ in targetAttributes)
      {
        AECmdOutputAttribute cxt = new AECmdOutputAttribute();
        // A mode of (char)0 means the name is still being read.
        char mode = (char)0;
        string target = "";
        string skipcount = "";
        string bytecount = "";
        string line = "";
        string type = "";
        foreach (var c in targ)
        {
          switch (c)
          {
            case ':':
            case '!':
            case '.':
            case '@':
              mode = c;
              continue;
          }
          switch (mode)
          {
            case (char)0: target += c.ToString(); break;
            case ':': skipcount += c.ToString(); break;
            case '!': bytecount += c.ToString(); break;
            case '.': line += c.ToString(); break;
            case '@': type += c.ToString(); break;
          }
        }

        if (target != "")
        {
          cxt.Name = target;
          if (skipcount == "")
          {
            cxt.SkipCount = 3;
          }
          else
          {
            cxt.SkipCount = Convert.ToInt32(skipcount);
          }
          if (bytecount == "")
          {
            cxt.Size = -1;
          }
          else
          {
            cxt.Size = Convert.ToInt32(bytecount);
          }
          if (line == "")
          {
            cxt.Line = 0;
          }
          else
          {
            cxt.Line = Convert.ToInt32(line);
          }
          cxt.Mode = type;

          cxts.Add(cxt);
        }
      }
      return cxts;
    }

    public string Name { get; set; }

    public int Line { get; set; }

    /// <summary>
    /// Number of leading tokens to skip.
    /// </summary>
    public int SkipCount { get; set; }

    public int Size { get; set; }

    public string Mode { get; set; }

    /// <summary>
    /// Only reply lines that start with "[R]" are kept, each reduced to the text after its first
    /// colon; Line indexes into those kept lines. For example, "[R]:00 01 02 34 12 FF" with
    /// SkipCount 3 and Size 2 yields the bytes 34 and 12, which give "34 12 " in Hex mode.
    /// </summary>
    internal string MakeupText(string p)
    {
      List<string> txts = new List<string>();
      foreach (string data in p.Split(new string[] { Environment.NewLine }, StringSplitOptions.None))
      {
        if (data.IndexOf("[R]") == 0)
        {
          txts.Add(data.Substring(data.IndexOf(':') + 1));
        }
      }
      if (Line > (txts.Count))
      {
        throw new Exception();
      }
      if (txts.Count == 0)
      {
        return "";
      }

      var targetLine = txts[Line];
      var bytes = GetByteBlock(targetLine);

      // 変換
      switch (Mode)
      {
        // Bytes are combined little-endian into an int. For example, bytes 0x34 0x12 give 4660.
        // With Size -1 every byte of the block is taken. A null or short block is caught and
        // Mode, which is "" here, is returned.
        case "":
          int num = 0;
          try
          {
            for (int i = 0; i < (Size == -1 ? bytes.Length : Size); i++)
            {
              num |= bytes[i] << (i * 8);
            }
          }
          catch
          {
            return Mode;
          }
          return num.ToString();

        case "Hex":
          string str = "";
          try
          {
            for (int i = 0; i < (Size == -1 ? bytes.Length : Size); i++)
            {
              // Each byte becomes two uppercase hex digits followed by a space, so the result ends
              // with a space; a null or short block gives "".
              str += string.Format("{0:X02} ", bytes[i]);
            }
          }
          catch
          {
            return "";
          }
          return str;

        case "ASCII":
          // A reply too short for the block gives "", as in the other modes. Unknown modes give "".
          if (bytes == null)
          {
            return "";
          }
          return Encoding.ASCII.GetString(bytes);
      }
      return "";
    }

    /// <summary>
    /// Tokens are split on single spaces and parsed as hexadecimal bytes, and a non-hex token
    /// throws a FormatException. Null is returned unless at least one token lies past the block, so
    /// SkipCount 3 with Size 2 needs six tokens. Blank tokens inside the range are skipped, which
    /// can make the block shorter than Size.
    /// </summary>
    private byte[] GetByteBlock(string targetline)
    {
      var arr = targetline.Split(' ');
      var ret = new List<byte>();
      int max;
      if (this.Size == -1)
      {
        // With Size -1 the last token is excluded. For example, 6 tokens with SkipCount 3 parse
        // tokens 3 and 4.
        max = arr.Length - 1;
      }
      else
      {
        max = SkipCount + Size;
      }
      if (arr.Length - 1 < max)
      {
        return null;
      }
      for (int i = this.SkipCount; i < max; i++)
      {
        if (arr.Length > i && !string.IsNullOrWhiteSpace(arr[i]))
        {
          ret.Add(Convert.ToByte(arr[i], 16));
        }
      }
      return ret.ToArray();
    }
  }
}
