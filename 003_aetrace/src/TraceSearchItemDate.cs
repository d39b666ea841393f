/*
 * Search target for date cells that keeps every base default unchanged.
 */
using System.Windows;

namespace aetrace
{
    // 日時セルをターゲットにしたItem

    public class TraceSearchItemDate : TraceSearchItem
    {
        public TraceSearchItemDate(string target, string column, string menber)
            : base(target, column, menber)
        {
        }
    }
}
