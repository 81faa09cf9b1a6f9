// Stand-in SQL Server: the in-memory state and the statement forms it recognises.
using System.Buffers.Binary;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public class Login
{
    public string Name, Password;
    public bool SysAdmin;
}

/// <summary>A table (kind U) with its columns and rows, or a routine (P, FN) with its parameters and body text.</summary>
public class Obj
{
    public string Schema, Name, Kind, Identity, Body;
    public List<string> Cols = new();
    public List<Dictionary<string, object>> Rows = new();
    public List<(string Name, bool Out)> Params = new();
    public int NextId = 1;
    public string Key => Schema + "." + Name;

    /// <summary>Adds a row (columns not given are NULL) and returns its identity value, or 0 without one.</summary>
    public int Insert(params (string Col, object Value)[] values)
    {
        // Columns left out become NULL with no DEFAULT and no NOT NULL check, and an explicit
        // identity value is overwritten below. SQL Server applies defaults, rejects NULL in NOT
        // NULL columns, and refuses explicit identity values with error 544 unless IDENTITY_INSERT
        // is on.
        var row = Cols.ToDictionary(c => c, c => (object)null, StringComparer.OrdinalIgnoreCase);
        foreach (var (col, v) in values)
        {
            if (!row.ContainsKey(col)) throw new SqlErr(207, $"Invalid column name '{col}'.");
            row[col] = v;
        }
        // Identity values start at 1 and step by 1 whatever seed and increment the column
        // declared. SQL Server honours IDENTITY(seed, increment).
        int id = Identity == null ? 0 : NextId++;
        if (Identity != null) row[Identity] = id;
        Rows.Add(row);
        return id;
    }
}

public class Db
{
    public string Name;
    public bool IsSystem;
    static Dictionary<string, T> Ci<T>() => new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> Users = Ci<string>(); // database user -> login
    public Dictionary<string, HashSet<string>> Roles = Ci<HashSet<string>>();
    /// <summary>
    /// A new database gets only dbo here. SQL Server also creates guest, sys, INFORMATION_SCHEMA
    /// and schemas named after the fixed roles.
    /// </summary>
    public HashSet<string> Schemas = new(StringComparer.OrdinalIgnoreCase) { "dbo" };
    public Dictionary<string, Obj> Objects = Ci<Obj>();
    public HashSet<string> Grants = new(StringComparer.OrdinalIgnoreCase); // "permission|target|principal"

    public Db(string name, bool isSystem)
    {
        Name = name;
        IsSystem = isSystem;
        Users["dbo"] = "sa";
        // Only these four fixed roles exist. A SQL Server database also has db_datareader,
        // db_datawriter, db_ddladmin and the other fixed database roles.
        foreach (var r in new[] { "public", "db_owner", "db_denydatareader", "db_denydatawriter" }) Roles[r] = new(StringComparer.OrdinalIgnoreCase);
        Roles["db_owner"].Add("dbo");
    }

    public Obj Find(string name) => Objects.GetValueOrDefault(Engine.Key(name));
    public Obj Table(string name) => Find(name) is { Kind: "U" } t ? t : throw new SqlErr(208, $"Invalid object name '{name}'.");
}

/// <summary>What one request writes back: statement results, DONE tokens, and the variables of sp_executesql.</summary>
public class Ctx(Session s, TdsOut t, bool inProc)
{
    public Session S = s;
    public TdsOut T = t;
    public Dictionary<string, object> Vars = new(StringComparer.OrdinalIgnoreCase);
    (int Status, long Rows, int Cmd)? pending;

    public bool Flush(bool more)
    {
        if (pending is not var (st, n, cmd)) return false;
        T.Done(inProc ? (byte)0xFF : (byte)0xFD, st | (more ? 1 : 0), n, cmd);
        pending = null;
        return true;
    }

    /// <summary>Ends a statement; SqlClient adds a counted statement's rows to ExecuteNonQuery's result unless it is a SELECT (0xC1).</summary>
    public void Done(long? rows, int cmd = 0xC3) => pending = (rows == null ? 0 : 0x10, rows ?? 0, cmd);
    public bool HasPending => pending != null;
    public void Result(string[] cols, List<object[]> rows) { Flush(true); T.Result(cols, rows); Done(rows.Count, 0xC1); }
}

