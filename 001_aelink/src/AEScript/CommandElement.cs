/*
 * Abstract base of every script command: a subclass names its keyword through Command, does its
 * work in ExecCommand and is built with the raw line text, which the base keeps for CommandText
 * and ToString.
 */
using aelink.Connection;

namespace aelink.AEScript
{
    public abstract class CommandElement
    {
        protected string commandtext;
        public abstract string Command
        {
            get;
        }

        /// <summary>
        /// コマンドを実行する
        /// </summary>
        /// <param name="cm">通信マネージャーオブジェクト</param>
        /// <returns>trueなら成功</returns>
        public abstract bool ExecCommand(CommunicationManager cm, ExecStream execStream);

        public CommandElement(ExecStream es, string cmd)
        {
            // Stays -1 unless the parser assigns a script line, so a command run directly prints
            // as -1:text.
            this.Line = -1;
            this.commandtext = cmd;
        }

        public string CommandText
        {
            get
            {
                return commandtext;
            }
        }

        public int Line { get; set; }

        public virtual void Abort()
        {
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", Line, CommandText);
        }
    }
}
