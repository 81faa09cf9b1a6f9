/*
 * Turns each database-access result from Cdb.CheckConnectionToDatabase into its localized message
 * from the StrLocal resources, for showing to a user. Each listed enum value has its own resource
 * entry.
 */
namespace Melvitia.ObtaZa
{
  public static class CheckConnectionToDatabaseResultEnumExtensions
  {
    public static string ToFriendlyString(this CheckConnectionToDatabaseResultEnum me)
    {
      switch (me)
      {
        case CheckConnectionToDatabaseResultEnum.DbNotExistsOrNoRights:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbNotExistsOrNoRights;

        case CheckConnectionToDatabaseResultEnum.DbIsSystem:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbIsSystem;

        case CheckConnectionToDatabaseResultEnum.DbIsAccesibleButInsufficientRights:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbIsAccesibleButInsufficientRights;

        case CheckConnectionToDatabaseResultEnum.DbIsReadAccesible:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbIsReadAccesible;

        case CheckConnectionToDatabaseResultEnum.DbIsReadWriteAccesible:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbIsReadWriteAccesible;

        // A value with no case here yields an empty string instead of throwing.
        default:
          return string.Empty;
      }
    }
  }
}