public partial class Engine
{
    public readonly Dictionary<string, Login> Logins = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, Db> Dbs = new(StringComparer.OrdinalIgnoreCase);
    readonly List<(Regex Re, Action<Match, Ctx> Run)> statements = new();

    const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
    const string Name = @"((?:\[[^\]]+\]|[\w#]+)(?:\.(?:\[[^\]]+\]|\w+))?)";
    const string Str = @"N?'((?:[^']|'')*)'";
    const string Lit = @"(?:N?'(?:[^']|'')*'|0x[0-9a-f]*|[-+]?\d+(?:\.\d*)?(?:e[-+]?\d+)?|null)";
    const string Paren = @"(\((?>[^()']+|'(?:[^']|'')*'|\((?<d>)|\)(?<-d>))*(?(d)(?!))\))";
    static readonly Regex IfRe = new(@"\Gif not exists \(select \* from sys\.(server|database)_principals where name ?= ?" + Str + @"\)", Opt);
    static readonly Regex ElseRe = new(@"\Gelse ", Opt);

    public Engine(string saPassword)
    {
        Logins["sa"] = new Login { Name = "sa", Password = saPassword, SysAdmin = true };
        foreach (var n in new[] { "master", "tempdb", "model", "msdb" }) Dbs[n] = new Db(n, true);

        // EF6's probes: the engine edition, whether a database exists, and its model tables, which a server without them
        // answers with error 208.
        Add(@"select cast\(serverproperty\('EngineEdition'\) as int\)", (m, c) => c.Result([""], [[3]]));
        Add(@"if db_id\(" + Str + @"\) is not null select 1 else select count\(\*\) from sys\.databases where \[name\] ?= ?" + Str,
            (m, c) => c.Result([""], [[Dbs.ContainsKey(Un(m, 1)) ? 1 : 0]]));
        Add(@"select .*?\[dbo\]\.\[(__MigrationHistory|EdmMetadata)\].*", (m, c) => throw new SqlErr(208, $"Invalid object name 'dbo.{m.Groups[1].Value}'."));

        // The checks of Melvitia.ObtaZa's Cdb.
        Add(Fixed("SELECT CASE WHEN NAME IN ('master', 'tempdb', 'model', 'msdb') THEN 1 ELSE CASE WHEN HAS_DBACCESS(@database) = 1 THEN 2 ELSE 0 END END FROM sys.databases WHERE NAME = @database"),
            (m, c) => c.Result([""], Dbs.GetValueOrDefault(c.Vars.GetValueOrDefault("@database") as string ?? "") is Db d
                ? [[d.IsSystem ? 1 : Access(c.S.Login, d) ? 2 : 0]] : []));
        Add(Fixed("SELECT CASE WHEN (IS_SRVROLEMEMBER('sysadmin') = 1) OR (IS_MEMBER('db_owner') = 1) OR ( (IS_MEMBER('dldb_reader') = 1) AND (IS_MEMBER('db_denydatareader') = 0) ) THEN 1 ELSE 0 END AS is_reader, " +
            "CASE WHEN (IS_SRVROLEMEMBER('sysadmin') = 1) OR (IS_MEMBER('db_owner') = 1) OR ( (IS_MEMBER('dldb_reader') = 1) AND (IS_MEMBER('db_denydatareader') = 0) AND (IS_MEMBER('dldb_writer') = 1) AND (IS_MEMBER('db_denydatawriter') = 0) ) THEN 1 ELSE 0 END AS is_writer"),
            (m, c) =>
            {
                var db = CurDb(c.S);
                bool admin = IsAdmin(c.S, db), reader = admin || InRole(c.S, db, "dldb_reader") && !InRole(c.S, db, "db_denydatareader");
                bool writer = admin || reader && InRole(c.S, db, "dldb_writer") && !InRole(c.S, db, "db_denydatawriter");
                c.Result(["is_reader", "is_writer"], [[reader ? 1 : 0, writer ? 1 : 0]]);
            });
        Add(Fixed("select sum(cnt) from ( SELECT count(*) as cnt FROM INFORMATION_SCHEMA.TABLES UNION SELECT count(*) FROM INFORMATION_SCHEMA.ROUTINES ) i"),
            (m, c) =>
            {
                var db = CurDb(c.S);
                int tables = db.Objects.Values.Count(o => o.Kind == "U" && Visible(c.S, db, o)), routines = db.Objects.Values.Count(o => o.Kind != "U" && Visible(c.S, db, o));
                c.Result([""], [[tables == routines ? tables : tables + routines]]); // UNION keeps one of two equal counts
            });
        Add(Fixed("SELECT count(*) FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_TYPE = 'PROCEDURE' AND ROUTINE_SCHEMA = 'dbo' AND ROUTINE_NAME = 'procVerifyAllObjects'"),
            (m, c) => c.Result([""], [[CurDb(c.S).Find("dbo.procVerifyAllObjects") is { Kind: "P" } p && Visible(c.S, CurDb(c.S), p) ? 1 : 0]]));
        Add(Fixed("SELECT major, minor FROM keyVersion where version_order = (select MAX(version_order) FROM keyVersion)"),
            (m, c) =>
            {
                var db = CurDb(c.S);
                var t = db.Table("keyVersion");
                Require(c.S, db, "SELECT", t);
                var top = t.Rows.Select(r => r["version_order"]).Where(v => v != null).DefaultIfEmpty().Max(v => v == null ? (long?)null : Convert.ToInt64(v));
                c.Result(["major", "minor"], t.Rows.Where(r => r["version_order"] != null && Convert.ToInt64(r["version_order"]) == top).Select(r => new[] { r["major"], r["minor"] }).ToList());
            });
        Add(@"select isnull\(is_rolemember\(" + Str + @", ?" + Str + @"\), ?0\)", (m, c) =>
        {
            var db = CurDb(c.S);
            c.Result([""], [[db.Users.ContainsKey(Un(m, 2)) && db.Roles.TryGetValue(Un(m, 1), out var members) && members.Contains(Un(m, 2)) ? 1 : 0]]);
        });

        // Databases, logins, users and roles, as the setup wizard creates them.
        Add(@"create database " + Name + @"(?: on " + Paren + @"(?: log on " + Paren + @")?)?", (m, c) =>
        {
            RequireSysAdmin(c.S, "CREATE DATABASE");
            string n = Part(m.Groups[1].Value);
            // File specifications after ON and LOG ON are matched but ignored, and no files are
            // created.
            if (Dbs.ContainsKey(n)) throw new SqlErr(1801, $"Database '{n}' already exists. Choose a different database name.");
            Dbs[n] = new Db(n, false);
        });
        Add(@"use " + Name, (m, c) =>
        {
            var db = Dbs.GetValueOrDefault(Part(m.Groups[1].Value)) ?? throw new SqlErr(911, $"Database '{Part(m.Groups[1].Value)}' does not exist. Make sure that the name is entered correctly.");
            if (!Access(c.S.Login, db)) throw new SqlErr(916, $"The server principal \"{c.S.Login.Name}\" is not able to access the database \"{db.Name}\" under the current security context.", 14);
            c.T.EnvChange(1, db.Name, c.S.Db);
            c.S.Db = db.Name;
        });
        Add(@"create login " + Name + @" with password ?= ?" + Str + @"(?: ?, ?check_(?:policy|expiration) ?= ?(?:on|off))*", (m, c) =>
        {
            RequireSysAdmin(c.S, "CREATE LOGIN");
            string n = Part(m.Groups[1].Value);
            if (Logins.ContainsKey(n)) throw new SqlErr(15025, $"The server principal '{n}' already exists.");
            // CHECK_POLICY and CHECK_EXPIRATION are accepted and ignored, so no password policy is
            // enforced, unlike SQL Server with CHECK_POLICY on.
            Logins[n] = new Login { Name = n, Password = Un(m, 2) };
        });
        Add(@"alter login " + Name + @" with password ?= ?" + Str, (m, c) =>
        {
            RequireSysAdmin(c.S, "ALTER LOGIN");
            var login = Logins.GetValueOrDefault(Part(m.Groups[1].Value)) ?? throw new SqlErr(15151, $"Cannot alter the login '{Part(m.Groups[1].Value)}', because it does not exist or you do not have permission.");
            login.Password = Un(m, 2);
        });
        Add(@"create user " + Name + @"(?: for login " + Name + @")?", (m, c) =>
        {
            var db = Owner(c.S, "CREATE USER");
            string n = Part(m.Groups[1].Value), login = m.Groups[2].Success ? Part(m.Groups[2].Value) : n;
            if (db.Users.ContainsKey(n) || db.Roles.ContainsKey(n)) throw new SqlErr(15023, $"User, group, or role '{n}' already exists in the current database.");
            if (!Logins.ContainsKey(login)) throw new SqlErr(15007, $"'{login}' is not a valid login or you do not have permission.");
            db.Users[n] = login;
        });
        Add(@"create role " + Name + @"(?: authorization " + Name + @")?", (m, c) =>
        {
            var db = Owner(c.S, "CREATE ROLE");
            string n = Part(m.Groups[1].Value);
            if (db.Users.ContainsKey(n) || db.Roles.ContainsKey(n)) throw new SqlErr(15023, $"User, group, or role '{n}' already exists in the current database.");
            db.Roles[n] = new(StringComparer.OrdinalIgnoreCase);
        });
        Add(@"alter role " + Name + @" add member " + Name, (m, c) =>
        {
            var db = Owner(c.S, "ALTER ROLE");
            string role = Part(m.Groups[1].Value), user = Part(m.Groups[2].Value);
            // Only database users can join a role here. SQL Server also accepts a role as a member
            // of another role.
            if (!db.Roles.TryGetValue(role, out var members) || !db.Users.ContainsKey(user))
                throw new SqlErr(15151, $"Cannot add the principal '{user}', because it does not exist or you do not have permission.");
            members.Add(user);
        });

        // The schema script's statements: schemas, tables, routines, grants and rows.
        Add(@"create schema " + Name + @"(?: authorization " + Name + @")?", (m, c) =>
        {
            var db = Owner(c.S, "CREATE SCHEMA");
            if (!db.Schemas.Add(Part(m.Groups[1].Value))) throw new SqlErr(2714, $"There is already an object named '{Part(m.Groups[1].Value)}' in the database.");
        });
        Add(@"create table " + Name + @" ?" + Paren, (m, c) =>
        {
            var t = NewObject(c.S, m.Groups[1].Value, "U");
            foreach (var def in SplitTop(m.Groups[2].Value[1..^1]))
            {
                string first = Part(def.Split(' ')[0]);
                // Constraints are skipped and column types are not kept, so primary key, unique,
                // foreign key and check rules are never enforced on inserted rows.
                if (Regex.IsMatch(first, "^(constraint|primary|foreign|unique|check)$", Opt)) continue;
                t.Cols.Add(first);
                if (Regex.IsMatch(def, @"\bidentity\b", Opt)) t.Identity = first;
            }
        });
        Add(@"create (?:procedure|proc|function) " + Name + @"(.*)", RegexOptions.Singleline, (m, c) =>
        {
            var h = Regex.Match(m.Groups[2].Value, @"^ ?\(?(.*?)\)?(?: returns .*?)?(?: with execute as \w+)? as (.*)$", Opt | RegexOptions.Singleline);
            if (!h.Success) throw new SqlErr(156, "Incorrect syntax near the keyword 'AS'.");
            var p = NewObject(c.S, m.Groups[1].Value, Regex.IsMatch(m.Value, @"^create function", Opt) ? "FN" : "P");
            // The routine text is stored but never run. Calls go to a C# body registered under the
            // procedure's key (see Invoke), whereas SQL Server executes the T-SQL.
            p.Body = h.Groups[2].Value;
            foreach (var def in SplitTop(h.Groups[1].Value))
                p.Params.Add((def.Split(' ')[0], Regex.IsMatch(def, @" out(put)?$", Opt)));
        });
        Add(@"grant ((?:select|insert|update|delete|execute)(?: ?, ?(?:select|insert|update|delete|execute))*) on (?:(object|schema) ?:: ?)?" + Name + " to " + Name, (m, c) =>
        {
            var db = Owner(c.S, "GRANT");
            bool schema = m.Groups[2].Value.Equals("schema", StringComparison.OrdinalIgnoreCase);
            string target = schema ? "schema::" + Part(m.Groups[3].Value) : db.Find(m.Groups[3].Value)?.Key, to = Part(m.Groups[4].Value);
            if (target == null || schema && !db.Schemas.Contains(Part(m.Groups[3].Value)))
                throw new SqlErr(15151, $"Cannot find the object '{Part(m.Groups[3].Value)}', because it does not exist or you do not have permission.");
            if (!db.Users.ContainsKey(to) && !db.Roles.ContainsKey(to)) throw new SqlErr(15151, $"Cannot find the user '{to}', because it does not exist or you do not have permission.");
            foreach (var perm in m.Groups[1].Value.Split(',')) db.Grants.Add($"{perm.Trim()}|{target}|{to}");
        });
        Add(@"insert into " + Name + @" ?\(([^)]*)\) values ?(" + @"\(\s?" + Lit + @"(?: ?, ?" + Lit + @")*\s?\)(?: ?, ?\(\s?" + Lit + @"(?: ?, ?" + Lit + @")*\s?\))*)", (m, c) =>
        {
            var db = CurDb(c.S);
            var t = db.Table(m.Groups[1].Value);
            Require(c.S, db, "INSERT", t);
            var cols = m.Groups[2].Value.Split(',').Select(Part).ToArray();
            int n = 0;
            foreach (var row in SplitTop(m.Groups[3].Value))
            {
                var vals = SplitTop(row[1..^1]).Select(Literal).ToArray();
                // Any count mismatch gives error 110. SQL Server uses 110 only when there are more
                // values than columns, and 109 when there are fewer.
                if (vals.Length != cols.Length) throw new SqlErr(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause.");
                t.Insert(cols.Zip(vals).ToArray());
                n++;
            }
            c.Done(n);
        });

        // Procedures called with EXECUTE, positional arguments bound to the declared parameters.
        Add(@"exec(?:ute)? (?:(@\w+) ?= ?)?" + Name + @"(?: ((?:@\w+|" + Lit + @")(?: out(?:put)?)?(?: ?, ?(?:@\w+|" + Lit + @")(?: out(?:put)?)?)*))?", (m, c) =>
        {
            var db = CurDb(c.S);
            var proc = Proc(c.S, db, m.Groups[2].Value);
            var args = m.Groups[3].Success ? SplitTop(m.Groups[3].Value) : [];
            if (args.Count > proc.Params.Count) throw new SqlErr(8144, $"Procedure or function {proc.Name} has too many arguments specified.");
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Count; i++)
            {
                // Arguments bind by position only. SQL Server also accepts @name = value arguments
                // in EXECUTE.
                string a = args[i].Split(' ')[0];
                values[proc.Params[i].Name.TrimStart('@')] = !a.StartsWith('@') ? Literal(a)
                    : c.Vars.TryGetValue(a, out var v) ? v : throw new SqlErr(137, $"Must declare the scalar variable \"{a}\".");
            }
            var call = Invoke(c, db, proc, values);
            for (int i = 0; i < args.Count; i++)
                if (Regex.IsMatch(args[i], " out(put)?$", Opt)) c.Vars[args[i].Split(' ')[0]] = call[proc.Params[i].Name.TrimStart('@')];
            if (m.Groups[1].Success) c.Vars[m.Groups[1].Value] = call.Rc;
        });
    }

