/*
 * Code-behind for a WPF user control; the constructor only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MultiPlayBack
{
    public partial class RecordPlayback : UserControl
    {
        public RecordPlayback()
        {
            InitializeComponent();
        }
    }

}
