/*
 * Keeps albums in table O1989_6 through the Entity base, which receives the table, key columns and
 * column lists from the constructor. The class also keeps the video table O1989_10 in step with
 * its albums. Each video row holds five pipe-separated lists, read in parallel by position, that
 * name its albums by page ID or inner ID together with their details. Modify and Delete first run
 * UpdateVideos, which loads every video whose ID list holds the album, rebuilds all five lists
 * with the album's entry changed or dropped, and writes them back before the base call. The
 * remaining members pass fixed column ids to the helpers Move, Increment, GetCount,
 * ReplaceReference and ReplaceText.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using QuanoRen.VideoModule.Dal;

namespace QuanoRen.VideoModule.OleDb
{
    /// <summary>
    /// Albums (O1989_6). P1989_6_119 holds the languages an album is written in (|en|zh|);
    /// P1989_6_120/121 (IsRecommended/IsHeld) stand for the orders P1989_6_111/112 (0: not).
    /// As Person does, a renamed or deleted album is renamed in or taken out of the videos' album lists.
    /// </summary>
    public partial class Album : Entity, IAlbum
    {
        // the columns Get and List read, in order; those in LangColumns stand once per language
        private static readonly string[] Columns = {
            "P1989_6_95", "P1989_6_96", "P1989_6_97", "P1989_6_397",
            "P1989_6_98", "P1989_6_125", "P1989_6_337", "P1989_6_338", "P1989_6_339", "P1989_6_340",
            "P1989_6_99", "P1989_6_127", "P1989_6_341", "P1989_6_342", "P1989_6_343", "P1989_6_344",
            "P1989_6_100", "P1989_6_129", "P1989_6_345", "P1989_6_346", "P1989_6_347", "P1989_6_348",
            "P1989_6_101", "P1989_6_131", "P1989_6_349", "P1989_6_350", "P1989_6_351", "P1989_6_352",
            "P1989_6_102", "P1989_6_103", "P1989_6_104", "P1989_6_105", "P1989_6_115", "P1989_6_116",
            "P1989_6_110", "P1989_6_111", "P1989_6_112", "P1989_6_113", "P1989_6_114", "P1989_6_117", "P1989_6_118",
            "P1989_6_133", "P1989_6_357", "P1989_6_358", "P1989_6_359", "P1989_6_360",
            "P1989_6_135", "P1989_6_353", "P1989_6_354", "P1989_6_355", "P1989_6_356",
            "P1989_6_332", "P1989_6_333", "P1989_6_334", "P1989_6_335", "P1989_6_336",
            "P1989_6_136", "P1989_6_108", "P1989_6_106", "P1989_6_107", "P1989_6_109", "P1989_6_137" };
        /// <summary>
        /// Every id here also appears in Columns.
        /// </summary>
        private static readonly string[] LangColumns = {
            "P1989_6_97", "P1989_6_125", "P1989_6_127", "P1989_6_129", "P1989_6_131", "P1989_6_103",
            "P1989_6_115", "P1989_6_116", "P1989_6_133", "P1989_6_135" };
        // GUID references read as Guid.Empty where none is set
        private static readonly string[] GuidColumns = { "P1989_6_98", "P1989_6_99", "P1989_6_100", "P1989_6_101" };
        // the album's name and page settings, and the videos' lists that hold them
        private static readonly string[] Own = { "P1989_6_97", "P1989_6_332", "P1989_6_333", "P1989_6_334", "P1989_6_335" };
        /// <summary>
        /// Parallel to Own by index, so Own[k] is written into Lists[k]. Index 3 pairs the page ID
        /// P1989_6_334 with P1989_10_311, the list that UpdateVideos searches and aligns the other
        /// lists to. Index 0 is the only one mapped with Lang.
        /// </summary>
        private static readonly string[] Lists = { "P1989_10_221", "P1989_10_309", "P1989_10_310", "P1989_10_311", "P1989_10_312" };

        /// <summary>
        /// P1989_6_334, passed here, is also the column that UpdateVideos reads for the page ID.
        /// </summary>
        public Album()
            : base("O1989_6", "P1989_6_95", "P1989_6_96", "P1989_6_119", "P1989_6_334", "P1989_6_108", Columns, LangColumns, GuidColumns,
                new string[][] { new string[] { "P1989_6_120", "P1989_6_111" }, new string[] { "P1989_6_121", "P1989_6_112" } })
        {
        }

        /// <summary>Renames the album in the videos' lists (changes), or takes it out of them (null).</summary>
        private void UpdateVideos(int id, Dictionary<string, object> changes)
        {
            // On Modify, changes that touch none of the five Own keys leave the videos alone. The
            // name key carries Lang, for example "P1989_6_97en" when Lang is "en". Delete passes
            // null, so it always goes on.
            if (changes != null && !changes.ContainsKey(Own[0] + Lang) && !changes.ContainsKey(Own[1]) && !changes.ContainsKey(Own[2])
                && !changes.ContainsKey(Own[3]) && !changes.ContainsKey(Own[4]))
                return;

            // a list holds the album's page ID, or its inner ID where it has none
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_6_96", MapType("P1989_6_96")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1989_6_334") + " FROM " + MapTable("O1989_6") + " WHERE " + MapColumn("P1989_6_96") + "=?";
            object o = Command.ExecuteScalar();
            // Null, DBNull and an empty string all fall back to the inner ID, so album 7 with no
            // page ID is looked for as "7".
            string value = o == null || o == DBNull.Value || o.ToString() == "" ? id.ToString() : o.ToString();

            string[] mapped = new string[Lists.Length];
            for (int k = 0; k < Lists.Length; k++)
                mapped[k] = k == 0 ? MapColumn(Lists[k], Lang) : MapColumn(Lists[k]);

            Command.Parameters.Clear();
            // The pattern finds "7" only as a whole item, so "|3|7|" matches but "|17|" does not.
            Command.Parameters.Add("@P1989_10_311", MapType("P1989_10_311")).Value = "%|" + value + "|%";
            OleDbDataAdapter oda = new OleDbDataAdapter();
            oda.SelectCommand = Command;
            DataTable dt = new DataTable();
            // Column 0 is the video key and columns 1 to 5 are the lists in Lists order, hence
            // dr[k + 1] below.
            Command.CommandText = "SELECT " + MapColumn("P1989_10_177") + "," + string.Join(",", mapped) + " FROM " + MapTable("O1989_10") +
                                  " WHERE " + MapColumn("P1989_10_311") + " LIKE ?";
            oda.Fill(dt);

            foreach (DataRow dr in dt.Rows)
            {
                string[][] values = new string[Lists.Length][];
                for (int k = 0; k < Lists.Length; k++)
                    values[k] = dr[k + 1].ToString().Split('|');
                string[] ids = values[3];
                StringBuilder[] lists = new StringBuilder[Lists.Length];
                for (int k = 0; k < Lists.Length; k++)
                    lists[k] = new StringBuilder("|");
                bool any = false;
                // Position i in every list belongs to the same album as ids[i]. A list shorter
                // than ids contributes an empty item, so the lists stay aligned.
                for (int i = 1; i < ids.Length - 1; i++)
                {
                    bool self = ids[i] == value;
                    // Delete drops the album's entry. Modify keeps it, taking each part from
                    // changes where present and from the old value otherwise. changes is read only
                    // when self is true, and it cannot then be null, because the null case has
                    // already continued here.
                    if (self && changes == null)
                        continue;
                    any = true;
                    for (int k = 0; k < Lists.Length; k++)
                    {
                        string key = k == 0 ? Own[k] + Lang : Own[k];
                        string v = i < values[k].Length ? values[k][i] : "";
                        lists[k].Append((self && changes.ContainsKey(key) ? Convert.ToString(changes[key]) : v) + "|");
                    }
                }

                Command.Parameters.Clear();
                StringBuilder sets = new StringBuilder();
                for (int k = 0; k < Lists.Length; k++)
                {
                    if (k > 0) sets.Append(",");
                    sets.Append(mapped[k] + "=?");
                    // If no entry is left, as with "|7|" after deleting album 7, all five lists
                    // become NULL rather than "|".
                    Command.Parameters.Add("@" + Lists[k], MapType(Lists[k])).Value = any ? (object)lists[k].ToString() : DBNull.Value;
                }
                // The key is bound last because OleDb fills ? placeholders by position, and the
                // WHERE's ? follows the five in SET.
                Command.Parameters.Add("@P1989_10_177", MapType("P1989_10_177")).Value = dr[0];
                Command.CommandText = "UPDATE " + MapTable("O1989_10") + " SET " + sets + " WHERE " + MapColumn("P1989_10_177") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        public override void Modify(int id, Dictionary<string, object> changes)
        {
            // UpdateVideos finds the lists by the stored page ID, so it runs first, while that
            // column still holds the value the lists were built with.
            UpdateVideos(id, changes);
            base.Modify(id, changes);
        }

        public override void Delete(int id)
        {
            // Runs before the row is deleted: afterwards the page-ID query would find nothing, and
            // UpdateVideos would look for the inner ID instead.
            UpdateVideos(id, null);
            base.Delete(id);
        }

        /// <summary>
        /// P1989_6_111 and P1989_6_112 are the same order columns that the constructor pairs with
        /// P1989_6_120 and P1989_6_121.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            Move("P1989_6_111", from, to);
        }

        public void MoveHold(int from, int to)
        {
            Move("P1989_6_112", from, to);
        }

        /// <summary>
        /// Each Get reads the column its Increment updates: P1989_6_110 for HitCount, P1989_6_113
        /// for Up and P1989_6_114 for Down.
        /// </summary>
        public void IncrementHitCount(int id) { Increment("P1989_6_110", id); }

        public void IncrementUp(int id) { Increment("P1989_6_113", id); }

        public void IncrementDown(int id) { Increment("P1989_6_114", id); }

        public int GetHitCount(int id) { return GetCount("P1989_6_110", id); }

        public int GetUp(int id) { return GetCount("P1989_6_113", id); }

        public int GetDown(int id) { return GetCount("P1989_6_114", id); }

        public void Replace(string property, string from, string to)
        {
            // A property name not listed here matches no case and changes nothing.
            switch (property)
            {
                // Each reference case passes the album's GUID column from GuidColumns, its
                // per-language column from LangColumns and four more album columns, then the
                // referenced table and its columns, in the same order for all four cases.
                case "CategoryID":
                    ReplaceReference("P1989_6_98", "P1989_6_125", new string[] { "P1989_6_337", "P1989_6_338", "P1989_6_339", "P1989_6_340" },
                        "O1989_14", "P1989_14_223", "P1989_14_226", new string[] { "P1989_14_368", "P1989_14_369", "P1989_14_370", "P1989_14_371" }, from, to);
                    break;
                case "RegionID":
                    ReplaceReference("P1989_6_99", "P1989_6_127", new string[] { "P1989_6_341", "P1989_6_342", "P1989_6_343", "P1989_6_344" },
                        "O1989_2", "P1989_2_19", "P1989_2_22", new string[] { "P1989_2_387", "P1989_2_388", "P1989_2_389", "P1989_2_390" }, from, to);
                    break;
                case "LanguageID":
                    ReplaceReference("P1989_6_100", "P1989_6_129", new string[] { "P1989_6_345", "P1989_6_346", "P1989_6_347", "P1989_6_348" },
                        "O1989_3", "P1989_3_26", "P1989_3_28", new string[] { "P1989_3_383", "P1989_3_384", "P1989_3_385", "P1989_3_386" }, from, to);
                    break;
                case "CompanyID":
                    ReplaceReference("P1989_6_101", "P1989_6_131", new string[] { "P1989_6_349", "P1989_6_350", "P1989_6_351", "P1989_6_352" },
                        "O1989_16", "P1989_16_242", "P1989_16_244", new string[] { "P1989_16_379", "P1989_16_380", "P1989_16_381", "P1989_16_382" }, from, to);
                    break;
                // Name and Description are per-language columns, so they are mapped with Lang;
                // Picture and Thumbnail are not.
                case "Name":
                    ReplaceText("P1989_6_97", MapColumn("P1989_6_97", Lang), from, to);
                    break;
                case "Description":
                    ReplaceText("P1989_6_103", MapColumn("P1989_6_103", Lang), from, to);
                    break;
                case "Picture":
                    ReplaceText("P1989_6_104", MapColumn("P1989_6_104"), from, to);
                    break;
                case "Thumbnail":
                    ReplaceText("P1989_6_105", MapColumn("P1989_6_105"), from, to);
                    break;
            }
        }
    }
}
