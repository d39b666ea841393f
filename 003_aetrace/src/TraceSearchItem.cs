/*
 * Base of the search targets: it stores the display name, column and member given at construction,
 * and its virtual members default to no term or selection list, collapsed inputs, a no-op Update
 * and an empty condition, which subclasses override per column type.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System.Data.SQLite;

namespace aetrace
{
    // 検索ターゲットアイテム

    public class TraceSearchItem {
        public TraceSearchItem(string target, string column, string menber)
        {
            TargetName         = target;
            TargetColumn       = column;
            TargetColumnMenber = menber;
        }

        // 検索ターゲットアイテム

        public string TargetName { get; private set; }
        public string TargetColumn { get; private set; }
        public string TargetColumnMenber { get; private set; }

        // 検索ターゲットタイプで変わる内容

        public virtual ReadOnlyObservableCollection<string> TermsList { get { return null; } }
        public virtual ObservableCollection<string> SelectionList {get {return null; } }

        /// <summary>
        /// Subclasses make one of these Visible to show a selection list or a text box.
        /// </summary>
        public virtual Visibility SelectionVisibility { get { return Visibility.Collapsed; } }
        public virtual Visibility TextVisibility { get { return Visibility.Collapsed; } }

        // リストやなんやを更新
        public virtual void Update(MyDb dB) { }

        // Where文の取得
        public virtual string GetWhere(int term_idx, string txt) { return ""; }
    }
}
