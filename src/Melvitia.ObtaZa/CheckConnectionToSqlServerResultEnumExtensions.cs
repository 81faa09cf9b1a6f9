/*
 * Turns each result of Cdb.CheckConnectionToSqlServer into its localized StrLocal message, so the
 * connection outcome can be shown as text.
 */
namespace Melvitia.ObtaZa
{
  public static class CheckConnectionToSqlServerResultEnumExtensions
  {
    public static string ToFriendlyString(this CheckConnectionToSqlServerResultEnum me)
    {
      switch (me)
      {
        case CheckConnectionToSqlServerResultEnum.Ok:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbOk;

        case CheckConnectionToSqlServerResultEnum.OldNotSupportedVersionOfSQLServer:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbUnsupportedVersion;

        case CheckConnectionToSqlServerResultEnum.UnableToLogIn:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbUnableToLogIn;

        case CheckConnectionToSqlServerResultEnum.DBServerUnreachable:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbServerUnreachable;

        // A value with no case here yields an empty string instead of throwing.
        default:
          return string.Empty;
      }
    }
  }
}
