/*
 * The row binds to itself and offers eleven fixed trace columns, each a TraceSearchItem that holds
 * its column name and builds a where fragment. Setting DB lets every item load its value list from
 * the database. The owner supplies OnAdd, OnDelete and OnUpdate; any change of column, condition
 * or value calls OnUpdate so the owner can search again, and GetWhere then yields this row's
 * fragment.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace aetrace
{
	// 絞込み条件の1行(トレーステーブルの列、条件、値)
	public partial class TraceConditionsRow : UserControl
	{
		public Action<TraceConditionsRow> OnAdd { get; set; }
		public Action<TraceConditionsRow> OnDelete { get; set; }
		public Action OnUpdate { get; set; }

		public System.Collections.ObjectModel.ReadOnlyCollection<TraceSearchItem> searchTargetItems { get; set; }

		public TraceConditionsRow()
		{
			this.DataContext = this;

			// Filled before InitializeComponent because the property raises no change notice, so
			// the list must exist when the bindings are first evaluated.
			searchTargetItems = new TraceSearchItem[]
			{
				new TraceSearchItemNum(aetrace.Properties.Resources.SerachItemNo, "id", "No"),
				new TraceSearchItemDate(aetrace.Properties.Resources.SerachItemDate, "add_deta", "DateTime"),
				new TraceSearchItemByte(aetrace.Properties.Resources.SerachItemSLength, "send_pkat", "SndPaketLength"),
				new TraceSearchItemByte(aetrace.Properties.Resources.SerachItemSAddress, "send_axis", "SndAddress"),
				new TraceSearchItemCommand(aetrace.Properties.Resources.SerachItemSCommand, "send_cmd", "SndCommand"),
				new TraceSearchItemData(aetrace.Properties.Resources.SerachItemSData, "send_data", "SndData"),
				new TraceSearchItemByte(aetrace.Properties.Resources.SerachItemRLength, "recv_pkat", "RcvPaketLength"),
				new TraceSearchItemByte(aetrace.Properties.Resources.SerachItemRAddress, "recv_axis", "RcvAddress"),
				new TraceSearchItemByte(aetrace.Properties.Resources.SerachItemRStatus, "recv_sts", "RcvStatus"),
				new TraceSearchItemData(aetrace.Properties.Resources.SerachItemRData, "recv_data", "RcvData"),
				new TraceSearchItemNum(aetrace.Properties.Resources.SerachItemError, "err_id", "Error"),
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
				// A null database is stored but the items keep their old lists.
				if (null == _db) return;
				foreach (var item in searchTargetItems)
				{
					item.Update(_db);
				}
				// 選択リストは通知しないので読み直す
				BindingOperations.GetBindingExpression(ddlSelectionVal1, ItemsControl.ItemsSourceProperty)?.UpdateTarget();
			}
		}

		private void ButtonAdd_Click(object sender, RoutedEventArgs e)
		{
			OnAdd(this);
		}

		private void ButtonDelete_Click(object sender, RoutedEventArgs e)
		{
			OnDelete(this);
		}

		// 列が変わると条件リストも変わるので、先頭の条件から選び直す
		private void ColumnSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (null != ddl_termsSelection)
			{
				// The field is still null while InitializeComponent connects elements, and the
				// column box can already raise this event then.
				ddl_termsSelection.SelectedIndex = 0;
			}
			OnUpdate?.Invoke();
		}

		// 再検索(行の作成中はまだOnUpdateがない)
		private void ReSearchDDL_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			OnUpdate?.Invoke();
		}

		private void ReSearchTxb_TextChanged(object sender, TextChangedEventArgs e)
		{
			OnUpdate?.Invoke();
		}

		public string GetWhere()
		{
			var selection = this.ddl_ColumnSelection.SelectedItem as TraceSearchItem;
			// 選択リストを出す項目は選んだ値、それ以外はテキストで絞り込む
			string txt = (Visibility.Visible == selection.SelectionVisibility) ? ddlSelectionVal1.SelectedItem as string : txb_Val1.Text;
			// The condition goes by its index in the condition list, so its meaning follows the
			// order of the chosen item's conditions; the value text can be null when no list entry
			// is selected.
			return selection.GetWhere(this.ddl_termsSelection.SelectedIndex, txt);
		}
	}
}
