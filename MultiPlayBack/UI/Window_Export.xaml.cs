using System.Windows;

namespace MultiPlayBack.UI
{
    /// <summary>
    /// Asks where and how to export the selected range, and which devices; Start closes it with
    /// DialogResult true. Its DataContext is a Window_ExportUIData.
    /// </summary>
    public partial class Window_Export : Window
    {
        public Window_Export()
        {
            InitializeComponent();
        }

        private void button_start_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
