using System.Drawing;
using System.Windows.Forms;

namespace CMS.Utility
{
    /// <summary>
    /// Window placement over several monitors (TV wall).
    /// </summary>
    public class TVWallDisplay
    {
        /// <summary>
        /// SetWindowPositionTVWall : ids is a comma list of Screen.AllScreens indexes, e.g. "0,1";
        /// gives the rectangle that covers those screens. Entries that name no screen are
        /// skipped; with none left, the primary screen is used.
        /// </summary>
        public static void SetWindowPositionTVWall(string ids, out int left, out int top, out int width, out int height)
        {
            Screen[] screens = Screen.AllScreens;
            Rectangle rectWall = Rectangle.Empty;
            foreach (string strId in (ids ?? "").Split(','))
            {
                int iId;
                if (!int.TryParse(strId.Trim(), out iId) || iId < 0 || iId >= screens.Length)
                    continue;
                rectWall = rectWall.IsEmpty ? screens[iId].Bounds : Rectangle.Union(rectWall, screens[iId].Bounds);
            }
            if (rectWall.IsEmpty)
                rectWall = Screen.PrimaryScreen.Bounds;

            left = rectWall.Left;
            top = rectWall.Top;
            width = rectWall.Width;
            height = rectWall.Height;
        }
    }
}
