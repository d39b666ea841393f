using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;


namespace telvito
{
    /// <summary>
    /// Sends a script's output into a RichTextBox. Standard output is appended at the end of the
    /// document, and error output is appended and then colored a semi-transparent red. WriteText
    /// inserts at the content end and then clears any non-zero block margins. ExitSetion reapplies
    /// the box's own foreground at the end position.
    /// </summary>
    class MyExecStream : aelink.AEScript.ExecStream
    {
        private RichTextBox richTextBox;

        public MyExecStream(RichTextBox rtb, string f) : base(f){
            richTextBox = rtb;
        }

        protected TextRange GetContentEnd()
        {
            FlowDocument document = richTextBox.Document;
            // An empty range at the very end; setting its Text inserts there.
            return new TextRange(document.ContentEnd,document.ContentEnd);
        }
        protected void NewLine()
        {
            TextRange tsStr = GetContentEnd();
            tsStr.Text = Environment.NewLine;
        }
        public TextRange WriteText(string txt)
        {
            TextRange tsStr = GetContentEnd();
            tsStr.Text = txt;
            Thickness zp = new Thickness(0);
            foreach (Block b in richTextBox.Document.Blocks)
            {
                // Margins are assigned only when they differ, which avoids needless property
                // changes.
                if (zp != b.Margin)
                {
                    b.Margin = zp;
                }
            }
            // The returned range covers the inserted text, so callers can style just that output.
            return tsStr;
        }
        public void ExitSetion()
        {
            TextRange tsStr = GetContentEnd();
            tsStr.ApplyPropertyValue(TextElement.ForegroundProperty, richTextBox.Foreground);
        }


        /// <summary>
        /// Red at alpha 192 out of 255.
        /// </summary>
        Brush errorTextBrush = new SolidColorBrush(Color.FromArgb(192, 0xFF, 0, 0));

        protected override void ErrorWrited()
        {
            TextRange t =WriteText(GetErrorString());
            t.ApplyPropertyValue(TextElement.ForegroundProperty, errorTextBrush);
        }
        protected override void Writed()
        {
            WriteText(GetStdoutString());
        }
    }
}
