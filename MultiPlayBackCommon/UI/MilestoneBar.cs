/*
 * Draws a timeline in which mid width is the cursor time and the whole width spans the zoom
 * duration, and turns mouse drags into changes of the bound data. Each render paints recorded
 * ranges in the lower half, a time grid, any selection and the red cursor line with its time. A
 * plain drag moves the cursor time opposite to the mouse, so the content follows the pointer; a
 * drag with Ctrl held sets the selection. A move with no drag asks the owner for a thumbnail to
 * show as a tooltip. Any PropertyChanged from the DataContext posts a redraw.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MultiPlayBackCommon.Define;

namespace MultiPlayBackCommon.UI
{
    /// <summary>
    /// A timeline bar. The cursor (CurrentDateTime of the IMilestoneData DataContext) sits at mid
    /// width and the width spans ShowDuration. A drag moves the time under the cursor; a drag with
    /// Ctrl held marks the selection instead. Recorded ranges, the selection and the cursor are
    /// drawn again whenever the DataContext changes.
    /// </summary>
    public class MilestoneBar : FrameworkElement
    {
        public delegate void MilestoneEventHandler(object sender);
        /// <summary>
        /// The handler fills thumbnail with a file path, or leaves it empty to get a plain time
        /// tooltip.
        /// </summary>
        public delegate void MousePositionDateTimeHandler(object sender, DateTime datetime, out string thumbnail);

        public event MilestoneEventHandler OnCurrentDateTimeChange;
        public event MilestoneEventHandler OnDragBegin;
        public event MilestoneEventHandler OnDragEnd;
        public event MousePositionDateTimeHandler OnMousePositionDateTime;

        /// <summary>
        /// At most one of these is set per press, chosen by Ctrl at button down; both are cleared
        /// on release.
        /// </summary>
        private bool m_IsDragging = false;
        private bool m_IsSelecting = false;
        private Point m_DragPoint;
        /// <summary>
        /// The cursor time at button down. Drag offsets are measured from it, not summed move by
        /// move, so rounding does not build up.
        /// </summary>
        private DateTime m_DragDateTime;

        public MilestoneBar()
        {
            DataContextChanged += MilestoneBar_DataContextChanged;
        }

        private IMilestoneData Data
        {
            get { return DataContext as IMilestoneData; }
        }

        void MilestoneBar_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribe the old context so it stops redrawing this bar after being replaced.
            if (e.OldValue is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)e.OldValue).PropertyChanged -= Data_PropertyChanged;
            }
            if (e.NewValue is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)e.NewValue).PropertyChanged += Data_PropertyChanged;
            }
            InvalidateVisual();
        }

        /// <summary>
        /// Workers write the data from their own threads, so the redraw is posted to the UI thread.
        /// </summary>
        void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        /// <summary>
        /// Mid width is CurrentDateTime; each pixel is ShowDuration / ActualWidth.
        /// </summary>
        public DateTime GetDateTimeFromPos(Point p)
        {
            var data = Data;
            if (data == null || ActualWidth <= 0)
            {
                return DateTime.MinValue;
            }
            // With width 600 and a five-minute span, X 450 is 150 pixels right of centre, a
            // quarter of the span, so the result is the cursor plus 75 seconds. Zero width returns
            // MinValue instead.
            return data.CurrentDateTime.AddTicks((long)((p.X - ActualWidth / 2) / ActualWidth * data.ShowDuration.Ticks));
        }

        private double GetPosFromDateTime(IMilestoneData data, DateTime time)
        {
            // The inverse of GetDateTimeFromPos: at width 600 and five minutes, cursor plus 75
            // seconds lands at X 450.
            return ActualWidth / 2 + (double)(time - data.CurrentDateTime).Ticks / data.ShowDuration.Ticks * ActualWidth;
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, ActualWidth, ActualHeight));

            var data = Data;
            // Every position below divides by the span, so a zero span draws only the black
            // background.
            if (data == null || data.ShowDuration.Ticks <= 0)
            {
                return;
            }

            try
            {
                // Recorded ranges, one row per channel key.
                var keys = data.TotalDeviceData.Keys.ToArray();
                // The lower half is split evenly: height 40 and two keys give rows 10 high at y 20
                // and 30.
                double row = keys.Length > 0 ? ActualHeight / 2 / keys.Length : 0;
                for (int i = 0; i < keys.Length; i++)
                {
                    foreach (var range in data.TotalDeviceData[keys[i]].ToArray())
                    {
                        double x1 = Math.Max(0, GetPosFromDateTime(data, range.Begin));
                        double x2 = Math.Min(ActualWidth, GetPosFromDateTime(data, range.End));
                        if (x2 > x1)
                        {
                            dc.DrawRectangle(Brushes.ForestGreen, null, new Rect(x1, ActualHeight / 2 + i * row, x2 - x1, row));
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // A worker changed the ranges while they were drawn; the next change redraws.
            }

            // Time grid: ten steps across the shown duration.
            Pen grid = new Pen(Brushes.Gray, 1);
            var typeface = new Typeface("Arial");
            TimeSpan step = TimeSpan.FromTicks(data.ShowDuration.Ticks / 10);
            DateTime first = GetDateTimeFromPos(new Point(0, 0));
            // Rounds the left edge down to a multiple of the step and adds one step, e.g. a
            // 30-second step and a left edge at 12:01:47 put the first line at 12:02:00.
            DateTime tick = new DateTime(first.Ticks - first.Ticks % step.Ticks).Add(step);
            for (; tick < first.Add(data.ShowDuration); tick = tick.Add(step))
            {
                double x = GetPosFromDateTime(data, tick);
                dc.DrawLine(grid, new Point(x, ActualHeight / 2 - 4), new Point(x, ActualHeight / 2));
                dc.DrawText(new FormattedText(tick.ToString("HH:mm", DateTimeFormatInfo.InvariantInfo), CultureInfo.InvariantCulture,
                    FlowDirection.LeftToRight, typeface, 9, Brushes.Gray), new Point(x + 2, 0));
            }

            // Drawn while the user is still selecting even if the data does not ask for it; an
            // empty or reversed selection draws nothing.
            if ((data.IsShowSelectRange || m_IsSelecting) && data.SelectEnd > data.SelectBegin)
            {
                double x1 = Math.Max(0, GetPosFromDateTime(data, data.SelectBegin));
                double x2 = Math.Min(ActualWidth, GetPosFromDateTime(data, data.SelectEnd));
                if (x2 > x1)
                {
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(80, 0, 120, 255)), null, new Rect(x1, 0, x2 - x1, ActualHeight));
                }
            }

            dc.DrawLine(new Pen(Brushes.Red, 2), new Point(ActualWidth / 2, 0), new Point(ActualWidth / 2, ActualHeight));
            dc.DrawText(new FormattedText(data.CurrentDateTime.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, typeface, 10, Brushes.White), new Point(ActualWidth / 2 + 4, ActualHeight / 2 - 12));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var data = Data;
            if (data == null)
            {
                return;
            }

            m_DragPoint = e.GetPosition(this);
            // Capture keeps move and up events coming when the pointer leaves the bar, so the drag
            // ends here.
            CaptureMouse();
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                m_IsSelecting = true;
                data.SelectBegin = data.SelectEnd = GetDateTimeFromPos(m_DragPoint);
            }
            else
            {
                m_IsDragging = true;
                m_DragDateTime = data.CurrentDateTime;
                data.IsDrag = true;
                if (OnDragBegin != null)
                {
                    OnDragBegin(this);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var data = Data;
            if (data == null)
            {
                return;
            }

            Point p = e.GetPosition(this);
            if (m_IsSelecting)
            {
                // Both ends come from the press point and the current point. The cursor does not
                // move while selecting, so the press time stays fixed, and ordering them keeps
                // Begin before End on a leftward drag.
                DateTime a = GetDateTimeFromPos(m_DragPoint);
                DateTime b = GetDateTimeFromPos(p);
                data.SelectBegin = a < b ? a : b;
                data.SelectEnd = a < b ? b : a;
                InvalidateVisual();
            }
            else if (m_IsDragging)
            {
                // Moving right 60 pixels on a 600-wide, five-minute bar sets the cursor 30 seconds
                // earlier than at the press.
                data.CurrentDateTime = m_DragDateTime.AddTicks(-(long)((p.X - m_DragPoint.X) / ActualWidth * data.ShowDuration.Ticks));
                InvalidateVisual();
                if (OnCurrentDateTimeChange != null)
                {
                    OnCurrentDateTimeChange(this);
                }
            }
            else if (OnMousePositionDateTime != null)
            {
                string thumbnail;
                DateTime time = GetDateTimeFromPos(p);
                OnMousePositionDateTime(this, time, out thumbnail);
                // With no path, or a path to no existing file, the tooltip falls back to the time
                // under the mouse.
                if (!String.IsNullOrEmpty(thumbnail) && File.Exists(thumbnail))
                {
                    // A relative path is resolved against the process's current directory before
                    // building the Uri.
                    ToolTip = new Image { Source = new BitmapImage(new Uri(Path.GetFullPath(thumbnail))), Width = 64, Height = 64 };
                }
                else
                {
                    ToolTip = time.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
            var data = Data;
            if (m_IsDragging && data != null)
            {
                // IsDrag is cleared only after a cursor drag; a selection never set it.
                data.IsDrag = false;
                if (OnDragEnd != null)
                {
                    OnDragEnd(this);
                }
            }
            m_IsDragging = m_IsSelecting = false;
        }
    }
}
