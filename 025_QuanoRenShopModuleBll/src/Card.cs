/*
 * Serves shop card records over HTTP and moves them between request form fields and the data
 * layer. ExecuteService reads the Operation query value, copies form fields into dictionaries
 * keyed by column name, and dispatches to Add, Modify, Delete, List or GetInnerIDFromGuid. Get,
 * Add, Modify, Delete and List first call ValidateRight when CheckRight is set. Add and Modify
 * then turn values into Guid or DBNull before handing the dictionary to the Dal. The P1896_12_259
 * value is encrypted on write and decrypted on read, and each ciphertext carries its own DES key
 * and IV.
 */
namespace QuanoRen.ShopModule.Bll
{
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using QuanoRen;
using QuanoRen.ShopModule;

public class Card : DbObjectBase, ICard
{
	public Card(int instanceID, string lang, bool checkRight, string database)
	: base(instanceID, lang, checkRight, database)
	{
	}

	/// <summary>
	/// The return value depends on the operation: Add gives the new Guid, List a DataTable, and
	/// GetInnerIDFromGuid an int, while Modify and Delete leave it null. An unknown operation
	/// throws with a message key instead of readable text.
	/// </summary>
	public override object ExecuteService(HttpContext context)
	{
		object result = null;
		string operation = context.Request.QueryString["Operation"];
		if (operation == "Add")
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			string s = null;
					// GoodsID is copied even when it is absent, and Add converts it with new Guid,
					// so a missing or malformed value makes Add throw.
					item["P1896_12_257"] = context.Request.Form["GoodsID"];
            s = context.Request.Form["Name"];
            if (s != null)
            {
				// Name and Content keys carry the Lang suffix and the other fields do not. A field
				// missing from the form is left out of the dictionary rather than stored as null.
				item["P1896_12_258" + Lang] = s;
			}
            s = context.Request.Form["Content"];
            if (s != null)
            {
				item["P1896_12_259" + Lang] = s;
			}
            s = context.Request.Form["OrderDetailID"];
            if (s != null)
            {
				item["P1896_12_260"] = s;
			}
            s = context.Request.Form["OrderNumber"];
            if (s != null)
            {
				item["P1896_12_262"] = s;
			}
			result = Add(item);

		}
		else if (operation == "Modify")
		{
			// Convert.ToInt32 turns a missing ID string into 0.
			int id = Convert.ToInt32(context.Request.QueryString["ID"]);
			Dictionary<string, object> changes = new Dictionary<string, object>();
			string s = null;
            s = context.Request.Form["Name"];
            if (s != null)
            {
				changes["P1896_12_258" + Lang] = s;
			}
            s = context.Request.Form["Content"];
            if (s != null)
            {
				changes["P1896_12_259" + Lang] = s;
			}
            s = context.Request.Form["OrderDetailID"];
            if (s != null)
            {
				changes["P1896_12_260"] = s;
			}
            s = context.Request.Form["OrderNumber"];
            if (s != null)
            {
				changes["P1896_12_262"] = s;
			}
			Modify(id, changes);
		}
		else if (operation == "Delete")
		{
			string idStr = context.Request.QueryString["ID"];
			// ID may hold several ids separated by '|', and empty segments are skipped, so "3||7|"
			// deletes 3 and then 7.
			string[] ids = idStr.Split('|');
			for (int i = 0; i < ids.Length; i++)
			{

				if (!string.IsNullOrEmpty(ids[i]))
				{
					Delete(Convert.ToInt32(ids[i]));
				}
			}
		}
		else if (operation == "List")
		{
			string s = null;
			// A missing Page or PageSize stays -1 and is passed to the Dal unchanged.
			int page = -1;
			s = context.Request.QueryString["Page"];
			if (s != null)
			{
				page = Convert.ToInt32(s);
			}

			int pageSize = -1;
			s = context.Request.QueryString["PageSize"];
			if (s != null)
			{
				pageSize = Convert.ToInt32(s);
			}
			string condition = context.Request.QueryString["Condition"];
			string sort = context.Request.QueryString["Sort"];
			result = List(page, pageSize, condition, sort);
		}
		else if (operation == "GetInnerIDFromGuid")
		{
			// new Guid throws FormatException when the ID text is not a Guid.
			Guid guid = new Guid(context.Request.QueryString["ID"]);
			result = GetInnerIDFromGuid(guid);
		}
		else
		{
			throw new Exception("lang_header_param");
		}

