/*
 * Application-wide static helpers: a settings folder path under the user's personal folder, the
 * directory of the running executable, one shared JScriptEvaluator instance, and a forced
 * garbage-collection routine.
 */
using System;
using System.IO;

namespace telvito
{
    public class Global
    {
        //SaveParameterPath
        public static string AppParameterPath
        { get
            {
                // The separator is a literal backslash, so the path is built in Windows form.
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\TelviTo";
            }
        }

        public static string AppExecPath
        {
            get
            {
                return Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
            }
        }


        static JScriptEvaluator jscript = new JScriptEvaluator();
        public static JScriptEvaluator JScript { get { return jscript; } }
        /// <summary>
        /// Collects, lets pending finalizers run, then collects again so objects released by those
        /// finalizers are reclaimed too.
        /// </summary>
        public static void ForcedGC()
        {
            GCCollect();
            GC.WaitForPendingFinalizers();
            GCCollect();
        }

        public static void GCCollect()
        {
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }
        
    }
}
