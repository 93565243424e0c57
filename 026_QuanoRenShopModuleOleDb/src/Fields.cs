// The column and table ids that Return.cs names by constant: each constant holds the id in its name.
namespace QuanoRen.ShopModule.OleDb
{
    /// <summary>
    /// The values are const, so the compiler copies each one into the code that uses it. Because
    /// the class is internal, every such use is in this assembly and is rebuilt with it.
    /// </summary>
    internal static class Fields
    {
        /// <summary>
        /// Elsewhere in this program, a P id's middle number matches the O table it is read from,
        /// as P2218_12_* goes with O2218_12. By that pattern, these constants go with O1896_13.
        /// </summary>
        public const string F1896_13_155_CID = "P1896_13_155";
        public const string F1896_13_157_Name = "P1896_13_157";
        public const string F1896_13_158_Family = "P1896_13_158";
        /// <summary>
        /// The O1896_21 group, whose last numbers run from 349 to 368 without a gap.
        /// </summary>
        public const string F1896_21_349_Guid = "P1896_21_349";
        public const string F1896_21_350_ID = "P1896_21_350";
        public const string F1896_21_351_CID = "P1896_21_351";
        public const string F1896_21_352_Date = "P1896_21_352";
        public const string F1896_21_353_Status = "P1896_21_353";
        public const string F1896_21_354_Reason = "P1896_21_354";
        public const string F1896_21_355_Comment = "P1896_21_355";
        public const string F1896_21_356_Number = "P1896_21_356";
        public const string F1896_21_357_Courier = "P1896_21_357";
        public const string F1896_21_358_CourierNo = "P1896_21_358";
        public const string F1896_21_359_Postage = "P1896_21_359";
        public const string F1896_21_360_Discount = "P1896_21_360";
        public const string F1896_21_361_Total = "P1896_21_361";
        public const string F1896_21_362_IP = "P1896_21_362";
        public const string F1896_21_363_Opinion = "P1896_21_363";
        public const string F1896_21_364_Action = "P1896_21_364";
        public const string F1896_21_365_Resend = "P1896_21_365";
        public const string F1896_21_366_Lang = "P1896_21_366";
        public const string F1896_21_367_Name = "P1896_21_367";
        public const string F1896_21_368_Family = "P1896_21_368";
        /// <summary>
        /// The O1896_35 group continues the numbering at 369, so the last number does not restart
        /// for each table.
        /// </summary>
        public const string F1896_35_369_Guid = "P1896_35_369";
        public const string F1896_35_370_ID = "P1896_35_370";
        public const string F1896_35_371_ReturnID = "P1896_35_371";
        public const string F1896_35_372_BID = "P1896_35_372";
        public const string F1896_35_373_Quantity = "P1896_35_373";
        public const string F1896_35_374_Reason = "P1896_35_374";
        public const string F1896_35_375_Lang = "P1896_35_375";
    }

    /// <summary>
    /// Table ids, one for each group of field constants above.
    /// </summary>
    internal static class Tables
    {
        public const string O1896_13 = "O1896_13";
        public const string O1896_21 = "O1896_21";
        public const string O1896_35 = "O1896_35";
    }
}
