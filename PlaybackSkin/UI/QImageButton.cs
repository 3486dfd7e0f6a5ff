using System.Windows.Controls;

namespace PlaybackSkin.UI
{
    /// <summary>
    /// QChangePrePostAlram 的 -1 秒 / +1 秒 按鈕
    /// </summary>
    public class QImageButton : Button
    {
    }
}