    void Add(string pattern, Action<Match, Ctx> run) => Add(pattern, RegexOptions.None, run);
    void Add(string pattern, RegexOptions extra, Action<Match, Ctx> run) => statements.Add((new Regex(@"\G" + pattern, Opt | extra), run));
    static string Fixed(string sql) => Regex.Escape(Norm(sql));

    public void Reset(Session s)
    {
        s.Db = s.LoginDb;
        s.Tran = null;
    }

    public void Login(Session s, string user, string password, string db)
    {
        if (!Logins.TryGetValue(user, out var login) || login.Password != password) throw new SqlErr(18456, $"Login failed for user '{user}'.", 14);
        s.Login = login;
        if (db != "")
        {
            if (!Dbs.TryGetValue(db, out var d) || !Access(login, d))
                throw new SqlErr(4060, $"Cannot open database \"{db}\" requested by the login. The login failed.", 11);
            s.LoginDb = s.Db = d.Name;
        }
    }

    /// <summary>A SQL batch: its statements one by one; the first error ends it.</summary>
    public void Batch(Session s, string sql, TdsOut t)
    {
        var c = new Ctx(s, t, inProc: false);
        try
        {
            Run(c, sql);
            if (!c.Flush(false)) t.Done(0xFD, 0, 0);
        }
        catch (Exception x)
        {
            // The first failing statement ends the batch. In SQL Server many statement-level
            // errors, such as a constraint violation, let the following statements run.
            c.Flush(true);
            t.Error(x as SqlErr ?? new SqlErr(50000, "The SQL Server stand-in failed: " + x.Message));
            t.Done(0xFD, 2, 0);
        }
    }

