/*
 * The AutoToolTipTitle attached property, set on a RibbonButton or RibbonToggleButton, puts in a
 * placeholder tooltip title and hooks ToolTipOpening. When the tooltip opens, the title is
 * replaced by the label. For a RibbonButton, the label is followed by the key gestures bound to
 * its command, gathered from the InputBindings of the button and each of its logical parents.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;

namespace telvito
{
  /// <summary>
  /// Ribbon に ToolTip を自動で見つける
  /// </summary>
  public class AERibbon
  {
    //---------------------------------------------------------
    // AutoToolTipTitle 
    // コマンドが対応するショートカットキーを表示させるように設定します。
    public static readonly DependencyProperty AutoToolTipTitleProperty =
      DependencyProperty.RegisterAttached("AutoToolTipTitle", typeof(bool),
      typeof(AERibbon), new UIPropertyMetadata(false, AutoToolTipTitlePropertyChanged));

    public static void SetAutoToolTipTitle(UIElement element, bool value)
    {
      element.SetValue(AutoToolTipTitleProperty, value);
    }
    public static bool GetAutoToolTipTitle(UIElement element)
    {
      return (bool)element.GetValue(AutoToolTipTitleProperty);
    }

    private static void AutoToolTipTitlePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      var button = sender as RibbonButton;
      if (button == null)
      {
        var toggleButton = sender as RibbonToggleButton;
        if (toggleButton == null)
        {
          return;
        }
        // A one-space title is set as a placeholder; the real title is filled in when the tooltip
        // opens.
        toggleButton.ToolTipTitle = " ";
        toggleButton.ToolTipOpening -= btn_ToolTipOpening;
        toggleButton.ToolTipOpening += btn_ToolTipOpening;
        return;
      }
      button.ToolTipTitle = " ";
      button.ToolTipOpening -= btn_ToolTipOpening;
      button.ToolTipOpening += btn_ToolTipOpening;
    }

    private static void btn_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
    {
      var btn = sender as RibbonButton;
      if (btn == null)
      {
        var togglebtn = sender as RibbonToggleButton;
        if (togglebtn == null)
        {
          return;
        }
        // Toggle buttons show only their label, with no key names.
        togglebtn.ToolTipTitle = togglebtn.Label;
        return;
      }
      var keyName = KeyGestureDisplayString(btn.Command as RoutedCommand, btn);
      if (keyName == "")
      {
        btn.ToolTipTitle = btn.Label;
        return;
      }
      btn.ToolTipTitle = string.Format("{0} ({1})", btn.Label, keyName);
    }

    /// <summary>
    /// Walks from fe up through Parent, collecting each KeyBinding whose Command is the same
    /// object, joined with ", ", nearest element first. For example, Ctrl+S on the button and F2 on
    /// the window give "Ctrl + S, F2", so the title reads "Save (Ctrl + S, F2)".
    /// </summary>
    static string KeyGestureDisplayString(RoutedCommand cmd, FrameworkElement fe, string txt = "")
    {
      if (fe == null)
      {
        return txt;
      }
      foreach (var item in fe.InputBindings)
      {
        var binding = item as KeyBinding;
        if (binding != null && binding.Command == cmd)
        {
          var str = KeyDisplayString(binding);
          if (txt == "")
          {
            txt = str;
            continue;
          }
          txt = string.Format("{0}, {1}", txt, str);
        }
      }
      return KeyGestureDisplayString(cmd, fe.Parent as FrameworkElement, txt);
    }

    private static string KeyDisplayString(KeyBinding kg)
    {
      string modeStr;
      // Only single modifiers have names; combinations such as Control|Shift fall to default and
      // show the key alone.
      switch (kg.Modifiers)
      {
        case ModifierKeys.Alt: modeStr = "Alt"; break;
        case ModifierKeys.Control: modeStr = "Ctrl"; break;
        case ModifierKeys.None: modeStr = ""; break;
        case ModifierKeys.Shift: modeStr = "Shift"; break;
        case ModifierKeys.Windows: modeStr = "Windows"; break;
        default: modeStr = ""; break;
      }
      if (modeStr == "")
      {
        modeStr = kg.Key.ToString();
      }
      else
      {
        modeStr = modeStr + " + " + kg.Key.ToString();
      }
      return modeStr;
    }
  }
}
