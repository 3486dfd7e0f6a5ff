// Stand-in for CustomTabControl, the outside tab control with drawn tab styles that
// AdvSeqControlBarPage's SequenceBarPage uses; its source is not here. It is the plain TabControl
// (pages, selection, alignment and events are the base's); the style and its colours, radius,
// padding and the like are only held, not drawn.
using System.Drawing;

namespace System.Windows.Forms
{
    public enum TabStyle
    {
        Chrome
    }

    /// <summary>
    /// Drawing settings of a tab style.
    /// </summary>
    public class TabStyleProvider
    {
        public Color BorderColor { get; set; }
        public Color BorderColorHot { get; set; }
        public Color BorderColorSelected { get; set; }
        public Color CloserColor { get; set; }
        public Color CloserColorActive { get; set; }
        public Color TextColor { get; set; }
        public Color TextColorDisabled { get; set; }
        public Color TextColorSelected { get; set; }
        public bool FocusTrack { get; set; }
        public bool HotTrack { get; set; }
        public bool ShowTabCloser { get; set; }
        public ContentAlignment ImageAlign { get; set; }
        public float Opacity { get; set; }
        public int Overlap { get; set; }
        public int Radius { get; set; }
        public Point Padding { get; set; }
    }

    public class CustomTabControl : TabControl
    {
        private TabStyleProvider styleProvider_ = new TabStyleProvider();

        public TabStyle DisplayStyle { get; set; }

        public TabStyleProvider DisplayStyleProvider
        {
            get { return styleProvider_; }
        }
    }
}
