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

  // The values of the next three enums are the database's own ids (tables sourceType, genericDataType and
  // dataOrigin of the schema script).

  public enum SourceTypeEnum
  {
    Online = 1,
    Download = 2
  }

  public enum GenericDataTypeEnum : byte
  {
    Analog = 1,
    Binary = 2
  }

  public enum DataOriginEnum : byte
  {
    Online = 1,
    Download = 2
  }
}
