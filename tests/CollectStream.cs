using System.Text;
using aelink.AEScript;

namespace tests
{
    /// <summary>
    /// Keeps everything a command writes, stdout and errors apart.
    /// </summary>
    public class CollectStream : ExecStream
    {
        public readonly StringBuilder Out = new StringBuilder();
        public readonly StringBuilder Error = new StringBuilder();

        public CollectStream(string from = "test") : base(from) { }

        protected override void Writed() { lock (Out) Out.Append(GetStdoutString()); }
        protected override void ErrorWrited() { lock (Error) Error.Append(GetErrorString()); }
    }
}
