/*
 * Decodes a four-byte encoded float through Numerics.BytesToFloat into a state and a value, or
 * wraps a plain float, and formats the pair for display.
 */
using System;
using Melvitia.Types.Constants;

namespace Melvitia.Types
{
    using Melvitia.Utils.ConvertUtils;

    public class FloatAndState
    {
        public FloatStateEnum State { get; private set; }
        public float Value { get; private set; }

        public FloatAndState(byte[] floatInArray) : this(floatInArray, 0) {}


        /// <summary>
        /// Parses four byte array into FloatAndState
        /// </summary>
        public FloatAndState(byte[] floatInArray, int startIndex)
        {
            // The array must hold at least four bytes from startIndex; a longer array is accepted.
            if (floatInArray == null)
            {
                throw new ArgumentNullException(StrConst.FixExceptionFloatArray);
            }
            if (startIndex < 0)
            {
                throw new ArgumentNullException(StrConst.FixExceptionFloatArrayStartIndex, StrConst.FixExceptionFloatArrayArgNotPositive);
            }
            if (floatInArray.Length < startIndex + 4)
            {
                throw new ArgumentOutOfRangeException(StrConst.FixExceptionFloatArrayStartIndex);
            }

            float value; uint detailState;
            this.State = Numerics.BytesToFloat(floatInArray, startIndex, out value, out detailState);
            // For mark and error states, Value carries the detail code instead of a measurement.
            // The uint-to-float conversion is exact only up to 2^24.
            if (this.State == FloatStateEnum.mark || State == FloatStateEnum.error)
            {
                this.Value = detailState;
            }
            else
            {
                this.Value = value;
            }
        }

        public override string ToString()
        {
            // An error whose detail is 57 shows the localized not-available text. Other error and
            // mark states print the state name and the detail.
            if (this.State == FloatStateEnum.error && this.Value == 57.0)
            {
                return Resources.StrLocal.FixTypesFloatAndStateNA;
            }
            else if (this.State == FloatStateEnum.error || this.State == FloatStateEnum.mark)
            {
                return String.Format(StrConst.FmtFloatAndStateString, this.State, this.Value.ToString(StrConst.FixFloadAndStateStringZero));
            }

            return this.Value.ToString();
        }

        public FloatAndState(float value)
        {
            State = FloatStateEnum.value;
            Value = value;
        }
    }
}
