/*
 * WPF converter that mirrors an integer within Min..Max as Max - v + Min. With the defaults 12 and
 * 2, 3 becomes 11 and 12 becomes 2.
 */
using System;
using System.Windows.Data;
using System.Diagnostics;

namespace PlaybackSkin.Convert
{
    public class Int2ReverseInt : IValueConverter
    {
        public Int2ReverseInt() { Max = 12; Min=2;}
        public int Min { get; set; }
        public int Max { get; set; }

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A value that is not a boxed int throws, is logged, and the conversion returns 0.
                int iValueNew = (int)value;
                return Max - iValueNew + Min; 
            }
            catch(Exception)
            {
                Trace.WriteLine("123");
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value arrives as a boxed double and is truncated. Max - (v - Min) is the same
            // mirror, so converting back restores the original.
            int iValue = (int)(double)value;
            return Max - (iValue - Min);
        }

        #endregion
    }
}
