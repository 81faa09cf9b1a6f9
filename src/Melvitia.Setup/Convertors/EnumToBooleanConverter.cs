using System;
using System.Windows.Data;

namespace Melvitia.Setup.Convertors
{
    /** <summary>
     *  RadioButton binding helper.
     *  </summary>
     */
    public class EnumToBooleanConverter : IValueConverter
    {
        #region Nested methods
        /** <summary>
         *  Converts property value to radio button checked state.
         *  </summary>
         *  <param name="value">The value produced by the binding source.</param>
         *  <param name="targetType">The target type.</param>
         *  <param name="parameter">The converter parameter to use.</param>
         *  <param name="culture">The culture to use in the converter.</param>
         *  <returns>True if radio button is checked, false otherwise.</returns>
         */
        public object Convert(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // A null value throws. Enum.Equals is true only for a parameter of the same enum type
            // and value, so a plain string ConverterParameter never matches. Pass the enum member
            // itself.
            return value.Equals(parameter);
        }

        /** <summary>
         *  Converts radio button checked state to actual property value.
         *  </summary>
         *  <param name="value">The value produced by the binding target.</param>
         *  <param name="targetType">The target type.</param>
         *  <param name="parameter">The converter parameter to use.</param>
         *  <param name="culture">The culture to use in the converter.</param>
         *  <returns>The parameter if checked, Binding.DoNothing otherwise.</returns>
         */
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Unchecking a button returns Binding.DoNothing, so the source keeps the value written
            // by the button that was checked. Only a checked button writes back its parameter.
            if (!value.Equals(true))
            {
                return Binding.DoNothing;
            }
            else
            {
                return parameter;
            }
        }
        #endregion
    }
}
