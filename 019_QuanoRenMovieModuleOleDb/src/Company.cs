using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using QuanoRen.MovieModule.Dal;
using System.Text.RegularExpressions;

namespace QuanoRen.MovieModule.OleDb
{
	/// <summary>
	/// درسترس سازی جدول کمپانی
	/// </summary>
	public class Company : OleDbBase, ICompany, IDalBase
	{
		/// <summary>
		/// بازیابی شماره رکورد کمپانی
		/// </summary>
		/// <param name="guid">شماره یکتای کد کمپانی</param>
		public int GetInnerIDFromGuid(Guid guid)
		{
			//ایجاد دستور جستجوی اطلاعات
			Command.Parameters.Clear();
			// OleDb ignores parameter names and binds by the order of the "?" placeholders.
			Command.Parameters.Add("@P1998_15_185", MapType("P1998_15_185")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1998_15_186") +
									" FROM " + MapTable("O1998_15") +
									" WHERE " + MapColumn("P1998_15_185") + "=?";

			//بازگرداندن شماره رکورد کمپانی
			object result = this.Command.ExecuteScalar();
			// ExecuteScalar returns null when no row matches, so 0 means not found.
			if (result == null)
				return 0;
			else
				return (int)result;
		}

		/// <summary>
		/// بازیابی شماره یکتای سرتاسری کمپانی
		/// </summary>
		/// <param name="id">شماره از پایگاه داده</param>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1998_15_186", MapType("P1998_15_186")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1998_15_185") +
									" FROM " + MapTable("O1998_15") +
									" WHERE " + MapColumn("P1998_15_186") + "=?";

			//بازگرداندن کد کمپانی
			object result = this.Command.ExecuteScalar();
			// Guid.Empty means no company has this record number.
			if (result == null)
				return Guid.Empty;
			else
				return (Guid)result;
		}


