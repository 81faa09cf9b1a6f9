namespace Melvitia.ObtaZa
{
  public enum ServerTypeEnum
  {
    none,
    MsSql
  }

  /// <summary>
  /// The sign of (application version - database version) that procVerifyAllObjects reports in
  /// @version_check_result.
  /// </summary>
  public enum VersionCheckResultEnum
  {
    AppVerOlderThenDbVer = -1,
    Equals = 0,
    AppVerNewerThenDbVer = 1
  }

  public enum CheckConnectionToSqlServerResultEnum
  {
    Ok,
    OldNotSupportedVersionOfSQLServer,
    UnableToLogIn,
    DBServerUnreachable
  }

  public enum CheckConnectionToDatabaseResultEnum
  {
    DbNotExistsOrNoRights,
    DbIsSystem,
    DbIsAccesibleButInsufficientRights,
    DbIsReadAccesible,
    DbIsReadWriteAccesible
  }

  public enum CheckObtaZaResultEnum
  {
    IsObtaZaWithSameAppVerDbVer,
    AppVerNewerThenDBVer,
    AppVerOlderThenDBVer,
    CorruptedObtaZa,
    UnknownDb,
    EmptyDb
  }

  public enum CheckServiceabilityResult
  {
    unavailable,
    availableForReadOnly,
    availableForReadWrite
  }

  // The values of the next three enums are the database's own ids.

  public enum SourceTypeEnum
  {
  }

  public enum GenericDataTypeEnum : byte
  {
  }

  public enum DataOriginEnum : byte
  {
  }
}
