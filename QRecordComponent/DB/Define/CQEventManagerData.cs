/*
 * Holds one event entry with its time, name, three image paths and URL, and renders a short text
 * form for logging.
 */
using System;
using System.Text;

namespace QRecordComponent.DB.Define
{
    public class CQEventManagerData
    {
        public int Key { get; set; }

        public string Name { get; set; }

        public DateTime Time { get; set; }

        public string ImageL { get; set; }

        public string ImageM { get; set; }

        public string ImageS { get; set; }

        public string URL { get; set; }

        public bool CanDelete { get; set; }

        /// <summary>
        /// Strings start empty and Time starts at the moment of creation, so a new entry has no
        /// null text. Key stays 0 and CanDelete stays false.
        /// </summary>
        public CQEventManagerData()
        {
            this.Time = DateTime.Now;
            this.Name = "";
            this.ImageL = "";
            this.ImageM = "";
            this.ImageS = "";
            this.URL = "";
        }

        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append("Key: " + this.Key);
            strBuilder.Append(" Name:" + this.Name);
            // Invariant culture keeps the date separators fixed whatever the machine locale, and
            // the time shows four fractional-second digits.
            strBuilder.Append(" Time:" + this.Time.ToString("yyyy/MM/dd HH:mm:ss.ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo));
            strBuilder.Append(" ImageL:" + this.ImageL);
            strBuilder.Append(" CanDelete:" + this.CanDelete);

            return strBuilder.ToString();
        }
    }
}
