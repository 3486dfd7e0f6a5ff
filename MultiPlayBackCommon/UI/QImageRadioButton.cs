using System.Windows.Controls;
namespace MultiPlayBackCommon.UI
{
    /// <summary>
    /// The playback panel's tab button; it draws as a plain RadioButton.
    /// </summary>
    public class QImageRadioButton : RadioButton
    {
    }
}
