/*
 * Holds the fixed strings used by the conversion helpers: exception messages and parameter names
 * for the BCD, bit-index and buffer checks, plus the pieces that build decimal format patterns and
 * dotted IPv4 strings.
 */
namespace Melvitia.Utils.ConvertUtils.Constants
{
    public static class StrConst
    {
        public const string FixExceptionBitIndexOutOfRange = "Bit index out of range.";
        public const string FixExceptionBytesArrayTooSmall = "bytes array is not enough large to accept offset + count";
        public const string FixExceptionSerNrArrayTooSmall = "minimally 4 bytes needed";
        public const string FixExceptionBCDCharNotValid = "Argument oneByte is not valid BCD character";
        public const string FixExceptionCntLessThanBCDNeeds = "count is not enough large to store value as BCD";
        /// <summary>
        /// The BCD writer accepts counts of 1 to 5 bytes, while the BCD reader, which uses the next
        /// constant, accepts only 1 to 4.
        /// </summary>
        public const string FixExceptionCntOutOfRange1 = "count must be in range <1, 5>";
        public const string FixExceptionCntOutOfRange2 = "count must be in range <1, 4>";
        public const string FixExceptionCntParamName = "count";
        public const string FixExceptionOfsNegative = "offset is negative";
        public const string FixExceptionOfsParamName = "offset";
        public const string FixExceptionValNegative = "value is negative";
        public const string FixExceptionValOutOfRange = "value not in range <0, 99>";
        public const string FixExceptionValParamName = "value";

        public const string FixDot = ".";
        public const string FixZero = "0";
        /// <summary>
        /// The first dot-separated part of an address is compared with this text to decide whether
        /// the address is a localhost one.
        /// </summary>
        public const string FixIPAddressLocalHostByte = "127";
        public const string FixIPAddressSeparator = ".";
    }
}
