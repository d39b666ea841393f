using System;
using System.Data.SQLite;
using System.Collections.ObjectModel;

namespace aetrace
{
    // コマンドセルをターゲットにしたItem

    public class TraceSearchItemCommand : TraceSearchItemSelection
    {
        /// <summary>
        /// These fields are static, so every command item shares one list and one timestamp.
        /// </summary>
        static DateTime LastUpdate;
        static ObservableCollection<string> Lists;

        public TraceSearchItemCommand(string target, string column, string menber)
            : base(target, column, menber)
        {
        }

        public override void Update(MyDb dB)
        {
            // The list is rebuilt only when the database reports a newer update. Until the first
            // Update call, Lists is null.
            if(dB.LastUpdate > LastUpdate) {
                Lists = this.UpdateList(dB);
                LastUpdate = dB.LastUpdate;
            }
        }

        public override ObservableCollection<string> SelectionList { get { return Lists; } }
    }
}
