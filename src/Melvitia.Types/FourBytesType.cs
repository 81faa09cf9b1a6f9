/*
 * Base for values stored as exactly four bytes, kept in Data and compared byte by byte through the
 * == and != operators.
 */
using System;
using System.Linq;
using Melvitia.Types.Constants;

namespace Melvitia.Types
{
    [Serializable]
    public abstract class FourBytesType
    {
        private byte[] data;


        /// <summary>
        /// The setter keeps the caller's array itself, so later changes to that array show through.
        /// Any length other than four is rejected.
        /// </summary>
        public byte[] Data
        {
            get { return this.data; }
            set
            {
                if (value.Length != 4)
                {
                    throw new Exception(StrConst.FixExceptionDataLength);
                }
                else
                {
                    this.data = value;
                }
            }
        }

        public FourBytesType()
        {
            this.Data = new byte[4];
        }

        /// <summary>
        /// Copies the first four bytes, so extra bytes are ignored and later changes to values do
        /// not reach this instance.
        /// </summary>
        public FourBytesType(byte[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(StrConst.FixExceptionFourBytesTypeNull);
            }
            if (values.Count() < 4)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionFourBytesDataLength);
            }
            byte[] data = new byte[4];
            data[0] = values[0];
            data[1] = values[1];
            data[2] = values[2];
            data[3] = values[3];
            this.data = data;
        }

        public static bool operator ==(FourBytesType a, FourBytesType b)
        {
            if (((Object)a == null) && ((Object)b == null))
                return true;

            if (((Object)a == null) || ((Object)b == null))
                return false;

            if (a.Data.Length == b.Data.Length)
            {
                bool equals = true;
                for (int i = 0; i < a.Data.Length && equals; equals = a.Data[i] == b.Data[i], i++) ;
                return equals;
            }
            return false;
        }

        public static bool operator !=(FourBytesType a, FourBytesType b)
        {
            if (((Object)a == null) && ((Object)b == null))
                return false;

            if (((Object)a == null) || ((Object)b == null))
                return true;

            if (a.Data.Length == b.Data.Length)
            {
                bool equals = true;
                for (int i = 0; i < a.Data.Length && equals; equals = a.Data[i] == b.Data[i], i++) ;
                return !equals;
            }
            return true;
        }

        /// <summary>
        /// Both methods defer to object and so compare references, not bytes. Two instances with
        /// equal Data are == but not Equals, and hash-based collections treat them as different
        /// keys.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            return base.Equals(obj);
        }
    }
}
