using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Text;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.OleDb
{
    public class Tag : OleDbBase, ITag
    {
        #region ITag Members
        
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1999_15_231", MapType("P1999_15_231")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1999_15_232") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_231") + "=?";
            object id = Command.ExecuteScalar();
            if (id == null) return 0;
            return (int)id;
        }

        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_15_231") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null) return Guid.Empty;
            return (Guid)guid;
        }
        
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            StringBuilder str = new StringBuilder("SELECT TOP 1");
            str.Append(" " + MapColumn("P1999_15_231"));
            str.Append("," + MapColumn("P1999_15_232"));
            str.Append("," + MapColumn("P1999_15_233", Lang));
            str.Append("," + MapColumn("P1999_15_234"));
            str.Append("," + MapColumn("P1999_15_414"));
            str.Append("," + MapColumn("P1999_15_415"));
            str.Append("," + MapColumn("P1999_15_416"));
            str.Append("," + MapColumn("P1999_15_417"));
            str.Append(" FROM " + MapTable("O1999_15"));

            bool found = false;
            if (id is string)
            {
                Command.CommandText = str + " WHERE " + MapColumn("P1999_15_416") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_15_416", MapType("P1999_15_416")).Value = id;
                base.DataReader = Command.ExecuteReader();
                if (base.DataReader.HasRows) found = true;
                else
                {
                    base.DataReader.Close();
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    { id = new Guid(id.ToString()); }
                    else if (Regex.IsMatch(id.ToString(), @"^\d+$"))
                    { }
                    else return null;
                }
            }
            if (!found)
            {
                if (id is Guid)
                {
                    str.Append(" WHERE " + MapColumn("P1999_15_231") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_15_231", MapType("P1999_15_231")).Value = id;
                }
                else
                {
                    str.Append(" WHERE " + MapColumn("P1999_15_232") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
                }
                Command.CommandText = str.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            DataReader.Read();
            int i = 0;
            item["P1999_15_231"] = DataReader[i++];
            item["P1999_15_232"] = DataReader[i++];
            item["P1999_15_233"] = DataReader[i++];
            item["P1999_15_234"] = DataReader[i++];
            item["P1999_15_414"] = DataReader[i++];
            item["P1999_15_415"] = DataReader[i++];
            item["P1999_15_416"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
            item["P1999_15_417"] = DataReader[i++];
            DataReader.Close();
            return item;
        }
        
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1999_15_235", "|" + Lang + "|");
            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(names, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1999_15") + "(" + names + ") VALUES(" + values + ")";

            Command.ExecuteNonQuery();
        }
        
        public void Modify(int id, Dictionary<string, object> changes) {
            for (int i = 0; i < 3; i++)
            { 
                Command.Parameters.Clear();
                string str = null;
                if (i == 0)
                {
                    string columns = MapColumn("P1999_10_172") + "," + MapColumn("P1999_10_357");
                    if (changes.ContainsKey("P1999_15_233" + Lang))
                    {
                        Command.Parameters.Add("@P1999_10_208", MapType("P1999_10_208")).Value = changes["P1999_15_233" + Lang];
                        columns += "," + MapColumn("P1999_10_208", Lang);
                        str = MapColumn("P1999_10_208", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_414"))
                    {
                        Command.Parameters.Add("@P1999_10_355", MapType("P1999_10_355")).Value = changes["P1999_15_414"];
                        columns += "," + MapColumn("P1999_10_355");
                        if (str != null) str += ",";
                        str += MapColumn("P1999_10_355") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_415"))
                    {
                        Command.Parameters.Add("@P1999_10_356", MapType("P1999_10_356")).Value = changes["P1999_15_415"];
                        columns += "," + MapColumn("P1999_10_356");
                        if (str != null) str += ",";
                        str += MapColumn("P1999_10_356") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_416"))
                    {
                        Command.Parameters.Add("@P1999_10_357", MapType("P1999_10_357")).Value = changes["P1999_15_416"];
                        if (str != null) str += ",";
                        str += MapColumn("P1999_10_357") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_417"))
                    {
                        Command.Parameters.Add("@P1999_10_358", MapType("P1999_10_358")).Value = changes["P1999_15_417"];
                        columns += "," + MapColumn("P1999_10_358");
                        if (str != null) str += ",";
                        str += MapColumn("P1999_10_358") + "=?";
                    }
                    if (Command.Parameters.Count > 0)
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_15_416") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=" + id;
                        string str2 = Convert.ToString(Command.ExecuteScalar());
                        if (str2 == "") str2 = id.ToString();
                        OleDbDataAdapter da1 = new OleDbDataAdapter();
                        da1.SelectCommand = Command;
                        System.Data.DataTable t = new System.Data.DataTable();
                        Command.CommandText = "SELECT " + columns + " FROM " + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_357") + " LIKE '%|" + str2.Replace("'", "''") + "|%'";
                        da1.Fill(t);
                        Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172"));
                        foreach (System.Data.DataRow r in t.Rows)
                        {
                            int j = 0;
                            string str3 = null;
                            string[] names = null;
                            names = r[1].ToString().Split(new char[] { '|' });
                            for (int w = 1; w < names.Length - 1; w++)
                            {
                                if (names[w] == str2) j = w;
                                if (str3 == null) str3 = "|";
                                if (j == w && changes.ContainsKey("P1999_15_416")) str3 += changes["P1999_15_416"] + "|"; else str3 += names[w] + "|";
                            }
                            if (changes.ContainsKey("P1999_15_416")) Command.Parameters["@P1999_10_357"].Value = str3;
                            if (changes.ContainsKey("P1999_15_233" + Lang))
                            {
                                str3 = null; names = r[MapColumn("P1999_10_208", Lang).TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (str3 == null) str3 = "|";
                                    if (j == w) str3 += changes["P1999_15_233" + Lang] + "|"; else str3 += names[w] + "|";
                                }
                                Command.Parameters["@P1999_10_208"].Value = str3;
                            }
                            if (changes.ContainsKey("P1999_15_414"))
                            {
                                str3 = null; names = r[MapColumn("P1999_10_355").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (str3 == null) str3 = "|";
                                    if (j == w) str3 += changes["P1999_15_414"] + "|"; else str3 += names[w] + "|";
                                }
                                Command.Parameters["@P1999_10_355"].Value = str3;
                            }
                            if (changes.ContainsKey("P1999_15_415"))
                            {
                                str3 = null; names = r[MapColumn("P1999_10_356").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (str3 == null) str3 = "|";
                                    if (j == w) str3 += changes["P1999_15_415"] + "|"; else str3 += names[w] + "|";
                                }
                                Command.Parameters["@P1999_10_356"].Value = str3;
                            }
                            if (changes.ContainsKey("P1999_15_417"))
                            {
                                str3 = null; names = r[MapColumn("P1999_10_358").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (str3 == null) str3 = "|";
                                    if (j == w) str3 += changes["P1999_15_417"] + "|"; else str3 += names[w] + "|";
                                }
                                Command.Parameters["@P1999_10_358"].Value = str3;
                            }
                            Command.Parameters[Command.Parameters.Count - 1].Value = r[0];
                            Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + str + " WHERE " + MapColumn("P1999_10_172") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                }
                else if (i == 1)
                {
                    string columns = MapColumn("P1999_5_30") + "," + MapColumn("P1999_5_374");
                    if (changes.ContainsKey("P1999_15_233" + Lang))
                    {
                        Command.Parameters.Add("@P1999_5_63", MapType("P1999_5_63")).Value = changes["P1999_15_233" + Lang];
                        columns += "," + MapColumn("P1999_5_63", Lang);
                        str = MapColumn("P1999_5_63", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_414"))
                    {
                        Command.Parameters.Add("@P1999_5_372", MapType("P1999_5_372")).Value = changes["P1999_15_414"];
                        columns += "," + MapColumn("P1999_5_372");
                        if (str != null) str += ",";
                        str += MapColumn("P1999_5_372") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_415"))
                    {
                        Command.Parameters.Add("@P1999_5_373", MapType("P1999_5_373")).Value = changes["P1999_15_415"];
                        columns += "," + MapColumn("P1999_5_373");
                        if (str != null) str += ",";
                        str += MapColumn("P1999_5_373") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_416"))
                    {
                        Command.Parameters.Add("@P1999_5_374", MapType("P1999_5_374")).Value = changes["P1999_15_416"];
                        if (str != null) str += ",";
                        str += MapColumn("P1999_5_374") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_417"))
                    {
                        Command.Parameters.Add("@P1999_5_375", MapType("P1999_5_375")).Value = changes["P1999_15_417"];
                        columns += "," + MapColumn("P1999_5_375");
                        if (str != null) str += ",";
                        str += MapColumn("P1999_5_375") + "=?";
                    }
                    if (Command.Parameters.Count > 0)
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_15_416") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=" + id;
                        string str2 = Convert.ToString(Command.ExecuteScalar());
                        if (str2 == "") str2 = id.ToString();
                        OleDbDataAdapter da1 = new OleDbDataAdapter();
                        da1.SelectCommand = Command;
                        System.Data.DataTable t = new System.Data.DataTable();
                        Command.CommandText = "SELECT " + columns + " FROM " + MapTable("O1999_5") + " WHERE " + MapColumn("P1999_5_374") + " LIKE '%|" + str2.Replace("'", "''") + "|%'";
                        da1.Fill(t);
                        Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30"));
                        foreach (System.Data.DataRow r in t.Rows)
                        {
                            int j = 0;
                            string str3 = null;
                            string[] names = null;
                            names = r[1].ToString().Split(new char[] { '|' });
                            for (int w = 1; w < names.Length - 1; w++)
                            {
                                if (names[w] == str2) j = w;
                                if (str3 == null) str3 = "|";
                                if (j == w && changes.ContainsKey("P1999_15_416")) str3 += changes["P1999_15_416"] + "|"; else str3 += names[w] + "|";
                            }
                            if (changes.ContainsKey("P1999_15_416")) Command.Parameters["@P1999_5_374"].Value = str3;
                            if (changes.ContainsKey("P1999_15_233" + Lang))
                            {
                                str3 = null; names = r[MapColumn("P1999_5_63", Lang).TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (str3 == null) str3 = "|";
                                    if (j == w) str3 += changes["P1999_15_233" + Lang] + "|"; else str3 += names[w] + "|";
                                }
                                Command.Parameters["@P1999_5_63"].Value = str3;
                            }
                            if (changes.ContainsKey("P1999_15_414"))
                            {
                                str3 = null; names = r[MapColumn("P1999_5_372").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (str3 == null) str3 = "|";
                                    if (j == w) str3 += changes["P1999_15_414"] + "|"; else str3 += names[w] + "|";
                                }
                                Command.Parameters["@P1999_5_372"].Value = str3;
                            }
                            if (changes.ContainsKey("P1999_15_415"))
                            {
                                str3 = null; names = r[MapColumn("P1999_5_373").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (str3 == null) str3 = "|";
                                    if (j == w) str3 += changes["P1999_15_415"] + "|"; else str3 += names[w] + "|";
                                }
                                Command.Parameters["@P1999_5_373"].Value = str3;
                            }
                            if (changes.ContainsKey("P1999_15_417"))
                            {
                                str3 = null; names = r[MapColumn("P1999_5_375").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (str3 == null) str3 = "|";
                                    if (j == w) str3 += changes["P1999_15_417"] + "|"; else str3 += names[w] + "|";
                                }
                                Command.Parameters["@P1999_5_375"].Value = str3;
                            }
                            Command.Parameters[Command.Parameters.Count - 1].Value = r[0];
                            Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + str + " WHERE " + MapColumn("P1999_5_30") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    string columns = MapColumn("P1999_6_75") + "," + MapColumn("P1999_6_398");
                    if (changes.ContainsKey("P1999_15_233" + Lang))
                    {
                        Command.Parameters.Add("@P1999_6_112", MapType("P1999_6_112")).Value = changes["P1999_15_233" + Lang];
                        columns += "," + MapColumn("P1999_6_112", Lang);
                        str = MapColumn("P1999_6_112", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_414"))
                    {
                        Command.Parameters.Add("@P1999_6_396", MapType("P1999_6_396")).Value = changes["P1999_15_414"];
                        columns += "," + MapColumn("P1999_6_396");
                        if (str != null) str += ",";
                        str += MapColumn("P1999_6_396") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_415"))
                    {
                        Command.Parameters.Add("@P1999_6_397", MapType("P1999_6_397")).Value = changes["P1999_15_415"];
                        columns += "," + MapColumn("P1999_6_397");
                        if (str != null) str += ",";
                        str += MapColumn("P1999_6_397") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_416"))
                    {
                        Command.Parameters.Add("@P1999_6_398", MapType("P1999_6_398")).Value = changes["P1999_15_416"];
                        if (str != null) str += ",";
                        str += MapColumn("P1999_6_398") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_417"))
                    {
                        Command.Parameters.Add("@P1999_6_399", MapType("P1999_6_399")).Value = changes["P1999_15_417"];
                        columns += "," + MapColumn("P1999_6_399");
                        if (str != null) str += ",";
                        str += MapColumn("P1999_6_399") + "=?";
                    }
                    if (Command.Parameters.Count > 0)
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_15_416") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=" + id;
                        string str2 = Convert.ToString(Command.ExecuteScalar());
                        if (str2 == "") str2 = id.ToString();
                        OleDbDataAdapter da1 = new OleDbDataAdapter();
                        da1.SelectCommand = Command;
                        System.Data.DataTable t = new System.Data.DataTable();
                        Command.CommandText = "SELECT " + columns + " FROM " + MapTable("O1999_6") + " WHERE " + MapColumn("P1999_6_398") + " LIKE '%|" + str2.Replace("'", "''") + "|%'";
                        da1.Fill(t);
                        Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75"));
                        foreach (System.Data.DataRow r in t.Rows)
                        {
                            int j = 0;
                            string str3 = null;
                            string[] names = null;
                            names = r[1].ToString().Split(new char[] { '|' });
                            for (int w = 1; w < names.Length - 1; w++)
                            {
                                if (names[w] == str2) j = w;
                                if (str3 == null) str3 = "|";
                                if (j == w && changes.ContainsKey("P1999_15_416")) str3 += changes["P1999_15_416"] + "|"; else str3 += names[w] + "|";
                            }
                            if (changes.ContainsKey("P1999_15_416")) Command.Parameters["@P1999_6_398"].Value = str3;
                            if (changes.ContainsKey("P1999_15_233" + Lang))
                            {
                                str3 = null; names = r[MapColumn("P1999_6_112", Lang).TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (str3 == null) str3 = "|";
                                    if (j == w) str3 += changes["P1999_15_233" + Lang] + "|"; else str3 += names[w] + "|";
                                }
                                Command.Parameters["@P1999_6_112"].Value = str3;
                            }
                            if (changes.ContainsKey("P1999_15_414"))
                            {
                                str3 = null; names = r[MapColumn("P1999_6_396").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (str3 == null) str3 = "|";
                                    if (j == w) str3 += changes["P1999_15_414"] + "|"; else str3 += names[w] + "|";
                                }
                                Command.Parameters["@P1999_6_396"].Value = str3;
                            }
                            if (changes.ContainsKey("P1999_15_415"))
                            {
                                str3 = null; names = r[MapColumn("P1999_6_397").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (str3 == null) str3 = "|";
                                    if (j == w) str3 += changes["P1999_15_415"] + "|"; else str3 += names[w] + "|";
                                }
                                Command.Parameters["@P1999_6_397"].Value = str3;
                            }
                            if (changes.ContainsKey("P1999_15_417"))
                            {
                                str3 = null; names = r[MapColumn("P1999_6_399").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (str3 == null) str3 = "|";
                                    if (j == w) str3 += changes["P1999_15_417"] + "|"; else str3 += names[w] + "|";
                                }
                                Command.Parameters["@P1999_6_399"].Value = str3;
                            }
                            Command.Parameters[Command.Parameters.Count - 1].Value = r[0];
                            Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + str + " WHERE " + MapColumn("P1999_6_75") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                }
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_15_235") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=?";
            string langs = Convert.ToString(Command.ExecuteScalar());
            if (!langs.Contains("|" + Lang + "|")) changes.Add("P1999_15_235", langs + Lang + "|");
            {
                StringBuilder q = new StringBuilder("UPDATE " + MapTable("O1999_15") + " SET ");
                Command.Parameters.Clear();
                PrepareParameters(q, changes);
                Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
                Command.CommandText = q + " WHERE " + MapColumn("P1999_15_232") + "=?";
                Command.ExecuteNonQuery();
            }
        }
        
        public void Delete(int id)
        { 
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_15_416") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=" + id;
            string str = Command.ExecuteScalar().ToString();
            if (str == "") str = id.ToString();
            OleDbDataAdapter da1 = new OleDbDataAdapter(); da1.SelectCommand = Command;
            for (int i = 0; i < 3; i++)
            {
                if (i == 0)
                {
                    System.Data.DataTable t = new System.Data.DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1999_10_172") + "," + MapColumn("P1999_10_208", Lang) + "," + MapColumn("P1999_10_355") + "," + MapColumn("P1999_10_356") + "," + MapColumn("P1999_10_357") + "," + MapColumn("P1999_10_358") + " FROM " + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_357") + " LIKE '%|" + str.Replace("'", "''") + "|%'";
                    da1.Fill(t);
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_10_208", MapType("P1999_10_208"));
                    Command.Parameters.Add("@P1999_10_355", MapType("P1999_10_355"));
                    Command.Parameters.Add("@P1999_10_356", MapType("P1999_10_356"));
                    Command.Parameters.Add("@P1999_10_357", MapType("P1999_10_357"));
                    Command.Parameters.Add("@P1999_10_358", MapType("P1999_10_358"));
                    Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172"));
                    foreach (System.Data.DataRow r in t.Rows)
                    {
                        string s1 = null, s2 = null, s3 = null, s4 = null, s5 = null;
                        string[] n = r[1].ToString().Split(new char[] { '|' });
                        string[] n2 = r[2].ToString().Split(new char[] { '|' });
                        string[] n3 = r[3].ToString().Split(new char[] { '|' });
                        string[] n4 = r[4].ToString().Split(new char[] { '|' });
                        string[] n5 = r[5].ToString().Split(new char[] { '|' });
                        for (int j = 1; j < n4.Length - 1; j++)
                        {
                            if (n4[j] != str)
                            {
                                if (s4 == null) { s1 = "|"; s2 = "|"; s3 = "|"; s4 = "|"; s5 = "|"; }
                                s1 += (j < n.Length ? n[j] : "") + "|";
                                s2 += n2[j] + "|";
                                s3 += n3[j] + "|";
                                s4 += n4[j] + "|";
                                s5 += n5[j] + "|";
                            }
                        }
                        Command.Parameters[0].Value = s1 != null ? s1 : (object)DBNull.Value;
                        Command.Parameters[1].Value = s2 != null ? s2 : (object)DBNull.Value;
                        Command.Parameters[2].Value = s3 != null ? s3 : (object)DBNull.Value;
                        Command.Parameters[3].Value = s4 != null ? s4 : (object)DBNull.Value;
                        Command.Parameters[4].Value = s5 != null ? s5 : (object)DBNull.Value;
                        Command.Parameters[5].Value = r[0];
                        Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_208", Lang) + "=?," + MapColumn("P1999_10_355") + "=?," + MapColumn("P1999_10_356") + "=?," + MapColumn("P1999_10_357") + "=?," + MapColumn("P1999_10_358") + "=? WHERE " + MapColumn("P1999_10_172") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
                else if (i == 1)
                {
                    System.Data.DataTable t = new System.Data.DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1999_5_30") + "," + MapColumn("P1999_5_63", Lang) + "," + MapColumn("P1999_5_372") + "," + MapColumn("P1999_5_373") + "," + MapColumn("P1999_5_374") + "," + MapColumn("P1999_5_375") + " FROM " + MapTable("O1999_5") + " WHERE " + MapColumn("P1999_5_374") + " LIKE '%|" + str.Replace("'", "''") + "|%'";
                    da1.Fill(t);
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_5_63", MapType("P1999_5_63"));
                    Command.Parameters.Add("@P1999_5_372", MapType("P1999_5_372"));
                    Command.Parameters.Add("@P1999_5_373", MapType("P1999_5_373"));
                    Command.Parameters.Add("@P1999_5_374", MapType("P1999_5_374"));
                    Command.Parameters.Add("@P1999_5_375", MapType("P1999_5_375"));
                    Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30"));
                    foreach (System.Data.DataRow r in t.Rows)
                    {
                        string s1 = null, s2 = null, s3 = null, s4 = null, s5 = null;
                        string[] n = r[1].ToString().Split(new char[] { '|' });
                        string[] n2 = r[2].ToString().Split(new char[] { '|' });
                        string[] n3 = r[3].ToString().Split(new char[] { '|' });
                        string[] n4 = r[4].ToString().Split(new char[] { '|' });
                        string[] n5 = r[5].ToString().Split(new char[] { '|' });
                        for (int j = 1; j < n4.Length - 1; j++)
                        {
                            if (n4[j] != str)
                            {
                                if (s4 == null) { s1 = "|"; s2 = "|"; s3 = "|"; s4 = "|"; s5 = "|"; }
                                s1 += (j < n.Length ? n[j] : "") + "|";
                                s2 += n2[j] + "|";
                                s3 += n3[j] + "|";
                                s4 += n4[j] + "|";
                                s5 += n5[j] + "|";
                            }
                        }
                        Command.Parameters[0].Value = s1 != null ? s1 : (object)DBNull.Value;
                        Command.Parameters[1].Value = s2 != null ? s2 : (object)DBNull.Value;
                        Command.Parameters[2].Value = s3 != null ? s3 : (object)DBNull.Value;
                        Command.Parameters[3].Value = s4 != null ? s4 : (object)DBNull.Value;
                        Command.Parameters[4].Value = s5 != null ? s5 : (object)DBNull.Value;
                        Command.Parameters[5].Value = r[0];
                        Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + MapColumn("P1999_5_63", Lang) + "=?," + MapColumn("P1999_5_372") + "=?," + MapColumn("P1999_5_373") + "=?," + MapColumn("P1999_5_374") + "=?," + MapColumn("P1999_5_375") + "=? WHERE " + MapColumn("P1999_5_30") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
                else
                {
                    System.Data.DataTable t = new System.Data.DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1999_6_75") + "," + MapColumn("P1999_6_112", Lang) + "," + MapColumn("P1999_6_396") + "," + MapColumn("P1999_6_397") + "," + MapColumn("P1999_6_398") + "," + MapColumn("P1999_6_399") + " FROM " + MapTable("O1999_6") + " WHERE " + MapColumn("P1999_6_398") + " LIKE '%|" + str.Replace("'", "''") + "|%'";
                    da1.Fill(t);
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_6_112", MapType("P1999_6_112"));
                    Command.Parameters.Add("@P1999_6_396", MapType("P1999_6_396"));
                    Command.Parameters.Add("@P1999_6_397", MapType("P1999_6_397"));
                    Command.Parameters.Add("@P1999_6_398", MapType("P1999_6_398"));
                    Command.Parameters.Add("@P1999_6_399", MapType("P1999_6_399"));
                    Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75"));
                    foreach (System.Data.DataRow r in t.Rows)
                    {
                        string s1 = null, s2 = null, s3 = null, s4 = null, s5 = null;
                        string[] n = r[1].ToString().Split(new char[] { '|' });
                        string[] n2 = r[2].ToString().Split(new char[] { '|' });
                        string[] n3 = r[3].ToString().Split(new char[] { '|' });
                        string[] n4 = r[4].ToString().Split(new char[] { '|' });
                        string[] n5 = r[5].ToString().Split(new char[] { '|' });
                        for (int j = 1; j < n4.Length - 1; j++)
                        {
                            if (n4[j] != str)
                            {
                                if (s4 == null) { s1 = "|"; s2 = "|"; s3 = "|"; s4 = "|"; s5 = "|"; }
                                s1 += (j < n.Length ? n[j] : "") + "|";
                                s2 += n2[j] + "|";
                                s3 += n3[j] + "|";
                                s4 += n4[j] + "|";
                                s5 += n5[j] + "|";
                            }
                        }
                        Command.Parameters[0].Value = s1 != null ? s1 : (object)DBNull.Value;
                        Command.Parameters[1].Value = s2 != null ? s2 : (object)DBNull.Value;
                        Command.Parameters[2].Value = s3 != null ? s3 : (object)DBNull.Value;
                        Command.Parameters[3].Value = s4 != null ? s4 : (object)DBNull.Value;
                        Command.Parameters[4].Value = s5 != null ? s5 : (object)DBNull.Value;
                        Command.Parameters[5].Value = r[0];
                        Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + MapColumn("P1999_6_112", Lang) + "=?," + MapColumn("P1999_6_396") + "=?," + MapColumn("P1999_6_397") + "=?," + MapColumn("P1999_6_398") + "=?," + MapColumn("P1999_6_399") + "=? WHERE " + MapColumn("P1999_6_75") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
            }
            Command.CommandText = "DELETE FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
            Command.ExecuteNonQuery();
        }

        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            System.Data.DataTable table = new System.Data.DataTable();
            table.Columns.Add("P1999_15_231", MapCSType("P1999_15_231"));
            table.Columns.Add("P1999_15_232", MapCSType("P1999_15_232"));
            table.Columns.Add("P1999_15_233", MapCSType("P1999_15_233"));
            table.Columns.Add("P1999_15_234", MapCSType("P1999_15_234"));
            table.Columns.Add("P1999_15_414", MapCSType("P1999_15_414"));
            table.Columns.Add("P1999_15_415", MapCSType("P1999_15_415"));
            table.Columns.Add("P1999_15_416", MapCSType("P1999_15_416"));
            table.Columns.Add("P1999_15_417", MapCSType("P1999_15_417"));

            Command.Parameters.Clear();
            StringBuilder str = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                str.Append(" WHERE P1999_15_235 LIKE '%|" + Lang + "|%' AND ");
                str.Append("(" + condition + ")");
                ParseCondition(str, "");
            }
            else
                str.Append(" WHERE " + MapColumn("P1999_15_235") + " LIKE '%|" + Lang + "|%'");

            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1999_15_232") + " DESC";

            StringBuilder cmdTxt = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
                cmdTxt.Append(" TOP " + (page * pageSize));
            cmdTxt.Append(" " + MapColumn("P1999_15_231"));
            cmdTxt.Append("," + MapColumn("P1999_15_232"));
            cmdTxt.Append("," + MapColumn("P1999_15_233", Lang));
            cmdTxt.Append("," + MapColumn("P1999_15_234"));
            cmdTxt.Append("," + MapColumn("P1999_15_414"));
            cmdTxt.Append("," + MapColumn("P1999_15_415"));
            cmdTxt.Append("," + MapColumn("P1999_15_416"));
            cmdTxt.Append("," + MapColumn("P1999_15_417"));
            cmdTxt.Append(" FROM " + MapTable("O1999_15"));
            cmdTxt.Append(str + sort);

            Command.CommandText = cmdTxt.ToString();

            int j = 0; int skip = 0;
            int i = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (j < i) { j++; continue; }
                    if (skip == pageSize) break;
                }

                System.Data.DataRow row = table.NewRow();
                int k = 0;
                row["P1999_15_231"] = DataReader[k]; k++;
                row["P1999_15_232"] = DataReader[k]; k++;
                row["P1999_15_233"] = DataReader[k]; k++;
                row["P1999_15_234"] = DataReader[k]; k++;
                row["P1999_15_414"] = DataReader[k]; k++;
                row["P1999_15_415"] = DataReader[k]; k++;
                row["P1999_15_416"] = DataReader[k] == DBNull.Value ? DataReader[1] : DataReader[k]; k++;
                row["P1999_15_417"] = DataReader[k]; k++;
                table.Rows.Add(row);
                skip++;
            }
            DataReader.Close();
            return table;
        }

        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder cmdTxt = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                cmdTxt.Append(" WHERE P1999_15_235 LIKE '%|" + Lang + "|%' AND ");
                cmdTxt.Append("(" + condition + ")");
                ParseCondition(cmdTxt, "");
            }
            else
                cmdTxt.Append(" WHERE " + MapColumn("P1999_15_235") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_15") + cmdTxt;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        
        public void IncrementHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_15") + " SET " + MapColumn("P1999_15_234") + "=" + MapColumn("P1999_15_234") + "+1 WHERE " + MapColumn("P1999_15_232") + "=?";
            Command.ExecuteNonQuery();
        }
        
        public int GetHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_15_234") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        
        #endregion
    }
}
