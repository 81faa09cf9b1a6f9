using Melvitia.ObtaZa;
using Xunit;

namespace Melvitia.Tests.ObtaZa;

public class CdbChecksTests(StandInFixture f) : IClassFixture<StandInFixture>
{
    [Fact]
    public void CheckConnectionToSqlServer_logs_in_or_reports_a_refused_login()
    {
        Assert.Equal(CheckConnectionToSqlServerResultEnum.Ok, f.Cdb().CheckConnectionToSqlServer());
        Assert.Equal(CheckConnectionToSqlServerResultEnum.UnableToLogIn, f.Cdb(password: "wrong").CheckConnectionToSqlServer());
    }

    [Fact]
    public void CheckConnectionToDatabase_tells_missing_system_and_each_level_of_rights()
    {
        Assert.Equal(CheckConnectionToDatabaseResultEnum.DbNotExistsOrNoRights, f.Cdb("missing").CheckConnectionToDatabase());
        Assert.Equal(CheckConnectionToDatabaseResultEnum.DbIsSystem, f.Cdb("master").CheckConnectionToDatabase());
        Assert.Equal(CheckConnectionToDatabaseResultEnum.DbIsReadWriteAccesible, f.Cdb(StandInFixture.Db).CheckConnectionToDatabase());
        Assert.Equal(CheckConnectionToDatabaseResultEnum.DbIsReadAccesible, f.As("reader").CheckConnectionToDatabase());
        Assert.Equal(CheckConnectionToDatabaseResultEnum.DbIsAccesibleButInsufficientRights, f.As("norole").CheckConnectionToDatabase());
    }

    [Fact]
    public void CheckObtaZa_tells_empty_unknown_current_and_other_version_databases()
    {
        f.Cdb().ExecuteStoreCommand("CREATE DATABASE empty");
        Assert.Equal(CheckObtaZaResultEnum.EmptyDb, f.Cdb("empty").CheckObtaZa());
        f.Cdb().ExecuteStoreCommand("CREATE DATABASE other");
        f.Cdb("other").ExecuteStoreCommand("CREATE TABLE t (id int)");
        Assert.Equal(CheckObtaZaResultEnum.UnknownDb, f.Cdb("other").CheckObtaZa());
        Assert.Equal(CheckObtaZaResultEnum.IsObtaZaWithSameAppVerDbVer, f.Cdb(StandInFixture.Db).CheckObtaZa());
        f.CreateMelvitiaDb("v12");
        f.Cdb("v12").ExecuteStoreCommand("INSERT INTO keyVersion (major, minor, version_order) VALUES (12, 9, 2)");
        Assert.Equal(CheckObtaZaResultEnum.AppVerNewerThenDBVer, f.Cdb("v12").CheckObtaZa());
        f.Cdb("v12").ExecuteStoreCommand("INSERT INTO keyVersion (major, minor, version_order) VALUES (13, 1, 3)");
        Assert.Equal(CheckObtaZaResultEnum.AppVerOlderThenDBVer, f.Cdb("v12").CheckObtaZa());
    }

    [Fact]
    public void CheckServiceability_follows_each_logins_rights()
    {
        Assert.Equal(CheckServiceabilityResult.availableForReadWrite, f.As("writer").CheckServiceability());
        Assert.Equal(CheckServiceabilityResult.availableForReadOnly, f.As("reader").CheckServiceability());
        Assert.Equal(CheckServiceabilityResult.unavailable, f.As("norole").CheckServiceability());
    }

    [Fact]
    public void GetVersion_reads_the_newest_key_version()
    {
        f.As("reader").GetVersion(out int major, out int minor);
        Assert.Equal((13, 0), (major, minor));
    }

    [Fact]
    public void ExistsUserAsReader_and_AsWriter_follow_role_membership()
    {
        var sa = f.Cdb(StandInFixture.Db);
        Assert.True(sa.ExistsUserAsReader("reader"));
        Assert.False(sa.ExistsUserAsWriter("reader"));
        Assert.True(sa.ExistsUserAsWriter("writer"));
        Assert.False(sa.ExistsUserAsReader("norole"));
        Assert.False(sa.ExistsUserAsReader("nobody"));
    }

    [Fact]
    public void ExecuteStoreCommand_counts_rows_with_and_without_a_transaction()
    {
        f.Cdb().ExecuteStoreCommand("CREATE DATABASE scratch");
        var cdb = f.Cdb("scratch");
        Assert.Equal(-1, cdb.ExecuteStoreCommand("CREATE TABLE t (id int)"));
        Assert.Equal(2, cdb.ExecuteStoreCommand("INSERT INTO t (id) VALUES (1), (2)", true));
        Assert.Equal(1, cdb.ExecuteStoreCommand("INSERT INTO t (id) VALUES (3)"));
        Assert.Throws<System.Data.SqlClient.SqlException>(() => cdb.ExecuteStoreCommand("INSERT INTO missing (id) VALUES (1)", true));
    }

    [Fact]
    public void ToFriendlyString_gives_each_result_its_own_text()
    {
        string[][] texts =
        [
            Enum.GetValues<CheckConnectionToSqlServerResultEnum>().Select(v => v.ToFriendlyString()).ToArray(),
            Enum.GetValues<CheckConnectionToDatabaseResultEnum>().Select(v => v.ToFriendlyString()).ToArray(),
            Enum.GetValues<CheckObtaZaResultEnum>().Select(v => v.ToFriendlyString()).ToArray(),
            Enum.GetValues<CheckServiceabilityResult>().Select(v => v.ToFriendlyString()).ToArray(),
        ];
        Assert.All(texts, t => Assert.Equal(t.Length, t.Where(s => s.Length > 0).Distinct().Count()));
        Assert.Equal("The database is empty.", CheckObtaZaResultEnum.EmptyDb.ToFriendlyString());
    }
}

public class CdbUnreachableTests
{
    [Fact]
    public void CheckConnectionToSqlServer_reports_a_port_nobody_listens_on_as_unreachable()
    {
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        var cdb = new Cdb(new ConnPars { ServerType = ServerTypeEnum.MsSql, Server = "127.0.0.1," + port, User = "sa", Password = "x" });
        Assert.Equal(CheckConnectionToSqlServerResultEnum.DBServerUnreachable, cdb.CheckConnectionToSqlServer());
    }
}
