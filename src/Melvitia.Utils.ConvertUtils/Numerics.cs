using System;
using Melvitia.Utils.ConvertUtils.Constants;
using Melvitia.Utils.ConvertUtils;
using System.Collections;
using System.Net;

namespace Melvitia.Utils.ConvertUtils
{
    public static class Numerics
    {
        /// <summary>
        /// Int to BCD with validation that value is not too big to be stored in count of bytes.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bytes"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public static void IntToBcd(int value, byte[] bytes, int offset, int count)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionValNegative);
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionOfsParamName, StrConst.FixExceptionOfsNegative);
            }

            // Five bytes allow 10 digits, which covers int.MaxValue (10 digits).
            if (count < 1 || count > 5)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionCntParamName, StrConst.FixExceptionCntOutOfRange1);
            }

            if (offset + count > bytes.Length)
            {
                throw new ArgumentException(StrConst.FixExceptionBytesArrayTooSmall);
            }

            var requiredCount = 1;
            // Counts the number of base-100 digits. For example 12345 gives 1, 123, then 1, so 3
            // bytes are needed.
            for (var i = value / 100; i > 0 && requiredCount < 5; i /= 100, requiredCount++) ;
            if (count < requiredCount)
            {
                throw new ArgumentException(StrConst.FixExceptionCntLessThanBCDNeeds);
            }

            // The most significant pair is written first, as BcdToInt(byte[], ...) reads it, and the
            // leading bytes above the required count are filled with 0x00.
            for (var i = 0; i < count; i++)
            {
                bytes[offset + count - 1 - i] = IntToBcd(value % 100);
                value /= 100;
            }
        }

        /// <summary>
        /// Convert int value to BCD format byte.This method is not so much effective in comparison to {@link
        /// #intToBcd(int i, byte[] bytes, int offset count )}.
        /// </summary>
        /// <param name="value">Integer value IS IN RANGE <0,99></param>
        /// <returns></returns>
        public static byte IntToBcd(int value)
        {
            if (value < 0 || value > 99)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionValParamName, StrConst.FixExceptionValOutOfRange);
            }

            // 42 becomes 0x42: the tens digit goes in the high nibble and the units digit in the
            // low nibble.
            return (byte)(((value / 10) << 4) | (value % 10));
        }

        /// <summary>
        /// Convert bytes in BCD format to integer. First value is the most significant.
        /// </summary>
        /// <param name="bytes">bytes with BCD values</param>
        /// <param name="offset">index where reading starts</param>
        /// <param name="count">count of bytes with BCD</param>
        /// <returns></returns>
        public static int BcdToInt(byte[] bytes, int offset, int count)
        {
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionOfsParamName, StrConst.FixExceptionOfsNegative);
            }

            // At most 4 bytes are allowed, so the value stays at 99999999 or less and the int
            // cannot overflow.
            if (count < 1 || count > 4)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionCntParamName, StrConst.FixExceptionCntOutOfRange2);
            }

            if (offset + count > bytes.Length)
            {
                throw new ArgumentException(StrConst.FixExceptionBytesArrayTooSmall);
            }

            var result = 0;
            // The most significant byte comes first: 0x12 0x34 gives 1234.
            for (var i = offset; i < offset + count; i++)
            {
                result = result * 100 + BcdToInt(bytes[i]);
            }

            return result;
        }

        /// <summary>
        /// Convert byte in BCD format to integer value.
        /// </summary>
        /// <param name="oneByte">formated byte with value between 0 and 99</param>
        /// <returns>integer value</returns>
        public static byte BcdToInt(byte oneByte)
        {
            int high = oneByte >> 4;
            int low = oneByte & 0x0F;

            if (high > 9 || low > 9)
            {
                throw new ArgumentException(StrConst.FixExceptionBCDCharNotValid);
            }
            return (byte)(10 * high + low);
        }

        /// <summary>
        /// Convert bytes in BCD format to integer. Function takes first bytes as higher and secod as lower.
        /// </summary>
        /// <param name="value">value in formated bytes where first byte is higher and second byte is lower</param>
        /// <returns>integer value</returns>
        public static int BcdToInt(ushort value)
        {
            // 0x1234 gives 12*100 + 34 = 1234. An invalid nibble in either byte throws.
            return BcdToInt((byte)(value >> 8)) * 100 + BcdToInt((byte)(value & 0x00FF));
        }

        /// <summary>
        /// Convert the 4 BCD bytes of a device serial number to integer.
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static int BcdSnToInt(byte[] bytes, int offset)
        {
            // The check does not reject a negative offset or an offset beyond the array.
            // BcdToInt(byte[], ...) validates the offset again.
            if (bytes.Length - offset < 4)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionSerNrArrayTooSmall);
            }

            return BcdToInt(bytes, offset, 4);
        }

        /// <summary>
        /// MSP430 floats are reversed, first MSB in MSP is LSB in PC, so write it to PC float "backward", also 1 byte is state byte in MSP. 
        /// </summary>
        /// <param name="aBytes"></param>
        /// <param name="aIndex"></param>
        /// <param name="aValue"></param>
        /// <param name="aStateDetails"></param>
        /// <returns></returns>
        public static MSPFloatStateEnum MSPBytesToFloat(byte[] aBytes, int aIndex, out float aValue, out uint aStateDetails)
        {
            aValue = 0;
            aStateDetails = 0;

            // The two 16-bit words are taken in order, and the bytes inside each word are swapped,
            // so fl[0] is the device exponent byte.
            byte[] fl = new byte[4] { aBytes[aIndex + 1], aBytes[aIndex], aBytes[aIndex + 3], aBytes[aIndex + 2] };

            // An exponent byte of 0xFF is reserved for special states, not for numbers.
            if (fl[0] == 0xFF)
            {
                // inf, nan etc
                // revert to default bit order

                Array.Reverse(fl);
                var iDec = BitConverter.ToUInt32(fl, 0);

                // After reversal, iDec holds fl[0] in its low byte. The case constants are
                // compared against this value.
                switch (iDec)
                {
                    case 0xFF7FFFFF:
                        return MSPFloatStateEnum.positiveINF;
                    case 0xFFFFFFFF:
                        return MSPFloatStateEnum.negativeINF;
                }

                // For an error, fl[0] and fl[1] are combined into a 16-bit error code.
                if ((iDec & 0xFFFF0000) == 0xFF010000) // FF01xxxx
                {
                    aStateDetails = (uint)(fl[1] * 256 + fl[0]);
                    return MSPFloatStateEnum.error;
                }

                return MSPFloatStateEnum.naN;
            }

            // The device exponent is offset by one from IEEE. Zero is left as it is, so a zero
            // exponent stays zero.
            if (fl[0] != 0)
                fl[0]--;

            // BitArray numbers bits from bit 0 of fl[0]. Bit 15 is the top bit of fl[1], and bit 0
            // is the exponent's LSB. This step moves the device sign out of bit 15 and puts the
            // exponent LSB in its place.
            var bf = new BitArray(fl);
            var signBit = bf[15];
            bf.Set(15, bf[0]);
            bf.CopyTo(fl, 0);

            // The rest of the exponent shifts right, and the saved sign goes into the IEEE top
            // bit.
            fl[0] = (byte)(fl[0] >> 1);
            fl[0] = (byte)(fl[0] & 0x7F);
            if (signBit)
                fl[0] = (byte)(fl[0] | 0x80);

            // Reverses the array into the little-endian order that BitConverter expects on x86.
            Array.Reverse(fl);
            aValue = BitConverter.ToSingle(fl, 0);

            return MSPFloatStateEnum.value;
        }

        public static FloatFromMsp MSPBytesToFloat(byte[] bytes, int index)
        {
            var floatFromMsp = new FloatFromMsp();
            floatFromMsp.State = MSPBytesToFloat(bytes, index, out var value, out var stateDetails);
            floatFromMsp.Value = value;
            floatFromMsp.StateDetails = stateDetails;

            return floatFromMsp;
        }

        /// <summary>
        /// MSP430 floats are reversed, first MSB in MSP is LSB in PC, so write it to PC float "backward", also 1 byte is state byte in MSP. 
        /// </summary>
        /// <param name="aValue"></param>
        /// <param name="aBytes"></param>
        /// <param name="aIndex"></param>
        public static void FloatToMSPBytes(float aValue, byte[] aBytes, int aIndex)
        {
            byte[] fl = BitConverter.GetBytes(aValue);
            // The array is now big-endian: fl[0] is the sign plus the high 7 exponent bits.
            Array.Reverse(fl);
            bool signBit = (fl[0] & 0x80) == 0x80;

            // The bit steps below undo those in MSPBytesToFloat. The exponent is moved into a
            // whole byte, the sign goes to bit 15, and the exponent LSB goes to bit 0.
            fl[0] = (byte)(fl[0] << 1);

            var bf = new BitArray(fl);
            bf.Set(0, bf[15]);
            bf.Set(15, signBit);

            bf.CopyTo(fl, 0);

            // The exponent is raised by one to suit the device, except when it is already 255.
            // This means an IEEE Inf/NaN exponent stays 0xFF and is read back as a special state.
            if (fl[0] < 255)
                fl[0]++;

            // The byte pairs are swapped to match the word layout read by MSPBytesToFloat.
            aBytes[aIndex] = fl[1];
            aBytes[aIndex + 1] = fl[0];
            aBytes[aIndex + 2] = fl[3];
            aBytes[aIndex + 3] = fl[2];
        }

        /// <summary>
        /// Convert 4 bytes to float. The highest byte 0xFF marks infinity, error or mark instead of a value.
        /// </summary>
        /// <param name="aBytes"></param>
        /// <param name="aIndex"></param>
        /// <param name="aValue"></param>
        /// <param name="aStateDetails"></param>
        /// <returns></returns>
        public static FloatStateEnum BytesToFloat(byte[] aBytes, int aIndex, out float aValue, out uint aStateDetails)
        {
            aValue = 0;
            aStateDetails = 0;

            // This layout is plain little-endian IEEE, so aIndex+3 is the sign/exponent byte. Any
            // value with 0xFF there is treated as a state, never as a number.
            if (aBytes[aIndex + 3] == 0xFF) // unvalid or error
            {
                var iDec = BitConverter.ToUInt32(aBytes, aIndex);
                switch (iDec)
                {
                    case 0xFF7FFFFF:
                        return FloatStateEnum.positiveINF;
                    case 0xFFFFFFFF:
                        return FloatStateEnum.negativeINF;
                }

                // For an error, the low byte is the error code. Any other 0xFF pattern is a mark,
                // and its id is taken from the third byte.
                if ((iDec & 0xFFFF0000) == 0xFF810000) // FF81xxxx
                {
                    aStateDetails = aBytes[aIndex];
                    return FloatStateEnum.error;
                }

                aStateDetails = aBytes[aIndex + 2];
                return FloatStateEnum.mark;
            }

            aValue = BitConverter.ToSingle(aBytes, aIndex);
            return FloatStateEnum.value;
        }

        /// <summary>
        /// This round-trips through bytes so that a float that has already been decoded can be
        /// checked for state patterns.
        /// </summary>
        public static FloatStateEnum IsFloatCorrect(float value, out uint aStateDetails)
        {
            return Numerics.BytesToFloat(BitConverter.GetBytes(value), 0, out _, out aStateDetails);
        }

        #region Bit manipulation
        /// <summary>
        /// Gets the value of a single bit using a bit mask.
        /// </summary>
        /// <param name="aValue">byte</param>
        /// <param name="aBit">bit index from interval <0,7></param>
        /// <returns></returns>
        public static bool GetBit(byte aValue, int aBit)
        {
            if (aBit < 0 | aBit > 7)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionBitIndexOutOfRange);
            }

            // Any non-zero masked value converts to true.
            return Convert.ToBoolean(aValue & (1 << aBit));
        }

        /// <summary>
        /// Gets the value of a single bit using a bit mask.
        /// </summary>
        /// <param name="aValue">ushort</param>
        /// <param name="aBit">bit index from interval <0,15></param>
        /// <returns></returns>
        public static bool GetBit(ushort aValue, int aBit)
        {
            if (aBit < 0 | aBit > 15)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionBitIndexOutOfRange);
            }

            return Convert.ToBoolean(aValue & (1 << aBit));
        }

        /// <summary>
        /// Gets the value of a single bit using a bit mask.
        ///  </summary>
        /// <param name="aValue">uint</param>
        /// <param name="aBit">bit index from interval <0,31></param>
        /// <returns></returns>
        public static bool GetBit(uint aValue, int aBit)
        {
            if (aBit < 0 | aBit > 31)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionBitIndexOutOfRange);
            }

            // 1 << 31 is negative as an int, but the & with the uint promotes to long, so bit 31
            // is still tested correctly.
            return Convert.ToBoolean(aValue & (1 << aBit));
        }

        /// <summary>
        /// Sets the value of a single bit using a bit mask.
        /// </summary>
        /// <param name="aSource">value to change</param>
        /// <param name="aBit">bit to change</param>
        /// <param name="aValue">1/0</param>
        public static void SetBit(ref byte aSource, int aBit, bool aValue = true)
        {
            if (aBit < 0 | aBit > 7)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionBitIndexOutOfRange);
            }

            // mask: 0000100 for aBit = 2
            var ui8Mask = (byte)(1 << aBit); // mask: 0000100 for aBit = 2
            // and change bit on given position  
            aSource = (byte)(aSource & ~ui8Mask);

            if (aValue)
            {
                aSource = (byte)(aSource | ui8Mask);
            }
        }

        /// <summary>
        /// Sets the value of a single bit using a bit mask.
        /// </summary>
        /// <param name="aSource">value to change</param>
        /// <param name="aBit">bit to change</param>
        /// <param name="aValue">1/0</param>
        public static void SetBit(ref uint aSource, int aBit, bool aValue = true)
        {
            if (aBit < 0 | aBit > 31)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionBitIndexOutOfRange);
            }

            // mask: 000...100 for aBit = 2
            var ui32Mask = (uint)(1 << aBit); // mask: 000...100 for aBit = 2 

            aSource = aSource & ~ui32Mask; // and change bit on given position  
            if (aValue)
            {
                aSource = aSource | ui32Mask;
            }
        }
        #endregion

        #region Octopus IP Addresses Handling
        /// <summary>
        /// Returns count of host bits from netmask IP address (for example 255.255.255.0 is converted to 8). Works only with correct IPs,
        /// no validation.
        /// </summary>
        /// <param name="aAddress">input valid IP address</param>
        /// <returns>sunetmask</returns>
        public static byte NetMaskIPToHostByte(IPAddress aAddress)
        {
            // The loop counts the leading one bits, from the MSB of byte 0 down to the LSB of byte
            // 3, and stops at the first zero. It is only meaningful for contiguous IPv4 masks.
            byte i = 0; // netmask length (1-32)
            int iB = 31; // index of bit in byte to check

            byte[] aBytes = aAddress.GetAddressBytes(); //  get bytes of netmask "255.255.255.0"

            // count leading one bits of the netmask
            for (; i < 4 * 8 && iB >= 0 && GetBit(aBytes[i / 8], (iB % 8)); i++, iB--)
            { }

            return (byte)(32 - i); // output 8 for 255.255.255.0
        }

        /// <summary>
        /// Returns count of host bits from netmask IP address (for example 255.255.255.0 is converted to 8). Works only with correct IPs,
        /// no validation.
        /// </summary>
        /// <param name="aAddress">input valid IP address</param>
        /// <returns>string - sunetmask</returns>
        public static byte NetMaskIPToHostByte(string aAddress)
        {
            return (NetMaskIPToHostByte(IPAddress.Parse(aAddress)));
        }

        /// <summary>
        /// Convert subnetmask from int to IP address like 255.255.255.0.
        /// </summary>
        /// <param name="aNetMaskByte">sunetmask</param>
        /// <returns>string - IP address</returns>
        public static IPAddress NetMaskHostByteToIP(byte aNetMaskByte)
        {
            // Zero host bits means an all-ones mask, which the loop would also produce. Values
            // above 32 make the loop bound negative, so the result is 0.0.0.0.
            if (aNetMaskByte == 0) //	if (255.255.255.255) iNetMaskByte will be 0 => don't touch the IP address
            {
                return new IPAddress(new byte[4] { 255, 255, 255, 255 });
            }
            else
            {
                byte[] aBytes = new byte[4];
                // they are 1 in netmask -> we must take 'x' longest bits in IP. 
                // After 'for' cycle, if sNetMaskHostByte = 8 -> 11111111.11111111.11111111.00000000
                // Set 1 to aBytes[] from left.

                int i = 0;           // bytes counter
                int iB = 31;         // for bit manipulations position from last

                // Sets 32 - host bits leading ones. For 8 this is 24 bits, giving 255.255.255.0.
                for (int iNetworkBits = 32 - aNetMaskByte; i < iNetworkBits && iB >= 0; i++, iB--)
                {
                    SetBit(ref aBytes[i / 8], (iB % 8), true); // bits are set from the left
                }

                return new IPAddress(aBytes);
            }
        }

        /// <summary>
        /// Convert subnetmask from int to IP address like 255.255.255.0.
        /// </summary>
        /// <param name="aNetMaskByte">sunetmask</param>
        /// <returns>string - IP address</returns>
        public static string NetMaskHostByteToIPString(byte aNetMaskByte)
        {
            return NetMaskHostByteToIP(aNetMaskByte).ToString();
        }

        /// <summary>
        /// Returns broadcast address from given IP address and netmask.
        /// </summary>
        /// <param name="aIP">IP address.</param>
        /// <param name="aMask">Mask.</param>
        /// <returns></returns>
        public static string BroadcastAddress(string aIP, string aMask)
        {
            // Only the IP is checked for four parts. A mask with fewer parts throws
            // IndexOutOfRangeException, and non-numeric parts throw FormatException.
            var sIpMembers = aIP.Split(StrConst.FixIPAddressSeparator[0]);
            var sMaskMembers = aMask.Split(StrConst.FixIPAddressSeparator[0]);

            if (sIpMembers.Length != 4)
            {
                return string.Empty;
            }

            var iMembers = new byte[4];
            // broadcast adress = /OR/ 
            for (var i = 0; i < 4; i++)
            {
                iMembers[i] = (byte)(int.Parse(sIpMembers[i]) | ~int.Parse(sMaskMembers[i]));
            }

            return
                iMembers[0] + StrConst.FixIPAddressSeparator + iMembers[1] + StrConst.FixIPAddressSeparator + iMembers[2] + StrConst.FixIPAddressSeparator +
                iMembers[3];
        }

        /// <summary>
        /// Checks whether address is localhost (f.e. 127.0.0.5). 
        /// </summary>
        /// <param name="aAddress">Address to check.</param>
        /// <returns>Is it or not?</returns>
        public static bool IsLocalhostAddress(string aAddress)
        {
            var sIpMembers = aAddress.Split(StrConst.FixIPAddressSeparator[0]);
            // Only the first octet is compared as text, so "0127.0.0.1" does not match.
            return (sIpMembers[0] == StrConst.FixIPAddressLocalHostByte);
        }

        /// <summary>
        /// Checks whether the first byte of the IP address is greater than 253.
        /// </summary>
        /// <param name="aAddress">IP address.</param>
        /// <returns></returns>
        public static bool IsAddressInPermittedClass(string aAddress)
        {
            var sIpMembers = aAddress.Split(StrConst.FixIPAddressSeparator[0]);
            // This is true only for a first octet of 254 or 255.
            return (int.Parse(sIpMembers[0]) > 253);
        }
        #endregion

        public static string GetDecimalsAsString(byte decimals)
        {
            // 0 gives "0", and 3 gives "0.000". This is a format string with the given number of
            // decimals.
            var sFormat = StrConst.FixZero;
            if (decimals > 0)
            {
                sFormat += StrConst.FixDot;
                byte i = 0;
                do
                {
                    i++;
                    sFormat += StrConst.FixZero;
                } while (i != decimals);
            }

            return sFormat;
        }
    }
}
