/*
 * Turns a bound value's text into a BitmapImage loaded from that absolute URI, for icons shown
 * through WPF bindings. ConvertBack throws, so the binding only works one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WatchdogLib.src.Windows.Controls;

public class ConvertJiraIconValuePath : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var s = value.ToString();
        var image = new System.Windows.Media.Imaging.BitmapImage();
        image.BeginInit();
        // A relative or malformed string makes the Uri constructor throw.
        image.UriSource = new Uri(s, UriKind.Absolute);
        image.EndInit();
        return image;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
