/*
 * Checks whether a configured SQL Server and database can host and serve this application's
 * schema, and passes reads and inserts on to stored procedures on CdbContext. The constructor
 * builds two connection strings from ConnPars: one without a database for server-level checks, and
 * one with it for everything else. CheckServiceability runs the checks in a fixed order (server
 * reachability, then database rights, then schema and version) and stops at the first failure.
 * Every public operation opens its own CdbContext and disposes it before returning, so calls share
 * no connection or transaction.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.Data.SqlClient;
using Melvitia.Utils;
using Melvitia.Types;
using Melvitia.Utils.ConvertUtils;

namespace Melvitia.ObtaZa
{
  public class Cdb
  {
    /// <summary>
    /// The API version this code expects: procVerifyAllObjects receives it, and CheckObtaZa
    /// compares it with the newest keyVersion row.
    /// </summary>
    public const int DB_API_VER_MAJOR = 13;
    public const int DB_API_VER_MINOR = 0;

    /// <summary>
    /// Role names checked by ExistsUserAsReader and ExistsUserAsWriter; the rights query in
    /// CheckConnectionToDatabase writes the same names out as literals, so renaming a role means
    /// changing both places.
    /// </summary>
    public const string DBROLE_DLDBREADER = "dldb_reader";
    public const string DBROLE_DLDBWRITER = "dldb_writer";

    /// <summary>
    /// Full connection string including the database, used for all work inside the database.
    /// </summary>
    private string connStr;
    /// <summary>
    /// Same server and credentials but no initial catalog, so connecting succeeds even when the
    /// database is missing or inaccessible.
    /// </summary>
    private string connStrWithoutDatabase;

    /// <summary>
    /// Kept for its Database name, which CheckConnectionToDatabase passes as a query parameter.
    /// </summary>
    private ConnPars connPars;

    /// <summary>
    /// Orders two versions by major and then by minor, returning -1, 0 or 1. Example: (13, 0)
    /// against (12, 9) fails the first test and the majors differ, so the result is 1.
    /// </summary>
    public static int CompareDBVer(int majorA, int minorA, int majorB, int minorB)
    {
      if (majorA < majorB) return -1;
      if (majorA == majorB)
      {
        if (minorA < minorB) return -1;
        else
        {
          if (minorA == minorB) return 0;
          return 1;
        }
      }
      return 1;
    }

    /// <summary>
    /// A negative comparison means the API version is lower than the database version, which is
    /// mapped to AppVerNewerThenDbVer; CheckObtaZa swaps these names again when it builds its
    /// result.
    /// </summary>
    public static VersionCheckResultEnum CompareApiVerDbVer(int majorApi, int minorApi, int majorDb, int minorDb)
    {
      int res = CompareDBVer(majorApi, minorApi, majorDb, minorDb);
      if (res < 0) return VersionCheckResultEnum.AppVerNewerThenDbVer;
      else if (res > 0) return VersionCheckResultEnum.AppVerOlderThenDbVer;
      else return VersionCheckResultEnum.Equals;
    }

    /// <summary>
    /// Converts a value to the nullable double the database stores: null stays null and plain
    /// values pass through unchanged.
    /// </summary>
    public static Nullable<double> FloatAndStateToDBDouble(FloatAndState value)
    {
      if (value == null) return null;

      switch (value.State)
      {
        case FloatStateEnum.value:
          return value.Value;

        case FloatStateEnum.error:
          // An error is stored shifted below -1e9, so its error code can be recovered: error 5 is
          // stored as -1000000005.
          return -1.0E+9 - value.Value;

        // Infinities have no number to store, so each one gets its own fixed constant below -1e9.
        case FloatStateEnum.positiveINF:
          return -1.000001001E+9;

        case FloatStateEnum.negativeINF:
          return -1.000001002E+9;
      }

      // Any State not handled by the switch above ends here.
      throw new Exception("ObtaZaModel.FloatToDBFloat: Unknown floatState");
    }

    public Cdb(ConnPars connPars)
    {
      if (connPars == null) throw new ArgumentNullException("ConnPars");

      this.connPars = connPars;

      SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();

      // With no server type, both strings hold only an empty data source, with no credentials or
      // database, and the constructor returns early.
      if (connPars.ServerType == ServerTypeEnum.none)
      {
        builder.Clear();
        builder.DataSource = String.Empty;
        connStrWithoutDatabase = builder.ConnectionString;
        connStr = builder.ConnectionString;
        return;
      }

      builder.DataSource = connPars.Server;
      builder.IntegratedSecurity = connPars.OSAuth;
      builder.UserID = connPars.User;
      builder.Password = connPars.Password;
      // Taken before InitialCatalog is set, so this string differs from connStr only by the
      // database.
      connStrWithoutDatabase = builder.ConnectionString;
      builder.InitialCatalog = connPars.Database;
      connStr = builder.ConnectionString;
    }

    /// <summary>
    /// Opens a connection without a database and turns the outcome into a result; the version check
    /// runs only after a successful open.
    /// </summary>
    public CheckConnectionToSqlServerResultEnum CheckConnectionToSqlServer()
    {
      using (CdbContext dbC = new CdbContext(connStrWithoutDatabase))
      {
        int? timeout;
        try
        {
          // The previous timeout is restored in finally, whether Open succeeds or throws.
          timeout = dbC.Database.CommandTimeout;
          dbC.Database.CommandTimeout = 3;
          try
          {
            dbC.Database.Connection.Open();
          }
          finally
          {
            dbC.Database.CommandTimeout = timeout;
          }
        }
        catch (SqlException e)
        {
          // 18456 is SQL Server's login-failed error; every other SqlException, and any non-SQL
          // exception, reports the server as unreachable.
          if (e.Number == 18456) return CheckConnectionToSqlServerResultEnum.UnableToLogIn;
          return CheckConnectionToSqlServerResultEnum.DBServerUnreachable;
        }
        catch (Exception)
        {
          return CheckConnectionToSqlServerResultEnum.DBServerUnreachable;
        }

        // ServerVersion has the form "10.50.1600.1"; the text before the first dot is the major
        // version, and anything below 9 is rejected.
        string ver = dbC.Database.Connection.ServerVersion;
        int mainVer;
        try
        {
          mainVer = int.Parse(ver.Substring(0, ver.IndexOf('.')));
          if (mainVer < 9) return CheckConnectionToSqlServerResultEnum.OldNotSupportedVersionOfSQLServer;
        }
        catch
        {
          // A version string with no dot makes IndexOf return -1 and Substring throw, and a major
          // that will not parse also throws; both are treated as unsupported.
          return CheckConnectionToSqlServerResultEnum.OldNotSupportedVersionOfSQLServer;
        }

        return CheckConnectionToSqlServerResultEnum.Ok;
      }
    }

    /// <summary>
    /// Works in two steps: first, on the server with no database selected, it classifies the named
    /// database; then, connected to that database, it asks which roles the login holds.
    /// </summary>
    public CheckConnectionToDatabaseResultEnum CheckConnectionToDatabase()
    {
      using (CdbContext dbC = new CdbContext(connStrWithoutDatabase))
      {
        string sql =
          "SELECT" + Environment.NewLine +
          "  CASE WHEN NAME IN ('master', 'tempdb', 'model', 'msdb')" + Environment.NewLine +
          "    THEN 1" + Environment.NewLine +
          "    ELSE CASE WHEN HAS_DBACCESS(@database) = 1 THEN 2 ELSE 0 END" + Environment.NewLine +
          "  END" + Environment.NewLine +
          "FROM sys.databases" + Environment.NewLine +
          "WHERE NAME = @database";

        // The query yields 1 for a system database, 2 when the login has access and 0 otherwise; a
        // database that does not exist returns no row, which FirstOrDefault turns into 0.
        int dbState = dbC.Database.SqlQuery<int>(sql,
          new SqlParameter("@database", connPars.Database)).FirstOrDefault();
        switch (dbState)
        {
          case 0: return CheckConnectionToDatabaseResultEnum.DbNotExistsOrNoRights;
          case 1: return CheckConnectionToDatabaseResultEnum.DbIsSystem;
          // Only 2 goes on to the rights check; the first context is disposed before the second
          // one opens.
          case 2: break;
          default: throw new Exception("Cdb.CheckConnectionToDatabase: Unexpected query (1) result");
        }
      }
      using (CdbContext dbC = new CdbContext(connStr))
      { 
        // Reading needs sysadmin, db_owner, or dldb_reader without db_denydatareader. Writing
        // needs the same plus dldb_writer without db_denydatawriter, so every writer also counts
        // as a reader.
        string sql =
          "SELECT" + Environment.NewLine +
          "  CASE WHEN (IS_SRVROLEMEMBER('sysadmin') = 1) OR (IS_MEMBER('db_owner') = 1) OR" + Environment.NewLine +
          "            ( (IS_MEMBER('dldb_reader') = 1) AND (IS_MEMBER('db_denydatareader') = 0) )" + Environment.NewLine +
          "    THEN 1 ELSE 0 END AS is_reader," + Environment.NewLine +
          "  CASE WHEN (IS_SRVROLEMEMBER('sysadmin') = 1) OR (IS_MEMBER('db_owner') = 1) OR" + Environment.NewLine +
          "            ( (IS_MEMBER('dldb_reader') = 1) AND (IS_MEMBER('db_denydatareader') = 0) AND" + Environment.NewLine +
          "              (IS_MEMBER('dldb_writer') = 1) AND (IS_MEMBER('db_denydatawriter') = 0) )" + Environment.NewLine +
          "    THEN 1 ELSE 0 END AS is_writer" + Environment.NewLine;
        DbAccessRow access = dbC.Database.SqlQuery<DbAccessRow>(sql).First();
        if ((access.is_reader == 1) && (access.is_writer == 1)) return CheckConnectionToDatabaseResultEnum.DbIsReadWriteAccesible;
        if (access.is_reader == 1) return CheckConnectionToDatabaseResultEnum.DbIsReadAccesible;
        return CheckConnectionToDatabaseResultEnum.DbIsAccesibleButInsufficientRights;
      }
    }

    /// <summary>
    /// Classifies the database contents in stages: empty, unknown when the verification procedure
    /// is absent, corrupted, or one of three version relations.
    /// </summary>
    public CheckObtaZaResultEnum CheckObtaZa()
    {
      using (CdbContext dbC = new CdbContext(connStr))
      {
        string sql =
          "select sum(cnt)" + Environment.NewLine +
          "from (" + Environment.NewLine +
          "SELECT count(*) as cnt FROM INFORMATION_SCHEMA.TABLES" + Environment.NewLine +
          "UNION" + Environment.NewLine +
          "SELECT count(*) FROM INFORMATION_SCHEMA.ROUTINES" + Environment.NewLine +
          ") i" + Environment.NewLine;
        // Adds the table count to the routine count from the schema views; zero means nothing has
        // been created yet.
        if (dbC.Database.SqlQuery<int>(sql).First() == 0) return CheckObtaZaResultEnum.EmptyDb;

        sql =
          "SELECT count(*)" + Environment.NewLine +
          "FROM INFORMATION_SCHEMA.ROUTINES" + Environment.NewLine +
          "WHERE ROUTINE_TYPE = 'PROCEDURE'" + Environment.NewLine +
          "  AND ROUTINE_SCHEMA = 'dbo'" + Environment.NewLine +
          "  AND ROUTINE_NAME = 'procVerifyAllObjects'";
        // The verification procedure must exist exactly once in dbo; otherwise the database is
        // treated as unknown.
        if (dbC.Database.SqlQuery<int>(sql).First() != 1) return CheckObtaZaResultEnum.UnknownDb;

        bool allObjectsExist;
        bool definitionOk;
        VersionCheckResultEnum versionCheck;
        try
        {
          // The procedure reports whether all expected objects exist, whether their definitions
          // match, and how the passed API version compares with its own.
          dbC.procVerifyAllObjects(DB_API_VER_MAJOR, DB_API_VER_MINOR, out allObjectsExist, out definitionOk, out versionCheck);

          if (versionCheck == VersionCheckResultEnum.AppVerOlderThenDbVer) return CheckObtaZaResultEnum.AppVerOlderThenDBVer;
          if (versionCheck == VersionCheckResultEnum.AppVerNewerThenDbVer) return CheckObtaZaResultEnum.AppVerNewerThenDBVer;
          if (!allObjectsExist || !definitionOk) return CheckObtaZaResultEnum.CorruptedObtaZa;

          sql = "SELECT major, minor FROM keyVersion where version_order = (select MAX(version_order) FROM keyVersion)";
          DbVer dbVer = dbC.Database.SqlQuery<DbVer>(sql).First();
          // When the procedure reports equal versions, the result is checked again against the
          // keyVersion row with the highest version_order. Example: a row of 12.5 against API 13.0
          // gives CompareDBVer 1, so AppVerOlderThenDbVer, which the switch below reports as
          // AppVerNewerThenDBVer.
          if (versionCheck == VersionCheckResultEnum.Equals) versionCheck = Cdb.CompareApiVerDbVer(
            DB_API_VER_MAJOR, DB_API_VER_MINOR, dbVer.Major, dbVer.Minor);
        }
        catch
        {
          // Any exception from the procedure or the keyVersion query is reported as corruption;
          // this includes an empty keyVersion table, where First throws.
          return CheckObtaZaResultEnum.CorruptedObtaZa;
        }

        switch (versionCheck)
        {
          case VersionCheckResultEnum.AppVerOlderThenDbVer:
            return CheckObtaZaResultEnum.AppVerNewerThenDBVer;

          case VersionCheckResultEnum.Equals:
            return CheckObtaZaResultEnum.IsObtaZaWithSameAppVerDbVer;

          case VersionCheckResultEnum.AppVerNewerThenDbVer:
            return CheckObtaZaResultEnum.AppVerOlderThenDBVer;

          default:
            throw new InvalidOperationException("Unknown CheckDatabaseResultEnum value");
        }
      }
    }

    /// <summary>
    /// All three checks must pass, and the rights found in the second check decide between
    /// read-only and read-write. Each check opens its own connections, so one call makes several
    /// round trips.
    /// </summary>
    public CheckServiceabilityResult CheckServiceability()
    {
      if (this.CheckConnectionToSqlServer() != CheckConnectionToSqlServerResultEnum.Ok) return CheckServiceabilityResult.unavailable;
      CheckConnectionToDatabaseResultEnum dbAccess = this.CheckConnectionToDatabase();
      if ((dbAccess != CheckConnectionToDatabaseResultEnum.DbIsReadAccesible) &&
         (dbAccess != CheckConnectionToDatabaseResultEnum.DbIsReadWriteAccesible)) return CheckServiceabilityResult.unavailable;
      if (this.CheckObtaZa() != CheckObtaZaResultEnum.IsObtaZaWithSameAppVerDbVer) return CheckServiceabilityResult.unavailable;
      if (dbAccess == CheckConnectionToDatabaseResultEnum.DbIsReadWriteAccesible) return CheckServiceabilityResult.availableForReadWrite;
      return CheckServiceabilityResult.availableForReadOnly;
    }

    public void GetVersion(out int major, out int minor)
    {
      using (CdbContext dbC = new CdbContext(this.connStr))
      {
        dbC.GetVersion(out major, out minor);
      }
    }

    /// <summary>
    /// Fills the IS_USER_IN_ROLE resource template with the escaped user and role, in that order,
    /// and returns true when the query's first integer is nonzero; an empty result makes First
    /// throw.
    /// </summary>
    public bool IsUserAndInRole(string user, string role)
    {
      string sql = String.Format(Properties.Resources.IS_USER_IN_ROLE, EscapeSqlLiteral(user), EscapeSqlLiteral(role));

      using (CdbContext dbC = new CdbContext(this.connStr))
      {
        return (dbC.Database.SqlQuery<int>(sql).First() != 0);
      }
    }

    /// <summary>
    /// Doubles every single quote, so it's becomes it''s; null stays null, and String.Format
    /// renders it as empty text.
    /// </summary>
    private static string EscapeSqlLiteral(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }

    public bool ExistsUserAsReader(string user)
    {
      return this.IsUserAndInRole(user, DBROLE_DLDBREADER);
    }

    public bool ExistsUserAsWriter(string user)
    {
      // Writer status needs both roles; && skips the second query when the reader check fails.
      return this.IsUserAndInRole(user, DBROLE_DLDBREADER) && this.IsUserAndInRole(user, DBROLE_DLDBWRITER);
    }

    /// <summary>
    /// Runs the given SQL on a new connection and returns what ExecuteSqlCommand reports, normally
    /// the number of affected rows; when EnsureTransaction is true, Entity Framework wraps the
    /// command in a transaction.
    /// </summary>
    public int ExecuteStoreCommand(string sql, bool EnsureTransaction = false)
    {
      using (CdbContext dbC = new CdbContext(this.connStr))
      {
        dbC.Configuration.LazyLoadingEnabled = false;
        TransactionalBehavior tb = TransactionalBehavior.DoNotEnsureTransaction;
        if (EnsureTransaction) tb = TransactionalBehavior.EnsureTransaction;
        return dbC.Database.ExecuteSqlCommand(tb, sql);
      }
    }

    public static void ClearConnectionPool()
    {
      // Clears every SqlClient connection pool in the process, not just the pools for this
      // instance's connection strings.
      SqlConnection.ClearAllPools();
    }

    // Method for entering Source
    public bool procInsertSource(SourceTypeEnum id_source_type, string name, string description, Nullable<DateTime> start_time, Nullable<DateTime> end_time, out int id_source)
    {
      // Like the other insert wrappers below, this opens a context for this one call and disposes
      // it afterward, so each insert runs on its own connection and returns whatever the context
      // method reports.
      using (CdbContext dbC = new CdbContext(this.connStr))
      {
        return dbC.procInsertSource(id_source_type, name, description, start_time, end_time, out id_source);
      }
    }

    // Method for entering Multiloggers
    public bool procInsertMul(Nullable<int> serial_number, string name, Nullable<int> code, Nullable<int> id_source,
      Nullable<bool> online, Nullable<int> sample_rate_in_sec, string last_sample_from_ip)
    {
      using (CdbContext dbC = new CdbContext(this.connStr))
      {
        return dbC.procInsertMul(serial_number, name, code, id_source,
          online, sample_rate_in_sec, last_sample_from_ip);
      }
    }

    // Method for entering Multilogger Channel
    public bool procInsertMulChannel(Nullable<int> serial_number, Nullable<int> phys_chan_number,
      GenericDataTypeEnum generic_data_type, string description, string quantity_name, string data_unit, Nullable<byte> decimal_places, Nullable<bool> is_average_value,
      string bin_desc_0, string bin_desc_1, DataOriginEnum id_data_origin, Nullable<int> id_source, out int id_virtual_channel, out int id_data_type)
    {
      using (CdbContext dbC = new CdbContext(this.connStr))
      {
        return dbC.procInsertMulChannel(serial_number, phys_chan_number,
          generic_data_type, description, quantity_name, data_unit, decimal_places, is_average_value,
          bin_desc_0, bin_desc_1, id_data_origin, id_source, out id_virtual_channel, out id_data_type);
      }
    }

    // Method for entering Multilogger Analog data
    public bool procInsertMulDataAnalog(Nullable<int> id_virtual_channel, Nullable<DateTime> date_time, Nullable<int> id_source,
      FloatAndState value, FloatAndState value_min, FloatAndState value_max, Nullable<bool> interrupt, Nullable<bool> alarm_1, Nullable<bool> alarm_2)
    {
      using (CdbContext dbC = new CdbContext(this.connStr))
      {
        return dbC.procInsertMulDataAnalog(id_virtual_channel, date_time, id_source,
          value, value_min, value_max, interrupt, alarm_1, alarm_2); 
      }
    }

    // Method for entering Multilogger Binary data
    public virtual bool procInsertMulDataBinary(Nullable<int> id_virtual_channel, Nullable<DateTime> date_time, Nullable<int> id_source,
      Nullable<bool> state, Nullable<bool> interrupt, Nullable<bool> alarm_1, Nullable<bool> alarm_2)
    {
      using (CdbContext dbC = new CdbContext(this.connStr))
      {
        return dbC.procInsertMulDataBinary(id_virtual_channel, date_time, id_source,
          state, interrupt, alarm_1, alarm_2);
      }
    }

    // Method for entering Multilogger Alarm data
    public virtual bool procInsertMulAlarm(Nullable<int> id_virtual_channel, Nullable<DateTime> date_time, Nullable<int> id_source,
      Nullable<bool> interrupt, byte[] alarms_1, byte[] alarms_2, byte[] flags, Nullable<byte> action)
    {
      using (CdbContext dbC = new CdbContext(this.connStr))
      {
        return dbC.procInsertMulAlarm(id_virtual_channel, date_time, id_source,
          interrupt, alarms_1, alarms_2, flags, action);
      }
    }

    public virtual void procInsertMulDataAnalogBatch(Nullable<int> id_source, Nullable<int> rows_cnt, byte[] enc_data, out int inserted, out int ignored)
    {
      using (CdbContext dbC = new CdbContext(this.connStr))
      {
        // The batch variants pass an encoded block of rows_cnt rows to the context and return the
        // counts of inserted and ignored rows through out parameters.
        dbC.procInsertMulDataAnalogBatch(id_source, rows_cnt, enc_data, out inserted, out ignored);
      }
    }

    public virtual void procInsertMulDataBinaryBatch(Nullable<int> id_source, Nullable<int> rows_cnt, byte[] enc_data, out int inserted, out int ignored)
    {
      using (CdbContext dbC = new CdbContext(this.connStr))
      {
        dbC.procInsertMulDataBinaryBatch(id_source, rows_cnt, enc_data, out inserted, out ignored);
      }
    }

    public void procInsertMulAlarmBatch(Nullable<int> id_source, Nullable<int> rows_cnt, byte[] enc_data, out int inserted, out int ignored)
    {
      using (CdbContext dbC = new CdbContext(this.connStr))
      {
        dbC.procInsertMulAlarmBatch(id_source, rows_cnt, enc_data, out inserted, out ignored);
      }
    }

    // Method for manipulation MultiloggerStorer from client side
    public MultiloggerOnlineCdbStorer CreateMultiloggerOnlineCdbStorer()
    {
      // The caller owns the returned storer and must dispose it; its constructor opens a
      // connection on the full connection string straight away.
      return new MultiloggerOnlineCdbStorer(this.connStr);
    }

    // Necessary class for CheckConnectionToDatabase method
    class DbAccessRow
    {
      public int is_reader { get; set; }
      public int is_writer { get; set; }
    }

    // Necessary for CheckObtaZa method
    class DbVer
    {
      public int Major { get; set; }
      public int Minor { get; set; }
    }
  }
}
