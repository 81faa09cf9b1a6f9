/*
 * Rescales a pressure value from one unit code to another by the ratio of their table factors.
 */
namespace Melvitia.Utils.ConvertUtils
{
    public class MultiloggerConvertPressure
    {
        private static double[] MultiloggerConstantPressure =
        {
	    1.0,
	    0.1,
	    1.0,
	    0.750061580,
	    0.029530070,
	    0.401462900,
	    0.014503770,
	    0.232060300
        };

        public static double ConvertPressure(byte oldU, byte newU, double oldV)
        {
            double oldKinstant = MultiloggerConstantPressure[oldU];
            double newKinstant = MultiloggerConstantPressure[newU];

            // Unit codes index the table, so only 0 to 7 are valid. For example, 100 converted
            // from code 0 to code 3 gives 100 × 0.75006158 / 1.0 = 75.006158.
            return oldV * (newKinstant / oldKinstant);
        }
    }
}
