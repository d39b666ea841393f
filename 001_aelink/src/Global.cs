/*
 * Shared helpers: a forced full garbage collection, and a converter from bytes to hex text used
 * for packet display.
 */
using System;

namespace aelink
{
    public class Global
    {
        #region GC
        public static void ForcedGC()
        {
            GCCollect();
            System.GC.WaitForPendingFinalizers();
            // The second collection reclaims objects whose finalizers ran during the wait, such as
            // AETraceDB instances.
            GCCollect();
        }

        public static void GCCollect()
        {
            System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
        }

        #endregion GC

        public static string ChgBin2String(byte[] bin)
        {
            string val;
            string ret = "";

            // error check
            if (bin == null)
            {
                return ret;
            }

            // change
            foreach(byte b in bin) {
                // Each byte becomes two uppercase hex digits plus a space; null yields "".
                val = Convert.ToString(b, 16);
                val = val.ToUpper();
                if (val.Length == 1)
                {
                    val = "0" + val;
                }

                ret = ret + val + " ";
            }

            // ret
            return ret;
        }
    }
}
