using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace AdvSeqControlBarPage
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] arr)
        {
            // A startup exception is only written to debug output, and the process then exits.
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // A layout without cameras shows its message and closes the form in the
                // constructor, so there is nothing left to run.
                SequenceBarPage form = new SequenceBarPage(arr);
                if (!form.IsDisposed)
                    Application.Run(form);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }
    }
}
