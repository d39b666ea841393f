/*
 * Shows one page of rows from the trace table of a MyDb, filtered by two stacks of condition rows.
 * A 500 ms timer asks the DB to check its files and re-queries when the DB's LastUpdate is not
 * earlier than the last refresh. UpdateTableView builds "select * from trace", adds a WHERE clause
 * from GetWhere and then "limit PageStart, PageCount"; setting PageStart or PageCount also
 * re-queries. Setting DB hands the database to every condition row already present. Selected rows
 * can be copied to the clipboard in one of three text formats, or the first one's No can be passed
 * to the DB's SendReceiveExchange.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;


namespace aetrace
{
	/// <summary>
	/// AeLinkTraceView.xaml の相互作用ロジック
	/// </summary>
	public partial class AeLinkTraceView : UserControl
	{
		DispatcherTimer updateTimer;
		/// <summary>
		/// Row offset of the page shown; it is clamped by the PageStart setter.
		/// </summary>
		uint pageStart = 0;
		/// <summary>
		/// Rows per page, used as the SQL LIMIT count.
		/// </summary>
		ushort pageCount = 1000;
		/// <summary>
		/// Time of the last successful query; MinValue makes the first tick that has a DB refresh.
		/// </summary>
		public System.DateTime ViewUpdate { get; private set; }  = System.DateTime.MinValue;

		public static readonly ICommand ClrAddressConditionCommand = new RoutedCommand();
		public static readonly ICommand ClrConditionCommand = new RoutedCommand();
		public static readonly ICommand NextPageCommand = new RoutedCommand();
		public static readonly ICommand PrevPageCommand = new RoutedCommand();
		public static readonly ICommand SlaveAdaptationCommand = new RoutedCommand();

		/// <summary>
		/// Chooses which TracePaket formatter ClipboardCopy uses for each row.
		/// </summary>
		public enum ClipboardCopyType
		{
			xlsx,
			telvito,
			c_language
		}

		public AeLinkTraceView()
		{
			InitializeComponent();

			updateTimer = new DispatcherTimer();
			updateTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 500);
			updateTimer.Tick += UpdateTimer_Tick;
			updateTimer.Start();

			// DataContext を自分自身に設定
			this.Loaded += (s, e) => DataContext = this;

			// Each stack starts with one empty row; DB is still null here, so the rows get it
			// later through the DB setter.
			AddTraceCondition();
			AddAddressTraceCondition();
		}

		public ushort PageCount
		{
			get { return pageCount; }
			set
			{
				pageCount = value;
				UpdateTableView();
			}
		}

		public uint PageStart
		{
			get { return pageStart; }
			set {
				// Needs DB to be set. Example: with 2500 rows, a value of 3000 becomes 2499, while
				// 2500 is kept because it is not greater than the count; an empty table gives 0.
				uint allRowCount = (uint)DB.GetAllRowCount();
				if(allRowCount < value)
				{
					pageStart = (0 < allRowCount) ? allRowCount - 1 : 0;
				}
				else
				{
					pageStart = value;
				}
				UpdateTableView();
			}
		}

		private void UpdateTimer_Tick(object sender, System.EventArgs e)
		{
			// Nothing to query until a DB is assigned.
			if (null == DB) return;

			DB.HaveFileUpdate();

			// A LastUpdate earlier than the last refresh means no new data; an equal or later one
			// reloads.
			if (DB?.LastUpdate < ViewUpdate)
			{
				return;
			}

			// ファイル群の読み込み
			UpdateTableView();
		}

		// WHERE句の取得
		public string GetWhere()
		{
			// Blank terms are skipped. Example: address terms "(send_axis == 5)" and "(send_axis
			// == 7)" with one other term X give "X and ((send_axis == 5)or (send_axis == 7))".
			List<string> addressConditions = new List<string>();
			List<string> allConditions = new List<string>();

			foreach (var item in conditionsAddressBox.Children)
			{
				var whereRow = item as TraceAddressRow;
				if (null != whereRow)
				{
					var term = whereRow.GetWhere();
					if (!string.IsNullOrWhiteSpace(term))
					{
						addressConditions.Add(term);
					}
				}
			}

			foreach (var item in conditionsBox.Children)
			{
				var whereRow = item as TraceConditionsRow;
				if (null != whereRow)
				{
					var term = whereRow.GetWhere();
					if (!string.IsNullOrWhiteSpace(term))
					{
						allConditions.Add(term);
					}
				}
			}

			if ((addressConditions.Count == 0) && (allConditions.Count == 0))
			{
				return "";
			}

			if (0 != addressConditions.Count)
			{
				// Aggregate takes the first term as its seed; the list is known to be non-empty
				// here.
				string s = addressConditions.Aggregate((string l, string r) =>
				{
					return string.IsNullOrWhiteSpace(l) ? r : l + "or " + r;
				});
				allConditions.Add("(" + s + ")");
			}

			// Not empty here: it either had terms already or just got the address group.
			return allConditions.Aggregate((string l, string r) =>
			{
				return string.IsNullOrWhiteSpace(l) ? r : l + " and " + r;
			});
		}

		void UpdateTableView()
		{
			try
			{
				string sql = "select * from trace";

				string where = GetWhere();
				if (!string.IsNullOrWhiteSpace(where))
				{
					sql += " where " + where;
				}

				// SQLite's "limit offset, count" form.
				sql += $" limit {PageStart}, {PageCount}";

				var rows = DB.EachReader(sql + ";");

				dataGrid.ItemsSource = rows;

				// Stamped only after success, so a failed query is retried on the next tick
				// because LastUpdate is not earlier than the old stamp.
				ViewUpdate = System.DateTime.Now;
			}
			catch (System.Exception)
			{
				// SQLite例外、表示の更新でエラーを吐いた際にハンドル
			}
		}

		MyDb _db;
		/// <summary>
		/// Rows added later take this.DB when they are created in AddTraceCondition and
		/// AddAddressTraceCondition.
		/// </summary>
		public MyDb DB
		{
			get { return _db; }
			set
			{
				_db = value;

				foreach (var item in conditionsAddressBox.Children)
				{
					var trace_where = item as TraceAddressRow;
					if (null != trace_where)
					{
						trace_where.DB = _db;
					}
				}

				foreach (var item in conditionsBox.Children)
				{
					var trace_where = item as TraceConditionsRow;
					if (null != trace_where)
					{
						trace_where.DB = _db;
					}
				}
			}
		}

		private void ExecClrAddressConditionCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// Clears the stack and adds one fresh row, so the stack never stays empty.
			conditionsAddressBox.Children.RemoveRange(0, conditionsAddressBox.Children.Count);
			AddAddressTraceCondition();
			UpdateTableView();
		}

		private void ExecClrConditionCommand(object sender, ExecutedRoutedEventArgs e)
		{
			conditionsBox.Children.RemoveRange(0, conditionsBox.Children.Count);
			AddTraceCondition();
			UpdateTableView();
		}

		private void ExecNextPageCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// Goes through the setter, so paging past the end lands on the last row.
			PageStart += PageCount;
		}

		private void ExecPrevPageCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// Stops the uint from wrapping: with PageStart 300 and PageCount 1000, the result is
			// 0.
			if (PageStart < PageCount)
			{
				PageStart = 0;
			}
			else
			{
				PageStart -= PageCount;
			}
		}

		private void ExecSlaveAdaptationCommand(object sender, ExecutedRoutedEventArgs e)
		{
		}

		/// <summary>
		/// OnAdd appends another row and ignores its argument; OnDelete removes only the calling
		/// row and does not re-query; OnUpdate re-queries.
		/// </summary>
		private void AddTraceCondition()
		{
			var w = new TraceConditionsRow();
			w.DB = this.DB;
			w.OnAdd = (TraceConditionsRow r) =>
			{
				AddTraceCondition();
			};
			w.OnDelete = (TraceConditionsRow r) =>
			{
				conditionsBox.Children.Remove(r);
			};
			w.OnUpdate = delegate ()
			{
				UpdateTableView();
			};

			conditionsBox.Children.Add(w);
		}

		private void AddAddressTraceCondition()
		{
			var w = new TraceAddressRow();
			w.DB = this.DB;
			w.OnAdd = (TraceAddressRow r) =>
			{
				AddAddressTraceCondition();
			};
			w.OnDelete = (TraceAddressRow r) =>
			{
				conditionsAddressBox.Children.Remove(r);
			};
			w.OnUpdate = delegate ()
			{
				UpdateTableView();
			};

			conditionsAddressBox.Children.Add(w);
		}

		// クリップボードに転送
		public void ClipboardCopy(AeLinkTraceView.ClipboardCopyType t)
		{
			// 複数選択
			var t_list = dataGrid.SelectedItems;
			// When no row is selected, every row is copied; the rows are taken into a list of their
			// own before the selection is cleared again.
			if(0 == t_list.Count)
			{
				dataGrid.SelectAll();
				t_list = new System.Collections.ArrayList(dataGrid.SelectedItems);
				dataGrid.SelectedItem = null;
			}

			// 多い場合は問い合わせ
			if(100 < t_list.Count)
			{
				var confMSG = $"";

				// Any answer other than Yes cancels the copy.
				if (MessageBox.Show(confMSG, "Info",
					MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes)
					 != MessageBoxResult.Yes)
				{
					return;
				}
			}

			string s = "";
			// Every item is cast to TracePaket; each line ends with a newline, the last one
			// included.
			switch(t)
			{
				case ClipboardCopyType.xlsx:
					foreach (TracePaket paket in t_list)
					{
						s += paket.ToXlsString() + System.Environment.NewLine;
					}
					break;
				case ClipboardCopyType.telvito:
					foreach (TracePaket paket in t_list)
					{
						s += paket.ToTelviToString() + System.Environment.NewLine;
					}
					break;
				case ClipboardCopyType.c_language:
					foreach (TracePaket paket in t_list)
					{
						s += paket.ToCLanguage() + System.Environment.NewLine;
					}
					break;
			}


			// クリップボードにコピー
			Clipboard.SetText(s);
		}

		// データ交換(モニター側)
		public void SendReceiveExchange()
		{
			var items = dataGrid.SelectedItems;

			// 選択無し
			if (0 == items.Count)
			{
				MessageBox.Show(aetrace.Properties.Resources.SelectionSendReceiveExchangePoint,
								aetrace.Properties.Resources.Error,
								MessageBoxButton.OK,
								MessageBoxImage.Hand);
				return;
			}

			// Only the first selected row is used.
			var row = items[0] as TracePaket;

			DB.SendReceiveExchange(row.No);
		}
	}
}