    public void Run(Ctx c, string sql)
    {
        string text = Norm(sql);
        int pos = 0;
        while (Statement(c, text, ref pos, true)) { }
    }

    bool Statement(Ctx c, string text, ref int pos, bool run)
    {
        while (pos < text.Length && text[pos] is ' ' or ';') pos++;
        if (pos >= text.Length) return false;
        var m = IfRe.Match(text, pos);
        if (m.Success)
        {
            pos += m.Length;
            bool missing = m.Groups[1].Value.Equals("server", StringComparison.OrdinalIgnoreCase)
                ? !Logins.ContainsKey(Un(m, 2)) : !CurDb(c.S).Users.ContainsKey(Un(m, 2)) && !CurDb(c.S).Roles.ContainsKey(Un(m, 2));
            Statement(c, text, ref pos, run && missing);
            while (pos < text.Length && text[pos] == ' ') pos++;
            if (ElseRe.Match(text, pos) is { Success: true } e)
            {
                pos += e.Length;
                Statement(c, text, ref pos, run && !missing);
            }
            return true;
        }
        foreach (var (re, handler) in statements)
        {
            m = re.Match(text, pos);
            int end = pos + m.Length;
            if (!m.Success || end < text.Length && text[end] is not (' ' or ';')) continue;
            pos = end;
            if (run)
            {
                c.Flush(true);
                handler(m, c);
                if (!c.HasPending) c.Done(null);
            }
            return true;
        }
        string near = text[pos..Math.Min(text.Length, pos + 40)];
        // Anything outside the recognised forms fails with 102, even valid T-SQL that SQL Server
        // would run.
        throw new SqlErr(102, $"Incorrect syntax near '{near}' (the SQL Server stand-in does not understand this statement).", 15);
    }

