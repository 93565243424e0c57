using System.Data.OleDb;
namespace QuanoRen.MovieModule.OleDb
{
    using QuanoRen.MovieModule.Dal;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using System.Text.RegularExpressions;

    public class Tag : OleDbBase, ITag, IDalBase
    {
        public int GetInnerIDFromGuid(Guid guid)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_180", base.MapType("P1998_14_180")).Value = guid;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1998_14_181") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_180") + "=?";
            object obj2 = base.Command.ExecuteScalar();
            if (obj2 == null)
            {
                return 0;
            }
            return (int) obj2;
        }

        public Guid GetGuidFromInnerID(object id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1998_14_180") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=?";
            object obj2 = base.Command.ExecuteScalar();
            if (obj2 == null)
            {
                return Guid.Empty;
            }
            return (Guid) obj2;
        }

        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            StringBuilder builder = new StringBuilder("SELECT TOP 1");
            builder.Append(" " + base.MapColumn("P1998_14_180"));
            builder.Append("," + base.MapColumn("P1998_14_181"));
            builder.Append("," + base.MapColumn("P1998_14_182", base.Lang));
            builder.Append("," + base.MapColumn("P1998_14_183"));
            builder.Append("," + base.MapColumn("P1998_14_276"));
            builder.Append("," + base.MapColumn("P1998_14_277"));
            builder.Append("," + base.MapColumn("P1998_14_278"));
            builder.Append("," + base.MapColumn("P1998_14_279"));
            builder.Append(" FROM " + base.MapTable("O1998_14"));
            bool found = false;
            if (id is string)
            {
                base.Command.CommandText = builder + " WHERE " + base.MapColumn("P1998_14_278") + "=?";
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1998_14_278", base.MapType("P1998_14_278")).Value = id;
                base.DataReader = base.Command.ExecuteReader();
                found = base.DataReader.HasRows;
                if (!found)
                {
                    base.DataReader.Close();
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        return null;
                    }
                }
            }
            if (!found)
            {
                if (id is System.Guid)
                {
                    builder.Append(" WHERE " + base.MapColumn("P1998_14_180") + "=?");
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1998_14_180", base.MapType("P1998_14_180")).Value = id;
                }
                else
                {
                    builder.Append(" WHERE " + base.MapColumn("P1998_14_181") + "=?");
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
                }
                base.Command.CommandText = builder.ToString();
                base.DataReader = base.Command.ExecuteReader();
                if (!base.DataReader.HasRows)
                {
                    base.DataReader.Close();
                    return null;
                }
            }
            base.DataReader.Read();
            int num = 0;
            dictionary["P1998_14_180"] = base.DataReader[num++];
            dictionary["P1998_14_181"] = base.DataReader[num++];
            dictionary["P1998_14_182"] = base.DataReader[num++];
            dictionary["P1998_14_183"] = base.DataReader[num++];
            dictionary["P1998_14_276"] = base.DataReader[num++];
            dictionary["P1998_14_277"] = base.DataReader[num++];
            dictionary["P1998_14_278"] = (base.DataReader[num] == DBNull.Value) ? base.DataReader[1] : base.DataReader[num];
            num++;
            dictionary["P1998_14_279"] = base.DataReader[num++];
            base.DataReader.Close();
            return dictionary;
        }

        public void Add(Dictionary<string, object> item)
        {
            base.Command.Parameters.Clear();
            item.Add("P1998_14_184", "|" + base.Lang + "|");
            StringBuilder fields = new StringBuilder();
            StringBuilder args = new StringBuilder();
            base.PrepareParameters(fields, args, item);
            base.Command.CommandText = "INSERT INTO " + base.MapTable("O1998_14") + "(" + fields + ") VALUES(" + args + ")";
            base.Command.ExecuteNonQuery();
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            for (int num = 0; num < 2; num++)
            {
                base.Command.Parameters.Clear();
                string str = null;
                string str2 = null;
                string str3 = null;
                if (num == 0)
                {
                    str2 = base.MapColumn("P1998_8_127") + "," + base.MapColumn("P1998_8_250");
                    if (changes.ContainsKey("P1998_14_182" + base.Lang))
                    {
                        base.Command.Parameters.Add("@P1998_8_162", base.MapType("P1998_8_162")).Value = changes["P1998_14_182" + base.Lang];
                        str2 = str2 + "," + base.MapColumn("P1998_8_162", base.Lang);
                        str = base.MapColumn("P1998_8_162", base.Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_276"))
                    {
                        base.Command.Parameters.Add("@P1998_8_248", base.MapType("P1998_8_248")).Value = changes["P1998_14_276"];
                        str2 = str2 + "," + base.MapColumn("P1998_8_248");
                        if (str != null)
                        {
                            str = str + ",";
                        }
                        str = str + base.MapColumn("P1998_8_248") + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_277"))
                    {
                        base.Command.Parameters.Add("@P1998_8_249", base.MapType("P1998_8_249")).Value = changes["P1998_14_277"];
                        str2 = str2 + "," + base.MapColumn("P1998_8_249");
                        if (str != null)
                        {
                            str = str + ",";
                        }
                        str = str + base.MapColumn("P1998_8_249") + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_278"))
                    {
                        base.Command.Parameters.Add("@P1998_8_250", base.MapType("P1998_8_250")).Value = changes["P1998_14_278"];
                        if (str != null)
                        {
                            str = str + ",";
                        }
                        str = str + base.MapColumn("P1998_8_250") + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_279"))
                    {
                        base.Command.Parameters.Add("@P1998_8_251", base.MapType("P1998_8_251")).Value = changes["P1998_14_279"];
                        str2 = str2 + "," + base.MapColumn("P1998_8_251");
                        if (str != null)
                        {
                            str = str + ",";
                        }
                        str = str + base.MapColumn("P1998_8_251") + "=?";
                    }
                    if (base.Command.Parameters.Count > 0)
                    {
                        base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P1998_14_278") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=" + id;
                        string str4 = Convert.ToString(base.Command.ExecuteScalar());
                        if (str4 == "")
                        {
                            str4 = id.ToString();
                        }
                        OleDbDataAdapter adapter = new OleDbDataAdapter();
                        adapter.SelectCommand = base.Command;
                        DataTable table = new DataTable();
                        base.Command.CommandText = "SELECT " + str2 + " FROM " + base.MapTable("O1998_8") + " WHERE " + base.MapColumn("P1998_8_250") + " LIKE '%|" + str4.Replace("'", "''") + "|%'";
                        adapter.Fill(table);
                        base.Command.Parameters.Add("@P1998_8_127", base.MapType("P1998_8_127"));
                        foreach (DataRow row in table.Rows)
                        {
                            int index = 0;
                            str3 = null;
                            string[] strArray = null;
                            strArray = row[1].ToString().Split(new char[] { '|' });
                            for (int i = 1; i < (strArray.Length - 1); i++)
                            {
                                if (strArray[i] == str4)
                                {
                                    index = i;
                                }
                                if (str3 == null)
                                {
                                    str3 = "|";
                                }
                                if ((index == i) && changes.ContainsKey("P1998_14_278"))
                                {
                                    str3 = str3 + changes["P1998_14_278"] + "|";
                                }
                                else
                                {
                                    str3 = str3 + strArray[i] + "|";
                                }
                            }
                            if (changes.ContainsKey("P1998_14_278"))
                            {
                                base.Command.Parameters["@P1998_8_250"].Value = str3;
                            }
                            if (changes.ContainsKey("P1998_14_182" + base.Lang))
                            {
                                str3 = null;
                                strArray = row[base.MapColumn("P1998_8_162", base.Lang).TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                for (int j = 1; j < (strArray.Length - 1); j++)
                                {
                                    if (str3 == null)
                                    {
                                        str3 = "|";
                                    }
                                    if (index == j)
                                    {
                                        str3 = str3 + changes["P1998_14_182" + base.Lang] + "|";
                                    }
                                    else
                                    {
                                        str3 = str3 + strArray[j] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_8_162"].Value = str3;
                            }
                            if (changes.ContainsKey("P1998_14_276"))
                            {
                                str3 = null;
                                strArray = row[base.MapColumn("P1998_8_248").TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                for (int k = 1; k < (strArray.Length - 1); k++)
                                {
                                    if (str3 == null)
                                    {
                                        str3 = "|";
                                    }
                                    if (index == k)
                                    {
                                        str3 = str3 + changes["P1998_14_276"] + "|";
                                    }
                                    else
                                    {
                                        str3 = str3 + strArray[k] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_8_248"].Value = str3;
                            }
                            if (changes.ContainsKey("P1998_14_277"))
                            {
                                str3 = null;
                                strArray = row[base.MapColumn("P1998_8_249").TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                for (int m = 1; m < (strArray.Length - 1); m++)
                                {
                                    if (str3 == null)
                                    {
                                        str3 = "|";
                                    }
                                    if (index == m)
                                    {
                                        str3 = str3 + changes["P1998_14_277"] + "|";
                                    }
                                    else
                                    {
                                        str3 = str3 + strArray[m] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_8_249"].Value = str3;
                            }
                            if (changes.ContainsKey("P1998_14_279"))
                            {
                                str3 = null;
                                strArray = row[base.MapColumn("P1998_8_251").TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                for (int n = 1; n < (strArray.Length - 1); n++)
                                {
                                    if (str3 == null)
                                    {
                                        str3 = "|";
                                    }
                                    if (index == n)
                                    {
                                        str3 = str3 + changes["P1998_14_279"] + "|";
                                    }
                                    else
                                    {
                                        str3 = str3 + strArray[n] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_8_251"].Value = str3;
                            }
                            base.Command.Parameters[base.Command.Parameters.Count - 1].Value = row[0];
                            base.Command.CommandText = "UPDATE " + base.MapTable("O1998_8") + " SET " + str + " WHERE " + base.MapColumn("P1998_8_127") + "=?";
                            base.Command.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    str2 = base.MapColumn("P1998_5_38") + "," + base.MapColumn("P1998_5_267");
                    if (changes.ContainsKey("P1998_14_182" + base.Lang))
                    {
                        base.Command.Parameters.Add("@P1998_5_71", base.MapType("P1998_5_71")).Value = changes["P1998_14_182" + base.Lang];
                        str2 = str2 + "," + base.MapColumn("P1998_5_71", base.Lang);
                        str = base.MapColumn("P1998_5_71", base.Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_276"))
                    {
                        base.Command.Parameters.Add("@P1998_5_265", base.MapType("P1998_5_265")).Value = changes["P1998_14_276"];
                        str2 = str2 + "," + base.MapColumn("P1998_5_265");
                        if (str != null)
                        {
                            str = str + ",";
                        }
                        str = str + base.MapColumn("P1998_5_265") + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_277"))
                    {
                        base.Command.Parameters.Add("@P1998_5_266", base.MapType("P1998_5_266")).Value = changes["P1998_14_277"];
                        str2 = str2 + "," + base.MapColumn("P1998_5_266");
                        if (str != null)
                        {
                            str = str + ",";
                        }
                        str = str + base.MapColumn("P1998_5_266") + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_278"))
                    {
                        base.Command.Parameters.Add("@P1998_5_267", base.MapType("P1998_5_267")).Value = changes["P1998_14_278"];
                        if (str != null)
                        {
                            str = str + ",";
                        }
                        str = str + base.MapColumn("P1998_5_267") + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_279"))
                    {
                        base.Command.Parameters.Add("@P1998_5_268", base.MapType("P1998_5_268")).Value = changes["P1998_14_279"];
                        str2 = str2 + "," + base.MapColumn("P1998_5_268");
                        if (str != null)
                        {
                            str = str + ",";
                        }
                        str = str + base.MapColumn("P1998_5_268") + "=?";
                    }
                    if (base.Command.Parameters.Count > 0)
                    {
                        base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P1998_14_278") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=" + id;
                        string str5 = Convert.ToString(base.Command.ExecuteScalar());
                        if (str5 == "")
                        {
                            str5 = id.ToString();
                        }
                        OleDbDataAdapter adapter2 = new OleDbDataAdapter();
                        adapter2.SelectCommand = base.Command;
                        DataTable table2 = new DataTable();
                        base.Command.CommandText = "SELECT " + str2 + " FROM " + base.MapTable("O1998_5") + " WHERE " + base.MapColumn("P1998_5_267") + " LIKE '%|" + str5.Replace("'", "''") + "|%'";
                        adapter2.Fill(table2);
                        base.Command.Parameters.Add("@P1998_5_38", base.MapType("P1998_5_38"));
                        foreach (DataRow row2 in table2.Rows)
                        {
                            int index = 0;
                            str3 = null;
                            string[] strArray = null;
                            strArray = row2[1].ToString().Split(new char[] { '|' });
                            for (int i = 1; i < (strArray.Length - 1); i++)
                            {
                                if (strArray[i] == str5)
                                {
                                    index = i;
                                }
                                if (str3 == null)
                                {
                                    str3 = "|";
                                }
                                if ((index == i) && changes.ContainsKey("P1998_14_278"))
                                {
                                    str3 = str3 + changes["P1998_14_278"] + "|";
                                }
                                else
                                {
                                    str3 = str3 + strArray[i] + "|";
                                }
                            }
                            if (changes.ContainsKey("P1998_14_278"))
                            {
                                base.Command.Parameters["@P1998_5_267"].Value = str3;
                            }
                            if (changes.ContainsKey("P1998_14_182" + base.Lang))
                            {
                                str3 = null;
                                strArray = row2[base.MapColumn("P1998_5_71", base.Lang).TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                for (int k = 1; k < (strArray.Length - 1); k++)
                                {
                                    if (str3 == null)
                                    {
                                        str3 = "|";
                                    }
                                    if (index == k)
                                    {
                                        str3 = str3 + changes["P1998_14_182" + base.Lang] + "|";
                                    }
                                    else
                                    {
                                        str3 = str3 + strArray[k] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_5_71"].Value = str3;
                            }
                            if (changes.ContainsKey("P1998_14_276"))
                            {
                                str3 = null;
                                strArray = row2[base.MapColumn("P1998_5_265").TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                for (int m = 1; m < (strArray.Length - 1); m++)
                                {
                                    if (str3 == null)
                                    {
                                        str3 = "|";
                                    }
                                    if (index == m)
                                    {
                                        str3 = str3 + changes["P1998_14_276"] + "|";
                                    }
                                    else
                                    {
                                        str3 = str3 + strArray[m] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_5_265"].Value = str3;
                            }
                            if (changes.ContainsKey("P1998_14_277"))
                            {
                                str3 = null;
                                strArray = row2[base.MapColumn("P1998_5_266").TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                for (int n = 1; n < (strArray.Length - 1); n++)
                                {
                                    if (str3 == null)
                                    {
                                        str3 = "|";
                                    }
                                    if (index == n)
                                    {
                                        str3 = str3 + changes["P1998_14_277"] + "|";
                                    }
                                    else
                                    {
                                        str3 = str3 + strArray[n] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_5_266"].Value = str3;
                            }
                            if (changes.ContainsKey("P1998_14_279"))
                            {
                                str3 = null;
                                strArray = row2[base.MapColumn("P1998_5_268").TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                for (int num7 = 1; num7 < (strArray.Length - 1); num7++)
                                {
                                    if (str3 == null)
                                    {
                                        str3 = "|";
                                    }
                                    if (index == num7)
                                    {
                                        str3 = str3 + changes["P1998_14_279"] + "|";
                                    }
                                    else
                                    {
                                        str3 = str3 + strArray[num7] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_5_268"].Value = str3;
                            }
                            base.Command.Parameters[base.Command.Parameters.Count - 1].Value = row2[0];
                            base.Command.CommandText = "UPDATE " + base.MapTable("O1998_5") + " SET " + str + " WHERE " + base.MapColumn("P1998_5_38") + "=?";
                            base.Command.ExecuteNonQuery();
                        }
                    }
                }
            }
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1998_14_184") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=?";
            string str6 = Convert.ToString(base.Command.ExecuteScalar());
            if (!str6.Contains("|" + base.Lang + "|"))
            {
                changes.Add("P1998_14_184", str6 + base.Lang + "|");
            }
            StringBuilder cmdText = new StringBuilder("UPDATE " + base.MapTable("O1998_14") + " SET ");
            base.Command.Parameters.Clear();
            base.PrepareParameters(cmdText, changes);
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.CommandText = cmdText + " WHERE " + base.MapColumn("P1998_14_181") + "=?";
            base.Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P1998_14_278") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=" + id;
            string str = Convert.ToString(base.Command.ExecuteScalar());
            if (str == "")
            {
                str = id.ToString();
            }
            OleDbDataAdapter adapter = new OleDbDataAdapter();
            adapter.SelectCommand = base.Command;
            for (int num = 0; num < 2; num++)
            {
                if (num == 0)
                {
                    DataTable table = new DataTable();
                    base.Command.CommandText = "SELECT " + base.MapColumn("P1998_8_127") + "," + base.MapColumn("P1998_8_162", base.Lang) + "," + base.MapColumn("P1998_8_248") + "," + base.MapColumn("P1998_8_249") + "," + base.MapColumn("P1998_8_250") + "," + base.MapColumn("P1998_8_251") + " FROM " + base.MapTable("O1998_8") + " WHERE " + base.MapColumn("P1998_8_250") + " LIKE '%|" + str.Replace("'", "''") + "|%'";
                    adapter.Fill(table);
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1998_8_162", base.MapType("P1998_8_162"));
                    base.Command.Parameters.Add("@P1998_8_248", base.MapType("P1998_8_248"));
                    base.Command.Parameters.Add("@P1998_8_249", base.MapType("P1998_8_249"));
                    base.Command.Parameters.Add("@P1998_8_250", base.MapType("P1998_8_250"));
                    base.Command.Parameters.Add("@P1998_8_251", base.MapType("P1998_8_251"));
                    base.Command.Parameters.Add("@P1998_8_127", base.MapType("P1998_8_127"));
                    foreach (DataRow row in table.Rows)
                    {
                        string str2 = null;
                        string str3 = null;
                        string str4 = null;
                        string str5 = null;
                        string str6 = null;
                        string[] strArray = row[1].ToString().Split(new char[] { '|' });
                        if (strArray.Length < row[4].ToString().Split(new char[] { '|' }).Length)
                            Array.Resize(ref strArray, row[4].ToString().Split(new char[] { '|' }).Length);
                        string[] strArray2 = row[2].ToString().Split(new char[] { '|' });
                        string[] strArray3 = row[3].ToString().Split(new char[] { '|' });
                        string[] strArray4 = row[4].ToString().Split(new char[] { '|' });
                        string[] strArray5 = row[5].ToString().Split(new char[] { '|' });
                        for (int i = 1; i < (strArray4.Length - 1); i++)
                        {
                            if (strArray4[i] != str)
                            {
                                if (str5 == null)
                                {
                                    str2 = "|";
                                    str3 = "|";
                                    str4 = "|";
                                    str5 = "|";
                                    str6 = "|";
                                }
                                str2 = str2 + strArray[i] + "|";
                                str3 = str3 + strArray2[i] + "|";
                                str4 = str4 + strArray3[i] + "|";
                                str5 = str5 + strArray4[i] + "|";
                                str6 = str6 + strArray5[i] + "|";
                            }
                        }
                        base.Command.Parameters[0].Value = (str2 != null) ? (object) str2 : DBNull.Value;
                        base.Command.Parameters[1].Value = (str3 != null) ? (object) str3 : DBNull.Value;
                        base.Command.Parameters[2].Value = (str4 != null) ? (object) str4 : DBNull.Value;
                        base.Command.Parameters[3].Value = (str5 != null) ? (object) str5 : DBNull.Value;
                        base.Command.Parameters[4].Value = (str6 != null) ? (object) str6 : DBNull.Value;
                        base.Command.Parameters[5].Value = row[0];
                        base.Command.CommandText = "UPDATE " + base.MapTable("O1998_8") + " SET " + base.MapColumn("P1998_8_162", base.Lang) + "=?," + base.MapColumn("P1998_8_248") + "=?," + base.MapColumn("P1998_8_249") + "=?," + base.MapColumn("P1998_8_250") + "=?," + base.MapColumn("P1998_8_251") + "=? WHERE " + base.MapColumn("P1998_8_127") + "=?";
                        base.Command.ExecuteNonQuery();
                    }
                }
                else
                {
                    DataTable table2 = new DataTable();
                    base.Command.CommandText = "SELECT " + base.MapColumn("P1998_5_38") + "," + base.MapColumn("P1998_5_71", base.Lang) + "," + base.MapColumn("P1998_5_265") + "," + base.MapColumn("P1998_5_266") + "," + base.MapColumn("P1998_5_267") + "," + base.MapColumn("P1998_5_268") + " FROM " + base.MapTable("O1998_5") + " WHERE " + base.MapColumn("P1998_5_267") + " LIKE '%|" + str.Replace("'", "''") + "|%'";
                    adapter.Fill(table2);
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1998_5_71", base.MapType("P1998_5_71"));
                    base.Command.Parameters.Add("@P1998_5_265", base.MapType("P1998_5_265"));
                    base.Command.Parameters.Add("@P1998_5_266", base.MapType("P1998_5_266"));
                    base.Command.Parameters.Add("@P1998_5_267", base.MapType("P1998_5_267"));
                    base.Command.Parameters.Add("@P1998_5_268", base.MapType("P1998_5_268"));
                    base.Command.Parameters.Add("@P1998_5_38", base.MapType("P1998_5_38"));
                    foreach (DataRow row2 in table2.Rows)
                    {
                        string str7 = null;
                        string str8 = null;
                        string str9 = null;
                        string str10 = null;
                        string str11 = null;
                        string[] strArray6 = row2[1].ToString().Split(new char[] { '|' });
                        if (strArray6.Length < row2[4].ToString().Split(new char[] { '|' }).Length)
                            Array.Resize(ref strArray6, row2[4].ToString().Split(new char[] { '|' }).Length);
                        string[] strArray7 = row2[2].ToString().Split(new char[] { '|' });
                        string[] strArray8 = row2[3].ToString().Split(new char[] { '|' });
                        string[] strArray9 = row2[4].ToString().Split(new char[] { '|' });
                        string[] strArray10 = row2[5].ToString().Split(new char[] { '|' });
                        for (int j = 1; j < (strArray9.Length - 1); j++)
                        {
                            if (strArray9[j] != str)
                            {
                                if (str10 == null)
                                {
                                    str7 = "|";
                                    str8 = "|";
                                    str9 = "|";
                                    str10 = "|";
                                    str11 = "|";
                                }
                                str7 = str7 + strArray6[j] + "|";
                                str8 = str8 + strArray7[j] + "|";
                                str9 = str9 + strArray8[j] + "|";
                                str10 = str10 + strArray9[j] + "|";
                                str11 = str11 + strArray10[j] + "|";
                            }
                        }
                        base.Command.Parameters[0].Value = (str7 != null) ? (object) str7 : DBNull.Value;
                        base.Command.Parameters[1].Value = (str8 != null) ? (object) str8 : DBNull.Value;
                        base.Command.Parameters[2].Value = (str9 != null) ? (object) str9 : DBNull.Value;
                        base.Command.Parameters[3].Value = (str10 != null) ? (object) str10 : DBNull.Value;
                        base.Command.Parameters[4].Value = (str11 != null) ? (object) str11 : DBNull.Value;
                        base.Command.Parameters[5].Value = row2[0];
                        base.Command.CommandText = "UPDATE " + base.MapTable("O1998_5") + " SET " + base.MapColumn("P1998_5_71", base.Lang) + "=?," + base.MapColumn("P1998_5_265") + "=?," + base.MapColumn("P1998_5_266") + "=?," + base.MapColumn("P1998_5_267") + "=?," + base.MapColumn("P1998_5_268") + "=? WHERE " + base.MapColumn("P1998_5_38") + "=?";
                        base.Command.ExecuteNonQuery();
                    }
                }
            }
            base.Command.CommandText = "DELETE FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=?";
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.ExecuteNonQuery();
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P1998_14_180", base.MapCSType("P1998_14_180"));
            dataTable.Columns.Add("P1998_14_181", base.MapCSType("P1998_14_181"));
            dataTable.Columns.Add("P1998_14_182", base.MapCSType("P1998_14_182"));
            dataTable.Columns.Add("P1998_14_183", base.MapCSType("P1998_14_183"));
            dataTable.Columns.Add("P1998_14_276", base.MapCSType("P1998_14_276"));
            dataTable.Columns.Add("P1998_14_277", base.MapCSType("P1998_14_277"));
            dataTable.Columns.Add("P1998_14_278", base.MapCSType("P1998_14_278"));
            dataTable.Columns.Add("P1998_14_279", base.MapCSType("P1998_14_279"));
            base.Command.Parameters.Clear();
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                builder.Append(" WHERE P1998_14_184 LIKE '%|" + base.Lang + "|%' AND ");
                builder.Append("(" + condition + ")");
                base.ParseCondition(builder, "");
            }
            else
            {
                builder.Append(" WHERE " + base.MapColumn("P1998_14_184") + " LIKE '%|" + base.Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + base.ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + base.MapColumn("P1998_14_181") + " DESC";
            }
            StringBuilder builder2 = new StringBuilder("SELECT");
            if ((page > 0) && (pageSize > 0))
            {
                builder2.Append(" TOP " + (page * pageSize));
            }
            builder2.Append(" " + base.MapColumn("P1998_14_180"));
            builder2.Append("," + base.MapColumn("P1998_14_181"));
            builder2.Append("," + base.MapColumn("P1998_14_182", base.Lang));
            builder2.Append("," + base.MapColumn("P1998_14_183"));
            builder2.Append("," + base.MapColumn("P1998_14_276"));
            builder2.Append("," + base.MapColumn("P1998_14_277"));
            builder2.Append("," + base.MapColumn("P1998_14_278"));
            builder2.Append("," + base.MapColumn("P1998_14_279"));
            builder2.Append(" FROM " + base.MapTable("O1998_14"));
            builder2.Append(builder + sort);
            base.Command.CommandText = builder2.ToString();
            int num = 0;
            int num2 = 0;
            int num3 = (page - 1) * pageSize;
            base.DataReader = base.Command.ExecuteReader();
            while (base.DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (num < num3)
                    {
                        num++;
                        continue;
                    }
                    if (num2 == pageSize)
                    {
                        break;
                    }
                }
                DataRow row = dataTable.NewRow();
                int index = 0;
                row["P1998_14_180"] = base.DataReader[index++];
                row["P1998_14_181"] = base.DataReader[index++];
                row["P1998_14_182"] = base.DataReader[index++];
                row["P1998_14_183"] = base.DataReader[index++];
                row["P1998_14_276"] = base.DataReader[index++];
                row["P1998_14_277"] = base.DataReader[index++];
                row["P1998_14_278"] = (base.DataReader[index] == DBNull.Value) ? base.DataReader[1] : base.DataReader[index];
                index++;
                row["P1998_14_279"] = base.DataReader[index++];
                dataTable.Rows.Add(row);
                num2++;
            }
            base.DataReader.Close();
            return dataTable;
        }

        public int GetRecordCount(string condition)
        {
            base.Command.Parameters.Clear();
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                builder.Append(" WHERE P1998_14_184 LIKE '%|" + base.Lang + "|%' AND ");
                builder.Append("(" + condition + ")");
                base.ParseCondition(builder, "");
            }
            else
            {
                builder.Append(" WHERE " + base.MapColumn("P1998_14_184") + " LIKE '%|" + base.Lang + "|%'");
            }
            base.Command.CommandText = "SELECT COUNT(*) FROM " + base.MapTable("O1998_14") + builder;
            return Convert.ToInt32(base.Command.ExecuteScalar());
        }

        public void IncrementHitCount(int id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.CommandText = "UPDATE " + base.MapTable("O1998_14") + " SET " + base.MapColumn("P1998_14_183") + "=" + base.MapColumn("P1998_14_183") + "+1 WHERE " + base.MapColumn("P1998_14_181") + "=?";
            base.Command.ExecuteNonQuery();
        }

        public int GetHitCount(int id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1998_14_183") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=?";
            return Convert.ToInt32(base.Command.ExecuteScalar());
        }

        bool IDalBase.CheckRight
        {
            get
            {
                return base.CheckRight;
            }
            set
            {
                base.CheckRight = value;
            }
        }
    }
}
