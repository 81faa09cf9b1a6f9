using System;
using System.Windows;
using System.Windows.Data;

namespace Melvitia.Setup.Convertors
{
    /** <summary>
     *  Conditional UI element visibilit.
     *  </summary>
     */
    public class EnumToVisibleConverter : IValueConverter
    {
        #region Nested methods
        /** <summary>
         *  Converts property value to UI element visibility.
         *  </summary>
         *  <param name="value">The value produced by the binding source.</param>
         *  <param name="targetType">The target type.</param>
         *  <param name="parameter">The converter parameter to use.</param>
         *  <param name="culture">The culture to use in the converter.</param>
         *  <returns>Visible if value equals parameter, Collapsed otherwise.</returns>
         */
        public object Convert(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // A null value throws. The parameter must be of the same enum type as the value,
            // because a string with the same text is not equal to it.
            if (value.Equals(parameter))
            {
                return Visibility.Visible;
            }

            // Collapsed hides the element and also removes it from layout, so neighbouring
            // elements close the gap.
            return Visibility.Collapsed;
        }

        /** <summary>
         *  Converts checked state back to property value.
         *  </summary>
         *  <param name="value">The value produced by the binding target.</param>
         *  <param name="targetType">The target type.</param>
         *  <param name="parameter">The converter parameter to use.</param>
         *  <param name="culture">The culture to use in the converter.</param>
         *  <returns>The parameter if true, Binding.DoNothing otherwise.</returns>
         */
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // This behaves the same as the radio button converter: only true writes the parameter
            // back, and any other value leaves the source unchanged.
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
