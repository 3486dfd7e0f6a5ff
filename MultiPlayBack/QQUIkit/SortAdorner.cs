/*
 * Draws a small sort-direction triangle on a list view column header, placed just right of the
 * header's text. OnRender measures the header string with the header's own font and positions a
 * 10×5 triangle from that width and the adorned element's height. The arrow's direction is fixed
 * when the adorner is built.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Forms.Integration;

namespace QQUIkit
{
    public class SortAdorner : Adorner
    {
        /// <summary>
        /// Ascending has its flat edge at the top and point at the bottom; descending is the same
        /// triangle flipped.
        /// </summary>
        private static readonly Geometry _AscGeometry =
            Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");
        private static readonly Geometry _DescGeometry =
            Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

        /// <summary>
        /// Set only in the constructor, so showing the other direction needs a new SortAdorner.
        /// </summary>
        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir) : base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Columns narrower than 20 get no arrow at all.
            if (AdornedElement.RenderSize.Width < 20)
                return;

            GridViewColumnHeader headerBar = AdornedElement as GridViewColumnHeader;
            if (headerBar != null)
            {
                var text = headerBar.Column.Header as string;
                var typeface = new Typeface(new FontFamily(headerBar.FontFamily.Source), headerBar.FontStyle, headerBar.FontWeight, headerBar.FontStretch);
                var formattedText = new FormattedText(text, new System.Globalization.CultureInfo("en-us"),
                    FlowDirection.LeftToRight, typeface, headerBar.FontSize, Brushes.Black);

                Size textSize = new Size();
                textSize.Width = formattedText.WidthIncludingTrailingWhitespace;
                textSize.Height = formattedText.Height;
               
                // Ends where centred text would end: width 100 and text 40 give (100 − 40) / 2 +
                // 40 = 70.
                double widthDifference = this.ActualWidth - textSize.Width;
                widthDifference /= 2.0;
                widthDifference += textSize.Width;

                
                // Clipping at width − 2 cuts the arrow off when text nearly fills the column: with
                // text 90 of 100 the arrow starts at 97 but is clipped at 98.
                drawingContext.PushClip(
                    new RectangleGeometry(
                    new Rect(new Point(0, 0), new Size(this.ActualWidth - 2, AdornedElement.RenderSize.Height))));
                // The extra 2 leaves a gap after the text; (height − 5) / 2 centres the 5-tall
                // triangle vertically, e.g. 10 for a 25-high header.
                drawingContext.PushTransform(
                    new TranslateTransform(widthDifference + 2, (AdornedElement.RenderSize.Height - 5) / 2));
                drawingContext.DrawGeometry(Brushes.Black, null, Direction == ListSortDirection.Ascending ? SortAdorner._AscGeometry : SortAdorner._DescGeometry);
                drawingContext.Pop();
            }
        }
    }
}
