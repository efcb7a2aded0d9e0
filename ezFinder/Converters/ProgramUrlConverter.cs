/*
 * Turns the path of an existing file into a frozen BitmapImage for binding; a non-string value, a
 * missing file or a load failure yields null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;




namespace ezFinder.Converters
{
    public class ProgramUrlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Resolve icon path
            if (value is string icoPath && File.Exists(icoPath))
            {
                // Return a cached bitmap that allows deletes from another process
                try
                {
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = new Uri(icoPath, UriKind.Absolute);
                    // OnLoad reads the whole image during EndInit, so the file is not held open
                    // afterwards.
                    bmp.CacheOption = BitmapCacheOption.OnLoad; // (close icoPath stream then free)
                    bmp.EndInit();
                    // Freezing makes the bitmap read-only and usable from threads other than the
                    // one that created it.
                    bmp.Freeze();
                    return bmp;
                }
                catch (Exception e)
                {
                }
            }
            

            return null; // cannot resolve
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
}