    /// <summary>A procedure called by name in an RPC, its arguments bound by name.</summary>
    public int CallByName(Ctx c, string name, Dictionary<string, object> args)
    {
        var db = CurDb(c.S);
        return Invoke(c, db, Proc(c.S, db, name), args).Rc;
    }

    Obj Proc(Session s, Db db, string name)
    {
        var proc = db.Find(name) is { Kind: "P" } p ? p : throw new SqlErr(2812, $"Could not find stored procedure '{name}'.");
        Require(s, db, "EXECUTE", proc);
        return proc;
    }

    public Call Invoke(Ctx c, Db db, Obj proc, Dictionary<string, object> args)
    {
        foreach (var (p, _) in proc.Params)
            if (!args.ContainsKey(p.TrimStart('@'))) throw new SqlErr(201, $"Procedure or function '{proc.Name}' expects parameter '{p}', which was not supplied.");
        var call = new Call { E = this, C = c, Db = db, Proc = proc, A = args };
        var body = Bodies.GetValueOrDefault(proc.Key) ?? throw new SqlErr(50000, $"The SQL Server stand-in has no body for procedure {proc.Key}.");
        call.Rc = body(call);
        return call;
    }

    // Security: sysadmin logins are dbo everywhere; db_owner members may do anything in their database; others need a
    // grant on the object or its schema, to their user, one of their roles, or public.
    public static bool Access(Login l, Db db) => l.SysAdmin || db.IsSystem || db.Users.ContainsValue(l.Name);
    Db CurDb(Session s) => Dbs[s.Db];
    static string User(Session s, Db db) => s.Login.SysAdmin ? "dbo" : db.Users.FirstOrDefault(u => u.Value == s.Login.Name).Key ?? "guest";
    static bool InRole(Session s, Db db, string role) => db.Roles.TryGetValue(role, out var m) && m.Contains(User(s, db));
    static bool IsAdmin(Session s, Db db) => s.Login.SysAdmin || InRole(s, db, "db_owner");