		return result;
	}

	public int GetInnerIDFromGuid(Guid guid)
	{
		return ((IDalBase)Dal).GetInnerIDFromGuid(guid);
	}

	public Guid GetGuidFromInnerID(object id)
	{
		return ((IDalBase)Dal).GetGuidFromInnerID(id);
	}

	public Dictionary<string, object> Get(object id)
	{
		if (CheckRight)
		{
			// The inner id is mapped to its Guid because ValidateRight takes a Guid.
			Guid g = ((IDalBase)Dal).GetGuidFromInnerID(id);
			ValidateRight("Get", g);
		}
		Dictionary<string, object> item = ((IDalBase)Dal).Get(id);
		if (item.ContainsKey("P1896_12_259"))
		{
			// Decrypt returns an empty string on any failure, so unreadable content comes back as
			// "" instead of raising an exception.
			item["P1896_12_259"] = Decrypt(item["P1896_12_259"].ToString());
		}
		return item;
	}

	public Guid Add(Dictionary<string, object> item)
	{
		if (CheckRight)
		{
			ValidateRight("Add", Guid.Empty);
		}

		// A missing or empty key gets a fresh Guid, and text is parsed into a Guid. This is the
		// value returned once the Dal has stored the record.
		if (!item.ContainsKey("P1896_12_255") || item["P1896_12_255"].ToString() == string.Empty)
		{
			item["P1896_12_255"] = Guid.NewGuid ();
		}
		else if (!(item["P1896_12_255"] is Guid))
		{
			item["P1896_12_255"] = new Guid(item["P1896_12_255"].ToString());
		}

		item["P1896_12_257"] = new Guid(item["P1896_12_257"].ToString());

		
		if (item.ContainsKey("P1896_12_258" + Lang))
		{
			// The cast throws InvalidCastException if a caller put a non-string here, and an empty
			// string is stored as DBNull.
			string text = (string)item["P1896_12_258" + Lang];
			if (string.IsNullOrEmpty(text))
			{
				item["P1896_12_258" + Lang] = DBNull.Value;
			}

		}
		
		if (item.ContainsKey("P1896_12_259" + Lang))
		{
			string text = (string)item["P1896_12_259" + Lang];
			if (string.IsNullOrEmpty(text))
			{
				item["P1896_12_259" + Lang] = DBNull.Value;
			}
			else
			{
				item["P1896_12_259" + Lang] = Encrypt(item["P1896_12_259" + Lang].ToString());
			}

		}
		
		if (item.ContainsKey("P1896_12_260"))
		{
			string content = item["P1896_12_260"].ToString();
			// Empty text or the text of Guid.Empty is stored as DBNull, and any other text must
			// parse as a Guid.
			if (content == string.Empty || content == Guid.Empty.ToString())
			{
				item["P1896_12_260"] = DBNull.Value;
			}
			else
			{
				item["P1896_12_260"] = new Guid(content);
			}
		}




		((IDalBase)Dal).Add(item);
		return (Guid)item["P1896_12_255"];
	}

	/// <summary>
	/// Follows Add's conversions for the name, content and P1896_12_260 values, but leaves
	/// P1896_12_255 and P1896_12_257 untouched.
	/// </summary>
	public void Modify(int id, Dictionary<string, object> changes)
	{
		if (CheckRight)
		{
			Guid g = ((IDalBase)Dal).GetGuidFromInnerID(id);
			ValidateRight("Modify", g);
		}

		
		if (changes.ContainsKey("P1896_12_258" + Lang))
		{
			string text = (string)changes["P1896_12_258" + Lang];
			if (string.IsNullOrEmpty(text))
			{
				changes["P1896_12_258" + Lang] = DBNull.Value;
			}

		}
		
		if (changes.ContainsKey("P1896_12_259" + Lang))
		{
			string text = (string)changes["P1896_12_259" + Lang];
			if (string.IsNullOrEmpty(text))
			{
				changes["P1896_12_259" + Lang] = DBNull.Value;
			}
			else
			{
				changes["P1896_12_259" + Lang] = Encrypt(changes["P1896_12_259" + Lang].ToString());
			}

		}
		
		if (changes.ContainsKey("P1896_12_260"))
		{
			string content = changes["P1896_12_260"].ToString();
			if (content == string.Empty || content == Guid.Empty.ToString())
			{
				changes["P1896_12_260"] = DBNull.Value;
			}
			else
			{
				changes["P1896_12_260"] = new Guid(content);
			}
		}



		((IDalBase)Dal).Modify(id, changes);
	}

