/*
 * Turns each result of Cdb.CheckObtaZa into its localized StrLocal message. The newer and older
 * results map to the resources named Greater and Lower.
 */
namespace Melvitia.ObtaZa
{
  public static class CheckObtaZaResultEnumExtensions
  {
    public static string ToFriendlyString(this CheckObtaZaResultEnum me)
    {
      switch (me)
      {
        case CheckObtaZaResultEnum.IsObtaZaWithSameAppVerDbVer:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbIsWithSameAppVerDbVer;

        case CheckObtaZaResultEnum.AppVerNewerThenDBVer:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbAppVerGreaterThenDBVer;

        case CheckObtaZaResultEnum.AppVerOlderThenDBVer:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbAppVerLowerThenDBVer;

        case CheckObtaZaResultEnum.CorruptedObtaZa:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbCorrupted;

        case CheckObtaZaResultEnum.UnknownDb:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbUnknown;

        case CheckObtaZaResultEnum.EmptyDb:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbEmpty;

        // A value with no case here yields an empty string instead of throwing.
        default:
          return string.Empty;
      }
    }
  }
}