    static bool Granted(Session s, Db db, Obj o, string perm)
    {
        if (IsAdmin(s, db)) return true;
        var who = db.Roles.Where(r => r.Value.Contains(User(s, db))).Select(r => r.Key).Append(User(s, db)).Append("public");
        // Only grants count here. Membership in db_denydatareader or db_denydatawriter blocks
        // nothing, while in SQL Server it blocks reading or changing user tables.
        return who.Any(p => new[] { o.Key, "schema::" + o.Schema }.Any(t => perm == null ? db.Grants.Any(g => g.EndsWith($"|{t}|{p}", StringComparison.OrdinalIgnoreCase)) : db.Grants.Contains($"{perm}|{t}|{p}")));
    }

    static bool Visible(Session s, Db db, Obj o) => Granted(s, db, o, null);

    static void Require(Session s, Db db, string perm, Obj o)
    {
        if (!Granted(s, db, o, perm)) throw new SqlErr(229, $"The {perm} permission was denied on the object '{o.Name}', database '{db.Name}', schema '{o.Schema}'.", 14);
    }

    static void RequireSysAdmin(Session s, string what)
    {
        if (!s.Login.SysAdmin) throw new SqlErr(262, $"{what} permission denied in database 'master'.", 14);
    }

    Db Owner(Session s, string what)
    {
        var db = CurDb(s);
        if (!IsAdmin(s, db)) throw new SqlErr(262, $"{what} permission denied in database '{db.Name}'.", 14);
        return db;
    }

