/*
 * Turns a bound byte array into a WPF BitmapImage read from an in-memory stream. A null value, or
 * any value that isn't a byte[], gives null, so the image shows nothing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Torsalor.Windows.Converters
{
  public sealed class BinaryImageConverter : IValueConverter
  {
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
        return null;

      byte[] data = value as byte[];

      if (data == null)
        return null;

      MemoryStream memoryStream = new MemoryStream(data);

      BitmapImage bitmap = new BitmapImage();
      bitmap.BeginInit();
      bitmap.StreamSource = memoryStream;
      bitmap.EndInit();

      return bitmap;
    }

    /// <summary>
    /// Converting an image back to bytes is not supported, so a TwoWay binding throws here.
    /// </summary>
    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException("This operation is not supported.");
    }
  }
}
