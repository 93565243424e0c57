// Stand-in: the host's right check. A role flagged administrator (O2131_2.P2131_2_22) is granted
// everything; any other role only what its privilege rows (O2131_30) grant for the instance, object,
// operation and language; an anonymous caller nothing.
using System;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen
{
    public static class Privileges
    {
        public static bool IsGranted(Dictionary<string, string> user, int instanceID, string objectName, string operation, string lang)
        {
            if (user == null || !user.ContainsKey("RoleID") || string.IsNullOrEmpty(user["RoleID"])) return false;
            string locked;
            if (user.TryGetValue("IsLocked", out locked) && string.Equals(locked, "true", StringComparison.OrdinalIgnoreCase)) return false;
            Guid role;
            if (!Guid.TryParse(user["RoleID"], out role)) return false;
            DataTable roles = Manager.Query("SELECT P2131_2_22 FROM O2131_2 WHERE P2131_2_20=?", role);
            if (roles.Rows.Count == 0) return false;
            if (Convert.ToBoolean(roles.Rows[0][0])) return true;
            DataTable rows = Manager.Query(
                "SELECT COUNT(*) FROM O2131_30 p INNER JOIN O2131_3 i ON i.P2131_3_55=p.P2131_30_304"
                + " WHERE p.P2131_30_303=? AND i.P2131_3_56=? AND p.P2131_30_305=? AND p.P2131_30_306=?"
                + " AND (p.P2131_30_307=? OR p.P2131_30_307 IS NULL OR p.P2131_30_307='')",
                role, instanceID, objectName, operation, lang ?? string.Empty);
            return Convert.ToInt32(rows.Rows[0][0]) > 0;
        }
    }
}
