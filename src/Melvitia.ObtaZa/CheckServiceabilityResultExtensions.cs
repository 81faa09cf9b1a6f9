/*
 * Turns each CheckServiceabilityResult from Cdb.CheckServiceability into its localized StrLocal
 * message.
 */
namespace Melvitia.ObtaZa
{
  public static class CheckServiceabilityResultExtensions
  {
    public static string ToFriendlyString(this CheckServiceabilityResult me)
    {
      switch (me)
      {
        case CheckServiceabilityResult.unavailable:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbUnavailable;

        case CheckServiceabilityResult.availableForReadOnly:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbAvailableForReadOnly;

        case CheckServiceabilityResult.availableForReadWrite:
          return Melvitia.ObtaZa.Resources.StrLocal.FixMelvitiaDbAvailableForReadWrite;

        // A value with no case here yields an empty string.
        default:
          return string.Empty;
      }
    }
  }
}
