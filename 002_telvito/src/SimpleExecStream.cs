/*
 * Collects an execution stream's standard output and error text into two strings, appending
 * whenever the base class reports a write.
 */
namespace telvito
{
    class SimpleExecStream : aelink.AEScript.ExecStream
    {
        public SimpleExecStream(string p) : base(p)
        {
            // Starting empty means callers read an empty string, not null, before any output
            // arrives.
            ErrorText = "";
            Text = "";
        }

        protected override void Writed()
        {
            Text += GetStdoutString();
        }

        protected override void ErrorWrited()
        {
            ErrorText += GetErrorString();
        }

        public string ErrorText { get; private set; }

        public string Text { get; private set; }
    }
}
