/*
 * Holds one scan-table entry: a target address fixed at construction, the name read back from that
 * address, and whether it answered. The Name and Address setters raise PropertyChanged so bound
 * views refresh, and TextColor is derived from the connection state.
 */
namespace telvito
{
    using System.ComponentModel;
    using System.Windows.Media;

    /// <summary>
    /// 送信先選択情報
    /// </summary>
    public class SelectionTargetAddressNode : INotifyPropertyChanged
    {
        private byte _address;

        private string _name;

        private bool _connection;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="info">名称</param>
        private void NotifyPropertyChanged(string info)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// アドレス
        /// </summary>
        public byte Address
        {
            get
            {
                return this._address;
            }

            private set
            {
                this._address = value;

                this.NotifyPropertyChanged("Address");
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                this._name = value;

                this.NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// テキスト文字の色
        /// </summary>
        public Brush TextColor
        {
            get
            {
                // Black for a node that answered the scan, gray otherwise.
                return this.Connection ? Brushes.Black : Brushes.Gray;
            }
        }

        /// <summary>
        /// 接続状況
        /// </summary>
        public bool Connection
        {
            get
            {
                return this._connection;
            }

            set
            {
                this._connection = value;

                // Raises a change for TextColor, the value derived from this field, so bound text
                // colors refresh.
                this.NotifyPropertyChanged("TextColor");
            }
        }

        /// <param name="address">アドレス</param>
        public SelectionTargetAddressNode(byte address)
        {
            // Every node starts unnamed and not connected until a scan fills it in.
            this.Address = address;
            this.Name = string.Empty;
            this.Connection = false;
        }
    }
}
