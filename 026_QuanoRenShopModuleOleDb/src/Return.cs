/*
 * Provides OleDb data access for returns and their detail lines. Return works on table O1896_21
 * joined to O1896_13 for two name columns, and the nested Detail works on table O1896_35 alone.
 * Both classes follow one pattern on the Command and DataReader they inherit: clear parameters,
 * build SQL text from mapped table and column names, add parameters in the order their ? marks
 * appear, then execute. Rows carry a bar-delimited language tag: Add writes the current Lang as
 * the first tag, Modify appends it when missing, and List and GetRecordCount filter on it. Records
 * pass in and out as dictionaries keyed by Fields names, and lists come back as DataTables paged
 * on the client.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoRen.ShopModule.Dal;
using System.Data.OleDb;
using System.Data;
using QuanoRen.ShopModule.Dal.Return;

namespace QuanoRen.ShopModule.OleDb
{
	/// <summary>
	/// Return keeps no fields of its own; Command, DataReader, Lang and CheckRight come from
	/// OleDbBase, so each method replaces the command text and parameters left by the previous
	/// call.
	/// </summary>
	public class Return : OleDbBase, IReturn, IDalBase
	{
		/// <summary>
		/// Looks up the integer ID for a Guid. ExecuteScalar gives null when no row matches, which
		/// becomes 0; otherwise the value is unboxed with an int cast, so the ID column must come
		/// back as a boxed int.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			// OleDb binds parameters by position, not by name, so this single parameter fills the
			// single ? in the text below and the @ name is only a label.
			Command.Parameters.Add("@" + Fields.F1896_21_349_Guid, MapType(Fields.F1896_21_349_Guid)).Value = guid;
			Command.CommandText = "SELECT " + MapColumn(Fields.F1896_21_350_ID) + " FROM " + MapTable(Tables.O1896_21) + " WHERE " + MapColumn(Fields.F1896_21_349_Guid) + "=?";
			object result = Command.ExecuteScalar();

			if (result == null)
			{
				return 0;
			}
			else
			{
				return (int)result;
			}
		}

		/// <summary>
		/// The reverse lookup: an ID gives its Guid, or Guid.Empty when no row matches; the cast
		/// below needs the Guid column to come back as a System.Guid.
		/// </summary>
		public Guid GetGuidFromInnerID(Object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@" + Fields.F1896_21_350_ID, MapType(Fields.F1896_21_350_ID)).Value = id;
			Command.CommandText = "SELECT " + MapColumn(Fields.F1896_21_349_Guid) + " FROM " + MapTable(Tables.O1896_21) + " WHERE " + MapColumn(Fields.F1896_21_350_ID) + "=?";
			object result = Command.ExecuteScalar();

			if (result == null)
			{
				return Guid.Empty;
			}
			else
			{
				return (Guid)result;
			}
		}

		/// <summary>
		/// Reads one return together with the two name columns of its O1896_13 row. Because the
		/// join is INNER, a return whose CID has no match in O1896_13 yields null just like a
		/// missing return.
		/// </summary>
		public Dictionary<string, object> Get(Object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			StringBuilder s = new StringBuilder("SELECT TOP 1");
			s.Append(" d." + MapColumn(Fields.F1896_21_349_Guid));
			s.Append(",d." + MapColumn(Fields.F1896_21_350_ID));
			s.Append(",d." + MapColumn(Fields.F1896_21_352_Date));
			s.Append(",d." + MapColumn(Fields.F1896_21_351_CID));
			s.Append(",d." + MapColumn(Fields.F1896_21_353_Status));
			s.Append(",d." + MapColumn(Fields.F1896_21_354_Reason));
			s.Append(",d." + MapColumn(Fields.F1896_21_355_Comment));
			s.Append(",d." + MapColumn(Fields.F1896_21_356_Number));
			s.Append(",d." + MapColumn(Fields.F1896_21_357_Courier));
			s.Append(",d." + MapColumn(Fields.F1896_21_358_CourierNo));
			s.Append(",d." + MapColumn(Fields.F1896_21_359_Postage));
			s.Append(",d." + MapColumn(Fields.F1896_21_360_Discount));
			s.Append(",d." + MapColumn(Fields.F1896_21_361_Total));
			s.Append(",d." + MapColumn(Fields.F1896_21_362_IP));
			s.Append(",d." + MapColumn(Fields.F1896_21_363_Opinion));
			s.Append(",d." + MapColumn(Fields.F1896_21_364_Action));
			s.Append(",d." + MapColumn(Fields.F1896_21_365_Resend));
			s.Append(",o." + MapColumn(Fields.F1896_13_157_Name));
			s.Append(",o." + MapColumn(Fields.F1896_13_158_Family));
			s.Append(" FROM " + MapTable(Tables.O1896_21) + " AS d INNER JOIN " + MapTable(Tables.O1896_13) + " AS o ON o." + MapColumn(Fields.F1896_13_155_CID) + "=d." + MapColumn(Fields.F1896_21_351_CID));
			// id is tested by its runtime type, so a boxed Guid selects by the Guid column and an
			// int or any other type selects by ID.
			if (id is Guid)
			{
				s.Append(" WHERE d." + MapColumn(Fields.F1896_21_349_Guid) + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@" + Fields.F1896_21_349_Guid, MapType(Fields.F1896_21_349_Guid)).Value = id;

			}
			else
			{
				s.Append(" WHERE d." + MapColumn(Fields.F1896_21_350_ID) + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@" + Fields.F1896_21_350_ID, MapType(Fields.F1896_21_350_ID)).Value = id;
			}
			Command.CommandText = s.ToString();
			// The reader is stored in the inherited DataReader field and is closed on both exits
			// below.
			DataReader = Command.ExecuteReader();
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			// Columns are read by ordinal, so these assignments must keep the order of the select
			// list above; adding or moving a column means changing both. The last two values come
			// from alias o but are stored under the F1896_21 Name and Family keys.
			DataReader.Read();
			int i = 0;
			item[Fields.F1896_21_349_Guid] = DataReader[i++];
			item[Fields.F1896_21_350_ID] = DataReader[i++];
			item[Fields.F1896_21_352_Date] = DataReader[i++];
			item[Fields.F1896_21_351_CID] = DataReader[i++];
			item[Fields.F1896_21_353_Status] = DataReader[i++];
			item[Fields.F1896_21_354_Reason] = DataReader[i++];
			item[Fields.F1896_21_355_Comment] = DataReader[i++];
			item[Fields.F1896_21_356_Number] = DataReader[i++];
			item[Fields.F1896_21_357_Courier] = DataReader[i++];
			item[Fields.F1896_21_358_CourierNo] = DataReader[i++];
			item[Fields.F1896_21_359_Postage] = DataReader[i++];
			item[Fields.F1896_21_360_Discount] = DataReader[i++];
			item[Fields.F1896_21_361_Total] = DataReader[i++];
			item[Fields.F1896_21_362_IP] = DataReader[i++];
			item[Fields.F1896_21_363_Opinion] = DataReader[i++];
			item[Fields.F1896_21_364_Action] = DataReader[i++];
			item[Fields.F1896_21_365_Resend] = DataReader[i++];
			item[Fields.F1896_21_367_Name] = DataReader[i++];
			item[Fields.F1896_21_368_Family] = DataReader[i++];
			DataReader.Close();
			return item;
		}

		/// <summary>
		/// Inserts a return from the caller's dictionary, which is changed in place: the language
		/// tag is added as Lang wrapped in bars, so Lang "x" gives "|x|". Dictionary.Add throws
		/// ArgumentException if item already holds the Lang key.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			item.Add(Fields.F1896_21_366_Lang, "|" + Lang + "|");
			StringBuilder fields = new StringBuilder();
			StringBuilder values = new StringBuilder();
			// PrepareParameters fills the column list, the value list and the Command parameters
			// from item; the parameters were cleared first so none remain from an earlier call.
			PrepareParameters(fields, values, item);
			Command.CommandText = "INSERT INTO " + MapTable(Tables.O1896_21) + "(" + fields + ") VALUES(" + values + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates a return with two queries on the same Command. First it reads the row's language
		/// tag; if the current Lang is missing it is appended, so "|a|" with Lang "b" becomes
		/// "|a|b|", while a tag already holding "|b|" is left alone. If no row has the id,
		/// Convert.ToString turns the null scalar into an empty string and the UPDATE matches
		/// nothing.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@" + Fields.F1896_21_350_ID, MapType(Fields.F1896_21_350_ID)).Value = id;
			Command.CommandText = "SELECT " + MapColumn(Fields.F1896_21_366_Lang) + " FROM " + MapTable(Tables.O1896_21) + " WHERE " + MapColumn(Fields.F1896_21_350_ID) + "=?";
			string ltag = Convert.ToString(Command.ExecuteScalar());
			if (!ltag.Contains("|" + Lang + "|"))
			{
				// changes.Add throws if the caller already supplied the Lang key, and like Add
				// this changes the caller's dictionary.
				changes.Add(Fields.F1896_21_366_Lang, ltag + Lang + "|");
			}
			StringBuilder s = new StringBuilder("UPDATE " + MapTable(Tables.O1896_21) + " SET ");
			// Cleared again so the id bound for the SELECT does not sit in front of the SET
			// parameters and take the first placeholder.
			Command.Parameters.Clear();
			PrepareParameters(s, changes);
			// The id is added after the SET parameters because its ? comes last in the text and
			// OleDb binds by position.
			Command.Parameters.Add("@" + Fields.F1896_21_350_ID, MapType(Fields.F1896_21_350_ID)).Value = id;
			Command.CommandText = s + " WHERE " + MapColumn(Fields.F1896_21_350_ID) + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes the return with the given ID; the text is set before the parameters are cleared,
		/// which is harmless since both are in place before execution.
		/// </summary>
		public void Delete(int id)
		{
			Command.CommandText = "DELETE FROM " + MapTable(Tables.O1896_21) + " WHERE " + MapColumn(Fields.F1896_21_350_ID) + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@" + Fields.F1896_21_350_ID, MapType(Fields.F1896_21_350_ID)).Value = id;
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns one page of returns with the joined names, in the same column order as Get. The
		/// database is asked for TOP page*pageSize rows and the loop then skips the earlier pages:
		/// page 3 with pageSize 10 fetches 30 rows, skips 20 and keeps 10.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			// Columns are declared up front with types from MapCSType; the two name columns use
			// the F1896_21 keys just as Get does.
			DataTable dataSource = new DataTable();
			dataSource.Columns.Add(Fields.F1896_21_349_Guid, MapCSType(Fields.F1896_21_349_Guid));
			dataSource.Columns.Add(Fields.F1896_21_350_ID, MapCSType(Fields.F1896_21_350_ID));
			dataSource.Columns.Add(Fields.F1896_21_352_Date, MapCSType(Fields.F1896_21_352_Date));
			dataSource.Columns.Add(Fields.F1896_21_351_CID, MapCSType(Fields.F1896_21_351_CID));
			dataSource.Columns.Add(Fields.F1896_21_353_Status, MapCSType(Fields.F1896_21_353_Status));
			dataSource.Columns.Add(Fields.F1896_21_354_Reason, MapCSType(Fields.F1896_21_354_Reason));
			dataSource.Columns.Add(Fields.F1896_21_355_Comment, MapCSType(Fields.F1896_21_355_Comment));
			dataSource.Columns.Add(Fields.F1896_21_356_Number, MapCSType(Fields.F1896_21_356_Number));
			dataSource.Columns.Add(Fields.F1896_21_357_Courier, MapCSType(Fields.F1896_21_357_Courier));
			dataSource.Columns.Add(Fields.F1896_21_358_CourierNo, MapCSType(Fields.F1896_21_358_CourierNo));
			dataSource.Columns.Add(Fields.F1896_21_359_Postage, MapCSType(Fields.F1896_21_359_Postage));
			dataSource.Columns.Add(Fields.F1896_21_360_Discount, MapCSType(Fields.F1896_21_360_Discount));
			dataSource.Columns.Add(Fields.F1896_21_361_Total, MapCSType(Fields.F1896_21_361_Total));
			dataSource.Columns.Add(Fields.F1896_21_362_IP, MapCSType(Fields.F1896_21_362_IP));
			dataSource.Columns.Add(Fields.F1896_21_363_Opinion, MapCSType(Fields.F1896_21_363_Opinion));
			dataSource.Columns.Add(Fields.F1896_21_364_Action, MapCSType(Fields.F1896_21_364_Action));
			dataSource.Columns.Add(Fields.F1896_21_365_Resend, MapCSType(Fields.F1896_21_365_Resend));
			dataSource.Columns.Add(Fields.F1896_21_367_Name, MapCSType(Fields.F1896_21_367_Name));
			dataSource.Columns.Add(Fields.F1896_21_368_Family, MapCSType(Fields.F1896_21_368_Family));
			Command.Parameters.Clear();
			string secondaryTables = " INNER JOIN " + MapTable(Tables.O1896_13) + " AS o ON o." + MapColumn(Fields.F1896_13_155_CID) + "=d." + MapColumn(Fields.F1896_21_351_CID);
			StringBuilder WhereClause = new StringBuilder();
			// The caller's condition is wrapped in parentheses so an OR inside it cannot escape
			// the language filter joined by AND; ParseCondition then gets the alias d for the
			// whole clause.
			if (!string.IsNullOrEmpty(condition))
			{
				WhereClause.Append(" WHERE P1896_21_366 LIKE '%|" + Lang + "|%' AND ");
				WhereClause.Append("(" + condition + ")");
				ParseCondition(WhereClause, "d");
			}
			else
			{
				WhereClause.Append(" WHERE d." + MapColumn(Fields.F1896_21_366_Lang) + " LIKE '%|" + Lang + "|%'");
			}
			// Without a sort, rows come back with the highest IDs first.
			if (!String.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "d");
			}
			else
			{
				sort = " ORDER BY d." + MapColumn(Fields.F1896_21_350_ID) + " DESC";
			}
			StringBuilder s = new StringBuilder("SELECT");
			// TOP is added only when both values are positive; page 0, pageSize 0 or pageSize -1
			// leave the query unbounded.
			if (page > 0 && pageSize > 0)
			{
				s.Append(" TOP " + page * pageSize);
			}
			s.Append(" d." + MapColumn(Fields.F1896_21_349_Guid));
			s.Append(",d." + MapColumn(Fields.F1896_21_350_ID));
			s.Append(",d." + MapColumn(Fields.F1896_21_352_Date));
			s.Append(",d." + MapColumn(Fields.F1896_21_351_CID));
			s.Append(",d." + MapColumn(Fields.F1896_21_353_Status));
			s.Append(",d." + MapColumn(Fields.F1896_21_354_Reason));
			s.Append(",d." + MapColumn(Fields.F1896_21_355_Comment));
			s.Append(",d." + MapColumn(Fields.F1896_21_356_Number));
			s.Append(",d." + MapColumn(Fields.F1896_21_357_Courier));
			s.Append(",d." + MapColumn(Fields.F1896_21_358_CourierNo));
			s.Append(",d." + MapColumn(Fields.F1896_21_359_Postage));
			s.Append(",d." + MapColumn(Fields.F1896_21_360_Discount));
			s.Append(",d." + MapColumn(Fields.F1896_21_361_Total));
			s.Append(",d." + MapColumn(Fields.F1896_21_362_IP));
			s.Append(",d." + MapColumn(Fields.F1896_21_363_Opinion));
			s.Append(",d." + MapColumn(Fields.F1896_21_364_Action));
			s.Append(",d." + MapColumn(Fields.F1896_21_365_Resend));
			s.Append(",o." + MapColumn(Fields.F1896_13_157_Name));
			s.Append(",o." + MapColumn(Fields.F1896_13_158_Family));
			s.Append(" FROM " + MapTable(Tables.O1896_21) + " AS d");
			s.Append(secondaryTables + WhereClause + sort);
			Command.CommandText = s.ToString();
			int rows = 0;
			int counter = 0;
			// With page 0 startFrom is negative, so nothing is skipped and the first pageSize rows
			// are kept.
			int startFrom = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// pageSize -1 bypasses both checks and copies every row; pageSize 0 breaks on the
				// first row and returns an empty table, since counter starts equal to it.
				if (pageSize != -1)
				{
					if (rows < startFrom)
					{
						rows++;
						continue;
					}
					else if (counter == pageSize)
					{
						break;
					}
				}

				// As in Get, ordinals follow the select list order.
				DataRow dr = dataSource.NewRow();
				int i = 0;
				dr[Fields.F1896_21_349_Guid] = DataReader[i++];
				dr[Fields.F1896_21_350_ID] = DataReader[i++];
				dr[Fields.F1896_21_352_Date] = DataReader[i++];
				dr[Fields.F1896_21_351_CID] = DataReader[i++];
				dr[Fields.F1896_21_353_Status] = DataReader[i++];
				dr[Fields.F1896_21_354_Reason] = DataReader[i++];
				dr[Fields.F1896_21_355_Comment] = DataReader[i++];
				dr[Fields.F1896_21_356_Number] = DataReader[i++];
				dr[Fields.F1896_21_357_Courier] = DataReader[i++];
				dr[Fields.F1896_21_358_CourierNo] = DataReader[i++];
				dr[Fields.F1896_21_359_Postage] = DataReader[i++];
				dr[Fields.F1896_21_360_Discount] = DataReader[i++];
				dr[Fields.F1896_21_361_Total] = DataReader[i++];
				dr[Fields.F1896_21_362_IP] = DataReader[i++];
				dr[Fields.F1896_21_363_Opinion] = DataReader[i++];
				dr[Fields.F1896_21_364_Action] = DataReader[i++];
				dr[Fields.F1896_21_365_Resend] = DataReader[i++];
				dr[Fields.F1896_21_367_Name] = DataReader[i++];
				dr[Fields.F1896_21_368_Family] = DataReader[i++];
				dataSource.Rows.Add(dr);
				counter++;
			}
			DataReader.Close();
			return dataSource;
		}

		/// <summary>
		/// Counts rows matching the same language filter and condition as List. The count runs on
		/// the single table without the join, so ParseCondition gets an empty alias instead of d.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder WhereClause = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				WhereClause.Append(" WHERE P1896_21_366 LIKE '%|" + Lang + "|%' AND ");
				WhereClause.Append("(" + condition + ")");
				ParseCondition(WhereClause, "");
			}
			else
			{
				WhereClause.Append(" WHERE " + MapColumn(Fields.F1896_21_366_Lang) + " LIKE '%|" + Lang + "|%'");
			}
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable(Tables.O1896_21) + WhereClause;
			// Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		/// <summary>
		/// Explicit interface implementation that forwards to the inherited CheckRight, so callers
		/// through IDalBase read and set the same flag.
		/// </summary>
		bool IDalBase.CheckRight { get { return CheckRight; } set { CheckRight = value; } }

		/// <summary>
		/// Detail repeats the Return pattern for table O1896_35, whose rows carry a ReturnID
		/// column; there is no join, so columns are unqualified and each selected column maps to
		/// one key.
		/// </summary>
		public class Detail : OleDbBase, IDetail, IDalBase
		{
			/// <summary>
			/// Same lookup as in Return, on O1896_35: 0 when no row has the Guid.
			/// </summary>
			public int GetInnerIDFromGuid(Guid guid)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@" + Fields.F1896_35_369_Guid, MapType(Fields.F1896_35_369_Guid)).Value = guid;
				Command.CommandText = "SELECT " + MapColumn(Fields.F1896_35_370_ID) + " FROM " + MapTable(Tables.O1896_35) + " WHERE " + MapColumn(Fields.F1896_35_369_Guid) + "=?";
				object result = Command.ExecuteScalar();

				if (result == null)
				{
					return 0;
				}
				else
				{
					return (int)result;
				}
			}

			/// <summary>
			/// Gives the Guid for an ID, or Guid.Empty when no row matches.
			/// </summary>
			public Guid GetGuidFromInnerID(Object id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@" + Fields.F1896_35_370_ID, MapType(Fields.F1896_35_370_ID)).Value = id;
				Command.CommandText = "SELECT " + MapColumn(Fields.F1896_35_369_Guid) + " FROM " + MapTable(Tables.O1896_35) + " WHERE " + MapColumn(Fields.F1896_35_370_ID) + "=?";
				object result = Command.ExecuteScalar();

				if (result == null)
				{
					return Guid.Empty;
				}
				else
				{
					return (Guid)result;
				}
			}

			/// <summary>
			/// Reads one detail row; a Guid selects by Guid, anything else by ID, and null comes
			/// back when nothing matches. Ordinals below must follow the select list.
			/// </summary>
			public Dictionary<string, object> Get(Object id)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();
				StringBuilder s = new StringBuilder("SELECT TOP 1");
				s.Append(" " + MapColumn(Fields.F1896_35_369_Guid));
				s.Append("," + MapColumn(Fields.F1896_35_370_ID));
				s.Append("," + MapColumn(Fields.F1896_35_371_ReturnID));
				s.Append("," + MapColumn(Fields.F1896_35_372_BID));
				s.Append("," + MapColumn(Fields.F1896_35_373_Quantity));
				s.Append("," + MapColumn(Fields.F1896_35_374_Reason));
				s.Append(" FROM " + MapTable(Tables.O1896_35));
				if (id is Guid)
				{
					s.Append(" WHERE " + MapColumn(Fields.F1896_35_369_Guid) + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@" + Fields.F1896_35_369_Guid, MapType(Fields.F1896_35_369_Guid)).Value = id;

				}
				else
				{
					s.Append(" WHERE " + MapColumn(Fields.F1896_35_370_ID) + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@" + Fields.F1896_35_370_ID, MapType(Fields.F1896_35_370_ID)).Value = id;
				}
				Command.CommandText = s.ToString();
				DataReader = Command.ExecuteReader();
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
				DataReader.Read();
				int i = 0;
				item[Fields.F1896_35_369_Guid] = DataReader[i++];
				item[Fields.F1896_35_370_ID] = DataReader[i++];
				item[Fields.F1896_35_371_ReturnID] = DataReader[i++];
				item[Fields.F1896_35_372_BID] = DataReader[i++];
				item[Fields.F1896_35_373_Quantity] = DataReader[i++];
				item[Fields.F1896_35_374_Reason] = DataReader[i++];
				DataReader.Close();
				return item;
			}

			/// <summary>
			/// Unlike Return.Add, the tag is set through the indexer, so a Lang key already in item
			/// is overwritten instead of throwing.
			/// </summary>
			public void Add(Dictionary<string, object> item)
			{
				Command.Parameters.Clear();
				item[Fields.F1896_35_375_Lang] = "|" + Lang + "|";
				StringBuilder fields = new StringBuilder();
				StringBuilder values = new StringBuilder();
				PrepareParameters(fields, values, item);
				Command.CommandText = "INSERT INTO " + MapTable(Tables.O1896_35) + "(" + fields + ") VALUES(" + values + ")";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Same two-step tag merge as Return.Modify: read the tag, append Lang when missing,
			/// then update with the id bound last to match its trailing ?.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@" + Fields.F1896_35_370_ID, MapType(Fields.F1896_35_370_ID)).Value = id;
				Command.CommandText = "SELECT " + MapColumn(Fields.F1896_35_375_Lang) + " FROM " + MapTable(Tables.O1896_35) + " WHERE " + MapColumn(Fields.F1896_35_370_ID) + "=?";
				string ltag = Convert.ToString(Command.ExecuteScalar());
				if (!ltag.Contains("|" + Lang + "|"))
				{
					changes.Add(Fields.F1896_35_375_Lang, ltag + Lang + "|");
				}
				StringBuilder s = new StringBuilder("UPDATE " + MapTable(Tables.O1896_35) + " SET ");
				Command.Parameters.Clear();
				PrepareParameters(s, changes);
				Command.Parameters.Add("@" + Fields.F1896_35_370_ID, MapType(Fields.F1896_35_370_ID)).Value = id;
				Command.CommandText = s + " WHERE " + MapColumn(Fields.F1896_35_370_ID) + "=?";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Deletes one detail row by ID.
			/// </summary>
			public void Delete(int id)
			{
				Command.CommandText = "DELETE FROM " + MapTable(Tables.O1896_35) + " WHERE " + MapColumn(Fields.F1896_35_370_ID) + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@" + Fields.F1896_35_370_ID, MapType(Fields.F1896_35_370_ID)).Value = id;
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Paging works as in Return.List. When sort is empty the empty string itself is
			/// appended, so no ORDER BY is sent and the database decides row order, and with it
			/// which rows fall on each page.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable dataSource = new DataTable();
				dataSource.Columns.Add(Fields.F1896_35_369_Guid, MapCSType(Fields.F1896_35_369_Guid));
				dataSource.Columns.Add(Fields.F1896_35_370_ID, MapCSType(Fields.F1896_35_370_ID));
				dataSource.Columns.Add(Fields.F1896_35_371_ReturnID, MapCSType(Fields.F1896_35_371_ReturnID));
				dataSource.Columns.Add(Fields.F1896_35_372_BID, MapCSType(Fields.F1896_35_372_BID));
				dataSource.Columns.Add(Fields.F1896_35_373_Quantity, MapCSType(Fields.F1896_35_373_Quantity));
				dataSource.Columns.Add(Fields.F1896_35_374_Reason, MapCSType(Fields.F1896_35_374_Reason));
				Command.Parameters.Clear();
				StringBuilder WhereClause = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					WhereClause.Append(" WHERE P1896_35_375 LIKE '%|" + Lang + "|%' AND ");
					WhereClause.Append("(" + condition + ")");
					ParseCondition(WhereClause, "");
				}
				else
				{
					WhereClause.Append(" WHERE " + MapColumn(Fields.F1896_35_375_Lang) + " LIKE '%|" + Lang + "|%'");
				}
				StringBuilder s = new StringBuilder("SELECT");
				if (page > 0 && pageSize > 0)
				{
					s.Append(" TOP " + page * pageSize);
				}
				s.Append(" " + MapColumn(Fields.F1896_35_369_Guid));
				s.Append("," + MapColumn(Fields.F1896_35_370_ID));
				s.Append("," + MapColumn(Fields.F1896_35_371_ReturnID));
				s.Append("," + MapColumn(Fields.F1896_35_372_BID));
				s.Append("," + MapColumn(Fields.F1896_35_373_Quantity));
				s.Append("," + MapColumn(Fields.F1896_35_374_Reason));
				s.Append(" FROM " + MapTable(Tables.O1896_35));
				s.Append(WhereClause + (String.IsNullOrEmpty(sort) ? sort : " ORDER BY " + ParseSort(sort, "")));
				Command.CommandText = s.ToString();
				int rows = 0;
				int counter = 0;
				int startFrom = (page - 1) * pageSize;
				DataReader = Command.ExecuteReader();
				while (DataReader.Read())
				{
					if (pageSize != -1)
					{
						if (rows < startFrom)
						{
							rows++;
							continue;
						}
						else if (counter == pageSize)
						{
							break;
						}
					}

					DataRow dr = dataSource.NewRow();
					int i = 0;
					dr[Fields.F1896_35_369_Guid] = DataReader[i++];
					dr[Fields.F1896_35_370_ID] = DataReader[i++];
					dr[Fields.F1896_35_371_ReturnID] = DataReader[i++];
					dr[Fields.F1896_35_372_BID] = DataReader[i++];
					dr[Fields.F1896_35_373_Quantity] = DataReader[i++];
					dr[Fields.F1896_35_374_Reason] = DataReader[i++];
					dataSource.Rows.Add(dr);
					counter++;
				}
				DataReader.Close();
				return dataSource;
			}

			/// <summary>
			/// Counts detail rows passing the language filter and condition used by List.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				Command.Parameters.Clear();
				StringBuilder WhereClause = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					WhereClause.Append(" WHERE P1896_35_375 LIKE '%|" + Lang + "|%' AND ");
					WhereClause.Append("(" + condition + ")");
					ParseCondition(WhereClause, "");
				}
				else
				{
					WhereClause.Append(" WHERE " + MapColumn(Fields.F1896_35_375_Lang) + " LIKE '%|" + Lang + "|%'");
				}
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable(Tables.O1896_35) + WhereClause;
				return Convert.ToInt32(Command.ExecuteScalar());
			}

			/// <summary>
			/// Forwards IDalBase.CheckRight to the inherited flag, as in Return.
			/// </summary>
			bool IDalBase.CheckRight { get { return CheckRight; } set { CheckRight = value; } }
		}
	}
}