    Obj NewObject(Session s, string name, string kind)
    {
        var db = Owner(s, "CREATE");
        var (schema, n) = SplitName(name);
        if (!db.Schemas.Contains(schema)) throw new SqlErr(2760, $"The specified schema name \"{schema}\" either does not exist or you do not have permission to use it.");
        if (db.Objects.ContainsKey(schema + "." + n)) throw new SqlErr(2714, $"There is already an object named '{n}' in the database.");
        return db.Objects[schema + "." + n] = new Obj { Schema = schema, Name = n, Kind = kind };
    }

    // Text helpers: white space outside quotes and brackets collapses to one space, comments go.
    public static string Norm(string sql)
    {
        var sb = new StringBuilder();
        char close = '\0';
        bool space = false;
        for (int i = 0; i < sql.Length; i++)
        {
            char ch = sql[i];
            if (close == '\0')
            {
                if (ch == '-' && i + 1 < sql.Length && sql[i + 1] == '-') { while (i + 1 < sql.Length && sql[i + 1] != '\n') i++; space = true; continue; }
                if (ch == '/' && i + 1 < sql.Length && sql[i + 1] == '*') { i = sql.IndexOf("*/", i + 2) is var e && e < 0 ? sql.Length : e + 1; space = true; continue; }
                if (char.IsWhiteSpace(ch)) { space = true; continue; }
            }
            if (space && sb.Length > 0) sb.Append(' ');
            space = false;
            sb.Append(ch);
            // Only ' and [ open protected text. Whitespace inside a double-quoted identifier still
            // collapses, and a ]] inside brackets ends the protected part at its first ], unlike
            // SQL Server.
            if (close == '\0' && ch is '\'' or '[') close = ch == '[' ? ']' : '\'';
            else if (ch == close) close = '\0';
        }
        return sb.ToString();
    }

