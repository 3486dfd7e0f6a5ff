/*
 * SeekBar1 subclass that, after the base Caulate, sets the thumb tip to a clock time. The time is
 * Value percent of the way from StartTime to EndTime, and the range defaults to the next hour from
 * construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PlaybackSkin
{
    // 顯示時間提示的拖曳列
    public class TooltipSlider1 : SeekBar1
    {
        public DateTime StartTime
        {
            get;
            set;
        }

        public DateTime EndTime
        {
            get;
            set;
        }

        public TooltipSlider1()
        {
            StartTime = DateTime.Now.ToLocalTime();
            EndTime = DateTime.Now.ToLocalTime().AddHours(1);
        }


        protected override void Caulate(Point data)
        {
            base.Caulate(data);
            double ticks = (EndTime.Ticks - StartTime.Ticks);
            // An empty or reversed range clears the tip instead of showing a time.
            if (ticks > 0)
            {
                // For example, at Value 25 over the default hour, the tip shows StartTime plus 15
                // minutes.
                ticks = ticks / 100 * Value;
                DateTime dd = StartTime.AddTicks((long)ticks);
                UpdateThumbTip(dd.ToString("HH:mm:ss"));
            }
            else
            {
                UpdateThumbTip("");
            }
        }
    }
}
