/*
 * Maps a bool to -1.0 for true, and to 1.0 for false or any value that isn't a bool, and maps it
 * back again.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torsalor.Windows.Converters
{
  internal class BooleanToDoubleConverter : IValueConverter
  {
    public const double TrueValue = -1.0;
    public const double FalseValue = 1.0;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is bool)
      {
        bool convert = (bool)value;
        return convert ? TrueValue : FalseValue;
      }

      return FalseValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is double)
      {
        double convert = (double)value;

        // Only an exact -1.0 maps back to true. For example, 1.0 or 0.5 gives false, as does any
        // value that isn't a double.
        return convert == TrueValue;
      }

      return false;
    }
  }
}
