/*
 * Implements the business layer for members and their money and point ledgers. ExecuteService
 * reads the Operation query value and the posted form fields, copies each posted field into a
 * dictionary under its P2086 key, and calls one of the public methods. Those methods check rights
 * when CheckRight is set, normalise values (GUID parsing, DBNull for empty text, hashing through
 * Encrypt) and pass the dictionary to a data-layer object reached through a private Dal property.
 * Member also handles login, check-code comparison against the session's CheckCode entry, password
 * reset by security question or by e-mail, and registration with an optional notice e-mail.
 * Several methods switch CheckRight off around internal List, Get or Add calls so those lookups
 * need no rights of their own, then set it back. Money and Point are nested types that follow the
 * same dispatch, add, delete, list and balance pattern against their own data interfaces.
 */
namespace QuanoRen.MemberModule.Bll {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Security.Cryptography;

    /// <summary>
    /// Member business object. Each public member method below works through Dal, and the rights
    /// check in each method is skipped whenever the inherited CheckRight flag is false.
    /// </summary>
    public class Member : DbObjectBase, IMember {

        /// <summary>
        /// All four arguments go straight to DbObjectBase. The CheckRight, InstanceID, Lang and
        /// Manager members used throughout this class are not declared here, so they come from that
        /// base.
        /// </summary>
        public Member(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database) { }

