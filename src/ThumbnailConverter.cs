using System;
using System.Globalization;
using System.Windows.Data;

namespace PrivateCamera
{
    /// <summary>
    /// Turns a stored thumbnail's file name into its decrypted picture.
    /// </summary>
    public class ThumbnailConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Helper.ReadPicture(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
