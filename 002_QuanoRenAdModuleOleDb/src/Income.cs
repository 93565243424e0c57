/*
 * Reads, inserts, deletes, lists and counts rows of the table that MapTable("O1651_7") resolves
 * to, using the Command and DataReader inherited from OleDbBase. Every method clears
 * Command.Parameters and replaces CommandText before it executes, so calls on one instance must
 * run one at a time, and each opened reader is closed before the method returns. A row is
 * addressed either by its Guid column P1651_7_70 or by its integer column P1651_7_71. Add tags
 * each new row with the current Lang wrapped in pipes, and List and GetRecordCount return only
 * rows whose tag column contains that pipe-wrapped Lang.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;
using QuanoRen.AdModule.Dal;


namespace QuanoRen.AdModule.OleDb {
	public class Income : OleDbBase, IIncome, IDalBase {
		/// <summary>
		/// Returns the integer key that belongs to a Guid, or 0 when no row matches, because
		/// ExecuteScalar yields null on an empty result. The unboxing cast requires the column to
		/// come back as an Int32.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid) {
			Command.Parameters.Clear();

			Command.Parameters.Add("@P1651_7_70", MapType("P1651_7_70")).Value = guid;

			Command.CommandText = "SELECT " + MapColumn("P1651_7_71") +
				" FROM " + MapTable("O1651_7") + " WHERE " + MapColumn("P1651_7_70") + "=?";

			object o = Command.ExecuteScalar();
			if (o == null) {
				return 0;
			} else {
				return (int)o;
			}
		}

		/// <summary>
		/// Reverse of GetInnerIDFromGuid; Guid.Empty stands for "no matching row".
		/// </summary>
		public Guid GetGuidFromInnerID(object id) {
			Command.Parameters.Clear();

			Command.Parameters.Add("@P1651_7_71", MapType("P1651_7_71")).Value = id;

			Command.CommandText = "SELECT " + MapColumn("P1651_7_70") +
				" FROM " + MapTable("O1651_7") + " WHERE " + MapColumn("P1651_7_71") + "=?";

			object o = Command.ExecuteScalar();
			if (o == null) {
				return Guid.Empty;
			} else {
				return (Guid)o;
			}
		}

		/// <summary>
		/// Returns one row as a dictionary keyed by the logical column names, or null when nothing
		/// matches. A Guid id is matched against P1651_7_70, and an id of any other type against
		/// P1651_7_71.
		/// </summary>
		public Dictionary<string, object> Get(object id) {
			Dictionary<string, object> dic = new Dictionary<string, object>();

			StringBuilder commandText = new StringBuilder("SELECT TOP 1");
			commandText.Append(" " + MapColumn("P1651_7_70"));
			commandText.Append("," + MapColumn("P1651_7_71"));
			commandText.Append("," + MapColumn("P1651_7_72"));
			commandText.Append("," + MapColumn("P1651_7_73"));
			commandText.Append("," + MapColumn("P1651_7_74"));
			commandText.Append("," + MapColumn("P1651_7_75"));
			commandText.Append("," + MapColumn("P1651_7_76"));
			commandText.Append("," + MapColumn("P1651_7_77"));
			commandText.Append("," + MapColumn("P1651_7_82"));
			commandText.Append("," + MapColumn("P1651_7_83"));
			commandText.Append("," + MapColumn("P1651_7_78"));
			commandText.Append("," + MapColumn("P1651_7_84"));
			commandText.Append("," + MapColumn("P1651_7_80"));
			commandText.Append("," + MapColumn("P1651_7_79"));
			// The SELECT order must match the index order used when reading below; for example
			// P1651_7_82 is the ninth selected column and is read as DataReader[8].
			commandText.Append(" FROM " + MapTable("O1651_7"));

			if (id is Guid) {
				Command.CommandText = commandText + " WHERE " + MapColumn("P1651_7_70") + "=?";

				Command.Parameters.Clear();

				Command.Parameters.Add("@P1651_7_70", MapType("P1651_7_70")).Value = id;
			} else {
				Command.CommandText = commandText + " WHERE " + MapColumn("P1651_7_71") + "=?";

				Command.Parameters.Clear();

				Command.Parameters.Add("@P1651_7_71", MapType("P1651_7_71")).Value = id;
			}
			DataReader = Command.ExecuteReader();
			// The reader is closed before the early return so the shared DataReader is free for
			// the next command.
			if (!DataReader.HasRows) {
				DataReader.Close();
				return null;
			}
			DataReader.Read();
			int i = 0;
			dic["P1651_7_70"] = DataReader[i++];
			dic["P1651_7_71"] = DataReader[i++];
			dic["P1651_7_72"] = DataReader[i++];
			dic["P1651_7_73"] = DataReader[i++];
			dic["P1651_7_74"] = DataReader[i++];
			dic["P1651_7_75"] = DataReader[i++];
			dic["P1651_7_76"] = DataReader[i++];
			dic["P1651_7_77"] = DataReader[i++];
			dic["P1651_7_82"] = DataReader[i++];
			dic["P1651_7_83"] = DataReader[i++];
			dic["P1651_7_78"] = DataReader[i++];
			dic["P1651_7_84"] = DataReader[i++];
			dic["P1651_7_80"] = DataReader[i++];
			dic["P1651_7_79"] = DataReader[i++];
			DataReader.Close();

			return dic;
		}

		/// <summary>
		/// Adds the language tag to the caller's dictionary, so with Lang "en" it stores "|en|".
		/// Dictionary.Add throws if P1651_7_81 is already present, so the same dictionary cannot be
		/// passed in twice. PrepareParameters fills parse and value, which become the column list
		/// and the VALUES list.
		/// </summary>
		public void Add(Dictionary<string, object> item) {
			Command.Parameters.Clear();

			item.Add("P1651_7_81", "|" + Lang + "|");

			StringBuilder parse = new StringBuilder();
			StringBuilder value = new StringBuilder();
			PrepareParameters(parse, value, item);

			Command.CommandText = "INSERT INTO " + MapTable("O1651_7") +
			"(" + parse + ") VALUES(" + value + ")";
			Command.ExecuteNonQuery();
		}

		public void Modify(int id, Dictionary<string, object> changes) {
			// Updates are not implemented for this table; every call throws.
			throw new NotSupportedException();
		}

		public void Delete(int id) {
			Command.CommandText = "DELETE FROM " + MapTable("O1651_7") +
			" WHERE " + MapColumn("P1651_7_71") + "=?";

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1651_7_71", MapType("P1651_7_71")).Value = id;
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Pages are numbered from 1. TOP page*pageSize caps the rows fetched, the loop skips the
		/// first (page-1)*pageSize rows and keeps at most pageSize. For example, page 3 with
		/// pageSize 10 gives TOP 30, skips 20 rows and returns rows 21 to 30. A pageSize of -1
		/// leaves out TOP, the skip and the cap, so every filtered row is returned.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort) {
			DataTable dt = new DataTable();


			dt.Columns.Add("P1651_7_70", MapCSType("P1651_7_70"));
			dt.Columns.Add("P1651_7_71", MapCSType("P1651_7_71"));
			dt.Columns.Add("P1651_7_72", MapCSType("P1651_7_72"));
			dt.Columns.Add("P1651_7_73", MapCSType("P1651_7_73"));
			dt.Columns.Add("P1651_7_74", MapCSType("P1651_7_74"));
			dt.Columns.Add("P1651_7_75", MapCSType("P1651_7_75"));
			dt.Columns.Add("P1651_7_76", MapCSType("P1651_7_76"));
			dt.Columns.Add("P1651_7_77", MapCSType("P1651_7_77"));
			dt.Columns.Add("P1651_7_82", MapCSType("P1651_7_82"));
			dt.Columns.Add("P1651_7_83", MapCSType("P1651_7_83"));
			dt.Columns.Add("P1651_7_78", MapCSType("P1651_7_78"));
			dt.Columns.Add("P1651_7_84", MapCSType("P1651_7_84"));
			dt.Columns.Add("P1651_7_80", MapCSType("P1651_7_80"));
			dt.Columns.Add("P1651_7_79", MapCSType("P1651_7_79"));

			Command.Parameters.Clear();

			StringBuilder cn = new StringBuilder();
			if (!string.IsNullOrEmpty(condition)) {
				// The caller's condition is put in parentheses after the language filter, so an OR
				// inside it stays bound by that filter.
				cn.Append(" WHERE P1651_7_81 LIKE '%|" + Lang + "|%' AND ");
				cn.Append("(" + condition + ")");

				ParseCondition(cn, "");
			} else {
				cn.Append(" WHERE " + MapColumn("P1651_7_81") + " LIKE '%|" + Lang + "|%'");
			}

			if (!string.IsNullOrEmpty(sort)) {
				sort = " ORDER BY " + ParseSort(sort, "");
			} else {
				// With no sort given, rows come newest integer key first.
				sort = " ORDER BY " + MapColumn("P1651_7_71") + " DESC";
			}

			StringBuilder o = new StringBuilder("SELECT");
			// With page 0 and pageSize 10, TOP is left out and start is -10, so nothing is skipped
			// and the first 10 rows are returned.
			if (page > 0 && pageSize > 0) {
				o.Append(" TOP " + (page * pageSize));
			}
			o.Append(" " + MapColumn("P1651_7_70"));
			o.Append("," + MapColumn("P1651_7_71"));
			o.Append("," + MapColumn("P1651_7_72"));
			o.Append("," + MapColumn("P1651_7_73"));
			o.Append("," + MapColumn("P1651_7_74"));
			o.Append("," + MapColumn("P1651_7_75"));
			o.Append("," + MapColumn("P1651_7_76"));
			o.Append("," + MapColumn("P1651_7_77"));
			o.Append("," + MapColumn("P1651_7_82"));
			o.Append("," + MapColumn("P1651_7_83"));
			o.Append("," + MapColumn("P1651_7_78"));
			o.Append("," + MapColumn("P1651_7_84"));
			o.Append("," + MapColumn("P1651_7_80"));
			o.Append("," + MapColumn("P1651_7_79"));

			o.Append(" FROM " + MapTable("O1651_7"));
			o.Append(cn.ToString() + sort);
			Command.CommandText = o.ToString();

			int i = 0;
			int k = 0;
			int start = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read()) {
				if (pageSize != -1) {
					if (i < start) {
						i++;
						continue;
					} else if (k == pageSize) {
						break;
					}
				}
				DataRow dr = dt.NewRow();
				int j = 0;
				dr["P1651_7_70"] = DataReader[j++];
				dr["P1651_7_71"] = DataReader[j++];
				dr["P1651_7_72"] = DataReader[j++];
				dr["P1651_7_73"] = DataReader[j++];
				dr["P1651_7_74"] = DataReader[j++];
				dr["P1651_7_75"] = DataReader[j++];
				dr["P1651_7_76"] = DataReader[j++];
				dr["P1651_7_77"] = DataReader[j++];
				dr["P1651_7_82"] = DataReader[j++];
				dr["P1651_7_83"] = DataReader[j++];
				dr["P1651_7_78"] = DataReader[j++];
				dr["P1651_7_84"] = DataReader[j++];
				dr["P1651_7_80"] = DataReader[j++];
				dr["P1651_7_79"] = DataReader[j++];

				dt.Rows.Add(dr);
				k++;
			}
			DataReader.Close();
			return dt;
		}

		/// <summary>
		/// Builds the same language filter and condition as List, so the count matches the rows
		/// List pages through.
		/// </summary>
		public int GetRecordCount(string condition) {
			Command.Parameters.Clear();
			StringBuilder cn = new StringBuilder();
			if (!string.IsNullOrEmpty(condition)) {
				cn.Append(" WHERE P1651_7_81 LIKE '%|" + Lang + "|%' AND ");
				cn.Append("(" + condition + ")");

				ParseCondition(cn, "");
			} else {
				cn.Append(" WHERE " + MapColumn("P1651_7_81") + " LIKE '%|" + Lang + "|%'");
			}

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1651_7") + cn;
			// Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		#region IDalBase成员
		/// <summary>
		/// Explicit interface implementation that passes reads and writes through to the inherited
		/// CheckRight.
		/// </summary>
		bool IDalBase.CheckRight {
			get { return CheckRight; }
			set { CheckRight = value; }
		}

		#endregion
	}
}
