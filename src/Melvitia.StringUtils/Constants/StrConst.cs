/*
 * Holds the fixed strings used as an empty value and as exception parameter names.
 */
namespace Melvitia.StringUtils.Constants
{
    public static class StrConst
    {
        public const string FixEmpty = "";
        public const string FixExceptionDest = "dest";
        public const string FixExceptionIdentSpacesCnt = "identSpacesCnt";
    }
}
