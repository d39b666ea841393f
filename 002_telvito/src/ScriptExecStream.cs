/*
 * Collects script output from the ExecStream base into a buffer and writes it to a RichTextBox
 * through that box's dispatcher. Writed appends stdout text, and ErrorWrited appends error text
 * prefixed with "Err". Once more than five pieces have built up, Flash posts the whole buffer and
 * resets it. Clear posts a fresh empty document. updateLock guards the buffer and the counter
 * across these calls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using aelink;
using System.Windows.Media;

namespace telvito
{
    public class ScriptExecStream:aelink.AEScript.ExecStream
    {
        int updateCount = 0;
        const int MaxTextUpdateCount = 5;
        string updateText = "";
        readonly object updateLock = new object();

        public ScriptExecStream(System.Windows.Controls.RichTextBox txt,string f):base(f)
        {
            OutputTextBox = txt;
        }

        public RichTextBox OutputTextBox { get; private set; }
        public override void Flash()
        {
            // When nothing is buffered, Flash posts nothing.
            if(updateCount!=0)
            {
                System.Threading.Thread.Sleep(10);
                lock (updateLock)
                {
                    // The buffered text is passed as an argument when posted and then reset under
                    // the lock, so the UI thread receives that snapshot.
                    OutputTextBox.Dispatcher.BeginInvoke(new Action<string>((s) =>InsertInsText(s)), updateText);
                    updateCount = 0;
                    updateText = "";
                }
            }
        }

        public override void Clear()
        {
            System.Threading.Thread.Sleep(10);
            lock (updateLock)
            {
                OutputTextBox.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OutputTextBox.Document = new System.Windows.Documents.FlowDocument();
                }));
                updateCount = 0;
                updateText = "";
            }
        }

        protected override void ErrorWrited()
        {
            InsText("Err " + GetErrorString());
        }

        protected override void Writed()
        {
            string txt = GetStdoutString();
            InsText(txt);
        }


        private void InsText(string txt)
        {
            if (OutputTextBox == null) throw new Exception();

            lock (updateLock)
            {
                updateText += txt;
                updateCount++;
            }

            // The buffer is flushed on the sixth piece, since 6 > 5.
            if (updateCount > MaxTextUpdateCount)
            {
                Flash();
            }
        }

        private void InsertInsText(string txt)
        {
            // Every piece except the last ends at a line break. For example, "a\r\nb" writes "a"
            // as a line and leaves "b" as trailing text.
            string[] strs = txt.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            for(int i=0;i<strs.Length-1;i++)
            {
                var rng = WriteTextLine(strs[i]);
                // Any line containing "Err" anywhere, including ordinary stdout, is coloured
                // HotPink.
                if (strs[i].IndexOf("Err") >= 0)
                {
                    rng.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, System.Windows.Media.Brushes.HotPink);
                }
            }
            // The text after the last line break, such as a prompt, goes in as it is.
            GetContentEnd().Text = strs[strs.Length - 1];
            var contentEnd = OutputTextBox.Document.ContentEnd;
            if(contentEnd != null)
                OutputTextBox.CaretPosition = contentEnd;
            // Clears each block's margin so inserted paragraphs have no gap between them.
            Thickness zeroMargin = new Thickness(0);
            foreach(var a in OutputTextBox.Document.Blocks)
            {
                a.Margin = zeroMargin;
            }
        }

        /// <summary>
        /// Inserts at the end of the document and returns the range holding the inserted text, so
        /// the caller can colour it.
        /// </summary>
        public System.Windows.Documents.TextRange WriteTextLine(string txt)
        {
            var trng = GetContentEnd();
            trng.Text = txt+Environment.NewLine;

            return trng;
        }

        protected System.Windows.Documents.TextRange GetContentEnd()
        {
            var doc = OutputTextBox.Document;
            return new System.Windows.Documents.TextRange(doc.ContentEnd, doc.ContentEnd);
        }


        /// <summary>
        /// Applies the text box's own foreground to the empty range at the document end, where
        /// later output is inserted.
        /// </summary>
        public void ExitSetion()
        {
            GetContentEnd().ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, OutputTextBox.Foreground);
        }
    }
}