		/// <summary>
		/// بازیابی اطلاعات کمپانی
		/// </summary>
		/// <param name="id">شماره یکتا یا شماره درونی پایگاه داده</param>
		public Dictionary<string, object> Get(object id)
		{
			//تعریف هش ورودی و خروجی
			Dictionary<string, object> mi = new Dictionary<string, object>();

			//ایجاد دستور جستجوی اطلاعات
			StringBuilder sb = new StringBuilder("SELECT TOP 1");
			sb.Append(" " + MapColumn("P1998_15_185"));
			sb.Append("," + MapColumn("P1998_15_186"));
			sb.Append("," + MapColumn("P1998_15_187", Lang));
			sb.Append("," + MapColumn("P1998_15_188", Lang));
			sb.Append("," + MapColumn("P1998_15_189", Lang));
			sb.Append("," + MapColumn("P1998_15_190"));
			sb.Append("," + MapColumn("P1998_15_191"));
			sb.Append("," + MapColumn("P1998_15_192"));
			sb.Append("," + MapColumn("P1998_15_280"));
			sb.Append("," + MapColumn("P1998_15_281"));
			sb.Append("," + MapColumn("P1998_15_282"));
			sb.Append("," + MapColumn("P1998_15_283"));
			sb.Append(" FROM " + MapTable("O1998_15"));

			bool aliasFound = false;
			if (id is string)
			{
				//جستجوی نام مستعار
				Command.CommandText = sb + " WHERE " + MapColumn("P1998_15_282") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1998_15_282", MapType("P1998_15_282")).Value = id;
				DataReader = Command.ExecuteReader();

				if (DataReader.HasRows)
					aliasFound = true;
				else
				{
					//در صورت غیر حاضر بودن نام مستعار، در جستجوی شماره یکتا و شماره درونی پایگاه داده باش
					DataReader.Close();
					// A string id is tried first as an alias. If no alias matches, a GUID (braces
					// and hyphens optional) becomes a Guid. A string of only digits stays a string
					// and is bound as the record number below. Anything else returns null without
					// a second query.
					if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
						id = new Guid(id.ToString());
					else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
						return null;
				}
			}

			// If the alias query found a row, its reader is still open and is read below, so no
			// second query is run.
			if (!aliasFound)
			{
				//در صورت گوید بودن کلید، ستون شماره یکتا در شرط جستجو باید قرار گیرد
				if (id is Guid)
				{
					sb.Append(" WHERE " + MapColumn("P1998_15_185") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1998_15_185", MapType("P1998_15_185")).Value = id;
				}
				//در صورت عدد بودن کلید، ستون شماره رکورد در شرط جستجو باید قرار گیرد
				else
				{
					sb.Append(" WHERE " + MapColumn("P1998_15_186") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1998_15_186", MapType("P1998_15_186")).Value = id;
				}

				//بازیابی اطلاعات جستجو
				Command.CommandText = sb.ToString();
				DataReader = Command.ExecuteReader();
				if (!DataReader.HasRows)
				{
					// The reader is closed before returning so the shared Command can run again.
					DataReader.Close();
					return null;
				}
			}
			DataReader.Read();

			int i = 0;
			// Reader indexes follow the column order of the SELECT built above. Adding, removing
			// or reordering a column there means changing this block the same way.
			mi["P1998_15_185"] = DataReader[i++];
			mi["P1998_15_186"] = DataReader[i++];
			mi["P1998_15_187"] = DataReader[i++];
			mi["P1998_15_188"] = DataReader[i++];
			mi["P1998_15_189"] = DataReader[i++];
			mi["P1998_15_190"] = DataReader[i++];
			mi["P1998_15_191"] = DataReader[i++];
			mi["P1998_15_192"] = DataReader[i++];
			mi["P1998_15_280"] = DataReader[i++];
			mi["P1998_15_281"] = DataReader[i++];
			// An empty alias falls back to column 1, the record number, so callers always get a
			// usable alias. Column 1 must stay P1998_15_186 in the SELECT above.
			mi["P1998_15_282"] = (DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]);
			i++;
			mi["P1998_15_283"] = DataReader[i++];
			DataReader.Close();

			//خروج
			return mi;
		}


		/// <summary>
		/// درج اطلاعات کمپانی
		/// </summary>
		/// <param name="item">هش حاوی مشخصات کمپانی</param>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			// P1998_15_193 holds the languages as a pipe-delimited list, starting as "|fa|" for
			// Lang "fa". Dictionary.Add throws if the caller already supplied this key, and the
			// caller's dictionary is changed.
			item.Add("P1998_15_193", "|" + Lang + "|");
			StringBuilder columns = new StringBuilder();
			StringBuilder values = new StringBuilder();
			PrepareParameters(columns, values, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1998_15") +
									"(" + columns + ") VALUES(" + values + ")";

			//درج اطلاعات
			Command.ExecuteNonQuery();
		}


		/// <summary>
		/// ویرایش اطلاعات کمپانی
		/// </summary>
		/// <param name="id">شماره رکورد</param>
		/// <param name="changes">هش حاوی اطلاعات تغییریافته</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			//ویرایش فیلدهای چندزبانه
			Command.Parameters.Clear();
			string sql = null;
			// Multilingual fields are written to O1998_8, not O1998_15, and are keyed by the
			// company's GUID.
			if (changes.ContainsKey("P1998_15_187" + Lang))
			{
				// OleDb binds parameters by position, not by name. Each parameter must be added in
				// the same order as its "?" in sql.
				Command.Parameters.Add("@P1998_8_170", MapType("P1998_8_170")).Value = changes["P1998_15_187" + Lang];
				sql = MapColumn("P1998_8_170", Lang) + "=?";
			}
			if (changes.ContainsKey("P1998_15_280"))
			{
				Command.Parameters.Add("@P1998_8_232", MapType("P1998_8_232")).Value = changes["P1998_15_280"];
				if (sql != null)
					sql += ",";
				sql += MapColumn("P1998_8_232") + "=?";
			}
			if (changes.ContainsKey("P1998_15_281"))
			{
				Command.Parameters.Add("@P1998_8_233", MapType("P1998_8_233")).Value = changes["P1998_15_281"];
				if (sql != null)
					sql += ",";
				sql += MapColumn("P1998_8_233") + "=?";
			}
			if (changes.ContainsKey("P1998_15_282"))
			{
				Command.Parameters.Add("@P1998_8_234", MapType("P1998_8_234")).Value = changes["P1998_15_282"];
				if (sql != null)
					sql += ",";
				sql += MapColumn("P1998_8_234") + "=?";
			}
			if (changes.ContainsKey("P1998_15_283"))
			{
				Command.Parameters.Add("@P1998_8_235", MapType("P1998_8_235")).Value = changes["P1998_15_283"];
				if (sql != null)
					sql += ",";
				sql += MapColumn("P1998_8_235") + "=?";
			}
			if (sql != null)
			{
				//یافتن محل نگهداری این مدل در جدول برگردان
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_15_185") +
									" FROM " + MapTable("O1998_15") +
									" WHERE " + MapColumn("P1998_15_186") + "=" + id;
				// The GUID parameter is added last because it fills the final "?" in the UPDATE's
				// WHERE clause.
				Command.Parameters.Add("@P1998_8_145", MapType("P1998_8_145")).Value = Command.ExecuteScalar();

				Command.CommandText = "UPDATE " + MapTable("O1998_8") +
										" SET " + sql +
										" WHERE " + MapColumn("P1998_8_145") + "=?";
				Command.ExecuteNonQuery();
			}

			//ویرایش کد زبان در فیلد ترکیبی نام زبان‌ها
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1998_15_186", MapType("P1998_15_186")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1998_15_193") +
									" FROM " + MapTable("O1998_15") +
									" WHERE " + MapColumn("P1998_15_186") + "=?";
			string langs = Convert.ToString(Command.ExecuteScalar());
			// Lang is appended only if it is not already listed. For example, "|fa|" with Lang
			// "en" becomes "|fa|en|". The caller's changes dictionary gains this key.
			if (!langs.Contains("|" + Lang + "|"))
				changes.Add("P1998_15_193", langs + Lang + "|");