        /// <summary>
        /// Routes one HTTP request to a member method by the Operation query value. A form field
        /// that was not posted reads as null and is left out of the dictionary, so the called
        /// method can tell a missing field from an empty one. The result is null for operations
        /// whose method returns nothing.
        /// </summary>
        public override object ExecuteService(HttpContext context) {
            object value = null;
            string operation = context.Request.QueryString["Operation"];
            // Add and Register share one form mapping. RoleID, IsChecked and IsLocked are copied
            // only for Add, so a registration request cannot set them, and Add then falls back to
            // the instance's default role.
            if (operation == "Add" || operation == "Register") {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string temp = null;
                temp = context.Request.Form["Name"];
                if (!(temp == null)) {
                    item["P2086_1_13"] = temp;
                }
                temp = context.Request.Form["Password"];
                if (!(temp == null)) {
                    item["P2086_1_14"] = temp;
                }
                temp = context.Request.Form["PasswordQuestion"];
                if (!(temp == null)) {
                    item["P2086_1_15"] = temp;
                }
                temp = context.Request.Form["PasswordAnswer"];
                if (!(temp == null)) {
                    item["P2086_1_16"] = temp;
                }
                temp = context.Request.Form["Email"];
                if (!(temp == null)) {
                    item["P2086_1_27"] = temp;
                }

                // A posted ID lets the caller supply the record's GUID as text. Add generates a
                // new GUID when this key is missing or empty.
                temp = context.Request.Form["ID"];
                if (!(temp == null)) {
                    item["P2086_1_10"] = temp;
                }
                temp = context.Request.Form["RoleID"];
                if (!(temp == null) && operation == "Add") {
                    item["P2086_1_12"] = temp;
                }
                temp = context.Request.Form["RealName"];
                if (!(temp == null)) {
                    item["P2086_1_18"] = temp;
                }
                temp = context.Request.Form["Identity"];
                if (!(temp == null)) {
                    item["P2086_1_30"] = temp;
                }
                temp = context.Request.Form["SexID"];
                if (!(temp == null)) {
                    item["P2086_1_19"] = temp;
                }
                temp = context.Request.Form["Birthday"];
                if (!(temp == null)) {
                    item["P2086_1_20"] = temp;
                }
                temp = context.Request.Form["RegionID"];
                if (!(temp == null)) {
                    item["P2086_1_21"] = temp;
                }
                temp = context.Request.Form["IndustryID"];
                if (!(temp == null)) {
                    item["P2086_1_22"] = temp;
                }
                temp = context.Request.Form["Phone"];
                if (!(temp == null)) {
                    item["P2086_1_24"] = temp;
                }
                temp = context.Request.Form["Mobile"];
                if (!(temp == null)) {
                    item["P2086_1_25"] = temp;
                }
                temp = context.Request.Form["QQ"];
                if (!(temp == null)) {
                    item["P2086_1_31"] = temp;
                }
                temp = context.Request.Form["Address"];
                if (!(temp == null)) {
                    item["P2086_1_23"] = temp;
                }
                temp = context.Request.Form["Zip"];
                if (!(temp == null)) {
                    item["P2086_1_26"] = temp;
                }
                temp = context.Request.Form["Homepage"];
                if (!(temp == null)) {
                    item["P2086_1_28"] = temp;
                }
                temp = context.Request.Form["Profile"];
                if (!(temp == null)) {
                    item["P2086_1_92"] = temp;
                }
                temp = context.Request.Form["CreatorID"];
                if (!(temp == null)) {
                    item["P2086_1_17"] = temp;
                }
                temp = context.Request.Form["Creator"];
                if (!(temp == null)) {
                    item["P2086_1_42"] = temp;
                }
                temp = context.Request.Form["CreateTime"];
                if (!(temp == null)) {
                    item["P2086_1_33"] = temp;
                }
                temp = context.Request.Form["IsChecked"];
                if (!(temp == null) && operation == "Add") {
                    item["P2086_1_38"] = temp;
                }
                temp = context.Request.Form["IsLocked"];
                if (!(temp == null) && operation == "Add") {
                    item["P2086_1_39"] = temp;
                }
                temp = context.Request.Form["IsDeleted"];
                if (!(temp == null)) {
                    item["P2086_1_40"] = temp;
                }
                temp = context.Request.Form["Template"];
                if (!(temp == null)) {
                    item["P2086_1_94"] = temp;
                }
                temp = context.Request.Form["PageID"];
                if (!(temp == null)) {
                    item["P2086_1_95"] = temp;
                }
                // Register also receives the CheckCode form value, which it compares with the
                // session's code when the instance settings require a check code.
                if (operation == "Add") {
                    value = this.Add(item);
                }
                else {
                    string checkCode = context.Request.Form["CheckCode"];
                    value = this.Register(item, checkCode);
                }
            }
            else if (operation == "Modify") {
                // The record is addressed by its integer key from the query string.
                // Convert.ToInt32 gives 0 when ID is absent and throws FormatException on
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Unlike Add, Modify accepts every field, including RoleID, IsChecked and
                // IsLocked. Only the fields that were posted are changed.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string temp = null;
                temp = context.Request.Form["RoleID"];
                if (!(temp == null)) {
                    changes["P2086_1_12"] = temp;
                }
                temp = context.Request.Form["Name"];
                if (!(temp == null)) {
                    changes["P2086_1_13"] = temp;
                }
                temp = context.Request.Form["Password"];
                if (!(temp == null)) {
                    changes["P2086_1_14"] = temp;
                }
                temp = context.Request.Form["PasswordQuestion"];
                if (!(temp == null)) {
                    changes["P2086_1_15"] = temp;
                }
                temp = context.Request.Form["PasswordAnswer"];
                if (!(temp == null)) {
                    changes["P2086_1_16"] = temp;
                }
                temp = context.Request.Form["Email"];
                if (!(temp == null)) {
                    changes["P2086_1_27"] = temp;
                }
                temp = context.Request.Form["RealName"];
                if (!(temp == null)) {
                    changes["P2086_1_18"] = temp;
                }
                temp = context.Request.Form["Identity"];
                if (!(temp == null)) {
                    changes["P2086_1_30"] = temp;
                }
                temp = context.Request.Form["SexID"];
                if (!(temp == null)) {
                    changes["P2086_1_19"] = temp;
                }
                temp = context.Request.Form["Birthday"];
                if (!(temp == null)) {
                    changes["P2086_1_20"] = temp;
                }
                temp = context.Request.Form["RegionID"];
                if (!(temp == null)) {
                    changes["P2086_1_21"] = temp;
                }
                temp = context.Request.Form["IndustryID"];
                if (!(temp == null)) {
                    changes["P2086_1_22"] = temp;
                }
                temp = context.Request.Form["Phone"];
                if (!(temp == null)) {
                    changes["P2086_1_24"] = temp;
                }
                temp = context.Request.Form["Mobile"];
                if (!(temp == null)) {
                    changes["P2086_1_25"] = temp;
                }
                temp = context.Request.Form["QQ"];
                if (!(temp == null)) {
                    changes["P2086_1_31"] = temp;
                }
                temp = context.Request.Form["Address"];
                if (!(temp == null)) {
                    changes["P2086_1_23"] = temp;
                }
                temp = context.Request.Form["Zip"];
                if (!(temp == null)) {
                    changes["P2086_1_26"] = temp;
                }
                temp = context.Request.Form["Homepage"];
                if (!(temp == null)) {
                    changes["P2086_1_28"] = temp;
                }
                temp = context.Request.Form["Profile"];
                if (!(temp == null)) {
                    changes["P2086_1_92"] = temp;
                }
                temp = context.Request.Form["CreatorID"];
                if (!(temp == null)) {
                    changes["P2086_1_17"] = temp;
                }
                temp = context.Request.Form["Creator"];
                if (!(temp == null)) {
                    changes["P2086_1_42"] = temp;
                }
                temp = context.Request.Form["CreateTime"];
                if (!(temp == null)) {
                    changes["P2086_1_33"] = temp;
                }
                temp = context.Request.Form["IsChecked"];
                if (!(temp == null)) {
                    changes["P2086_1_38"] = temp;
                }
                temp = context.Request.Form["IsLocked"];
                if (!(temp == null)) {
                    changes["P2086_1_39"] = temp;
                }
                temp = context.Request.Form["IsDeleted"];
                if (!(temp == null)) {
                    changes["P2086_1_40"] = temp;
                }
                temp = context.Request.Form["Template"];
                if (!(temp == null)) {
                    changes["P2086_1_94"] = temp;
                }
                temp = context.Request.Form["PageID"];
                if (!(temp == null)) {
                    changes["P2086_1_95"] = temp;
                }
                // Modify returns nothing, so value stays null for this operation.
                this.Modify(id, changes);
            }
            else if (operation == "Delete") {
                // ID holds pipe-separated integer keys. For "3|7||9|" the split gives five pieces,
                // the two empty ones are skipped, and records 3, 7 and 9 are deleted one call at a
                // time, each with its own rights check.
                string[] idList = context.Request.QueryString["ID"].Split(new char[] { '|' });
                for (int i = 0; i < idList.Length; i++) {
                    if (!string.IsNullOrEmpty(idList[i])) {
                        this.Delete(Convert.ToInt32(idList[i]));
                    }
                }
            }
            else if (operation == "Lock") {
                // Uses the same pipe-separated ID list as Delete. Each entry is passed to Lock,
                // which sets the key the IsLocked field maps to.
                string[] idList = context.Request.QueryString["ID"].Split(new char[] { '|' });
                for (int i = 0; i < idList.Length; i++) {
                    if (!string.IsNullOrEmpty(idList[i])) {
                        this.Lock(Convert.ToInt32(idList[i]));
                    }
                }
            }
            else if (operation == "UnLock") {
                // Clears the same lock key for each listed ID.
                string[] idList = context.Request.QueryString["ID"].Split(new char[] { '|' });
                for (int i = 0; i < idList.Length; i++) {
                    if (!string.IsNullOrEmpty(idList[i])) {
                        this.UnLock(Convert.ToInt32(idList[i]));
                    }
                }
            }
            else if (operation == "Recycle") {
                // Recycle and Recover set and clear the key the IsDeleted field maps to, using
                // Dal.Modify instead of Dal.Delete.
                string[] idList = context.Request.QueryString["ID"].Split(new char[] { '|' });
                for (int i = 0; i < idList.Length; i++) {
                    if (!string.IsNullOrEmpty(idList[i])) {
                        this.Recycle(Convert.ToInt32(idList[i]));
                    }
                }
            }
            else if (operation == "Recover") {
                string[] idList = context.Request.QueryString["ID"].Split(new char[] { '|' });
                for (int i = 0; i < idList.Length; i++) {
                    if (!string.IsNullOrEmpty(idList[i])) {
                        this.Recover(Convert.ToInt32(idList[i]));
                    }
                }
            }
            else if (operation == "Check") {
                // Each listed ID gets the key the IsChecked field maps to set to true. Login
                // refuses members whose value is false.
                string[] idList = context.Request.QueryString["ID"].Split(new char[] { '|' });
                for (int i = 0; i < idList.Length; i++) {
                    if (!string.IsNullOrEmpty(idList[i])) {
                        this.Check(Convert.ToInt32(idList[i]));
                    }
                }
            }
            else if (operation == "IsNameExist") {
                // The four existence checks take their value from the query string and return a
                // bool. None of them calls ValidateRight.
                string name = context.Request.QueryString["Name"];
                value = this.IsNameExist(name);
            }
            else if (operation == "IsEmailExist") {
                string email = context.Request.QueryString["Email"];
                value = this.IsEmailExist(email);
            }
            else if (operation == "IsIdentityExist") {
                string identity = context.Request.QueryString["Identity"];
                value = this.IsIdentityExist(identity);
            }
            else if (operation == "IsPageIDExist") {
                string pageID = context.Request.QueryString["PageID"];
                value = this.IsPageIDExist(pageID);
            }
            else if (operation == "Login") {
                // The Days form value is passed as Login's minutes argument and is handed on to
                // Manager.Login. A missing Days value gives 0.
                string name = context.Request.Form["Name"];
                string password = context.Request.Form["Password"];
                int days = Convert.ToInt32(context.Request.Form["Days"]);
                string checkCode = context.Request.Form["CheckCode"];
                this.Login(name, password, days, checkCode);
            }
            else if (operation == "GetQuestion") {
                // The check code is required here: GetQuestion compares it with the session code
                // before looking up the name.
                string name = context.Request.Form["Name"];
                string checkCode = context.Request.Form["CheckCode"];
                value = this.GetQuestion(name, checkCode);
            }
            else if (operation == "AnswerQuestion") {
                // On a match, AnswerQuestion's result is the new plain password; otherwise it is
                // an empty string.
                string name = context.Request.Form["Name"];
                string answer = context.Request.Form["PasswordAnswer"];
                string checkCode = context.Request.Form["CheckCode"];
                value = this.AnswerQuestion(name, answer, checkCode);
            }
            else if (operation == "SendPasswordToMail") {
                // Nothing is returned to the caller; the new password is sent only by e-mail.
                string name = context.Request.Form["Name"];
                string checkCode = context.Request.Form["CheckCode"];
                this.SendPasswordToMail(name, checkCode);
            }
            else if (operation == "GetInnerIDFromGuid") {
                // new Guid throws FormatException when ID is not GUID text.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                value = this.GetInnerIDFromGuid(guid);
            }
            else if (operation == "Get") {
                object id = null;
                // An ID made only of digits, such as "42", is treated as the integer key; anything
                // else is parsed as a GUID. Get therefore receives either an int or a Guid.
                if (Regex.IsMatch(context.Request.QueryString["ID"], @"^\d+$")) {
                    id = Convert.ToInt32(context.Request.QueryString["ID"]);
                }
                else {
                    id = new Guid(context.Request.QueryString["ID"]);
                }
                value = this.Get(id);
            }
            else {
                // Any Operation value not matched above, including a missing one, ends here.
                throw new Exception("lang_header_param");
            }
            return value;
        }