	public void Delete(int id)
	{
		if (CheckRight)
		{
			Guid g = ((IDalBase)Dal).GetGuidFromInnerID(id);
			ValidateRight("Delete", g);
		}

		((IDalBase)Dal).Delete(id);
	}

	/// <summary>
	/// Decrypts P1896_12_259 in place in every returned row, and a row whose value fails to decrypt
	/// gets "".
	/// </summary>
	public DataTable List(int page, int pageSize, string condition, string sort)
	{
		if (CheckRight)
		{
			ValidateRight("List", Guid.Empty);
		}
		DataTable dt = ((IDalBase)Dal).List(page, pageSize, condition, sort);
		foreach (DataRow dr in dt.Rows)
		{
			dr["P1896_12_259"] = Decrypt(dr["P1896_12_259"].ToString());
		}
		return dt;
	}

	/// <summary>
	/// Unlike List, this performs no rights check.
	/// </summary>
	public int GetRecordCount(string condition)
	{
		return ((IDalBase)Dal).GetRecordCount(condition);
	}


	/// <summary>
	/// A new provider gets a random key and IV on each call. The result is "key!iv#ciphertext", all
	/// three parts in Base64. For the 8-byte DES key, Base64 yields 12 characters ending in one
	/// '=', and that '=' becomes '$'. The IV's padding becomes '@'.
	/// </summary>
	private string Encrypt(string src)
	{
		DESCryptoServiceProvider csp = new DESCryptoServiceProvider();

		MemoryStream ms = new MemoryStream();
		CryptoStream cs = new CryptoStream(ms, csp.CreateEncryptor(), CryptoStreamMode.Write);
		StreamWriter sw = new StreamWriter(cs, System.Text.Encoding.UTF8);
		sw.Write(src);
		// Closing the writer flushes the final padded block into ms, which must happen before
		// ms.ToArray is read.
		sw.Close();

		string retStr = Convert.ToBase64String(csp.Key).Replace('=', '$') + '!' +
			Convert.ToBase64String(csp.IV).Replace('=', '@') + '#' +
			Convert.ToBase64String(ms.ToArray());
		cs.Close();
		ms.Close();
		csp.Clear();

		return retStr;
	}

	private string Decrypt(string src)
	{
		string retVal = string.Empty;
		try
		{
			DESCryptoServiceProvider csp = new DESCryptoServiceProvider();

			// Splits at the first '!' and the first '#' after it, and restores the padding
			// characters before decoding. Any parse or decrypt error is swallowed, leaving retVal
			// empty.
			int splitStrPos1 = src.IndexOf('!');
			byte[] key = Convert.FromBase64String(src.Substring(0, splitStrPos1).Replace('$', '='));
			int splitStrPos2 = src.IndexOf('#', splitStrPos1 + 1);
			byte[] iv = Convert.FromBase64String(src.Substring(splitStrPos1 + 1, splitStrPos2 - splitStrPos1 - 1).Replace('@', '='));

			MemoryStream ms = new MemoryStream(Convert.FromBase64String(src.Substring(splitStrPos2 + 1)));
			CryptoStream cs = new CryptoStream(ms, csp.CreateDecryptor(key, iv), CryptoStreamMode.Read);
			StreamReader sr = new StreamReader(cs, System.Text.Encoding.UTF8);

			retVal = sr.ReadToEnd();
			sr.Close();
			cs.Close();
			ms.Close();
			csp.Clear();
		}
		catch
		{
		}
		return retVal;
	}

	/// <summary>
	/// Casts the inherited DalBase to the card data interface, and every call above then casts it
	/// again to IDalBase.
	/// </summary>
	private QuanoRen.ShopModule.Dal.ICard Dal
	{
		get
		{
			return (QuanoRen.ShopModule.Dal.ICard)DalBase;
		}
	}
}
}
