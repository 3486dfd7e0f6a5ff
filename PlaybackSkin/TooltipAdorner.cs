/*
 * Adorner that hosts one FrameworkElement as its only visual and logical child. The child is
 * centred below the adorned element (Horizontal) or to its right (Vertical) and pushed back inside
 * the visual parent's bounds. The adorned element's TranslateTransform is used as its position
 * within that parent. Measuring reports the adorned element's size, so the child can overhang the
 * adorner.
 */
using System.Collections;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace PlaybackSkin
{
    class TooltipAdorner : Adorner
    {
        public FrameworkElement m_Child;
        public Orientation Orientation { get; set; }
        public TooltipAdorner(UIElement element, FrameworkElement child)
            : base(element)
        {
            m_Child = child;
            // The child is registered as both logical and visual child, to match the child count
            // and lookups overridden below.
            AddLogicalChild(child);
            AddVisualChild(child);
            Orientation = Orientation.Horizontal;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            if (parent != null)
            {
                FrameworkElement element = parent as FrameworkElement;
                TranslateTransform tt = AdornedElement.RenderTransform as TranslateTransform;
                // Without a TranslateTransform on the adorned element, the child is not arranged
                // in this pass.
                if (tt != null)
                {
                    double offset;
                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            // offset is half the child's excess width. Arranging at -offset
                            // centres the child on the adorner; e.g. a child 100 wide on an
                            // adorner 20 wide gives 40.
                            offset = m_Child.ActualWidth - ActualWidth;
                            offset /= 2;
                            if (tt.X <= offset)
                            {
                                // This reduces offset to tt.X, so the child's left edge lands at x
                                // = 0 of the parent. With tt.X = 10 in the example, the child is
                                // arranged at -10.
                                offset -= (offset - tt.X);
                            }
                            else if ((tt.X + ActualWidth + offset) >= element.ActualWidth)
                            {
                                Trace.WriteLine(tt.X + ActualWidth + offset);
                                // The right-side overflow is added to offset, which moves the
                                // child left until its right edge equals the parent's ActualWidth.
                                offset += (tt.X + ActualWidth + offset - element.ActualWidth);
                            }
                            m_Child.Arrange(new Rect(-offset, ActualHeight, m_Child.ActualWidth, m_Child.ActualHeight));
                            break;
                        case Orientation.Vertical:
                            // The same clamping, applied along Y against the parent's height, with
                            // the child placed to the right of the adorner.
                            offset = m_Child.ActualHeight - ActualHeight;
                            offset /= 2;
                            if (tt.Y <= offset)
                            {
                                offset -= (offset - tt.Y);
                            }
                            else if ((tt.Y + ActualHeight + offset) >= element.ActualHeight)
                            {
                                offset += (tt.Y + ActualHeight + offset - element.ActualHeight);
                            }
                            m_Child.Arrange(new Rect(ActualWidth, -offset, m_Child.ActualWidth, m_Child.ActualHeight));
                            break;
                    }
                }
            }
            else
            {
                // With no visual parent, the child is only centred below the adorner, without
                // clamping.
                double offset = m_Child.ActualWidth - ActualWidth;
                offset /= 2;
                m_Child.Arrange(new Rect(-offset, ActualHeight, m_Child.ActualWidth, m_Child.ActualHeight));
            }
            return finalSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            m_Child.Measure(constraint);
            // The child's own desired size is not included in the adorner's size.
            return AdornedElement.RenderSize;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                // Exactly one child, matching GetVisualChild, which returns m_Child for any index.
                return 1;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_Child;
        }

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get
            {
                ArrayList list = new ArrayList() { m_Child };
                return list.GetEnumerator();
            }
        }


        public UIElement Child
        {
            get { return m_Child; }
        }
    }
}
