/*
 * Reads one result row into a packet record by column position: id, date, send byte values and hex
 * data, receive byte values and hex data, error id and a message string. Integer columns are
 * narrowed with casts, so the byte fields keep only the low 8 bits. Any read failure is rethrown
 * to the caller.
 */
using System;
using System.Text;
using System.Data.SQLite;
using System.Data.Common;

namespace aelink.AETrace
{
    public class AETraceDBPacket
    {
        private Int32 ID { get; set; }
        private DateTime Date { get; set; }
        private Byte SendPacket { get; set; }
        private Byte SendAxis { get; set; }
        private Byte SendCommand { get; set; }
        private string SendData { get; set; }
        private Byte RecvPacket { get; set; }
        private Byte RecvAxis { get; set; }
        private Byte RecvStatus { get; set; }
        private string RecvData { get; set; }
        private UInt32 ErrorID { get; set; }
        private string Message { get; set; }

        public AETraceDBPacket(SQLiteDataReader reader)
        {
            try
            {
                #region error check
                // Reading column 1 first makes a reader without a current row throw before any
                // field is set.
                var p = reader[1];
                #endregion error check

                ID = reader.GetInt32(0);
                Date = reader.GetDateTime(1);
                SendPacket = (byte)reader.GetInt32(2);
                SendAxis = (byte)reader.GetInt32(3);
                SendCommand = (byte)reader.GetInt32(4);
                SendData = reader.GetString(5);
                RecvPacket = (byte)reader.GetInt32(6);
                RecvAxis = (byte)reader.GetInt32(7);
                RecvStatus = (byte)reader.GetInt32(8);
                RecvData = reader.GetString(9);
                ErrorID = (UInt32)reader.GetInt32(10);

                Message = reader.GetString(11);
            }
            catch (Exception e) { throw e; }
        }
    }
}
