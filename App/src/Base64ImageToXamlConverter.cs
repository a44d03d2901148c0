/*
 * A WPF value converter that turns a Base64 image string, optionally led by a PNG, JPG or JPEG
 * data URI header, into a BitmapImage for binding; null or empty input gives null, and converting
 * back throws NotSupportedException.
 */
namespace App
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows.Data;

    using Microsoft.Win32;

    [ValueConversion(typeof(string), typeof(Object))]
    class Base64ImageToXamlConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            var str = value as string;
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            // The png and jpg headers are each 22 characters long and the jpeg header is 23, which
            // gives the removal counts; text with no header passes through unchanged.
            if (str.StartsWith("data:image/png;base64,"))
            {
                str = str.Remove(0, 22);
            }

            if (str.StartsWith("data:image/jpg;base64,"))
            {
                str = str.Remove(0, 22);
            }

            if (str.StartsWith("data:image/jpeg;base64,"))
            {
                str = str.Remove(0, 23);
            }

            System.Windows.Media.Imaging.BitmapImage bitmapImage =
                new System.Windows.Media.Imaging.BitmapImage();
            bitmapImage.BeginInit();
            // FromBase64String throws FormatException when the text is not valid Base64, for
            // example when a different data URI header is still in place.
            MemoryStream ms = new MemoryStream(System.Convert.FromBase64String(str));
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
