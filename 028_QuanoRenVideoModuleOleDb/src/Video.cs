/*
 * Gives the IVideo operations their column ids in table O1989_10. The constructor hands the Entity
 * base the table, the column lists below and the pairs of flag and order columns. Each other
 * member picks the column for one property and forwards to a base member. The four counters each
 * use one column for both incrementing and reading, and the two Move methods each name one order
 * column. Replace picks by property name between rewriting a reference and rewriting text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using QuanoRen.VideoModule.Dal;

namespace QuanoRen.VideoModule.OleDb
{
    /// <summary>
    /// Videos (O1989_10). P1989_10_199 holds the languages a video is written in (|en|zh|);
    /// P1989_10_200/201 (IsRecommended/IsHeld) stand for the orders P1989_10_190/191 (0: not).
    /// </summary>
    public partial class Video : Entity, IVideo
    {
        // the columns Get and List read, in order; those in LangColumns stand once per language
        private static readonly string[] Columns = {
            "P1989_10_176", "P1989_10_177", "P1989_10_178", "P1989_10_296",
            "P1989_10_179", "P1989_10_205", "P1989_10_297", "P1989_10_298", "P1989_10_299", "P1989_10_300",
            "P1989_10_180", "P1989_10_207", "P1989_10_301", "P1989_10_302", "P1989_10_303", "P1989_10_304",
            "P1989_10_181", "P1989_10_209", "P1989_10_305", "P1989_10_306", "P1989_10_307", "P1989_10_308",
            "P1989_10_182", "P1989_10_183", "P1989_10_184", "P1989_10_185", "P1989_10_186", "P1989_10_187", "P1989_10_188",
            "P1989_10_222", "P1989_10_195", "P1989_10_196",
            "P1989_10_189", "P1989_10_190", "P1989_10_191", "P1989_10_192", "P1989_10_193", "P1989_10_194",
            "P1989_10_197", "P1989_10_198",
            "P1989_10_221", "P1989_10_309", "P1989_10_310", "P1989_10_311", "P1989_10_312",
            "P1989_10_219", "P1989_10_313", "P1989_10_314", "P1989_10_315", "P1989_10_316",
            "P1989_10_211", "P1989_10_317", "P1989_10_318", "P1989_10_319", "P1989_10_320",
            "P1989_10_291", "P1989_10_292", "P1989_10_293", "P1989_10_294", "P1989_10_295",
            "P1989_10_212", "P1989_10_215", "P1989_10_213", "P1989_10_214", "P1989_10_216", "P1989_10_217" };
        /// <summary>
        /// Every id here also appears in Columns. Of these, only P1989_10_178 and P1989_10_222 are
        /// ones that Replace maps with the current Lang.
        /// </summary>
        private static readonly string[] LangColumns = {
            "P1989_10_178", "P1989_10_205", "P1989_10_207", "P1989_10_209", "P1989_10_187",
            "P1989_10_222", "P1989_10_195", "P1989_10_196", "P1989_10_221", "P1989_10_219", "P1989_10_211" };
        // GUID references read as Guid.Empty where none is set
        private static readonly string[] GuidColumns = { "P1989_10_179", "P1989_10_180", "P1989_10_181", "P1989_10_182" };

        /// <summary>
        /// The last argument pairs each flag column with its order column, as the class summary
        /// gives them. The Move methods and the Replace cases spell the same ids as literals, so a
        /// renamed column has to change in each of those places too.
        /// </summary>
        public Video()
            : base("O1989_10", "P1989_10_176", "P1989_10_177", "P1989_10_199", "P1989_10_293", "P1989_10_215", Columns, LangColumns, GuidColumns,
                new string[][] { new string[] { "P1989_10_200", "P1989_10_190" }, new string[] { "P1989_10_201", "P1989_10_191" } })
        {
        }

        /// <summary>
        /// Works on P1989_10_190, the order column paired with P1989_10_200 in the constructor;
        /// from and to go to the base unchanged.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            Move("P1989_10_190", from, to);
        }

        /// <summary>
        /// Works on P1989_10_191, the order column paired with P1989_10_201 in the constructor.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            Move("P1989_10_191", from, to);
        }

        /// <summary>
        /// Each counter's Increment and Get use the same column: P1989_10_189 for hits, 192 for up,
        /// 193 for down and 194 for errors. An Increment and Get pair must stay on matching ids.
        /// </summary>
        public void IncrementHitCount(int id) { Increment("P1989_10_189", id); }

        public void IncrementUp(int id) { Increment("P1989_10_192", id); }

        public void IncrementDown(int id) { Increment("P1989_10_193", id); }

        public void IncrementError(int id) { Increment("P1989_10_194", id); }

        /// <summary>
        /// Reads the column that the matching Increment method above writes.
        /// </summary>
        public int GetHitCount(int id) { return GetCount("P1989_10_189", id); }

        public int GetUp(int id) { return GetCount("P1989_10_192", id); }

        public int GetDown(int id) { return GetCount("P1989_10_193", id); }

        public int GetError(int id) { return GetCount("P1989_10_194", id); }

        public void Replace(string property, string from, string to)
        {
            // A property name that matches no case does nothing. Each reference case passes the
            // video's GUID column (one listed in GuidColumns), a per-language video column and
            // four more video columns. It then passes the referenced table, two of its columns and
            // four of its own columns.
            switch (property)
            {
                case "CategoryID":
                    ReplaceReference("P1989_10_179", "P1989_10_205", new string[] { "P1989_10_297", "P1989_10_298", "P1989_10_299", "P1989_10_300" },
                        "O1989_9", "P1989_9_138", "P1989_9_141", new string[] { "P1989_9_361", "P1989_9_362", "P1989_9_363", "P1989_9_364" }, from, to);
                    break;
                case "RegionID":
                    ReplaceReference("P1989_10_180", "P1989_10_207", new string[] { "P1989_10_301", "P1989_10_302", "P1989_10_303", "P1989_10_304" },
                        "O1989_2", "P1989_2_19", "P1989_2_22", new string[] { "P1989_2_387", "P1989_2_388", "P1989_2_389", "P1989_2_390" }, from, to);
                    break;
                case "LanguageID":
                    ReplaceReference("P1989_10_181", "P1989_10_209", new string[] { "P1989_10_305", "P1989_10_306", "P1989_10_307", "P1989_10_308" },
                        "O1989_3", "P1989_3_26", "P1989_3_28", new string[] { "P1989_3_383", "P1989_3_384", "P1989_3_385", "P1989_3_386" }, from, to);
                    break;
                // Name and Description are per-language columns (both in LangColumns), so
                // MapColumn gets the current Lang. URL, Download, Picture and Thumbnail are not in
                // LangColumns and are mapped without a language.
                case "Name":
                    ReplaceText("P1989_10_178", MapColumn("P1989_10_178", Lang), from, to);
                    break;
                case "Description":
                    ReplaceText("P1989_10_222", MapColumn("P1989_10_222", Lang), from, to);
                    break;
                case "URL":
                    ReplaceText("P1989_10_185", MapColumn("P1989_10_185"), from, to);
                    break;
                case "Download":
                    ReplaceText("P1989_10_186", MapColumn("P1989_10_186"), from, to);
                    break;
                case "Picture":
                    ReplaceText("P1989_10_183", MapColumn("P1989_10_183"), from, to);
                    break;
                case "Thumbnail":
                    ReplaceText("P1989_10_184", MapColumn("P1989_10_184"), from, to);
                    break;
            }
        }

        #region IDalBase

        /// <summary>
        /// An explicit IDalBase implementation: reads and writes go straight to the base CheckRight
        /// property.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }

        #endregion
    }
}