			//ویرایش اطلاعات مدل
			StringBuilder sb1 = new StringBuilder("UPDATE " + MapTable("O1998_15") + " SET ");
			Command.Parameters.Clear();
			PrepareParameters(sb1, changes);
			Command.Parameters.Add("@P1998_15_186", MapType("P1998_15_186")).Value = id;
			Command.CommandText = sb1 + " WHERE " + MapColumn("P1998_15_186") + "=?";
			Command.ExecuteNonQuery();
		}


		/// <summary>
		/// حذف کمپانی
		/// </summary>
		/// <param name="id">شماره رکورد کمپانی</param>
		public void Delete(int id)
		{
			Command.CommandText = "DELETE FROM " + MapTable("O1998_15") + " WHERE " + MapColumn("P1998_15_186") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1998_15_186", MapType("P1998_15_186")).Value = id;
			Command.ExecuteNonQuery();
		}


		/// <summary>
		/// لیست کمپانی‌ها
		/// </summary>
		/// <param name="page">شماره نمایشی صفحه</param>
		/// <param name="pageSize">تعداد نمایش در هر صفحه</param>
		/// <param name="condition">شرط جستجو</param>
		/// <param name="sort">ترتیب نمایش</param>
		public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
		{
			//ایجاد ساختار خروجی
			System.Data.DataTable dt = new System.Data.DataTable();
			dt.Columns.Add("P1998_15_185", MapCSType("P1998_15_185"));
			dt.Columns.Add("P1998_15_186", MapCSType("P1998_15_186"));
			// P1998_15_188 is left out of the list. The reader indexes below must match the
			// shorter SELECT.
			dt.Columns.Add("P1998_15_187", MapCSType("P1998_15_187"));
			dt.Columns.Add("P1998_15_189", MapCSType("P1998_15_189"));
			dt.Columns.Add("P1998_15_190", MapCSType("P1998_15_190"));
			dt.Columns.Add("P1998_15_191", MapCSType("P1998_15_191"));
			dt.Columns.Add("P1998_15_192", MapCSType("P1998_15_192"));
			dt.Columns.Add("P1998_15_280", MapCSType("P1998_15_280"));
			dt.Columns.Add("P1998_15_281", MapCSType("P1998_15_281"));
			dt.Columns.Add("P1998_15_282", MapCSType("P1998_15_282"));
			dt.Columns.Add("P1998_15_283", MapCSType("P1998_15_283"));

			Command.Parameters.Clear();

			//محاسبه شرایط جستجو بر اساس پارامترهای ورودی
			StringBuilder fullCondition = new StringBuilder();
			//افزودن شرایط پایه
			if (!string.IsNullOrEmpty(condition))
			{
				// Only companies whose language list contains the current Lang are listed.
				fullCondition.Append(" WHERE P1998_15_193 LIKE '%|" + Lang + "|%' AND ");
				fullCondition.Append("(" + condition + ")");

				ParseCondition(fullCondition, "");
			}
			else
				fullCondition.Append(" WHERE " + MapColumn("P1998_15_193") + " LIKE '%|" + Lang + "|%'");

			//محاسبه ترتیب مرتب سازی بر اساس پارامترهای ورودی
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P1998_15_186") + " DESC";

			//ایجاد دستور جستجوی اطلاعات
			StringBuilder txt = new StringBuilder("SELECT");

			//محاسبه بازه مجازی بر اساس شماره صفحه و تعداد در صفحه
			if (page > 0 && pageSize > 0)
				txt.Append(" TOP " + (page * pageSize));

			txt.Append(" " + MapColumn("P1998_15_185"));
			txt.Append("," + MapColumn("P1998_15_186"));
			txt.Append("," + MapColumn("P1998_15_187", Lang));
			txt.Append("," + MapColumn("P1998_15_189", Lang));
			txt.Append("," + MapColumn("P1998_15_190"));
			txt.Append("," + MapColumn("P1998_15_191"));
			txt.Append("," + MapColumn("P1998_15_192"));
			txt.Append("," + MapColumn("P1998_15_280"));
			txt.Append("," + MapColumn("P1998_15_281"));
			txt.Append("," + MapColumn("P1998_15_282"));
			txt.Append("," + MapColumn("P1998_15_283"));
			txt.Append(" FROM " + MapTable("O1998_15"));

			//محاسبه ترتیب مرتب سازی بر اساس پارامترهای ورودی
			txt.Append(fullCondition + sort);

			//بازیابی اطلاعات جستجو
			Command.CommandText = txt.ToString();
			int rec = 0;
			int selectedrow = 0;

			int startPosition = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 turns paging off and every matching row is returned. A pageSize
				// of 0 returns an empty table, because the loop stops before adding the first row.
				if (pageSize != -1)
				{
					if (rec < startPosition)
					{
						rec++;
						continue;
					}

					if (selectedrow == pageSize) break;
				}

				System.Data.DataRow dr = dt.NewRow();
				int i = 0;
				dr["P1998_15_185"] = DataReader[i++];
				dr["P1998_15_186"] = DataReader[i++];
				dr["P1998_15_187"] = DataReader[i++];
				dr["P1998_15_189"] = DataReader[i++];
				dr["P1998_15_190"] = DataReader[i++];
				dr["P1998_15_191"] = DataReader[i++];
				dr["P1998_15_192"] = DataReader[i++];
				dr["P1998_15_280"] = DataReader[i++];
				dr["P1998_15_281"] = DataReader[i++];
				// As in Get, an empty alias falls back to column 1, the record number.
				dr["P1998_15_282"] = (DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]);
				i++;
				dr["P1998_15_283"] = DataReader[i++];
				dt.Rows.Add(dr);
				selectedrow++;
			}
			DataReader.Close();

			return dt;
		}


		/// <summary>
		/// بازیابی تعداد کمپانی‌ها
		/// </summary>
		/// <param name="condition">شرط جستجو</param>
		public int GetRecordCount(string condition)
		{
			//محاسبه شرایط جستجو بر اساس پارامترهای ورودی
			Command.Parameters.Clear();
			StringBuilder fullCondition = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				// Uses the same language filter as List, so the count matches the listed rows.
				fullCondition.Append(" WHERE P1998_15_193 LIKE '%|" + Lang + "|%' AND ");
				fullCondition.Append("(" + condition + ")");

				ParseCondition(fullCondition, "");
			}
			else
				fullCondition.Append(" WHERE " + MapColumn("P1998_15_193") + " LIKE '%|" + Lang + "|%'");

			//بازیابی اطلاعات جستجو
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_15") + fullCondition;

			// Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		/// <summary>
		/// Explicit interface implementation that forwards to the base class's CheckRight.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get { return base.CheckRight; }
			set { base.CheckRight = value; }
		}
	}
}
