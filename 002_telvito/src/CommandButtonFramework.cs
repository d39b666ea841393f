/*
 * Expands command-button templates. Bracketed names are replaced by values read from controls
 * found under ActiveControl, with "[adr]" giving TargetAddress. if(...){...}else{...} blocks are
 * then resolved by evaluating their condition with JScriptEvaluator, and the result is split on
 * ';' into lines. GetTargetControl also resolves the output target names used by AECommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace telvito
{
  public class CommandButtonFramework
  {
    public byte TargetAddress { get; set; }

    // 実行に使うコントロールの親
    public Control ActiveControl { get; set; }

    /// <summary>
    /// コマンド実行時に必要な置換
    /// 生成時に置換します
    /// </summary>
    /// <param name="cmd"></param>
    /// <param name="ui"></param>
    public string MakeCommand(string cmd, UIElement ui)
    {
      // The non-greedy pattern makes "[a][b]" yield two names. For example, "w [adr] [val];r" with
      // TargetAddress 5 and TextBox val holding "10" becomes "w 5 10" and "r", each followed by a
      // newline.
      Regex r = new Regex(@"\[(?<name>.+?)\]", RegexOptions.Singleline | RegexOptions.IgnoreCase);
      List<string> list = new List<string>();
      for (Match m = r.Match(cmd); m.Success; m = m.NextMatch())
      {
        if (!list.Contains(m.Value))
        {
          list.Add(m.Value);
        }
      }
      foreach (var item in list)
      {
        cmd = cmd.Replace(item, GetElementValue(item));
      }
      // Substitution runs first, so conditions are evaluated on the control values rather than on
      // the names.
      cmd = IfStatement(cmd);

      // Every piece, including the last, is trimmed and ends in a newline, so a trailing ';' adds
      // an empty final line.
      var lines = cmd.Split(';');
      cmd = "";
      foreach (var line in lines)
      {
        cmd += line.Trim() + Environment.NewLine;
      }
      return cmd;
    }

    public string IfStatement(string cmd)
    {
      var ret = cmd;
      // The braces must be followed and preceded by whitespace, and the else part is optional;
      // when it is absent, the ecode group is empty.
      Regex r = new Regex(@"if\((?<formula>.+?)\)\s*\{\s(?<tcode>.+?\s)\s*\}(else\s*\{\s(?<ecode>.+?\s)\s*\}|)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
      for (Match m = r.Match(cmd); m.Success; m = m.NextMatch())
      {
        string formula = m.Groups["formula"].ToString();
        string tcode = m.Groups["tcode"].ToString();
        string ecode;
        try
        {
          ecode = m.Groups["ecode"].ToString();
        }
        catch
        {
          ecode = "";
        }
        int ans;
        var eval = new JScriptEvaluator();
        try
        {
          // The evaluated result is converted to an int, and zero selects the else code; an
          // evaluation or conversion failure throws a plain Exception.
          ans = Convert.ToInt32(eval.Eval(formula));
        }
        catch
        {
          throw new Exception();
        }
        // Replace swaps out every identical copy of the matched block, not just this one.
        var strStat = m.Value;
        if (ans == 0)
        {
          // elseの中身
          ret = ret.Replace(strStat, ecode);
        }
        else
        {
          ret = ret.Replace(strStat, tcode);
        }
      }
      return ret;
    }

    /// <summary>
    /// l includes its brackets. "[adr]" is reserved for TargetAddress.
    /// </summary>
    private string GetElementValue(string l)
    {
      // Type names are matched exactly. A SmartTextEdit with empty text turns pink but still
      // returns its Value. An unknown name throws.
      string name = l.Substring(1, l.Length - 2);
      if (name == "adr")
      {
        return TargetAddress.ToString();
      }
      var e = GetTargetControl(name);
      if (e != null)
      {
        switch (e.GetType().Name)
        {
          case "TextBox":
            return ((System.Windows.Controls.TextBox)e).Text;

          case "CheckBox":
            if (((System.Windows.Controls.CheckBox)e).IsChecked.Value)
            {
              return "1";
            }
            return "0";

          case "SmartTextEdit":
            var ste = e as SmartTextEdit;

            if (ste.Text == "")
            {
              ste.Background = System.Windows.Media.Brushes.Pink;
            }
            else
            {
              ste.Background = System.Windows.Media.Brushes.Transparent;
            }
            return ste.Value.ToString();
        }
      }

      throw new Exception(string.Format("no control {0}", name));
    }

    /// <summary>
    /// 適切なコントロールを見つける
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public FrameworkElement GetTargetControl(string name)
    {
      var ctl = ActiveControl;
      return GetTargetControl(ctl, name);
    }

    public FrameworkElement GetTargetControl(Control root, string name)
    {
      // FindName searches the name scope that root belongs to.
      return root.FindName(name) as FrameworkElement;
    }
  }
}
