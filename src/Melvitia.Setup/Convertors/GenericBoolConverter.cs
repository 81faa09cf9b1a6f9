using System;
using System.Windows.Data;

namespace Melvitia.Setup.Convertors
{
    /** <summary>
     *  Generic converter for true/false string based on propert value and ref. State.
     *  </summary>
     *  <seealso cref="System.Windows.Data.IValueConverter" />
     */
    public class GenericBoolConverter : IValueConverter
    {
        /** <summary>
         *  Return value for true.
         *  </summary>
         */
        public object TrueValue { get; set; }

        /** <summary>
         *  Return value for false.
         *  </summary>
         */
        public object FalseValue { get; set; }

        /** <summary>
         *  Converts a value.
         *  </summary>
         *  <param name="value">The value produced by the binding source.</param>
         *  <param name="targetType">The type of the binding target property.</param>
         *  <param name="parameter">The converter parameter to use.</param>
         *  <param name="culture">The culture to use in the converter.</param>
         *  <returns>One or another state.</returns>
         */
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool. A null value or any other type throws while
            // unboxing.
            bool isTrue = (bool)value;

            if (!isTrue)
            {
                return FalseValue;
            }
            else
            {
                return TrueValue;
            }
        }

        /** <summary>
         *  Converts a value.
         *  </summary>
         *  <param name="value">The value that is produced by the binding target.</param>
         *  <param name="targetType">The type to convert to.</param>
         *  <param name="parameter">The converter parameter to use.</param>
         *  <param name="culture">The culture to use in the converter.</param>
         *  <returns>True if it is true value, false if it is false value.</returns>
         */
        public object ConvertBack(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // The match compares ToString results, so a TrueValue of "Yes" matches a value of
            // "Yes". Anything else, including FalseValue, maps to false. A null TrueValue or null
            // value throws.
            return value.ToString() == TrueValue.ToString();
        }
    }
}
