/*
 * Changes the casing of a bound string according to Case, which defaults to upper case. It works
 * one way only.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torsalor.Windows.Converters
{
  public class CaseConverter : IValueConverter
  {
    public CharacterCasing Case { get; set; }

    public CaseConverter()
    {
      Case = CharacterCasing.Upper;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A null or non-string value gives string.Empty rather than null, so the target always
      // receives text.
      string text = value as string;

      if (text != null)
      {
        switch (Case)
        {
          case CharacterCasing.Lower:
            // ToLower and ToUpper use the current thread culture, not the culture argument that
            // the binding passes in.
            return text.ToLower();
          case CharacterCasing.Normal:
            return text;
          case CharacterCasing.Upper:
            return text.ToUpper();
          default:
            return text;
        }
      }

      return string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
      throw new NotImplementedException("This operation is not supported.");
    }
  }
}
