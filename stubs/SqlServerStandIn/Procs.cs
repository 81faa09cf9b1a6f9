// Stand-in SQL Server: what the bodies of the schema script's procedures do, on the in-memory tables.
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public partial class Engine
{
    static readonly Dictionary<string, Func<Call, int>> Bodies = new(StringComparer.OrdinalIgnoreCase)
    {
        ["dbo.procVerifyAllObjects"] = c =>
        {
            // Every object the body names in OBJECT_ID(N'...') must exist; the key tables must hold a version and at
            // most one identification row; the given version is compared with the newest keyVersion row.
            bool all = Regex.Matches(c.Proc.Body, @"object_id\(N'([^']+)'\)", RegexOptions.IgnoreCase).All(m => c.Db.Find(m.Groups[1].Value) != null);
            c["all_exists"] = all;
            c["keys_ok"] = false;
            c["version_check_result"] = 0;
            if (!all) return 1;
            var top = c.T("dbo.keyVersion").Rows.OrderByDescending(r => Convert.ToInt64(r["version_order"])).FirstOrDefault();
            if (top == null) return 0;
            c["keys_ok"] = c.T("dbo.keyDbIdentification").Rows.Count <= 1;
            int major = Convert.ToInt32(top["major"]), minor = Convert.ToInt32(top["minor"]);
            int vMajor = Convert.ToInt32(c["version_major"]), vMinor = Convert.ToInt32(c["version_minor"]);
            c["version_check_result"] = vMajor < major || vMajor == major && vMinor < minor ? -1 : vMajor == major && vMinor == minor ? 0 : 1;
            return 0;
        },
    };
}
