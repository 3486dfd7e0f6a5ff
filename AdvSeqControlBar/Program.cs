/*
 * Runs the SeqBar form with the command-line arguments unchanged, and writes the message of any
 * exception that escapes startup or the message loop to debug output.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace AdvSeqControlBar
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] arr)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new SeqBar(arr));
            }
            catch (Exception ex)
            {
                // Only the message is kept; Main then returns and the program ends without an
                // error dialog.
                Debug.WriteLine(ex.Message);
            }
        }
    }
}
