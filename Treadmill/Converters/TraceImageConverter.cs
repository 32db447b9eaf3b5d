/*
 * Maps a value to a status icon for data binding: a LogData.Severities value or an integer code
 * picks a PNG file name, which is loaded as a BitmapImage from this assembly's Images folder.
 * Values with no matching case yield null, and any exception is traced and also yields null.
 * Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Ralvinex.Tracer;
using Treadmill.Data;

namespace Treadmill.Converters
{
  class TraceImageConverter : IValueConverter
  {
    public object Convert(
      object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        string filename = null;

        //
        //  Define image
        //
        if (value is LogData.Severities)
        {
          switch ((LogData.Severities)value)
          {
            case LogData.Severities.Error: filename = "cancel.png"; break;
            case LogData.Severities.Warning: filename = "error.png"; break;
            case LogData.Severities.Info: filename = "information.png"; break;
            case LogData.Severities.Success: filename = "accept.png"; break;
          }
        }
        else
        {
          // Anything that is not a Severities is unboxed as int, so a value of another type, such
          // as a long or null, throws and ends in the catch below with a null result.
          switch ((int)value)
          {
            case 1: filename = "information.png"; break;
            case 2: filename = "error.png"; break;
            case 4: filename = "cancel.png"; break;
          }
        }
        if (filename == null) return null;
        // The images are resources of this assembly, loaded by pack URI like ScriptLogsViewModel's.
        return new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + $";component/Images/{filename}"));
      }
      catch (Exception ex)
      {
        TraceX.TraceError("failed to convert image: " + ex.Message);
        return null;
      }
    }

    public object ConvertBack(
      object value, Type targetType, object parameter, CultureInfo culture)
    { throw new NotSupportedException(); }
  }
}
