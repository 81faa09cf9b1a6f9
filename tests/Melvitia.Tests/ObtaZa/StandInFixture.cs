using Melvitia.ObtaZa;
using SqlServerStandIn;

namespace Melvitia.Tests.ObtaZa;

/// <summary>
/// A stand-in SQL Server on a free port for one test class, holding database "melvitia" made as the setup wizard
/// makes it (the schema script, then the logins reader, writer and norole through the user templates).
/// </summary>
public sealed class StandInFixture : IDisposable
{
    public const string SaPassword = "Sa-pass'1";
    public const string Db = "melvitia";
    public StandInServer Server { get; } = StandInServer.Start(0, SaPassword);

    public StandInFixture()
    {
        CreateMelvitiaDb(Db);
        CreateUser("reader", "dldb_reader");
        CreateUser("writer", "dldb_reader", "dldb_writer");
        CreateUser("norole");
    }

    public Cdb Cdb(string database = "", string user = "sa", string password = SaPassword) =>
        new Cdb(new ConnPars { ServerType = ServerTypeEnum.MsSql, Server = "127.0.0.1," + Server.Port, User = user, Password = password, Database = database });

    public Cdb As(string user) => Cdb(Db, user, user + "-pw");

    /// <summary>Creates a database and runs the schema script in it batch by batch, split on its "go" lines.</summary>
    public void CreateMelvitiaDb(string database)
    {
        Cdb().ExecuteStoreCommand("CREATE DATABASE " + database);
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "src", "Melvitia.Setup"))) dir = Path.GetDirectoryName(dir);
        var batch = new List<string>();
        foreach (var line in File.ReadLines(Path.Combine(dir, "src", "Melvitia.Setup", "SYSTEM", "dldb_mssql_script.sql")).Append("go"))
        {
            if (line.Trim().ToLower() != "go") { batch.Add(line); continue; }
            if (string.Join("\n", batch).Trim() is { Length: > 0 } sql) Cdb(database).ExecuteStoreCommand(sql);
            batch.Clear();
        }
    }

    /// <summary>A login and database user of the same name, in the given roles, made as sa in one transaction.</summary>
    public int CreateUser(string user, params string[] roles) => Cdb().ExecuteStoreCommand(
        $"IF NOT EXISTS (SELECT * FROM sys.server_principals WHERE name = N'{user}')\n" +
        $"  CREATE LOGIN [{user}] WITH PASSWORD = N'{user}-pw', CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF\nELSE\n" +
        $"  ALTER LOGIN [{user}] WITH PASSWORD = N'{user}-pw'\nUSE [{Db}]\n" +
        $"IF NOT EXISTS (SELECT * FROM sys.database_principals WHERE name = N'{user}')\n  CREATE USER [{user}] FOR LOGIN [{user}]\n" +
        string.Concat(roles.Select(r => $"ALTER ROLE [{r}] ADD MEMBER [{user}]\n")), true);

    public void Dispose() => Server.Dispose();
}
