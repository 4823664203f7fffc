/*
 * Loads an image from the address in the bound value and returns it as a stream-backed
 * `ImageSource`. If the first download fails, it falls back to a fixed default image. If that
 * download also fails, it returns null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using Xamarin.Forms;

namespace GarmeNix.Converters
{
    public class ImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// One `WebClient` is shared by every instance and every call. Each download blocks the
        /// calling thread until it finishes.
        /// </summary>
        private static WebClient Client = new WebClient();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            try
            {
                byte[] byteArray = Client.DownloadData(value.ToString());
                // The downloaded bytes are captured, so each stream the factory opens reads the
                // same in-memory data.
                return ImageSource.FromStream(() => new MemoryStream(byteArray));
            }
            catch (Exception)
            {
                // The fallback uses its own try block, so a failure here returns null instead of
                // an exception.
                try
                {
                    byte[] byteArray = Client.DownloadData("https://media.example/images/deliverydefault.png");
                    return ImageSource.FromStream(() => new MemoryStream(byteArray));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
