/*
 * Plain data holder pairing a row id and name with a bitmap image.
 */
using System.Windows.Media.Imaging;

namespace EventMonitorCommon.Define
{
    public class DB_Trigger_Type
    {
        public int Rowid { get; set; }

        public string Name { get; set; }

        public BitmapImage Image { get; set; }
    }
}
