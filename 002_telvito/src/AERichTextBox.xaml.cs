/*
 * Wraps a WPF RichTextBox as a user control that resets block margins to zero after typing,
 * pasting or setting Text, and shows a zoom percentage worked out from a slider. The key handler
 * also sets IsUpdate, which outside code can read and reset. Helpers read or replace runs in the
 * last paragraph, and GetLineText widens a selection out to whole lines. Selection changes and
 * loss of focus are passed on through the SelectionChange event, with empty arguments when nothing
 * is selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace telvito
{
    /// <summary>
    /// AERichTextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class AERichTextBox : UserControl
    {
        /// <summary>
        /// Slider value that counts as 100% zoom; while it is zero the percentage label is not
        /// updated.
        /// </summary>
        public double BaseFontSize { get; set; }

        public AERichTextBox()
        {
            InitializeComponent();
            // The first paragraph gets no default spacing, even before any key is pressed.
            richTextBox.Document.Blocks.FirstBlock.Margin = new Thickness(0);
            // A very wide page width lets long lines run past the control's visible width instead
            // of wrapping at it.
            richTextBox.Document.PageWidth = 3780;
            BaseFontSize = 14;
            // The slider starts at the base size, so the label starts at 100%.
            zoomSlider.Value = BaseFontSize;

            richTextBox.KeyDown += richTextBox_KeyDown;
            InputMethod.Current.ImeConversionMode = ImeConversionModeValues.Alphanumeric;
            this.Loaded += AERichTextBox_Loaded;
            Global.ForcedGC();
        }

        private void AERichTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The preferred IME mode is set again once the control is loaded, and this time it is
            // tied to the edit box itself.
            InputMethod.SetPreferredImeConversionMode(richTextBox, ImeConversionModeValues.Alphanumeric);
            EditBox.Document.LineHeight = 12;
            Global.ForcedGC();
        }

        private void richTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key press clears the margins of all blocks and flags the content as changed;
            // nothing in this class clears IsUpdate.
            AllMarginZero();
            IsUpdate = true;
        }
        /// <summary>
        /// Only top-level blocks are visited, so blocks nested inside lists or sections keep their
        /// margins.
        /// </summary>
        public void AllMarginZero()
        {
            foreach (Block b in richTextBox.Document.Blocks)
            {
                b.Margin = new Thickness(0);
            }
        }

        /// <summary>
        /// Its handler is empty, so anything routed to this command runs as a no-op.
        /// </summary>
        public static readonly RoutedCommand NullCommand = new RoutedCommand();
        private void ExecutedNullCommand(object sender, ExecutedRoutedEventArgs e)
        {
        }

        public static readonly RoutedCommand PasteCommand = new RoutedCommand();
        private void ExecutedPasteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Only plain text is taken from the clipboard and it replaces the selection, so
            // clipboard formatting is dropped.
            string txt = Clipboard.GetText(TextDataFormat.Text);
            richTextBox.Selection.Text = txt;
            AllMarginZero();
        }
        
        // 表示倍率の再計算
        private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (BaseFontSize == 0)
            {
                return;
            }

            // Example: slider 21 with base 14 gives 150%; slider 15 gives 107, because the cast
            // truncates 107.14.
            int zoomValue = (int)((e.NewValue / BaseFontSize) * 100);
            zoomText.Text = String.Format("{0}%", zoomValue);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Puts the zoom back to 100%.
            zoomSlider.Value = BaseFontSize;
        }

        /// <summary>
        /// The setter only swaps the field that the other members use; the control declared in the
        /// layout stays in place.
        /// </summary>
        public RichTextBox EditBox {
            get { return richTextBox; }
            set { richTextBox = value; }
        }
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            richTextBox.Focus();
        }

        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {

            KeyStates leftState = Keyboard.GetKeyStates(Key.LeftCtrl);
            KeyStates rightState = Keyboard.GetKeyStates(Key.RightCtrl);
            // Either Ctrl key turns the wheel into zoom.
            if ((leftState & KeyStates.Down) == KeyStates.Down || (rightState & KeyStates.Down) == KeyStates.Down)
            {
                double zv = zoomSlider.Value;
                // A wheel notch is usually a Delta of 120, so with a SmallChange of 0.1 one notch
                // adds 6 to the slider.
                zv += zoomSlider.SmallChange * e.Delta / 2;
                zoomSlider.Value = zv;
            }
        }



        // -----------------------------------------------------------------------
        public FlowDocument Document
        {
            get { return richTextBox.Document; }
            set { richTextBox.Document = value; }
        }
        public TextPointer CaretPosition
        {
            get { return richTextBox.CaretPosition; }
            set { richTextBox.CaretPosition = value; }
        }
        public RichTextBox RichTextBox 
        {
            get { return richTextBox; }
        }
        public string Text
        {
            get {
                FlowDocument document = EditBox.Document;
                TextRange textRange = new TextRange(document.ContentStart, document.ContentEnd);
                return textRange.Text;
            }
            // Replaces the whole document with plain text, then clears the default margins of the
            // paragraphs that this creates.
            set
            {
                FlowDocument document = EditBox.Document;
                TextRange textRange = new TextRange(document.ContentStart, document.ContentEnd);
                textRange.Text = value;
                AllMarginZero();
            }


        }

        public bool IsUpdate { get; set; }

        #region MyRegion
        /// <summary>
        /// Walks the logical tree recursively; it stops at any child that is not a
        /// FrameworkContentElement, because the cast gives null.
        /// </summary>
        private void DumpDocTree(FrameworkContentElement rce, int nest = 0)
        {
            if (rce == null) return;
            foreach (object c in LogicalTreeHelper.GetChildren(rce))
            {
                DumpDocTree(c as FrameworkContentElement, nest + 1);
            }
        }
        /// <summary>
        /// p is null when the last block is not a Paragraph, and r is null when its last inline is
        /// not a Run.
        /// </summary>
        private void GetLastContent(out Paragraph p, out Run r)
        {
            p = richTextBox.Document.Blocks.LastBlock as Paragraph;
            r = p.Inlines.LastInline as Run;
        }
        /// <summary>
        /// Replaces the text of the final run, or appends a new run when the paragraph does not end
        /// in one.
        /// </summary>
        public void ChangeLastLine(string txt)
        {
            Run r;
            Paragraph p;
            GetLastContent(out p, out r);
            if (r == null)
            {
                p.Inlines.Add(new Run(txt));
                return;
            }
            r.Text = txt;
        }
        #endregion
        #region テキストそのものの空気の位置を取得
        /// <summary>
        /// 選択範囲の行の文章（タグ抜き）
        /// </summary>
        /// <param name="ts">必ず選択範囲</param>
        public string GetLineText(TextSelection ts)
        {
            //改行に当たるまでカーソルを戻す
            TextPointer tpBegin = ts.Start;
            // Steps back one position at a time until the start of a line; line starts follow the
            // rendered layout, so wrapped lines count as separate lines.
            while (!tpBegin.IsAtLineStartPosition && tpBegin.IsAtInsertionPosition)
            {
                tpBegin = tpBegin.GetPositionAtOffset(-1);
            }
            TextPointer tpEnd = ts.End;
            //改行に当たるまでカーソルを進める
            while (!tpEnd.IsAtLineStartPosition && tpEnd.IsAtInsertionPosition)
            {
                tpEnd = tpEnd.GetPositionAtOffset(1);
            }
            TextRange trseek = new TextRange(tpBegin, tpEnd);
            //文字列を取得する
            return trseek.Text;
        }

        /// <summary>
        /// Joins the consecutive Runs at the end of the last paragraph, working backward and
        /// stopping at the first inline that is not a Run; e.g. runs "ab","cd" give "abcd".
        /// </summary>
        public string GetCurrentLineText()
        {
            string txt = "";
            Block b = richTextBox.Document.Blocks.LastBlock;
            Paragraph p = b as Paragraph;
            Inline c = p.Inlines.LastInline;
            Run r = c as Run;
            while (r != null)
            {
                txt = r.Text + txt;
                r = r.PreviousInline as Run;
            }
            return txt;
        }

        #endregion
        #region テキスト箱がフォーカスを受けたときの動作
        /// <summary>
        /// テキスト箱の選択変更イベントを外にだすための基本情報を作る
        /// </summary>

        public class AERichTextBoxArgs
        {
            public AERichTextBoxArgs(string l, string t)
            {
                this.Line = l;
                this.SelectText = t;
            }
            public AERichTextBoxArgs()
            {
                this.Line = "";
                this.SelectText = "";
            }
            public string Line { get; private set; }
            public string SelectText { get; private set; }

        }
        /// <summary>
        /// 選択変化のイベントなどを外に出すもの
        /// </summary>
        public event Action<AERichTextBoxArgs> SelectionChange;
        /// <summary>
        /// テキストボックスの選択が変化したときに呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void richTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            TextSelection selection = richTextBox.Selection;
            if (SelectionChange != null)
            {
                // An empty selection is reported with empty Line and SelectText.
                if (selection.Text == "")
                {
                    SelectionChange(new AERichTextBoxArgs());
                }
                else
                {
                    // Sends the full text of the covered lines together with the exact selected
                    // text.
                    SelectionChange(new AERichTextBoxArgs(GetLineText(selection), selection.Text));
                }
            }
        }

        /// <summary>
        /// 箱からフォーカスが外れたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus is reported as an empty selection.
            if (SelectionChange != null)
            {
                SelectionChange(new AERichTextBoxArgs());
            }
        }

        #endregion


    }
}
