/*
 * WPF one-way converter that shows an element when a bound double is at or above Value (default
 * 99) and collapses it otherwise.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Diagnostics;

namespace PlaybackSkin.Convert
{
    public class Double2Visible : IValueConverter
    {
        public Double2Visible() { Value = 99d; }

        public double Value
        {
            get;
            set;
        }

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // An unboxing cast needs a boxed double exactly, so an int or null value throws,
                // is logged and yields Collapsed.
                double dUsedSpacePercentage = (double)value;
                if (dUsedSpacePercentage >=Value)
                {                    return Visibility.Visible;                }
            }
            catch(Exception e)
            {
                Trace.WriteLine(e.Message);
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back to the source is refused.
            throw new NotSupportedException();
        }

        #endregion
    }
}
