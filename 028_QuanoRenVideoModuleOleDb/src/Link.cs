/*
 * Reads and writes a table of links between an owner and another entity, each link holding its own
 * GUID and inner ID and the GUIDs of both ends, with all names given by the nested Video and Album
 * classes below. List and GetRecordCount join the link table (st) to the other entity's table (t)
 * on the other end's GUID, adding the other entity's name in the current Lang and its page
 * settings; FilterList groups the same join by the other entity and counts its links. Both list
 * methods build their SQL and hand row reading to Fill, whose callbacks use ReadOther. Every
 * method that runs SQL clears the shared Command's parameters before executing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;

namespace QuanoRen.VideoModule.OleDb
{
    /// <summary>
    /// A link table between an owner (video, album) and another entity (tag, person, album), after
    /// Person.Tag: List joins the other entity's name and page settings, FilterList groups the links
    /// by the other entity with its use count (UsedTimes).
    /// </summary>
    public abstract class Link : OleDbBase
    {
        /// <summary>
        /// _owner and _other name the link table's two GUID columns; _other is joined to _otherGuid
        /// in the other table.
        /// </summary>
        private readonly string _table, _guid, _id, _owner, _other;
        /// <summary>
        /// _otherID, _otherName and _otherHitCount name columns of the other table that are read
        /// into the results.
        /// </summary>
        private readonly string _otherTable, _otherGuid, _otherID, _otherName, _otherHitCount;
        /// <summary>
        /// Page-setting columns of the other table; FilterList's sort positions assume four of
        /// them, and the third falls back to the other ID when NULL.
        /// </summary>
        private readonly string[] _otherPage;

        protected Link(string table, string guid, string id, string owner, string other,
            string otherTable, string otherGuid, string otherID, string otherName, string otherHitCount, string[] otherPage)
        {
            _table = table; _guid = guid; _id = id; _owner = owner; _other = other;
            _otherTable = otherTable; _otherGuid = otherGuid; _otherID = otherID; _otherName = otherName;
            _otherHitCount = otherHitCount; _otherPage = otherPage;
        }

        /// <summary>
        /// Returns 0 for a GUID with no link row.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + _guid, MapType(_guid)).Value = guid;
            Command.CommandText = "SELECT " + MapColumn(_id) + " FROM " + MapTable(_table) + " WHERE " + MapColumn(_guid) + "=?";
            object o = Command.ExecuteScalar();
            if (o == null)
                return 0;
            return (int)o;
        }

        /// <summary>
        /// Guid.Empty stands for an ID with no link row.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + _id, MapType(_id)).Value = id;
            Command.CommandText = "SELECT " + MapColumn(_guid) + " FROM " + MapTable(_table) + " WHERE " + MapColumn(_id) + "=?";
            object o = Command.ExecuteScalar();
            if (o == null)
                return Guid.Empty;
            return (Guid)o;
        }

        /// <summary>
        /// A Guid looks the link up by its GUID, any other value by inner ID; null means no row,
        /// and the dictionary holds the four link columns only.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            string key = id is Guid ? _guid : _id;
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + key, MapType(key)).Value = id;
            Command.CommandText = "SELECT TOP 1 " + MapColumn(_guid) + "," + MapColumn(_id) + "," + MapColumn(_owner) + "," + MapColumn(_other) +
                                  " FROM " + MapTable(_table) + " WHERE " + MapColumn(key) + "=?";
            DataReader = Command.ExecuteReader();
            if (!DataReader.Read())
            {
                DataReader.Close();
                return null;
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item[_guid] = DataReader[0];
            item[_id] = DataReader[1];
            item[_owner] = DataReader[2];
            item[_other] = DataReader[3];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// The item is inserted as given; unlike Entity.Add, no language or order columns are
        /// added.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            StringBuilder ids = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(ids, values, item);
            Command.CommandText = "INSERT INTO " + MapTable(_table) + "(" + ids + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Links are added and deleted, never edited: every call throws.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            throw new NotSupportedException();
        }

        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + _id, MapType(_id)).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable(_table) + " WHERE " + MapColumn(_id) + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes every row joining this owner to this other entity, duplicates included, and does
        /// nothing when none exists.
        /// </summary>
        public void Delete(Guid ownerID, Guid otherID)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + _owner, MapType(_owner)).Value = ownerID;
            Command.Parameters.Add("@" + _other, MapType(_other)).Value = otherID;
            Command.CommandText = "DELETE FROM " + MapTable(_table) + " WHERE " + MapColumn(_owner) + "=? AND " + MapColumn(_other) + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Builds the other entity's columns under alias t: the name in the current Lang followed
        /// by each page setting, the order ReadOther reads them in.
        /// </summary>
        private string OtherColumns()
        {
            StringBuilder sb = new StringBuilder("t." + MapColumn(_otherName, Lang));
            foreach (string column in _otherPage)
                sb.Append(",t." + MapColumn(column));
            return sb.ToString();
        }

        /// <summary>Reads the other entity's name and page settings from the reader at i (the page ID falls back to the inner ID at idIndex).</summary>
        private int ReadOther(DataRow dr, int i, int idIndex)
        {
            dr[_otherName] = DataReader[i++];
            for (int p = 0; p < _otherPage.Length; p++, i++)
                dr[_otherPage[p]] = p == 2 && DataReader[i] == DBNull.Value ? DataReader[idIndex] : DataReader[i];
            return i;
        }

        /// <summary>
        /// Adds table columns in the same order as OtherColumns selects them.
        /// </summary>
        private void AddOtherColumns(DataTable dt)
        {
            dt.Columns.Add(_otherName, MapCSType(_otherName));
            foreach (string column in _otherPage)
                dt.Columns.Add(column, MapCSType(column));
        }

        /// <summary>
        /// Runs Command and keeps one page of rows: TOP in the SQL limits the read to page*pageSize
        /// rows and the first (page-1)*pageSize are skipped here, so page 2 of 25 reads 50 and
        /// keeps rows 26 to 50. With page or pageSize at 0 or less every row is kept. read fills
        /// each new row from the current reader position.
        /// </summary>
        private void Fill(DataTable dt, int page, int pageSize, Action<DataRow> read)
        {
            int aCount = 0;
            int count = 0;
            int start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (page > 0 && pageSize > 0)
                {
                    if (aCount < start)
                    {
                        aCount++;
                        continue;
                    }
                    if (count == pageSize) break;
                }
                DataRow dr = dt.NewRow();
                read(dr);
                dt.Rows.Add(dr);
                count++;
            }
            DataReader.Close();
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Table columns follow the SELECT order, so the first four can be copied by index in
            // the callback.
            DataTable dt = new DataTable();
            dt.Columns.Add(_guid, MapCSType(_guid));
            dt.Columns.Add(_id, MapCSType(_id));
            dt.Columns.Add(_owner, MapCSType(_owner));
            dt.Columns.Add(_other, MapCSType(_other));
            AddOtherColumns(dt);
            dt.Columns.Add(_otherID, MapCSType(_otherID));

            Command.Parameters.Clear();
            StringBuilder _condition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                _condition.Append(" WHERE " + condition);
                ParseCondition(_condition, "st");
            }
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "st");
            else
                sort = " ORDER BY st." + MapColumn(_id) + " DESC";

            StringBuilder sb = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page * pageSize));
            sb.Append(" st." + MapColumn(_guid) + ",st." + MapColumn(_id) + ",st." + MapColumn(_owner) + ",st." + MapColumn(_other));
            sb.Append("," + OtherColumns() + ",t." + MapColumn(_otherID));
            sb.Append(" FROM " + MapTable(_table) + " AS st INNER JOIN " + MapTable(_otherTable) + " AS t ON t." + MapColumn(_otherGuid) + "=st." + MapColumn(_other));
            sb.Append(_condition + sort);
            Command.CommandText = sb.ToString();

            // Reader positions: 0 to 3 the link columns, 4 the name, then the page settings, then
            // the other ID; with four page settings last is 9.
            int last = 5 + _otherPage.Length;
            Fill(dt, page, pageSize, dr =>
            {
                for (int i = 0; i < 4; i++)
                    dr[i] = DataReader[i];
                ReadOther(dr, 4, last);
                dr[_otherID] = DataReader[last];
            });
            return dt;
        }

        /// <summary>
        /// Counts with the same join and condition as List, so links whose other entity is missing
        /// are left out of both.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder _condition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                _condition.Append(" WHERE " + condition);
                ParseCondition(_condition, "st");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable(_table) + " AS st INNER JOIN " + MapTable(_otherTable) + " AS t ON t." +
                                  MapColumn(_otherGuid) + "=st." + MapColumn(_other) + _condition;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Lists each linked other entity once, with its hit count and its number of links as
        /// UsedTimes. A sort names columns and UsedTimes and HitCount are rewritten to their
        /// positions, so "UsedTimes DESC" becomes "8 DESC"; without one, the most used come first.
        /// Paging works as in List, through Fill.
        /// </summary>
        public DataTable FilterList(int page, int pageSize, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(_otherGuid, MapCSType(_otherGuid));
            AddOtherColumns(dt);
            dt.Columns.Add(_otherHitCount, MapCSType(_otherHitCount));
            dt.Columns.Add("UsedTimes", typeof(int));
            dt.Columns.Add(_otherID, MapCSType(_otherID));

            // columns by position: 1 guid, 2 name, 3-6 page settings, 7 hit count, 8 used times
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + sort.Replace("UsedTimes", "8").Replace("HitCount", "7");
            else
                sort = " ORDER BY 8 DESC";

            string columns = "t." + MapColumn(_otherGuid) + "," + OtherColumns() + ",t." + MapColumn(_otherHitCount);
            StringBuilder sb = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page * pageSize));
            // COUNT(*) counts the link rows in each group.
            sb.Append(" " + columns + ",COUNT(*),t." + MapColumn(_otherID));
            sb.Append(" FROM " + MapTable(_table) + " AS st INNER JOIN " + MapTable(_otherTable) + " AS t ON t." + MapColumn(_otherGuid) + "=st." + MapColumn(_other));
            // The GROUP BY repeats every selected column except the count, so each other entity
            // forms one group.
            sb.Append(" GROUP BY " + columns + ",t." + MapColumn(_otherID) + sort);
            Command.CommandText = sb.ToString();
            Command.Parameters.Clear();

            // Reader positions: 0 GUID, 1 name, 2 to 5 page settings, 6 hit count, 7 count, 8
            // other ID; with four page settings last is 8, the fallback source for the third one.
            int last = _otherPage.Length + 4;
            Fill(dt, page, pageSize, dr =>
            {
                dr[_otherGuid] = DataReader[0];
                int i = ReadOther(dr, 1, last);
                dr[_otherHitCount] = DataReader[i++];
                dr["UsedTimes"] = Convert.ToInt32(DataReader[i++]);
                dr[_otherID] = DataReader[i];
            });
            return dt;
        }

        /// <summary>
        /// Counts distinct other-entity GUIDs in the link table alone, without the join, and takes
        /// no paging.
        /// </summary>
        public int GetFilterRecordCount()
        {
            Command.Parameters.Clear();
            Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn(_other) + " FROM " + MapTable(_table) + ")";
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }

    public partial class Video
    {
        /// <summary>
        /// Arguments in order: link table, link GUID, link inner ID, owner, other, then the other
        /// table with its GUID, ID, name, hit count and four page settings.
        /// </summary>
        public class Tag : Link, QuanoRen.VideoModule.Dal.Video.ITag
        {
            public Tag()
                : base("O1989_11", "P1989_11_152", "P1989_11_153", "P1989_11_154", "P1989_11_155",
                    "O1989_15", "P1989_15_237", "P1989_15_238", "P1989_15_239", "P1989_15_240",
                    new string[] { "P1989_15_375", "P1989_15_376", "P1989_15_377", "P1989_15_378" })
            {
            }
        }

        public class Person : Link, QuanoRen.VideoModule.Dal.Video.IPerson
        {
            public Person()
                : base("O1989_12", "P1989_12_160", "P1989_12_161", "P1989_12_162", "P1989_12_163",
                    "O1989_5", "P1989_5_34", "P1989_5_35", "P1989_5_39", "P1989_5_48",
                    new string[] { "P1989_5_317", "P1989_5_318", "P1989_5_319", "P1989_5_320" })
            {
            }
        }

        public class Album : Link, QuanoRen.VideoModule.Dal.Video.IAlbum
        {
            public Album()
                : base("O1989_13", "P1989_13_168", "P1989_13_169", "P1989_13_170", "P1989_13_171",
                    "O1989_6", "P1989_6_95", "P1989_6_96", "P1989_6_97", "P1989_6_110",
                    new string[] { "P1989_6_332", "P1989_6_333", "P1989_6_334", "P1989_6_335" })
            {
            }
        }
    }

    public partial class Album
    {
        public class Tag : Link, QuanoRen.VideoModule.Dal.Album.ITag
        {
            /// <summary>
            /// The other-side arguments are the same as Video.Tag's, so both join the same other
            /// table.
            /// </summary>
            public Tag()
                : base("O1989_7", "P1989_7_79", "P1989_7_80", "P1989_7_81", "P1989_7_82",
                    "O1989_15", "P1989_15_237", "P1989_15_238", "P1989_15_239", "P1989_15_240",
                    new string[] { "P1989_15_375", "P1989_15_376", "P1989_15_377", "P1989_15_378" })
            {
            }
        }

        public class Person : Link, QuanoRen.VideoModule.Dal.Album.IPerson
        {
            /// <summary>
            /// The other-side arguments are the same as Video.Person's.
            /// </summary>
            public Person()
                : base("O1989_8", "P1989_8_87", "P1989_8_88", "P1989_8_89", "P1989_8_90",
                    "O1989_5", "P1989_5_34", "P1989_5_35", "P1989_5_39", "P1989_5_48",
                    new string[] { "P1989_5_317", "P1989_5_318", "P1989_5_319", "P1989_5_320" })
            {
            }
        }
    }
}
