/*
 * Wraps a text box that takes an integer expression, evaluates it with Global.JScript.Eval and
 * converts the result to Int32, exposing it as Value together with error and tooltip feedback for
 * binding. The control is its own DataContext. A KeyDown filter limits typing to digits, a set of
 * operator keys, Delete and Backspace. Each text change runs ChkText, which sets IsInputError and
 * ToolTipMessage and re-announces every derived display property.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace telvito
{
    #region SmartTextEdit class
    /// <summary>
    /// SmartTextEdit.xaml の相互作用ロジック
    /// </summary>
    public partial class SmartTextEdit : UserControl, INotifyPropertyChanged
    {
        public SmartTextEdit()
        {
            InitializeComponent();
            Loaded += SmartTextEdit_Loaded;
            textbox.TextChanged += textbox_TextChanged;
            textbox.KeyDown += textbox_KeyDown;
            // Text is set before ChkText, which calls Text.Trim(). An empty control therefore
            // starts flagged as an error with the message "nothing".
            IsInputError = false;
            Text = "";
            ChkText();
        }

        private void textbox_KeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key;
            if (key == Key.LeftShift)
                return;
            // Keys that return below pass through to the text box.
            e.Handled = false;

            if (Key.Oem1 == key || Key.Oem2 == key)
                return;
            // * /
            if (Key.Multiply == key || Key.Divide == key)
                return;
            // + -
            if (Key.OemPlus == key || Key.OemMinus == key)
                return;
            // + -
            if (Key.Add == key || Key.Subtract == key)
                return;
            if ((Key.D0 <= key && key <= Key.D9) || (Key.NumPad0 <= key && key <= Key.NumPad9) || Key.Delete == key || Key.Back == key)
                return;

            // Letters and any other key not listed above are marked handled, so the text box never
            // receives them.
            e.Handled = true;
        }
        private void textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ChkText();
        }

        /// <summary>
        /// Clears the message first so that a corrected expression drops the old error. Empty or
        /// whitespace text counts as an error. Otherwise, any exception from evaluation or Int32
        /// conversion marks an error, and its message becomes the tooltip. The check reads the Text
        /// property.
        /// </summary>
        private void ChkText()
        {
            this.ToolTipMessage = "";
            if (Text.Trim() != "")
            {
                try
                {
                    Convert.ToInt32(Global.JScript.Eval(Text));
                    IsInputError = false;
                }
                catch (Exception ex) { IsInputError = true; ToolTipMessage = ex.Message; }
            }
            else
            {
                IsInputError = true;
                ToolTipMessage = "nothing";
            }
            // Text and every display property that depends on the check are re-announced together
            // so bindings stay consistent.
            NotifyPropertyChanged("Text");
            NotifyPropertyChanged("Value");
            NotifyPropertyChanged("ToolTipValue");
            NotifyPropertyChanged("ToolTipValueVisibility");
            NotifyPropertyChanged("ToolTipMessage");
            NotifyPropertyChanged("ToolTipMessageVisibility");
            NotifyPropertyChanged("TextBackground");
        }

        /// <summary>
        /// ロードされたとき
        /// </summary>
        void SmartTextEdit_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;
        }
        public int ByteSize { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Re-evaluates Text on every read and returns 0 on any failure, so 0 can also mean an
        /// invalid expression. IsInputError tells the two cases apart.
        /// </summary>
        public int Value
        {
            get
            {
                try
                {
                    return Convert.ToInt32(Global.JScript.Eval(Text));
                }
                catch { }
                return 0;
            }
        }
        bool valueEnable = false;
        public bool ValueEnable
        {
            get { return valueEnable; }
            set { valueEnable = value; NotifyPropertyChanged("ValueEnable"); }
        }

        public Brush TextBackground
        {
            get
            {
                if (IsInputError)
                    return Brushes.Pink;
                return Brushes.White;
            }
        }
        /// <summary>
        /// For example, Text "2*3" reads as "2*3 = 6".
        /// </summary>
        public string ToolTipValue
        {
            get
            {
                return Text + " = " + Value.ToString();
            }
        }
        public string ToolTipMessage { get; private set; }
        public Visibility ToolTipValueVisibility
        {
            get
            {
                if (IsInputError)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Visible only when ChkText left a message, that is, after empty text or an evaluation
        /// error.
        /// </summary>
        public Visibility ToolTipMessageVisibility
        {
            get
            {
                if (ToolTipMessage == "")
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public bool IsInputError { get; private set; }
        #region NotifyPropertyChanged property
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
    #endregion
}
