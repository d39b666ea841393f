using System;
using System.Data.SQLite;
using System.Collections.ObjectModel;

namespace aetrace
{
    // コマンドセルをターゲットにしたItem

    public class TraceSearchItemCommand : TraceSearchItemSelection
    {
        /// <summary>
        /// Each command item keeps its own list and the update time of the database it came from.
        /// </summary>
        DateTime LastUpdate;
        ObservableCollection<string> Lists;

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
