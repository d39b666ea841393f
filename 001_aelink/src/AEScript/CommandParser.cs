/*
 * Turns script text into CommandElement objects and runs them. LineParsers drops empty lines and
 * lines starting with an apostrophe, and passes each other line with its 1-based number to
 * LineParser. LineParser picks the type by the first word, from a table built once by reflection
 * over every descendant of CommandElement in the assembly, and builds it through its (ExecStream,
 * string) constructor. A parse error is written to the stream and gives null, which LineParsers
 * puts in its list as it is.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using aelink.Connection;
using aelink.Properties;

namespace aelink.AEScript
{
    /// <summary>
    /// Aelink制御コマンドのパーサー
    /// </summary>
    public class CommandParser
    {

        private static SortedList<string, Type> cmdElementList;

        private CommandParser()
        {
        }

        /// <summary>
        /// パーサーの圧縮
        /// </summary>
        /// <param name="es"></param>
        /// <param name="cmds"></param>
        /// <returns></returns>
        public static List<CommandElement> LineParsers(ExecStream es, string cmds)
        {
            if (string.IsNullOrWhiteSpace(cmds))
                return new List<CommandElement>();
            var time = DateTime.Now;
            if (es != null)
            {
                es.WriteLine(es.BarLine(Resource.ScriptStart, 20, '*') + time.ToShortDateString() + " " + time.ToShortTimeString());
            }

            var ret = new List<CommandElement>();
            // Environment.NewLine is listed first so that, where it is CR LF, the pair splits once
            // rather than leaving an empty line between; a lone LF or CR also ends a line.
            string[] lines = cmds.Split(new string[] { Environment.NewLine, "\n", "\r" }, System.StringSplitOptions.None);
            int count = 1;
            foreach (string s in lines)
            {
                if (s.Length >= 1 && s[0] != '\'')
                    ret.Add(CommandParser.LineParser(es, s, count.ToString()));
                count++;
            }
            return ret;


        }

        public static CommandElement LineParser(ExecStream es, string cmd, string line = "")
        {
            if (cmdElementList == null)
            {
                MakeCommandElementList();
            }

            cmd = cmd.Trim();
            string[] ary = cmd.Split(' ');

            try
            {
                CommandElement ret = null;
                if (ary[0] == "")
                {
                    ret = new CommandNop(es, cmd);
                }
                else if (cmd[0] == '\'')
                {
                    ret = new CommandRem(es, cmd);
                }
                else
                {
                    // Keys are lowercase, so keywords match in any case. An unknown keyword throws
                    // KeyNotFoundException, handled by the general catch; the constructor receives
                    // the trimmed full line and may reject it.
                    ret = (CommandElement)cmdElementList[ary[0].ToLower()].InvokeMember(null, BindingFlags.CreateInstance, null, null, new object[] { es, cmd });
                }

                if (line != "")
                    ret.Line = Convert.ToInt32(line);

                return ret;
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // An exception thrown inside a constructor arrives wrapped by reflection, so the
                // inner message is the one reported.
                es.ErrorWriteLine(ParserErrorMessage(e.InnerException.Message, line));
                return null;
            }
            catch (Exception e)
            {
                es.ErrorWriteLine(ParserErrorMessage(e.Message, line));
                return null;
            }
        }

        private static void MakeCommandElementList()
        {
            var list = new SortedList<string, Type>();

            foreach (Type it in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (ChkRootClass(it, "CommandElement"))
                {
                    // The key is the type name minus its first seven characters, so CommandSend
                    // gives send and CommandUnLock gives unlock; SortedList.Add throws if two
                    // types give the same key.
                    list.Add(it.Name.Substring(7).ToLower(), it);
                }
            }
            cmdElementList = list;
        }

        private static bool ChkRootClass(Type t, string target)
        {
            if (t.BaseType == null)
                return false;
            if (t.BaseType.Name == target)
                return true;
            return ChkRootClass(t.BaseType, target);
        }

        private static string ParserErrorMessage(string msg, string line = "")
        {
            string s = string.Format(Resource.ParserError0, msg);
            if (line != "")
                s = line + " : " + s;

            return s;
        }

        /// <summary>
        /// パーサーを圧縮しコマンドを実行する
        /// </summary>
        /// <param name="cm">通信制御のマネージャー</param>
        /// <param name="es">スクリプト実行用拡張ストリーム</param>
        /// <param name="cmds">実行するスクリプト</param>
        public static void ExecCommands(CommunicationManager cm, ExecStream es, string cmds)
        {
            // Comment and blank lines are not filtered here; LineParser turns them into CommandRem
            // and CommandNop. Each line runs before the next is parsed, a failing line does not
            // stop the rest, and each command's true or false result is discarded.
            string[] lines = cmds.Split(new string[] { Environment.NewLine, "\n", "\r" }, System.StringSplitOptions.None);
            foreach (string s in lines)
            {
                ExecCommand(cm, es, s);
            }

        }

        /// <summary>
        /// パーサーを圧縮しコマンドを実行する
        /// </summary>
        /// <param name="cm">通信制御のマネージャー</param>
        /// <param name="es">スクリプト実行用拡張ストリーム</param>
        /// <param name="cmd">実行するスクリプト</param>
        public static void ExecCommand(CommunicationManager cm, ExecStream es, string cmd)
        {
            var line = CommandParser.LineParser(es, cmd);
            if (line != null)
            {
                line.ExecCommand(cm, es);
            }
        }

    }
}
