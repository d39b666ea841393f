/*
 * Parses a script with no output stream and runs its commands in order on the given communication
 * manager. It throws if parsing produced a null command or if any command reports failure.
 */
using System;
using System.Collections.Generic;
using aelink.Connection;

namespace aelink.AEScript
{
  public class SimpleScriptExec
  {
    public SimpleScriptExec(string src)
    {
      ScriptText = src;
      Commands = CommandParser.LineParsers(null, src); // スクリプト解析
      foreach(CommandElement c in Commands) {
        if(c == null) {
          throw new Exception(Properties.Resource.ScriptSyntaxError);
        }
      }
    }

    public void Start(CommunicationManager cm)
    {
      for(int i = 0; i < Commands.Count; i++) {
        // Stops at the first command that returns false; the commands before it have already run.
        if(!Commands[i].ExecCommand(cm, null)) {
          throw new Exception();
        }
      }
    }

    public string Sorce
    {
      get;
      private set;
    }
    public string ScriptText
    {
      get;
      set;
    }

    public List<CommandElement> Commands
    {
      get;
      set;
    }
  }
}
