/*
 * Records each sent and received packet pair as a row in an SQLite table named trace, and prunes
 * the table as it grows. The constructor opens the database file, creates the table when it is
 * missing, and sets NextID one past the highest stored id, so InsPacket relies on construction
 * having finished. InsPacket first trims old rows in one transaction and then inserts a row built
 * by InsHelper, which splits each packet into its first three byte values and a hex text of the
 * remaining bytes. The connection stays open until DBOptimisation or the finalizer vacuums and
 * closes it.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using System.Data.Common;
using System.Data.Linq.Mapping;
using static aelink.Global;

namespace aelink.AETrace
{
    public class AETraceDB
    {
        SQLiteConnection connection;
        string dbPath;
        public const string DBTableName = "trace";
        public string DBPath { get { return dbPath; } }
        /// <summary>
        /// Id for the next inserted row; InsHelper increments it on every call, whether or not the
        /// insert that follows succeeds.
        /// </summary>
        public Int64 NextID { get; set; }

        public AETraceDB(string path)
        {
            dbPath = path;
            // create database
            connection = new SQLiteConnection("Data Source=" + dbPath);
            try {
                connection.Open();
                using (var command = connection.CreateCommand()) {
                    command.CommandText = string.Format(
                        "SELECT * FROM sqlite_master WHERE type='table' AND name='{0}';", 
                        DBTableName);
                    using (var reader = command.ExecuteReader()) {
                        // sqlite_master returns a row only when a table with this name exists, so
                        // no row means a new database file or one without the table.
                        if (reader.Read() == false) {
                            // テーブルが存在しなかった
                            CreateTable();
                            NextID = 1;
                        }
                        else {
                            // Continuing one past the highest stored id keeps new ids from
                            // colliding with rows already in the file.
                            NextID = GetLastID() + 1;
                        }
                    }
                }
            }
            catch (Exception e) { throw e; }
        }

        private void CreateTable()
        {
            using (var command = connection.CreateCommand()) {
                command.CommandText = string.Format("CREATE TABLE {0}(id INTEGER PRIMARY KEY ,add_deta DATE,send_pkat INTEGER,send_axis INTEGER,send_cmd INTEGER,send_data VARCHAR(765),recv_pkat INTEGER,recv_axis INTEGER,recv_sts INTEGER,recv_data VARCHAR(765),err_id  INTEGER);",DBTableName);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Vacuums and closes the connection when the object is finalized; every failure is
        /// swallowed so nothing escapes the finalizer thread.
        /// </summary>
        ~AETraceDB()
        {
            try {
                using (var command = connection.CreateCommand()) {
                    command.CommandText = "vacuum;";
                    command.ExecuteNonQuery();
                }
                connection.Close();
            }
            catch { }
        }

        /// <summary>
        /// Compacts the file with VACUUM and then closes the connection; any error is ignored.
        /// </summary>
        public void DBOptimisation()
        {
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "vacuum;";
                    command.ExecuteNonQuery();
                }
                connection.Close();
            }
            catch { }
        }

        public Int32 GetLastID()
        {
            Int32 ret = 0;
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "select max(id) from trace;";
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // max(id) always yields one row, but on an empty table its value is NULL, so
                    // GetInt32 throws and the catch returns 1.
                    reader.Read();
                    try
                    {
                        ret = reader.GetInt32(0);
                    }
                    catch
                    {
                        ret = 1;
                    }
                    reader.Close();
                }
            }
            return ret;
        }

        public Int32 GetAllRowCount()
        {
            Int32 ret = 0;
            using (var command = connection.CreateCommand()) {
                command.CommandText   = "select count(*) from trace;";
                using (DbDataReader reader = command.ExecuteReader()) {
                    reader.Read();
                    ret = reader.GetInt32(0);
                    reader.Close();
                }
            }
            return ret;
        }

        public void InsPacket(byte[] send, byte[] recv, string msg)
        {
            using (var tran = connection.BeginTransaction()) {
                // Once the table holds more than 10000 rows, rows dated before the 201st oldest
                // add_deta are deleted, so about 200 of the oldest rows go per call. add_deta
                // holds text in yyyy-MM-dd HH:mm:ss.fff form, which sorts in time order.
                if (GetAllRowCount() > 10000)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText
                        = "delete from trace where add_deta < "+
                        "(select add_deta from trace ORDER BY add_deta LIMIT 1 offset 200);";
                        command.ExecuteNonQuery();
                    }
                }
                tran.Commit();
            }
            using (var tran = connection.BeginTransaction())
            using (var command = connection.CreateCommand()) {
                    // An insert that throws is dropped and the transaction is still committed, so
                    // a failed insert does not reach the caller.
                    try
                    {
                        command.CommandText = string.Format(
                            "INSERT INTO {0}(id,add_deta,send_pkat,send_axis,send_cmd,send_data,recv_pkat,recv_axis,recv_sts,recv_data,err_id) {1}", DBTableName,
                            InsHelper(send, recv));
                        command.ExecuteNonQuery();
                    }
                    catch (Exception) { }
                tran.Commit();
            }
        }

        /// <summary>
        /// Send and recv bytes 0, 1 and 2 go into the pkat, axis and cmd or sts columns as numbers,
        /// and bytes from index 3 on go into the data columns as hex text; err_id is always 0. Text
        /// values are quoted and numbers are not.
        /// </summary>
        private string InsHelper(byte[] send, byte[] recv) {
            return string.Format("VALUES({0},'{1}',{2},{3},{4},'{5}',{6},{7},{8},'{9}',{10});", 
                NextID++ ,DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                 ChgBin2StringVal(send, 0, 1).Trim(),
                 ChgBin2StringVal(send, 1, 1).Trim(),
                 ChgBin2StringVal(send, 2, 1).Trim(),
                 ChgBin2StringStr(send, 3).Trim(),
                 ChgBin2StringVal(recv, 0, 1).Trim(),
                 ChgBin2StringVal(recv, 1, 1).Trim(),
                 ChgBin2StringVal(recv, 2, 1).Trim(),
                 ChgBin2StringStr(recv, 3).Trim(), "0");
        }

        private string ChgBin2StringVal(byte[] bin, int start = 0, int size = 0)
        {
            try
            {
                // Little-endian, so byte start is the low byte. With size 1, as InsHelper uses it,
                // a byte 0x1F yields "31"; a null array or an index past the end throws and the
                // method returns "0".
                ulong val = 0; for (int i = 0; i < size; i++) val |= (ulong)bin[start + i] << (i * 8);
                return val.ToString();
            }
            catch(Exception ) { }
            return "0";
        }

        private string ChgBin2StringStr(byte[] bin, int start = 0, int size = 0)
        {
            // A null array stores an empty string in the data column.
            if (bin == null) return "";
            var ret = ChgBin2String(bin, start,size);
            return ret == "NULL" ? "" : ret;
        }


        // バイナリを文字列にする
        protected string ChgBin2String(byte[] bin, int start = 0, int size = 0)
        {
            string val;
            string ret = "";

            // error check
            if (bin == null)
            {
                return "NULL";
            }
            // Size 0 means from start to the end of the array: bin {0x10, 0x0A, 0xFF} with start 1
            // gives size 2 and the text "0A FF ", whose trailing space InsHelper trims.
            if (size == 0) size = bin.Length - start;

            // change
            for (int i = start; i < size + start; i++)
            {
                val = Convert.ToString(bin[i], 16);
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
