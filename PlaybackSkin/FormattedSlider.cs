/*
 * Slider that shows its drag tooltip as a clock time instead of a number. It treats Value as a
 * percentage of the span from StartTime to EndTime. The tooltip is the base Slider's private
 * _autoToolTip, reached by reflection. Each drag start and drag step rewrites its content after
 * the base class has set it.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PlaybackSkin
{
    public class FormattedSlider : Slider
    {
        private ToolTip _autoToolTip;

        public FormattedSlider()
        {
            StartTime = EndTime = DateTime.Now;
        }

        private string _autoToolTipFormat;
        public string AutoToolTipFormat
        {
            get { return _autoToolTipFormat; }
            set { _autoToolTipFormat = value; }
        }

        // 調整跳轉
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The Track value is copied into Value before base handling. Without a PART_Track in
            // the template, nothing changes.
            var track = this.Template.FindName("PART_Track", this) as Track;
            if (track != null)
            {
                Value = track.Value;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            // This runs after the base call, so the time text replaces the numeric content the
            // base class has just written.
            FormatAutoToolTipContent();

        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            FormatAutoToolTipContent();
        }

        private void FormatAutoToolTipContent()
        {
            // A non-empty AutoToolTipFormat only turns the time text on; its contents are never
            // used as a format.
            if (!string.IsNullOrEmpty(AutoToolTipFormat))
            {
                double ticks = (EndTime.Ticks - StartTime.Ticks);
                if (ticks > 0)
                {
                    // For example, a one-hour span is 36,000,000,000 ticks. At Value 50 this gives
                    // 18,000,000,000 ticks, so the tooltip shows StartTime plus 30 minutes.
                    ticks = ticks / 100 * Value;
                    DateTime dd = StartTime.AddTicks((long)ticks);

                    AutoToolTip.Content = dd.ToString("HH:mm:ss");
                }
                else
                {
                    AutoToolTip.Content = "";
                }
            }
        }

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

        // 自動提示內容
        private ToolTip AutoToolTip
        {
            get
            {
                if (_autoToolTip == null)
                {
                    // The field is read once and cached; while the base class has not created it
                    // yet, this returns null.
                    FieldInfo fieldInfo = typeof(Slider).GetField("_autoToolTip", BindingFlags.Instance | BindingFlags.NonPublic);
                    _autoToolTip = fieldInfo.GetValue(this) as ToolTip;
                }

                return _autoToolTip;
            }
        }


    }
}
