using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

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
					"send_axis",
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
				// The view makes its rows before it has a DB.
				if (null == _db) return;
				// Each search target reloads its selection list from the new DB.
				foreach(var item in searchTargetItems)
				{
					item.Update(_db);
				}
				// The selection list raises no change notice, so the list box reads it again.
				BindingOperations.GetBindingExpression(ddlSelectionVal1, ItemsControl.ItemsSourceProperty)?.UpdateTarget();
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
			// The lists select their first entry while the row is built, before OnUpdate is set.
			OnUpdate?.Invoke();
		}

		// 再検索
		private void ReSearchTxb_TextChanged(object sender, TextChangedEventArgs e)
		{
			OnUpdate();
		}

		public string GetWhere()
		{
			// A slave's Address is a byte; no selection gives null, which adds no condition.
			int? v1 = ddlSelectionVal1.SelectedValue as byte?;
			var selection = this.ddl_ColumnSelection.SelectedItem as TraceAddressSearchItem;
			return selection.GetWhere(this.ddl_termsSelection.SelectedIndex, v1);
		}
	}
}