    static List<string> SplitTop(string s)
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        bool quoted = false;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '\'') quoted = !quoted;
            else if (!quoted && s[i] == '(') depth++;
            else if (!quoted && s[i] == ')') depth--;
            else if (!quoted && depth == 0 && s[i] == ',') { parts.Add(s[start..i].Trim()); start = i + 1; }
        }
        if (s[start..].Trim() is { Length: > 0 } last) parts.Add(last);
        return parts;
    }

    static string Part(string s) => s.Trim().TrimStart('[').TrimEnd(']');
    static string Un(Match m, int g) => m.Groups[g].Value.Replace("''", "'");

    public static (string Schema, string Name) SplitName(string name)
    {
        var parts = name.Split('.').Select(Part).ToArray();
        // Only the last two parts count, so a database-qualified name resolves in the current
        // database.
        return parts.Length == 1 ? ("dbo", parts[0]) : (parts[^2], parts[^1]);
    }

    public static string Key(string name) => SplitName(name) is var (s, n) ? s + "." + n : null;

    static object Literal(string v)
    {
        if (v.Equals("null", StringComparison.OrdinalIgnoreCase)) return null;
        if (v.EndsWith('\'')) return v[(v.IndexOf('\'') + 1)..^1].Replace("''", "'");
        if (v.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return Convert.FromHexString(v[2..]);
        // A number with a point becomes a double, and an integer must fit in int. SQL Server types
        // 1.5 and integers beyond int as numeric, whereas int.Parse throws here and Batch reports
        // that as error 50000.
        return v.Contains('.') || v.Contains('e') || v.Contains('E') ? double.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : int.Parse(v);
    }
}

/// <summary>A procedure call: its arguments by parameter name (without @), which the body also sets for OUTPUT ones.</summary>
public class Call
{
    public Engine E;
    public Ctx C;
    public Db Db;
    public Obj Proc;
    public Dictionary<string, object> A;
    public int Rc;
    public object this[string name] { get => A[name]; set => A[name] = value; }
    public Obj T(string name) => Db.Table(name);
    public Call Set(string name, object value) { A[name] = value; return this; }

    /// <summary>The first row of a table whose given columns equal the arguments of the same names (NULL matching NULL).</summary>
    public Dictionary<string, object> Find(string table, params string[] cols) => T(table).Rows.FirstOrDefault(r => cols.All(col => Values.Same(r[col], A[col])));

    /// <summary>Inserts the arguments of the given names into the columns of the same names; returns the identity value.</summary>
    public int Add(string table, params string[] cols) => T(table).Insert(cols.Select(col => (col, A[col])).ToArray());

    /// <summary>Runs another procedure of the same database with positional arguments, as EXECUTE inside a body does.</summary>
    public Call Exec(string name, params object[] args)
    {
        var p = Db.Find(name) ?? throw new SqlErr(2812, $"Could not find stored procedure '{name}'.");
        return E.Invoke(C, Db, p, p.Params.Zip(args).ToDictionary(x => x.First.Name.TrimStart('@'), x => x.Second, StringComparer.OrdinalIgnoreCase));
    }
}

static class Values
{
    /// <summary>SQL Server's datetime: days since 1900-01-01, then 1/300 s since midnight (little-endian on the wire, big-endian in binary(8)).</summary>
    public static DateTime DateTime(byte[] b, bool littleEndian)
    {
        int days = littleEndian ? BinaryPrimitives.ReadInt32LittleEndian(b) : BinaryPrimitives.ReadInt32BigEndian(b);
        uint ticks = littleEndian ? BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(4)) : BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(4));
        return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks * 10_000_000 / 300.0));
    }

    /// <summary>Equality as a comparison in SQL Server sees it, with NULL equal to NULL (as the bodies' IS NULL checks do).</summary>
    public static bool Same(object a, object b) =>
        a == null || b == null ? a == b
        : a is byte[] x && b is byte[] y ? x.AsSpan().SequenceEqual(y)
        : a is string s && b is string t ? string.Equals(s, t, StringComparison.OrdinalIgnoreCase)
        : a is bool || b is bool ? Convert.ToBoolean(a) == Convert.ToBoolean(b)
        : a is DateTime ? a.Equals(b)
        : Convert.ToDecimal(a) == Convert.ToDecimal(b);
}
