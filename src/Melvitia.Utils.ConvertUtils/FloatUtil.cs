/*
 * Defines the result states returned by the float decoders in Numerics, and a holder that pairs a
 * decoded MSP430 float with its state and detail code.
 */
using Melvitia.Utils.ConvertUtils.Constants;

namespace Melvitia.Utils.ConvertUtils
{
    public enum FloatStateEnum
    {
        value,
        positiveINF,
        negativeINF,
        naN,
        error,
        mark
    }

    public enum MSPFloatStateEnum
    {
        value,
        positiveINF,
        negativeINF,
        naN,
        error,
        mark,
    }

    public class FloatFromMsp
    {
        public float Value { get; set; }
        public MSPFloatStateEnum State { get; set; }
        public uint StateDetails { get; set; }
        public FloatFromMsp()
        {

        }
    }
}
