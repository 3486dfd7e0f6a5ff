/*
 * Builds one horizontal row for a channel: a bold "CH n" label, then a fixed-size rounded cell for
 * each day. Each cell shows the day's State name and is filled from ARGB text that StateColor
 * picks and a BrushConverter turns into a brush.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QSearch_RecordData;

namespace HealthCheck
{
    /// <summary>
    /// One channel's row of RecData: "CH n", then one cell per day, coloured by the day's record
    /// state and named after it as the legend is, with the date as tooltip.
    /// </summary>
    public class Bar : StackPanel
    {
        public Bar(int channel, SortedDictionary<DateTime, DailyRecords> days)
        {
            BrushConverter BrushConvert = new BrushConverter();
            Orientation = Orientation.Horizontal;
            Margin      = new Thickness(5, 2, 5, 2);

            TextBlock txtCh = new TextBlock();
            txtCh.Text              = "CH " + channel;
            txtCh.Width             = 50;
            txtCh.FontWeight        = FontWeights.Bold;
            txtCh.VerticalAlignment = VerticalAlignment.Center;
            Children.Add(txtCh);

            // SortedDictionary enumerates by ascending DateTime key, so the cells run from the
            // oldest day on the left to the newest on the right; an empty dictionary leaves the
            // row with only its label.
            foreach (var day in days)
            {
                TextBlock txtState = new TextBlock();
                txtState.Text                = day.Value.State.ToString();
                txtState.HorizontalAlignment = HorizontalAlignment.Center;

                Border border = new Border();
                border.Width        = 100;
                border.Height       = 24;
                border.Margin       = new Thickness(1);
                border.Padding      = new Thickness(3);
                border.CornerRadius = new CornerRadius(3);
                border.Background   = (Brush)BrushConvert.ConvertFrom(StateColor(day.Value.State));
                border.ToolTip      = day.Key.ToString("yyyy/MM/dd");
                border.Child        = txtState;
                Children.Add(border);
            }
        }

        /// <summary>
        /// Returns ARGB text for BrushConverter. Total, Partial and Ongoing each get their own
        /// value, and any other state, present or added later, falls to the default.
        /// </summary>
        private static string StateColor(RecordStates state)
        {
            switch (state)
            {
                case RecordStates.Total:
                    return "#FF00C000";

                case RecordStates.Partial:
                    return "#FFF0C000";

                case RecordStates.Ongoing:
                    return "#FF6495ED";

                default:
                    return "#FFC8C8C8";
            }
        }
    }
}
