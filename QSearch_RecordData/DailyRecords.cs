using System;
using System.Collections.Generic;
using System.Linq;
using QRecordService.Define;

namespace QSearch_RecordData
{
    public enum RecordStates
    {
        Partial,
        Total,
        Ongoing,
        Empty
    }

    /// <summary>
    /// The ranges a record server recorded for one channel on one day.
    /// </summary>
    public class DailyRecords
    {
        public DateTime Day { get; private set; }

        public List<CQRecordRange> Records { get; private set; }

        public DailyRecords(DateTime day)
        {
            Day = day.Date;
            Records = new List<CQRecordRange>();
        }

        /// <summary>
        /// Empty without a range, Total when the ranges cover all 24 hours of the day, Ongoing
        /// for today when it has ranges, else Partial.
        /// </summary>
        public RecordStates State
        {
            get
            {
                if (Records.Count == 0) return RecordStates.Empty;

                DateTime covered = Day;
                foreach (CQRecordRange range in Records.OrderBy(r => r.Begin))
                {
                    if (range.Begin > covered) break;
                    if (range.End > covered) covered = range.End;
                }
                if (covered >= Day.AddDays(1)) return RecordStates.Total;

                if (Day == DateTime.Today) return RecordStates.Ongoing;
                return RecordStates.Partial;
            }
        }
    }
}
