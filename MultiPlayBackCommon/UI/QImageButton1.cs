using System.Windows.Controls;
namespace MultiPlayBackCommon.UI
{
    /// <summary>
    /// The playback panel's button; it draws as a plain Button.
    /// </summary>
    public class QImageButton1 : Button
    {
    }
}
