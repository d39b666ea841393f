/*
 * Describes one searchable column for an address condition row: a display name, an SQL column and
 * a member name. It supplies the shared two-entry list of match and mismatch terms from resources,
 * and the DB's slave list. GetWhere turns a term index and an address into an SQL comparison.
 */
using System.Collections.ObjectModel;

namespace aetrace
{
	public class TraceAddressSearchItem
	{
		/// <summary>
		/// Built by the first constructor and shared by all instances.
		/// </summary>
		static ReadOnlyObservableCollection<string>
			termsSearchItemList = null;

		public TraceAddressSearchItem(string target, string column, string menber)
		{
			this.TargetName = target;
			this.TargetColumn = column;
			this.TargetColumnMenber = menber;

			if (null == termsSearchItemList)
			{
				termsSearchItemList = new ReadOnlyObservableCollection<string>(
					new ObservableCollection<string>()
					{
						aetrace.Properties.Resources.SerachTermsMatch ,
						aetrace.Properties.Resources.SerachTermsMismatch ,
					}
				);
			}
		}

		public string TargetName { get; private set; }
		public string TargetColumn { get; private set; }
		public string TargetColumnMenber { get; private set; }

		public ReadOnlyObservableCollection<string> TermsList
		{
			get { return termsSearchItemList; }
		}

		public ObservableCollection<AelinkSlave> SelectionList { get; private set; }

		public virtual void Update(MyDb dB)
		{
			// Takes the DB's own collection; the replacement raises no change notice.
			this.SelectionList = dB.SlaveList;
		}

		// WHERE句の取得
		public string GetWhere(int term_idx, int? address)
		{
			// With no address, no condition is added.
			if (null == address) return null;

			switch (term_idx)
			{
				case 0: // 一致
					// For example, this gives "(send_axis == 5)". SQLite accepts == as equality.
					return $"({TargetColumn} == {address})";
				case 1: // 不一致
					// For example, "(send_axis != 5)".
					return $"({TargetColumn} != {address})";
			}
			// Any other index, including -1 when nothing is selected, gives no condition.
			return null;
		}
	}
}
