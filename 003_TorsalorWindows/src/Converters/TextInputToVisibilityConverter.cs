/*
 * Combines two bound flags into a Visibility: the element collapses while the user is typing or
 * when no text box is inactive, and is visible otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torsalor.Windows.Converters
{
  public class TextInputToVisibilityConverter : IMultiValueConverter
  {
    object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // values[0] is the inactive-box flag and values[1] the typing flag, and each must be a bool
      // or the result is Visible. For example, (true, false) gives Visible, while (true, true) and
      // (false, false) give Collapsed.
      if (values[0] is bool)
      {
        bool anyInactiveTextBox = (bool)values[0];

        if (values[1] is bool)
        {
          bool userIsTyping = (bool)values[1];

          if (userIsTyping || !anyInactiveTextBox)
          {
            return Visibility.Collapsed;
          }
        }
      }

      return Visibility.Visible;
    }

    object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException("This operation is not supported.");
    }
  }
}
