/*
 * Takes a SQL Server through the setup steps as the sa login and stops unless the server check
 * reports Ok. If the database check reports the database missing or unreachable, it creates the
 * database and runs the schema script, then ensures a reader and a writer login with their roles.
 * It prints the structure and version checks and checks serviceability under each login. Through
 * the writer it then stores a source, a multilogger, a channel and one analog sample, each insert
 * taking ids from the earlier ones.
 */
using Melvitia.ObtaZa;
using Melvitia.Types;

// Melvitia.ObtaZa: checks a SQL Server (e.g. the stand-in, see README), creates the Melvitia database on it as the setup wizard
// does (database, schema script, reader and writer logins), checks it again under each login, and stores a source,
// a multilogger, a channel and a sample as the writer.
static class ObtaZaExample
{
    const string Db = "melvitia";

    public static void Run(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: obtaza <server, e.g. 127.0.0.1,14330> <sa password> [dldb_mssql_script.sql]");
            return;
        }
        // Each call opens a new Cdb on the server in args[0]; an empty database name is passed for
        // statements that must run before or outside Db, such as CREATE DATABASE and CREATE LOGIN.
        Cdb Connect(string user, string password, string db = Db) =>
            new Cdb(new ConnPars { ServerType = ServerTypeEnum.MsSql, Server = args[0], User = user, Password = password, Database = db });
        var sa = Connect("sa", args[1]);

        var server = sa.CheckConnectionToSqlServer();
        Console.WriteLine("CheckConnectionToSqlServer: " + server + " - " + server.ToFriendlyString());
        if (server != CheckConnectionToSqlServerResultEnum.Ok) return;

        var db = sa.CheckConnectionToDatabase();
        Console.WriteLine("CheckConnectionToDatabase: " + db + " - " + db.ToFriendlyString());
        if (db == CheckConnectionToDatabaseResultEnum.DbNotExistsOrNoRights)
        {
            Connect("sa", args[1], "").ExecuteStoreCommand("CREATE DATABASE " + Db);
            // Checked right after CREATE DATABASE and before the script runs, so this shows what
            // CheckObtaZa reports for a database without the schema.
            Console.WriteLine("CheckObtaZa of the new database: " + sa.CheckObtaZa().ToFriendlyString());
            RunScript(sa, args.Length > 2 ? args[2] : FindScript());
        }
        // Runs on every start, even for an existing database: a missing login is created and an
        // existing one gets its password reset to user + "-pw", the database user is added if
        // absent, and one ALTER ROLE line is appended per space-separated role, so reader gets
        // dldb_reader and writer both roles.
        foreach (var (user, roles) in new[] { ("reader", "dldb_reader"), ("writer", "dldb_reader dldb_writer") })
            Connect("sa", args[1], "").ExecuteStoreCommand(
                $"IF NOT EXISTS (SELECT * FROM sys.server_principals WHERE name = N'{user}') " +
                $"CREATE LOGIN [{user}] WITH PASSWORD = N'{user}-pw', CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF " +
                $"ELSE ALTER LOGIN [{user}] WITH PASSWORD = N'{user}-pw'\nUSE [{Db}]\n" +
                $"IF NOT EXISTS (SELECT * FROM sys.database_principals WHERE name = N'{user}') CREATE USER [{user}] FOR LOGIN [{user}]\n" +
                string.Concat(roles.Split(' ').Select(r => $"ALTER ROLE [{r}] ADD MEMBER [{user}]\n")), true);
        Console.WriteLine("ExistsUserAsReader(reader): " + sa.ExistsUserAsReader("reader") + ", ExistsUserAsWriter(writer): " + sa.ExistsUserAsWriter("writer"));

        var structure = sa.CheckObtaZa();
        Console.WriteLine("CheckObtaZa: " + structure + " - " + structure.ToFriendlyString());
        sa.GetVersion(out int major, out int minor);
        Console.WriteLine($"GetVersion: {major}.{minor}");
        foreach (var user in new[] { "reader", "writer" })
        {
            var result = Connect(user, user + "-pw").CheckServiceability();
            Console.WriteLine($"CheckServiceability as {user}: {result} - {result.ToFriendlyString()}");
        }

        var writer = Connect("writer", "writer-pw");
        var now = DateTime.Now;
        // Cuts the time down to whole seconds, e.g. 12:00:00.750 becomes 12:00:00; the same value
        // goes to the source and to the sample.
        now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
        writer.procInsertSource(SourceTypeEnum.Download, "example", "stored by the example", now, now, out int source);
        Console.WriteLine("procInsertSource: id_source " + source);
        Console.WriteLine("procInsertMul(1001): " + writer.procInsertMul(1001, "Example multilogger", 1, source, false, 60, null));
        writer.procInsertMulChannel(1001, 1, GenericDataTypeEnum.Analog, "air", "temperature", "C", 1, false, null, null,
            DataOriginEnum.Download, source, out int channel, out int dataType);
        Console.WriteLine($"procInsertMulChannel: id_virtual_channel {channel}, id_data_type {dataType}");
        Console.WriteLine($"procInsertMulDataAnalog({now:s}, 21.5): " +
            writer.procInsertMulDataAnalog(channel, now, source, new FloatAndState(21.5f), null, null, false, false, false));
    }

    /// <summary>Runs the schema script batch by batch, split on its "go" lines as the setup wizard splits it.</summary>
    static void RunScript(Cdb cdb, string path)
    {
        var batch = new List<string>();
        // The appended "go" flushes the last batch when the file does not end with a go line.
        foreach (var line in File.ReadLines(path).Append("go"))
        {
            if (line.Trim().ToLower() != "go") { batch.Add(line); continue; }
            // Batches that are empty or whitespace only, as between two consecutive go lines, are
            // not sent.
            if (string.Join("\n", batch).Trim() is { Length: > 0 } sql) cdb.ExecuteStoreCommand(sql);
            batch.Clear();
        }
        Console.WriteLine("Ran " + path);
    }

    static string FindScript()
    {
        // Searches the base directory and each parent up to the root, where GetDirectoryName
        // returns null and the loop ends.
        for (var dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
            if (File.Exists(Path.Combine(dir, "src", "Melvitia.Setup", "SYSTEM", "dldb_mssql_script.sql")))
                return Path.Combine(dir, "src", "Melvitia.Setup", "SYSTEM", "dldb_mssql_script.sql");
        throw new FileNotFoundException("src/Melvitia.Setup/SYSTEM/dldb_mssql_script.sql not found; give its path as the third argument");
    }
}