        #region IMember 成员

        /// <summary>
        /// Translates a record's GUID to its integer key through Dal, without a rights check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid) {
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// Translates in the other direction, again without a rights check. Get, Modify and Delete
        /// use this to obtain the GUID that ValidateRight needs.
        /// </summary>
        public Guid GetGuidFromInnerID(object id) {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// The rights check needs a GUID, so an integer key is first translated with
        /// GetGuidFromInnerID, while a Guid argument is used as it is. Dal.Get accepts either form.
        /// </summary>
        public Dictionary<string, object> Get(object id) {
            if (this.CheckRight) {
                this.ValidateRight("Get", id is Guid ? (Guid)id : Dal.GetGuidFromInnerID(id));
            }
            return Dal.Get(id);
        }

        /// <summary>
        /// Validates, normalises and stores a new member, and returns its GUID. The dictionary is
        /// changed in place: the password and the answer are replaced by their Encrypt hashes, and
        /// ID strings are replaced by Guid values.
        /// </summary>
        public Guid Add(Dictionary<string, object> item) {
            if (this.CheckRight) {
                this.ValidateRight("Add", Guid.Empty);
            }
            // The name, password and e-mail keys are required. Each missing key throws, with the
            // module namespace stored under "Namespace" in Exception.Data.
            if (!item.ContainsKey("P2086_1_13")) {
                Exception err = new Exception("lang_enter_user_name");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            if (!item.ContainsKey("P2086_1_14")) {
                Exception err = new Exception("lang_user_password");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            if (!item.ContainsKey("P2086_1_27")) {
                Exception err = new Exception("lang_user_email");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            // A duplicate name or e-mail is rejected before anything is written. IsNameExist and
            // IsEmailExist query Dal directly, so these checks do not need the List right.
            if (this.IsNameExist(item["P2086_1_13"].ToString())) {
                Exception err = new Exception("lang_user_exist");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            if (this.IsEmailExist(item["P2086_1_27"].ToString())) {
                Exception err = new Exception("lang_user_email_exist");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            // An absent or empty ID gets a fresh GUID, and an ID already of type Guid is kept. An
            // ID given as a string is parsed, and new Guid throws if the text is not a GUID.
            if (!item.ContainsKey("P2086_1_10") || item["P2086_1_10"].ToString() == string.Empty) {
                item["P2086_1_10"] = Guid.NewGuid();
            }
            else if (!(item["P2086_1_10"] is Guid)) {
                item["P2086_1_10"] = new Guid(item["P2086_1_10"].ToString());
            }
            // Hashing happens here, after the duplicate checks. Register sends its e-mail before
            // calling Add, so that e-mail still sees the plain password.
            string password = (string)item["P2086_1_14"];
            item["P2086_1_14"] = Encrypt(password);
            // A posted role that is empty or equal to Guid.Empty
            // ("00000000-0000-0000-0000-000000000000") is stored as DBNull. Any other value must
            // parse as a GUID.
            if (item.ContainsKey("P2086_1_12")) {
                string roleIDString = item["P2086_1_12"].ToString();
                if (roleIDString == string.Empty || roleIDString == Guid.Empty.ToString()) {
                    item["P2086_1_12"] = DBNull.Value;
                }
                else {
                    item["P2086_1_12"] = new Guid(roleIDString);
                }
            }
            else {
                // When there is no role key at all, the instance's basic setting P2086_8_4
                // supplies a default role if it is not empty. If the setting is empty, the key
                // stays absent and Dal.Add gets no role.
                Dictionary<string, string> settings = null;
                using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null)) {
                    settings = config.GetBasicSettings();
                }
                if (settings["P2086_8_4"] != string.Empty) {
                    item["P2086_1_12"] = new Guid(settings["P2086_8_4"]);
                }
            }
            // Sex, region and industry IDs follow the same rule as the role: empty or Guid.Empty
            // becomes DBNull, and anything else is parsed.
            if (item.ContainsKey("P2086_1_19")) {
                string sexIDString = item["P2086_1_19"].ToString();
                if (sexIDString == string.Empty || sexIDString == Guid.Empty.ToString()) {
                    item["P2086_1_19"] = DBNull.Value;
                }
                else {
                    item["P2086_1_19"] = new Guid(sexIDString);
                }
            }
            if (item.ContainsKey("P2086_1_21")) {
                string regionIDString = item["P2086_1_21"].ToString();
                if (regionIDString == string.Empty || regionIDString == Guid.Empty.ToString()) {
                    item["P2086_1_21"] = DBNull.Value;
                }
                else {
                    item["P2086_1_21"] = new Guid(regionIDString);
                }
            }
            if (item.ContainsKey("P2086_1_22")) {
                string industryIDString = item["P2086_1_22"].ToString();
                if (industryIDString == string.Empty || industryIDString == Guid.Empty.ToString()) {
                    item["P2086_1_22"] = DBNull.Value;
                }
                else {
                    item["P2086_1_22"] = new Guid(industryIDString);
                }
            }
            // The answer is hashed with the same Encrypt as the password. AnswerQuestion later
            // finds the member by hashing the submitted answer the same way.
            if (item.ContainsKey("P2086_1_16")) {
                string passwordAnswer = (string)item["P2086_1_16"];
                item["P2086_1_16"] = Encrypt(passwordAnswer);
            }
            // Empty identity, template and page ID strings become DBNull rather than empty text.
            // The casts expect these values to be strings.
            if (item.ContainsKey("P2086_1_30")) {
                string identity = (string)item["P2086_1_30"];
                if (string.IsNullOrEmpty(identity)) {
                    item["P2086_1_30"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P2086_1_94")) {
                string template = (string)item["P2086_1_94"];
                if (string.IsNullOrEmpty(template)) {
                    item["P2086_1_94"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P2086_1_95")) {
                string pageID = (string)item["P2086_1_95"];
                if (string.IsNullOrEmpty(pageID)) {
                    item["P2086_1_95"] = DBNull.Value;
                }
            }
            // P2086_1_35 is the key Login later fills with the login time. An empty string here
            // becomes DBNull.
            if (item.ContainsKey("P2086_1_35") && string.IsNullOrEmpty((string)item["P2086_1_35"])) {
                item["P2086_1_35"] = DBNull.Value;
            }
            // A non-empty creator ID string is parsed to a Guid. Otherwise, when a user is signed
            // in through Manager, that user's name and ID become the creator and replace any
            // posted Creator value. With no signed-in user, both keys are left as they are.
            if (item.ContainsKey("P2086_1_17") && !(item["P2086_1_17"] is Guid) && !string.IsNullOrEmpty((string)item["P2086_1_17"])) {
                item["P2086_1_17"] = new Guid(item["P2086_1_17"].ToString());
            }
            else {
                Dictionary<string, string> user = this.Manager.User;
                if (user != null) {
                    item["P2086_1_42"] = user["Name"];
                    item["P2086_1_17"] = new Guid(user["ID"]);
                }
            }
            // Dal.Add receives the normalised dictionary. The GUID returned is the one generated
            // or parsed above.
            this.Dal.Add(item);
            return (Guid)item["P2086_1_10"];
        }

        /// <summary>
        /// Applies only the keys present in changes to the record with integer key id. Values are
        /// normalised in the same way as in Add before Dal.Modify is called.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes) {
            if (this.CheckRight) {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            // The name lookup runs with CheckRight switched off, so it does not need the List
            // right. A match is a conflict only if it belongs to another record: renaming member 5
            // to its own current name finds row 5 and passes.
            if (changes.ContainsKey("P2086_1_13")) {
                bool checkRight = this.CheckRight;
                this.CheckRight = false;
                DataTable table = this.List(-1, -1, "P2086_1_13='" + Convert.ToString(changes["P2086_1_13"]).Replace("'", "''") + "'", null);
                if (table.Rows.Count > 0 && (int)table.Rows[0]["P2086_1_11"] != id) {
                    Exception err = new Exception("lang_user_exist");
                    err.Data.Add("Namespace", "QuanoRen.MemberModule");
                    throw err;
                }
                this.CheckRight = checkRight;
            }
            // The e-mail uniqueness test works the same way as the name test, comparing the first
            // matching row's integer key with id.
            if (changes.ContainsKey("P2086_1_27")) {
                bool checkRight = this.CheckRight;
                this.CheckRight = false;
                DataTable table = this.List(-1, -1, "P2086_1_27='" + Convert.ToString(changes["P2086_1_27"]).Replace("'", "''") + "'", null);
                if (table.Rows.Count > 0 && (int)table.Rows[0]["P2086_1_11"] != id) {
                    Exception err = new Exception("lang_user_email_exist");
                    err.Data.Add("Namespace", "QuanoRen.MemberModule");
                    throw err;
                }
                this.CheckRight = checkRight;
            }
            // Role, sex, region and industry use Add's rule: empty or Guid.Empty becomes DBNull,
            // and any other text must parse as a GUID.
            if (changes.ContainsKey("P2086_1_12")) {
                string roleIDString = changes["P2086_1_12"].ToString();
                if (roleIDString == string.Empty || roleIDString == Guid.Empty.ToString()) {
                    changes["P2086_1_12"] = DBNull.Value;
                }
                else {
                    changes["P2086_1_12"] = new Guid(roleIDString);
                }
            }
            if (changes.ContainsKey("P2086_1_19")) {
                string sexIDString = changes["P2086_1_19"].ToString();
                if (sexIDString == string.Empty || sexIDString == Guid.Empty.ToString()) {
                    changes["P2086_1_19"] = DBNull.Value;
                }
                else {
                    changes["P2086_1_19"] = new Guid(sexIDString);
                }
            }
            if (changes.ContainsKey("P2086_1_21")) {
                string regionIDString = changes["P2086_1_21"].ToString();
                if (regionIDString == string.Empty || regionIDString == Guid.Empty.ToString()) {
                    changes["P2086_1_21"] = DBNull.Value;
                }
                else {
                    changes["P2086_1_21"] = new Guid(regionIDString);
                }
            }
            if (changes.ContainsKey("P2086_1_22")) {
                string industryIDString = changes["P2086_1_22"].ToString();
                if (industryIDString == string.Empty || industryIDString == Guid.Empty.ToString()) {
                    changes["P2086_1_22"] = DBNull.Value;
                }
                else {
                    changes["P2086_1_22"] = new Guid(industryIDString);
                }
            }
            // Callers pass the plain password and answer, as with Add, and only the Encrypt hash
            // reaches Dal.
            if (changes.ContainsKey("P2086_1_14")) {
                string password = (string)changes["P2086_1_14"];
                changes["P2086_1_14"] = Encrypt(password);
            }
            if (changes.ContainsKey("P2086_1_16")) {
                string passwordAnswer = (string)changes["P2086_1_16"];
                changes["P2086_1_16"] = Encrypt(passwordAnswer);
            }
            // Empty identity, template and page ID strings are stored as DBNull.
            if (changes.ContainsKey("P2086_1_30")) {
                string identity = (string)changes["P2086_1_30"];
                if (string.IsNullOrEmpty(identity)) {
                    changes["P2086_1_30"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P2086_1_94")) {
                string template = (string)changes["P2086_1_94"];
                if (string.IsNullOrEmpty(template)) {
                    changes["P2086_1_94"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P2086_1_95")) {
                string pageID = (string)changes["P2086_1_95"];
                if (string.IsNullOrEmpty(pageID)) {
                    changes["P2086_1_95"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P2086_1_35") && string.IsNullOrEmpty((string)changes["P2086_1_35"])) {
                changes["P2086_1_35"] = DBNull.Value;
            }
            // Keys that are absent from changes are not sent to Dal.Modify.
            Dal.Modify(id, changes);
        }

        /// <summary>
        /// Rights are checked against the record's own GUID. The row is removed through Dal.Delete,
        /// whereas Recycle only sets a flag.
        /// </summary>
        public void Delete(int id) {
            if (this.CheckRight) {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            Dal.Delete(id);
        }

        /// <summary>
        /// Rights are checked with Guid.Empty rather than the record's GUID. A one-key change
        /// dictionary then sets the key that the IsLocked field maps to.
        /// </summary>
        public void Lock(int id) {
            if (this.CheckRight) {
                this.ValidateRight("Lock", Guid.Empty);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2086_1_39"] = true;
            Dal.Modify(id, item);
        }

        /// <summary>
        /// Clears the same lock key; the rights check again uses Guid.Empty.
        /// </summary>
        public void UnLock(int id) {
            if (this.CheckRight) {
                this.ValidateRight("UnLock", Guid.Empty);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2086_1_39"] = false;
            Dal.Modify(id, item);
        }

        /// <summary>
        /// Sets the key the IsDeleted field maps to. Login refuses members whose value is true.
        /// </summary>
        public void Recycle(int id) {
            if (this.CheckRight) {
                this.ValidateRight("Recycle", Guid.Empty);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2086_1_40"] = true;
            Dal.Modify(id, item);
        }

        /// <summary>
        /// Clears the key that Recycle sets.
        /// </summary>
        public void Recover(int id) {
            if (this.CheckRight) {
                this.ValidateRight("Recover", Guid.Empty);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2086_1_40"] = false;
            Dal.Modify(id, item);
        }

        /// <summary>
        /// Sets the key the IsChecked field maps to. There is no operation here that clears it
        /// again.
        /// </summary>
        public void Check(int id) {
            if (this.CheckRight) {
                this.ValidateRight("Check", Guid.Empty);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2086_1_38"] = true;
            Dal.Modify(id, item);
        }

        /// <summary>
        /// condition and sort are passed to Dal as text. The lookups in this class pass -1 for both
        /// page and pageSize.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort) {
            if (this.CheckRight) {
                this.ValidateRight("List", Guid.Empty);
            }
            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Passes the condition straight to the data layer without a ValidateRight call.
        /// </summary>
        public int GetRecordCount(string condition) {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Single quotes in the name are doubled before it is placed in the quoted condition, so
        /// O'Neil becomes 'O''Neil'. Any number of matching rows returns true.
        /// </summary>
        public bool IsNameExist(string name) {
            DataTable dt = Dal.List(-1, -1, "P2086_1_13='" + name.Replace("'", "''") + "'", null);
            if (dt.Rows.Count == 0) {
                return false;
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// Applies the same quote doubling and row-count test to the e-mail key.
        /// </summary>
        public bool IsEmailExist(string email) {
            DataTable dt = Dal.List(-1, -1, "P2086_1_27='" + email.Replace("'", "''") + "'", null);
            if (dt.Rows.Count == 0) {
                return false;
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// Applies the same test to the identity key.
        /// </summary>
        public bool IsIdentityExist(string identity) {
            DataTable dt = Dal.List(-1, -1, "P2086_1_30='" + identity.Replace("'", "''") + "'", null);
            if (dt.Rows.Count == 0) {
                return false;
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// Applies the same test to the page ID key.
        /// </summary>
        public bool IsPageIDExist(string pageID) {
            DataTable dt = Dal.List(-1, -1, "P2086_1_95='" + pageID.Replace("'", "''") + "'", null);
            if (dt.Rows.Count == 0) {
                return false;
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// Self-registration. Verifies the check code when the instance requires one, optionally
        /// e-mails the new member, then creates the record through Add with CheckRight off so no
        /// Add right is needed. CheckRight is then set back to its earlier value.
        /// </summary>
        public Guid Register(Dictionary<string, object> item, string checkCode) {
            // This config object is created through Manager for instance 0, while the mail
            // settings below come from an InstanceConfig built for this.InstanceID.
            using (QuanoRen.SystemModule.IInstanceConfig config = (QuanoRen.SystemModule.IInstanceConfig)this.Manager.CreateObject("InstanceConfig", 0, this.Lang, false)) {
                Dictionary<string, string> settings = config.GetBasicSettings();
                // When setting P2131_1_402 is true, the session's CheckCode must exist and match
                // ignoring case, so "aB3d" matches "AB3D". The session code is cleared after a
                // match, so the same code cannot pass a second time.
                if (Convert.ToBoolean(settings["P2131_1_402"])) {
                    if (HttpContext.Current.Session["CheckCode"] == null) {
                        Exception err = new Exception("lang_check_code_expired");
                        err.Data.Add("Namespace", "QuanoRen.MemberModule");
                        throw err;
                    }
                    if (HttpContext.Current.Session["CheckCode"].ToString().ToLower() != checkCode.ToLower()) {
                        Exception err = new Exception("lang_check_code_not_correct");
                        err.Data.Add("Namespace", "QuanoRen.MemberModule");
                        throw err;
                    }
                    HttpContext.Current.Session["CheckCode"] = null;
                }
            }
            bool checkRight = this.CheckRight;
            this.CheckRight = false;
            using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null)) {
                Dictionary<string, string> settings = config.GetBasicSettings();
                // When P2086_8_5 is true, the placeholders {#Name#} and {#Password#} in the
                // template from P2086_8_6 are replaced. This runs before Add, while P2086_1_14
                // still holds the plain password.
                if (Convert.ToBoolean(settings["P2086_8_5"])) {
                    StringBuilder body = new StringBuilder(settings["P2086_8_6"].ToString());
                    body.Replace("{#Name#}", item["P2086_1_13"].ToString());
                    body.Replace("{#Password#}", item["P2086_1_14"].ToString());
                    using (QuanoRen.SystemModule.IUtility util = (QuanoRen.SystemModule.IUtility)this.Manager.CreateObject("Utility", 0, this.Lang, false)) {
                        // SendEmail receives, in order, the member's e-mail, the member's name,
                        // setting P2086_8_7 and the filled-in body.
                        util.SendEmail(
                            item["P2086_1_27"].ToString(),
                            item["P2086_1_13"].ToString(),
                            settings["P2086_8_7"],
                            body.ToString());
                    }
                }
            }
            // Add now hashes the password and performs the duplicate checks and normalisation.
            Guid guid = this.Add(item);
            this.CheckRight = checkRight;
            return guid;
        }

        /// <summary>
        /// Authenticates by name and Encrypt hash, rejects members who are unchecked or recycled,
        /// signs the member in through Manager, and records the login time, address and count.
        /// </summary>
        public void Login(string name, string password, int minutes, string checkCode) {
            // A null checkCode skips the comparison, but the session code is cleared in every
            // case, so any later check-code step needs a fresh code.
            if (checkCode != null) {
                if (HttpContext.Current.Session["CheckCode"] == null) {
                    Exception err = new Exception("lang_check_code_expired");
                    err.Data.Add("Namespace", "QuanoRen.MemberModule");
                    throw err;
                }
                if (HttpContext.Current.Session["CheckCode"].ToString().ToLower() != checkCode.ToLower()) {
                    Exception err = new Exception("lang_check_code_not_correct");
                    err.Data.Add("Namespace", "QuanoRen.MemberModule");
                    throw err;
                }
            }
            HttpContext.Current.Session["CheckCode"] = null;

            // Dal.Login is given the hash, not the password. A null result means no record matched
            // that name and hash.
            Dictionary<string, object> record = this.Dal.Login(name, this.Encrypt(password));
            if (record == null) {
                Exception err = new Exception("lang_member_cant_login");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            // The unchecked and deleted errors also carry the name under Data key 1, alongside the
            // namespace.
            if (!Convert.ToBoolean(record["P2086_1_38"])) {
                Exception err = new Exception("_lang_member_un_checked");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                err.Data.Add(1, name);
                throw err;
            }
            if (Convert.ToBoolean(record["P2086_1_40"])) {
                Exception err = new Exception("_lang_member_deleted");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                err.Data.Add(1, name);
                throw err;
            }
            // Manager.Login receives string values only. RoleID and IsLocked are the record's
            // values converted to text, and HasSelfLimitation is always "true".
            Guid memberID = (Guid)record["P2086_1_10"];
            Dictionary<string, string> memberData = new Dictionary<string, string>();
            memberData["Namespace"] = "QuanoRen.MemberModule";
            memberData["ID"] = memberID.ToString();
            memberData["Name"] = name;
            memberData["RoleID"] = record["P2086_1_12"].ToString();
            memberData["HasSelfLimitation"] = "true";
            memberData["IsLocked"] = record["P2086_1_39"].ToString();
            this.Manager.Login(memberData, minutes);

            // The bookkeeping update goes through Dal with its CheckRight off. The login count is
            // the stored count plus one, so a member with 4 logins is stored with 5.
            Dal.CheckRight = false;
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2086_1_35"] = DateTime.Now;
            item["P2086_1_36"] = HttpContext.Current.Request.UserHostAddress;
            item["P2086_1_37"] = (int)record["P2086_1_37"] + 1;
            Dal.Modify(Convert.ToInt32(record["P2086_1_11"]), item);
        }

        /// <summary>
        /// Requires a matching session check code, then looks the member up by name with CheckRight
        /// off and returns the stored question text. A null name is searched as an empty name.
        /// </summary>
        public string GetQuestion(string name, string checkCode) {
            if (HttpContext.Current.Session["CheckCode"] == null) {
                Exception err = new Exception("lang_check_code_expired");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            if (HttpContext.Current.Session["CheckCode"].ToString().ToLower() != checkCode.ToLower()) {
                Exception err = new Exception("lang_check_code_not_correct");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            // Clearing the code here means GetQuestion and AnswerQuestion each need their own
            // fresh check code.
            HttpContext.Current.Session["CheckCode"] = null;

            bool checkRight = this.CheckRight;
            this.CheckRight = false;
            DataTable dt = List(-1, -1, "P2086_1_13='" + (name ?? string.Empty).Replace("'", "''") + "'", null);
            if (dt.Rows.Count == 0) {
                Exception err = new Exception("lang_user_not_exist");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            // Get is called with the integer key of the first matching row. CheckRight is still
            // off at this point, so Get skips its rights check.
            Dictionary<string, object> record = Get((int)dt.Rows[0]["P2086_1_11"]);
            this.CheckRight = checkRight;
            return record["P2086_1_15"].ToString();
        }

        /// <summary>
        /// Resets the password when the name and the hashed answer match exactly one record, and
        /// returns the new plain password. Any other row count returns an empty string and changes
        /// nothing.
        /// </summary>
        public string AnswerQuestion(string name, string passwordAnswer, string checkCode) {
            if (HttpContext.Current.Session["CheckCode"] == null) {
                Exception err = new Exception("lang_check_code_expired");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            if (HttpContext.Current.Session["CheckCode"].ToString().ToLower() != checkCode.ToLower()) {
                Exception err = new Exception("lang_check_code_not_correct");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            HttpContext.Current.Session["CheckCode"] = null;

            bool checkRight = this.CheckRight;
            this.CheckRight = false;
            // Encrypt output is Base64 and contains no single quote, so it goes into the condition
            // without doubling, while the name has its quotes doubled.
            DataTable dt = List(-1, -1, "P2086_1_13='" + name.Replace("'", "''") + "' AND P2086_1_16='" + Encrypt(passwordAnswer) + "'", null);
            this.CheckRight = checkRight;
            if (dt.Rows.Count != 1) {
                return string.Empty;
            }
            // Only the hash of the generated eight-character password is stored; the plain value
            // is returned to the caller.
            string password = this.Manager.GenerateRandomPassword(8);
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2086_1_14"] = Encrypt(password);
            Dal.Modify((int)dt.Rows[0]["P2086_1_11"], item);
            return password;
        }

        /// <summary>
        /// Resets the password of the one member with this name and mails the new plain password,
        /// using the template in setting P2086_8_2.
        /// </summary>
        public void SendPasswordToMail(string name, string checkCode) {
            if (HttpContext.Current.Session["CheckCode"] == null) {
                Exception err = new Exception("lang_check_code_expired");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            if (HttpContext.Current.Session["CheckCode"].ToString().ToLower() != checkCode.ToLower()) {
                Exception err = new Exception("lang_check_code_not_correct");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            HttpContext.Current.Session["CheckCode"] = null;

            // Unlike GetQuestion, this lists through Dal directly, so no CheckRight toggling is
            // needed. Zero matches or several matches both throw the same not-exist error.
            DataTable dt = Dal.List(-1, -1, "P2086_1_13='" + name.Replace("'", "''") + "'", null);
            if (dt.Rows.Count != 1) {
                Exception err = new Exception("lang_user_not_exist");
                err.Data.Add("Namespace", "QuanoRen.MemberModule");
                throw err;
            }
            string password = this.Manager.GenerateRandomPassword(8);
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2086_1_14"] = Encrypt(password);
            // Dal's CheckRight is turned off before the update and before the re-read that
            // supplies the mail address and stored name.
            Dal.CheckRight = false;
            Dal.Modify((int)dt.Rows[0]["P2086_1_11"], item);
            Dictionary<string, object> user = Dal.Get((int)dt.Rows[0]["P2086_1_11"]);
            StringBuilder body = null;
            Dictionary<string, string> settings = null;
            // The settings come from an InstanceConfig created through Manager for
            // this.InstanceID. The body takes the stored name for {#Name#} and the new plain
            // password for {#Password#}.
            using (IInstanceConfig config = (IInstanceConfig)this.Manager.CreateObject("InstanceConfig", this.InstanceID, this.Lang, false)) {
                settings = config.GetBasicSettings();
                body = new StringBuilder(settings["P2086_8_2"]);
                body.Replace("{#Name#}", user["P2086_1_13"].ToString());
                body.Replace("{#Password#}", password);
            }
            // SendEmail receives the member's e-mail, the name, setting P2086_8_1 and the body, in
            // that order.
            using (QuanoRen.SystemModule.IUtility util = (QuanoRen.SystemModule.IUtility)this.Manager.CreateObject("Utility", 0, this.Lang, false)) {
                util.SendEmail(
                    user["P2086_1_27"].ToString(),
                    user["P2086_1_13"].ToString(),
                    settings["P2086_8_1"],
                    body.ToString());
            }
        }

        /// <summary>
        /// Hashes src with MD5 after placing its second half in front. For "abcdef" the input is
        /// "def" + "abcdef" = "defabcdef"; for the odd-length "abcde" the half starts at 5/2 = 2,
        /// giving "cdeabcde". The 16-byte digest is returned as 24 Base64 characters. Equal inputs
        /// give equal outputs, which lets Login and AnswerQuestion compare stored hashes.
        /// </summary>
        public string Encrypt(string src) {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // A null src throws a NullReferenceException on Length before any hashing.
            string key = src.Substring(src.Length / 2);
            string value = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(key + src)));
            // Clear releases the provider's resources once the digest has been taken.
            md5.Clear();
            return value;
        }

        #endregion

        /// <summary>
        /// DalBase from DbObjectBase, cast to the member data interface. The cast throws
        /// InvalidCastException if the base holds a different kind of data object.
        /// </summary>
        private QuanoRen.MemberModule.Dal.IMember Dal {
            get {
                return (QuanoRen.MemberModule.Dal.IMember)DalBase;
            }
        }

        /// <summary>
        /// Ledger of money entries for members. It uses the same ExecuteService dispatch and rights
        /// pattern as Member, with its own data interface.
        /// </summary>
        public class Money : DbObjectBase, QuanoRen.MemberModule.Member.IMoney {

            /// <summary>
            /// Forwards all four arguments to DbObjectBase, as Member does.
            /// </summary>
            public Money(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database) { }

            /// <summary>
            /// Supports only the Add, Delete and List operations; any other Operation value throws.
            /// </summary>
            public override object ExecuteService(HttpContext context) {
                object value = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add") {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string temp = null;
                    // MemberID and Amount are copied even when they were not posted, so Add sees
                    // these keys with a null value. The other fields are copied only when posted.
                    item["P2086_9_83"] = context.Request.Form["MemberID"];
                    temp = context.Request.Form["Title"];
                    if (!(temp == null)) {
                        item["P2086_9_84"] = temp;
                    }
                    item["P2086_9_85"] = context.Request.Form["Amount"];
                    temp = context.Request.Form["Time"];
                    if (!(temp == null)) {
                        item["P2086_9_101"] = temp;
                    }
                    temp = context.Request.Form["PaymentID"];
                    if (!(temp == null)) {
                        item["P2086_9_98"] = temp;
                    }
                    temp = context.Request.Form["PaymentName"];
                    if (!(temp == null)) {
                        item["P2086_9_87"] = temp;
                    }
                    temp = context.Request.Form["Memo"];
                    if (!(temp == null)) {
                        item["P2086_9_89"] = temp;
                    }
                    temp = context.Request.Form["CreatorID"];
                    if (!(temp == null)) {
                        item["P2086_9_99"] = temp;
                    }
                    temp = context.Request.Form["Creator"];
                    if (!(temp == null)) {
                        item["P2086_9_100"] = temp;
                    }
                    temp = context.Request.Form["CreateTime"];
                    if (!(temp == null)) {
                        item["P2086_9_90"] = temp;
                    }
                    value = this.Add(item);
                }
                else if (operation == "Delete") {
                    // Uses the same pipe-separated list of integer keys as Member's Delete,
                    // skipping empty pieces.
                    string[] idList = context.Request.QueryString["ID"].Split(new char[] { '|' });
                    for (int i = 0; i < idList.Length; i++) {
                        if (!string.IsNullOrEmpty(idList[i])) {
                            this.Delete(Convert.ToInt32(idList[i]));
                        }
                    }
                }
                else if (operation == "List") {
                    // Page and PageSize default to -1 when not given. Condition and Sort are
                    // passed on unchanged from the query string.
                    string temp = null;
                    int page = -1;
                    temp = context.Request.QueryString["Page"];
                    if (!(temp == null)) {
                        page = Convert.ToInt32(temp);
                    }
                    int pageSize = -1;
                    temp = context.Request.QueryString["PageSize"];
                    if (!(temp == null)) {
                        pageSize = Convert.ToInt32(temp);
                    }
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    value = this.List(page, pageSize, condition, sort);
                }
                else {
                    throw new Exception("lang_header_param");
                }
                return value;
            }

            #region IMoney 成员
            /// <summary>
            /// Converts between an entry's GUID and its integer key through Dal, without a rights
            /// check.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid) {
                return Dal.GetInnerIDFromGuid(guid);
            }

            public Guid GetGuidFromInnerID(object id) {
                return Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// Normalises and stores one money entry and returns its GUID. The entry GUID is
            /// generated or parsed as in Member.Add.
            /// </summary>
            public Guid Add(Dictionary<string, object> item) {
                if (this.CheckRight) {
                    this.ValidateRight("Add", Guid.Empty);
                }
                if (!item.ContainsKey("P2086_9_81") || item["P2086_9_81"].ToString() == string.Empty) {
                    item["P2086_9_81"] = Guid.NewGuid();
                }
                else if (!(item["P2086_9_81"] is Guid)) {
                    item["P2086_9_81"] = new Guid(item["P2086_9_81"].ToString());
                }
                // MemberID is required: it must be present and parse as a GUID, otherwise this
                // line throws.
                item["P2086_9_83"] = new Guid(item["P2086_9_83"].ToString());
                if (item.ContainsKey("P2086_9_89") && string.IsNullOrEmpty((string)item["P2086_9_89"])) {
                    item["P2086_9_89"] = DBNull.Value;
                }
                // A time that is already a DateTime is kept. An empty string becomes the current
                // local time, and other text goes through Convert.ToDateTime, which throws
                // FormatException on text it cannot parse.
                if (item.ContainsKey("P2086_9_101") && !(item["P2086_9_101"] is DateTime)) {
                    if (string.IsNullOrEmpty((string)item["P2086_9_101"])) {
                        item["P2086_9_101"] = DateTime.Now;
                    }
                    else {
                        item["P2086_9_101"] = Convert.ToDateTime(item["P2086_9_101"]);
                    }
                }
                // The payment ID uses the same rule as Member's role: empty or Guid.Empty becomes
                // DBNull, and any other text is parsed.
                if (item.ContainsKey("P2086_9_98")) {
                    string paymentIDString = item["P2086_9_98"].ToString();
                    if (paymentIDString == string.Empty || paymentIDString == Guid.Empty.ToString()) {
                        item["P2086_9_98"] = DBNull.Value;
                    }
                    else {
                        item["P2086_9_98"] = new Guid(paymentIDString);
                    }
                }
                if (item.ContainsKey("P2086_9_87") && string.IsNullOrEmpty((string)item["P2086_9_87"])) {
                    item["P2086_9_87"] = DBNull.Value;
                }
                // A non-empty creator ID is parsed. Otherwise the signed-in user, if any, supplies
                // both the creator name and the creator ID.
                if (item.ContainsKey("P2086_9_99") && !string.IsNullOrEmpty((string)item["P2086_9_99"])) {
                    item["P2086_9_99"] = new Guid(item["P2086_9_99"].ToString());
                }
                else {
                    Dictionary<string, string> user = this.Manager.User;
                    if (user != null) {
                        item["P2086_9_100"] = user["Name"];
                        item["P2086_9_99"] = new Guid(user["ID"]);
                    }
                }
                this.Dal.Add(item);
                return (Guid)item["P2086_9_81"];
            }

            /// <summary>
            /// The rights check uses the entry's own GUID, obtained from its integer key.
            /// </summary>
            public void Delete(int id) {
                if (this.CheckRight) {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Delete", guid);
                }
                Dal.Delete(id);
            }

            /// <summary>
            /// The condition and sort text go to Dal unchanged after the List rights check.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort) {
                if (this.CheckRight) {
                    this.ValidateRight("List", Guid.Empty);
                }
                return Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// Passes straight to Dal without a ValidateRight call.
            /// </summary>
            public int GetRecordCount(string condition) {
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// The balance for one member's GUID is computed by Dal.GetBalance. The rights check
            /// uses Guid.Empty, not the member's GUID.
            /// </summary>
            public decimal GetBalance(Guid memberID) {
                if (this.CheckRight) {
                    this.ValidateRight("GetBalance", Guid.Empty);
                }
                return this.Dal.GetBalance(memberID);
            }

            #endregion

            /// <summary>
            /// DalBase cast to the money data interface, used by every data call in Money.
            /// </summary>
            private QuanoRen.MemberModule.Dal.Member.IMoney Dal {
                get {
                    return (QuanoRen.MemberModule.Dal.Member.IMoney)DalBase;
                }
            }
        }

        /// <summary>
        /// Ledger of point entries for members. It mirrors Money, but has no payment fields.
        /// </summary>
        public class Point : DbObjectBase, QuanoRen.MemberModule.Member.IPoint {

            /// <summary>
            /// Forwards all four arguments to DbObjectBase.
            /// </summary>
            public Point(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database) { }

            /// <summary>
            /// Supports only Add, Delete and List, with the same form and query handling as Money.
            /// </summary>
            public override object ExecuteService(HttpContext context) {
                object value = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add") {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string temp = null;
                    // As in Money, MemberID and Amount are copied even when they were not posted.
                    item["P2086_10_80"] = context.Request.Form["MemberID"];
                    temp = context.Request.Form["Title"];
                    if (!(temp == null)) {
                        item["P2086_10_86"] = temp;
                    }
                    item["P2086_10_88"] = context.Request.Form["Amount"];
                    temp = context.Request.Form["Time"];
                    if (!(temp == null)) {
                        item["P2086_10_102"] = temp;
                    }
                    temp = context.Request.Form["Memo"];
                    if (!(temp == null)) {
                        item["P2086_10_103"] = temp;
                    }
                    temp = context.Request.Form["CreatorID"];
                    if (!(temp == null)) {
                        item["P2086_10_104"] = temp;
                    }
                    temp = context.Request.Form["Creator"];
                    if (!(temp == null)) {
                        item["P2086_10_105"] = temp;
                    }
                    temp = context.Request.Form["CreateTime"];
                    if (!(temp == null)) {
                        item["P2086_10_106"] = temp;
                    }
                    value = this.Add(item);
                }
                else if (operation == "Delete") {
                    // Uses the same pipe-separated list of integer keys as the other Delete
                    // operations.
                    string[] idList = context.Request.QueryString["ID"].Split(new char[] { '|' });
                    for (int i = 0; i < idList.Length; i++) {
                        if (!string.IsNullOrEmpty(idList[i])) {
                            this.Delete(Convert.ToInt32(idList[i]));
                        }
                    }
                }
                else if (operation == "List") {
                    // Page and PageSize default to -1; Condition and Sort are passed through
                    // unchanged.
                    string temp = null;
                    int page = -1;
                    temp = context.Request.QueryString["Page"];
                    if (!(temp == null)) {
                        page = Convert.ToInt32(temp);
                    }
                    int pageSize = -1;
                    temp = context.Request.QueryString["PageSize"];
                    if (!(temp == null)) {
                        pageSize = Convert.ToInt32(temp);
                    }
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    value = this.List(page, pageSize, condition, sort);
                }
                else {
                    throw new Exception("lang_header_param");
                }
                return value;
            }

            #region IPoint 成员
            public int GetInnerIDFromGuid(Guid guid) {
                return Dal.GetInnerIDFromGuid(guid);
            }

            public Guid GetGuidFromInnerID(object id) {
                return Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// Works like Money.Add except there is no payment handling and no creator handling, so
            /// the creator keys are stored as posted.
            /// </summary>
            public Guid Add(Dictionary<string, object> item) {
                if (this.CheckRight) {
                    this.ValidateRight("Add", Guid.Empty);
                }
                if (!item.ContainsKey("P2086_10_78") || item["P2086_10_78"].ToString() == string.Empty) {
                    item["P2086_10_78"] = Guid.NewGuid();
                }
                else if (!(item["P2086_10_78"] is Guid)) {
                    item["P2086_10_78"] = new Guid(item["P2086_10_78"].ToString());
                }
                // MemberID must be present and parse as a GUID, otherwise this line throws.
                item["P2086_10_80"] = new Guid(item["P2086_10_80"].ToString());
                if (item.ContainsKey("P2086_10_103") && string.IsNullOrEmpty((string)item["P2086_10_103"])) {
                    item["P2086_10_103"] = DBNull.Value;
                }
                // Unlike Money.Add, there is no DateTime test; the value is cast to string before
                // the empty test. Empty text becomes the current local time.
                if (item.ContainsKey("P2086_10_102")) {
                    if (string.IsNullOrEmpty((string)item["P2086_10_102"])) {
                        item["P2086_10_102"] = DateTime.Now;
                    }
                    else {
                        item["P2086_10_102"] = Convert.ToDateTime(item["P2086_10_102"]);
                    }
                }
                this.Dal.Add(item);
                return (Guid)item["P2086_10_78"];
            }

            /// <summary>
            /// Rights are checked against the entry's own GUID before Dal.Delete.
            /// </summary>
            public void Delete(int id) {
                if (this.CheckRight) {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Delete", guid);
                }
                Dal.Delete(id);
            }

            public DataTable List(int page, int pageSize, string condition, string sort) {
                if (this.CheckRight) {
                    this.ValidateRight("List", Guid.Empty);
                }
                return Dal.List(page, pageSize, condition, sort);
            }

            public int GetRecordCount(string condition) {
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// The point balance for one member comes from Dal.GetBalance after a rights check with
            /// Guid.Empty.
            /// </summary>
            public decimal GetBalance(Guid memberID) {
                if (this.CheckRight) {
                    this.ValidateRight("GetBalance", Guid.Empty);
                }
                return this.Dal.GetBalance(memberID);
            }

            #endregion

            /// <summary>
            /// DalBase cast to the point data interface, used by every data call in Point.
            /// </summary>
            private QuanoRen.MemberModule.Dal.Member.IPoint Dal {
                get {
                    return (QuanoRen.MemberModule.Dal.Member.IPoint)DalBase;
                }
            }
        }
    }


}
