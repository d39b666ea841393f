using System;
using System.Linq;
using System.Windows.Controls;

namespace aetrace
{
	public partial class TraceAddressRow : UserControl
	{
		public Action<TraceAddressRow> OnAdd { get; set; }
		public Action<TraceAddressRow> OnDelete { get; set; }
		public Action OnUpdate { get; set; }

		public System.Collections.ObjectModel.ReadOnlyCollection<TraceAddressSearchItem> searchTargetItems { get; set; }

		public TraceAddressRow()
		{
			// DataContext and searchTargetItems are set before InitializeComponent, so XAML
			// bindings find them when loading.
			this.DataContext = this;

			searchTargetItems = new TraceAddressSearchItem[]
			{
				new TraceAddressSearchItem(
					aetrace.Properties.Resources.SearchTargetMasterSlave, // 対象
					"address",
					aetrace.Properties.Resources.SerachTargetMember)
			}.ToList().AsReadOnly();

			InitializeComponent();
		}

		private MyDb _db;
		public MyDb DB
		{
			get { return _db; }
			set
			{
				_db = value;
				// Each search target reloads its selection list from the new DB.
				foreach(var ww in searchTargetItems)
				{
					ww.Update(_db);
				}
			}
		}

		private void ButtonAdd_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// OnAdd and OnDelete must be assigned by the owner, otherwise the click throws
			// NullReferenceException.
			OnAdd(this);
		}

		private void ButtonDelete_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			OnDelete(this);
		}

		// 再検索
		private void ReSearchDDL_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			OnUpdate();
		}

		// 再検索
		private void ReSearchTxb_TextChanged(object sender, TextChangedEventArgs e)
		{
			OnUpdate();
		}

		public string GetWhere()
		{
			// A selection that is not an int gives null, which adds no condition.
			int? v1 = ddlSelectionVal1.SelectedValue as int?;
			var selection = this.ddl_ColumnSelection.SelectedItem as TraceAddressSearchItem;
			return selection.GetWhere(this.ddl_termsSelection.SelectedIndex, v1);
		}
	}
}
