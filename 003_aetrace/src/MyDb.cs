/*
 * Keeps one SQLite trace file open and wraps every read and write on it. The constructor opens the
 * file, creates the trace and address tables when absent, and fills SlaveList from the address
 * table. RefreshAddressTable rebuilds the address table from the axis numbers seen in trace.
 * OneCommand is the shared path for statements and stamps LastUpdate, which HaveFileUpdate also
 * advances from the file's write time. EachReader turns trace rows into TracePaket objects, and
 * SendReceiveExchange rewrites the tail of the trace so each reply becomes the next row's command.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Linq;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows;

namespace aetrace
{
	public class MyDb
	{
		public SQLiteConnection Connection { get; private set; }
		public string Path { get; private set; }
		/// <summary>
		/// Set to now by OneCommand and the constructor, and moved forward by HaveFileUpdate.
		/// </summary>
		public DateTime LastUpdate { get; private set; }
		/// <summary>
		/// LoadAddressTable replaces this with a new collection rather than changing it in place;
		/// its first entry is null.
		/// </summary>
		public ObservableCollection<AelinkSlave> SlaveList { get; private set; } = new ObservableCollection<AelinkSlave>();
 
		public MyDb(string path)
		{
			Path = path;
			Connection = new SQLiteConnection("Data Source=" + path);
			try
			{
				Connection.Open();
				// Tables are only created when missing, so opening an existing trace keeps its
				// rows.
				if (!IsTable("trace"))
				{
					CreateTraceTable();
				}
				// A new address table is filled from trace and loaded by CreateAddressTable; an
				// existing one is loaded as stored.
				if (!IsTable("address"))
				{
					CreateAddressTable();
				}
				else
				{
					LoadAddressTable();
				}

				LastUpdate = DateTime.Now;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		private bool IsTable(string name)
		{
			bool re = false;
			using (SQLiteCommand cmd = Connection.CreateCommand())
			{
				cmd.CommandText = "SELECT * FROM sqlite_master WHERE type='table' AND name=@name;";
				cmd.Parameters.AddWithValue("@name", name);
				using (var dr = cmd.ExecuteReader())
				{
					// True when sqlite_master has at least one table row of that name.
					re = dr.Read();
				}
			}
			return re;
		}

		private void CreateTraceTable()
		{
			// id is the primary key; EachReader reads these columns by position, so their order
			// here is the order it expects.
			OneCommand("CREATE TABLE trace(id INTGER,add_deta DATE,send_pkat INTEGER,send_axis INTEGER,send_cmd INTEGER,send_data VARCHAR(765),recv_pkat INTEGER,recv_axis INTEGER,recv_sts INTEGER,recv_data VARCHAR(765),err_id  INTEGER, PRIMARY KEY (id));");
		}

		private void CreateAddressTable()
		{
			OneCommand("CREATE TABLE address(address INTGER,name VARCHAR(256), PRIMARY KEY (address));");
			RefreshAddressTable();
			LoadAddressTable();
		}

		public void RefreshAddressTableHelper(string name, ref HashSet<int> lst)
		{
			using (SQLiteCommand cmd = Connection.CreateCommand())
			{
				// The column name is pasted into the SQL; any error while reading, such as an
				// unknown column, is swallowed and stops further additions to lst.
				cmd.CommandText = "select distinct " + name + " from trace order by " + name + ";";
				try
				{
					using (SQLiteDataReader dr = cmd.ExecuteReader())
					{
						while (dr.Read())
						{
							// A row without this address adds none.
							if (!dr.IsDBNull(0))
								lst.Add(dr.GetInt32(0));
						}
					}
					return;
				}
				catch
				{
					return;
				}
			}
		}

		public void RefreshAddressTable()
		{
			// A set, so an axis seen in both columns or in many rows gives one address row.
			HashSet<int> lst = new HashSet<int>();
			RefreshAddressTableHelper("send_axis", ref lst);
			RefreshAddressTableHelper("recv_axis", ref lst);

			foreach (int address in lst)
			{
				// REPLACE keeps address unique; since only address is given, an existing row comes
				// back with a NULL name.
				OneCommand(string.Format("replace into address('address') values({0});",address));
			}
		}

		public void LoadAddressTable()
		{
			ObservableCollection<AelinkSlave> lst = new ObservableCollection<AelinkSlave>();
			using (DataContext context = new DataContext(Connection))
			{
				var q = from x in context.GetTable<AelinkSlave>() orderby x.Address select x;
				// Index 0 is always null, ahead of the addresses in ascending order.
				lst.Add(null);
				q.ToList().ForEach(x =>
				{
					lst.Add(x);
				});
			}
			this.SlaveList = lst;
		}



		// トレースデータベースを別のファイルへ書き出す
		public void Save(string path)
		{
			// 開いているファイルには変更がすでに書き込まれている
			if (string.Equals(System.IO.Path.GetFullPath(path), System.IO.Path.GetFullPath(Path), StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			using (SQLiteConnection dest = new SQLiteConnection("Data Source=" + path))
			{
				dest.Open();
				// With -1 every page of the open main database is copied to main of the
				// destination file in one step.
				Connection.BackupDatabase(dest, "main", "main", -1, null, 0);
			}
		}

		internal int GetAllRowCount()
		{
			int retVal=0;
			using (SQLiteCommand cmd = Connection.CreateCommand())
			{
				cmd.CommandText = "select count(*) from trace;";
				var dr = cmd.ExecuteReader();
				dr.Read();
				retVal = dr.GetInt32(0);
				dr.Close();
			}
			return retVal;
		}

		public void HaveFileUpdate()
		{
			var t = File.GetLastWriteTime(Path);
			// Only moves forward, so an older file write time never undoes a newer in-app change.
			if (this.LastUpdate < t)
			{
				this.LastUpdate = t;
			}
		}

		public int GetLastID()
		{
			int re = 0;
			using (SQLiteCommand cmd = Connection.CreateCommand())
			{
				cmd.CommandText = "select max(id) from trace;";
				var dr = cmd.ExecuteReader();
				dr.Read();
				// max(id) is NULL on an empty table, which gives 0, so the first new id is 1.
				re = dr.IsDBNull(0) ? 0 : dr.GetInt32(0);
				dr.Close();
			}
			return re;
		}

		public IEnumerable<TracePaket> EachReader(string query)
		{
			List<TracePaket> lst = new List<TracePaket>();
			using (SQLiteCommand cmd = Connection.CreateCommand())
			{
				// The query must return the trace columns in table order, since each field is read
				// by index; all matching rows are read before the list is returned.
				cmd.CommandText = query;
				using (SQLiteDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						TracePaket ret = new TracePaket();

						ret.DB = this;

						ret.No = dr.GetInt32(0);
						ret.DateTime = dr.GetString(1);
						ret.SndPaketLength = dr.GetByte(2);
						ret.SndAddress = dr.GetByte(3);
						ret.SndCommand = dr.GetByte(4);
						ret.SndData = dr.GetString(5);

						ret.RcvPaketLength = dr.GetByte(6);
						ret.RcvAddress = dr.GetByte(7);
						ret.RcvStatus = dr.GetByte(8);
						ret.RcvData = dr.GetString(9);
						ret.Error = dr.GetInt32(10);
						lst.Add(ret);

					}
				}
			}
			return lst;
		}

		public void OneCommand(string cmd)
		{
			using (SQLiteCommand sqlcmd = Connection.CreateCommand())
			{
				sqlcmd.CommandText = cmd;
				sqlcmd.ExecuteNonQuery();
				// Set only after the statement succeeds; a throwing statement leaves LastUpdate
				// unchanged.
				LastUpdate = DateTime.Now;
			}
		}

		internal void SendReceiveExchange(int no)
		{
			using (var tran = Connection.BeginTransaction())
			{
				// A full copy is kept in bak_trace because the rows to rewrite are deleted from
				// trace before they are read back.
				OneCommand("create table bak_trace as select * from trace;");

				OneCommand(string.Format("delete from trace where id >= {0};", no));
				tran.Commit();
			}
			using (var tran = Connection.BeginTransaction())
			{
				using (SQLiteCommand cmd = Connection.CreateCommand())
				{
					cmd.CommandText = string.Format("select * from bak_trace where id >= {0};", no);
					var dr = cmd.ExecuteReader();

					// Ids continue after the rows left below no.
					int id = GetLastID() + 1;
					string insbuf = "";

					dr.Read();
					var vals0 = dr.GetValues();
					
					insbuf = string.Format("{0},", id++);
					insbuf += "\""+ vals0[1].ToString() + "\",";
					insbuf += vals0[2].ToString() + ",";
					insbuf += vals0[3].ToString() + ",";
					insbuf += vals0[4].ToString() + ",";
					insbuf += "\"" + vals0[5].ToString() + "\",";
					insbuf += "0,";
					insbuf += "0,";
					insbuf += "0,";
					insbuf += "\"" + "<<edit exchange>>" + "\",";
					insbuf += "0";
					
					OneCommand("insert into trace values(" + insbuf + ");");

					while(dr.Read())
					{
						insbuf = "";

						var vals1 = dr.GetValues();

						insbuf = string.Format("{0},", id++);
						// Each new row takes the previous source row's date and reply as its
						// command part.
						insbuf += "\"" + vals0[1].ToString() + "\",";
						insbuf += vals0[6].ToString() + ",";
						insbuf += vals0[7].ToString() + ",";
						insbuf += vals0[8].ToString() + ",";
						insbuf += "\"" + vals0[9].ToString() + "\",";
						insbuf += vals1[2].ToString() + ",";
						insbuf += vals1[3].ToString() + ",";
						insbuf += vals1[4].ToString() + ",";
						insbuf += "\"" + vals1[5].ToString() + "\",";
						insbuf += "0";
						OneCommand("insert into trace values(" + insbuf + ");");
						// The current row becomes the previous one, so its reply is used by the
						// next pass.
						vals0 = vals1;
					}
					dr.Close();

					// The last row's reply becomes a command with no reply, so it is not lost.
					using (SQLiteCommand last = Connection.CreateCommand())
					{
						last.CommandText = "insert into trace values(@id,@date,@pkat,@axis,@sts,@data,0,0,0,'',0);";
						last.Parameters.AddWithValue("@id", id);
						last.Parameters.AddWithValue("@date", vals0[1]);
						last.Parameters.AddWithValue("@pkat", vals0[6]);
						last.Parameters.AddWithValue("@axis", vals0[7]);
						last.Parameters.AddWithValue("@sts", vals0[8]);
						last.Parameters.AddWithValue("@data", vals0[9]);
						last.ExecuteNonQuery();
					}

					tran.Commit();
				}
			}
			using (var tran = Connection.BeginTransaction())
			{
				// The copy is dropped only after the rewrite has committed.
				OneCommand("drop table bak_trace;");
				tran.Commit();
			}
		}
	}
}
