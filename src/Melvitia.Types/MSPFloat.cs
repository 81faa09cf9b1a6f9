/*
 * Decodes a four-byte value through Numerics.MSPBytesToFloat, keeping the state, the float and the
 * detail code side by side.
 */
using System;
using Melvitia.Types.Constants;

namespace Melvitia.Types
{
    using Utils.ConvertUtils;

    public class MSPFloat
    {
        public MSPFloatStateEnum State { get; private set; }
        public float Value { get; private set; }
        public uint StateDetail { get; private set; }

        public MSPFloat(byte[] mspFloatInArray)
        {
            if (mspFloatInArray == null)
            {
                throw new ArgumentNullException(StrConst.FixExceptionMSPFloatArray);
            }
            // Unlike FloatAndState, this takes no offset, and the array must be exactly four bytes
            // long.
            if (mspFloatInArray.Length != 4)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionMSPFloatArray, StrConst.FixExceptionMSPFloatArrayLength);
            }

            float value;
            uint detailState;
            this.State = Numerics.MSPBytesToFloat(mspFloatInArray, 0, out value, out detailState);
            this.Value = value;
            this.StateDetail = detailState;
        }
    }
}
