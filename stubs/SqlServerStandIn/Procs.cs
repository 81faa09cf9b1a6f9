// Stand-in SQL Server: what the bodies of the schema script's procedures do, on the in-memory tables.
using System.Buffers.Binary;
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

        ["dldb_writer.procInsertSource"] = c =>
        {
            c["id_source"] = 0;
            if (c.Find("dbo.sourceType", "id_source_type") == null) return 1;
            c["id_source"] = c.Add("dbo.source", "id_source_type", "name", "description", "start_time", "end_time");
            return 0;
        },

        ["dldb_writer.procInsertMul"] = c =>
        {
            string[] cols = ["serial_number", "name", "code", "id_source", "online", "sample_rate_in_sec", "last_sample_from_ip"];
            if (c["serial_number"] == null) return 1;
            if (c.Find("dbo.mul", "serial_number") is { } row) foreach (var col in cols) row[col] = c[col];
            else c.Add("dbo.mul", cols);
            return 0;
        },

        ["dldb_writer.procInsertMulChannel"] = c =>
        {
            c["id_virtual_channel"] = 0;
            c["id_data_type"] = 0;
            if (c["phys_chan_number"] == null || c.Find("dbo.mul", "serial_number") == null) return 1;
            if (c.Find("dbo.genericDataType", "id_generic_data_type") == null) return 2;
            if (c.Find("dbo.dataOrigin", "id_data_origin") == null) return 3;
            string[] type = ["id_generic_data_type", "quantity_name", "data_unit", "decimal_places", "is_average_value", "bin_desc_0", "bin_desc_1"];
            c["id_data_type"] = c.Find("dbo.dataType", type)?["id_data_type"] ?? c.Add("dbo.dataType", type); // NULLs match as INTERSECT does
            c["id_virtual_channel"] = c.Find("dbo.mulChannel", "serial_number", "phys_chan_number", "id_data_type")?["id_virtual_channel"]
                ?? c.Add("dbo.mulChannel", "serial_number", "phys_chan_number", "id_data_type", "description", "id_data_origin", "id_source");
            return 0;
        },

        ["dldb_writer.procInsertMulDataAnalog"] = Sample("dbo.mulDataAnalog", "value", "value_min", "value_max", "interrupt", "alarm_1", "alarm_2"),
        ["dldb_writer.procInsertMulDataBinary"] = Sample("dbo.mulDataBinary", "state", "interrupt", "alarm_1", "alarm_2"),
        ["dldb_writer.procInsertMulAlarm"] = c => Sample("dbo.mulAlarm", "interrupt", "alarms_1", "alarms_2", "flags", "action")(c.Set("action", c["_action"])),

        // Record layouts of @enc_data: i int, d datetime, f float, b bit, t tinyint, x binary(4).
        ["dldb_writer.procInsertMulDataAnalogBatch"] = Batch("dldb_writer.procInsertMulDataAnalog", "idfffbbb"),
        ["dldb_writer.procInsertMulDataBinaryBatch"] = Batch("dldb_writer.procInsertMulDataBinary", "idbbbb"),
        ["dldb_writer.procInsertMulAlarmBatch"] = Batch("dldb_writer.procInsertMulAlarm", "idbxxxt"),

        ["dldb_writer.procInsertOnlineMulDataToTmp"] = c =>
        {
            if (c["new_sample"] is true) c.T("dbo.onlineMulDataTmp").Rows.RemoveAll(r => Values.Same(r["spid"], c.C.S.Spid));
            c.Set("spid", c.C.S.Spid).Add("dbo.onlineMulDataTmp", "spid", "phys_chan_number", "id_generic_data_type", "description", "quantity_name",
                "data_unit", "decimal_places", "bin_desc_0", "bin_desc_1", "value", "value_min", "value_max", "state", "alarm_1", "alarm_2");
            return 0;
        },

        ["dldb_writer.procInsertDataLinkMul"] = c =>
        {
            var source = c.T("dbo.source").Rows.LastOrDefault(r => Values.Same(r["id_source_type"], 1) && c["src_name"] != null && Values.Same(r["name"], c["src_name"]));
            var idSource = source?["id_source"] ?? c.Exec("dldb_writer.procInsertSource", 1, c["src_name"], null, c["date_time_soap"], null, null)["id_source"];
            int rc = c.Exec("dldb_writer.procInsertMul", c["serial_number"], c["name"], c["code"], idSource, true, c["interval"], c["last_sample_from_ip"]).Rc;
            if (rc != 0) return rc;
            var mul = c.Find("dbo.mul", "serial_number");
            (mul["last_sample_date"], mul["alarms_1"], mul["alarms_2"], mul["flags"]) = (c["sample_date"], c["alarms_1"], c["alarms_2"], c["flags"]);
            var staged = c.T("dbo.onlineMulDataTmp");
            foreach (var s in staged.Rows.Where(r => Values.Same(r["spid"], c.C.S.Spid)).ToList())
            {
                var channel = c.Exec("dldb_writer.procInsertMulChannel", c["serial_number"], s["phys_chan_number"], s["id_generic_data_type"], s["description"],
                    s["quantity_name"], s["data_unit"], s["decimal_places"], null, s["bin_desc_0"], s["bin_desc_1"], 1, idSource, null, null)["id_virtual_channel"];
                if (Values.Same(s["id_generic_data_type"], 2))
                    c.Exec("dldb_writer.procInsertMulDataBinary", channel, c["sample_date"], idSource, s["state"], false, s["alarm_1"], s["alarm_2"]);
                else
                    c.Exec("dldb_writer.procInsertMulDataAnalog", channel, c["sample_date"], idSource, s["value"], s["value_min"], s["value_max"], false, s["alarm_1"], s["alarm_2"]);
            }
            staged.Rows.RemoveAll(r => Values.Same(r["spid"], c.C.S.Spid));
            return 0;
        },
    };

    /// <summary>One sample or alarm of a virtual channel: 1 for an unknown channel, 2 for one already stored.</summary>
    static Func<Call, int> Sample(string table, params string[] cols) => c =>
    {
        if (c["date_time"] == null || c.Find("dbo.mulChannel", "id_virtual_channel") == null) return 1;
        if (c.Find(table, "id_virtual_channel", "date_time") != null) return 2;
        c.Add(table, ["id_virtual_channel", "date_time", "id_source", .. cols]);
        return 0;
    };

    static int FieldSize(char f) => f switch { 'i' or 'x' => 4, 'd' or 'f' => 8, _ => 1 };

    /// <summary>A batch procedure: decodes each record of @enc_data and runs the single-row procedure with it.</summary>
    static Func<Call, int> Batch(string single, string layout) => c =>
    {
        int size = layout.Sum(FieldSize);
        var data = c["enc_data"] as byte[];
        if (c["rows_cnt"] is not int rows || (data?.Length ?? 0) != rows * size) return 1;
        int inserted = 0, ignored = 0;
        for (int at = 0; at < data.Length; )
        {
            var args = new List<object>();
            foreach (char f in layout)
            {
                var b = data.AsSpan(at);
                args.Add(f switch
                {
                    'i' => BinaryPrimitives.ReadInt32BigEndian(b),
                    'd' => Values.DateTime(b[..8].ToArray(), false),
                    'f' => BinaryPrimitives.ReadDoubleBigEndian(b),
                    'x' => b[..4].ToArray(),
                    'b' => b[0] != 0,
                    _ => (int)b[0],
                });
                at += FieldSize(f);
            }
            args.Insert(2, c["id_source"]);
            if (c.Exec(single, args.ToArray()).Rc == 0) inserted++; else ignored++;
        }
        c.C.Result(["inserted", "ignored"], [[inserted, ignored]]);
        return 0;
    };
}
