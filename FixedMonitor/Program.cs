/*
 * Entry point: runs a FixedVDPlayer form, built from the command-line arguments, as the
 * application's main window. Any exception that leaves it is written to debug output and the
 * process exits.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace FixedMonitor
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

                // The flag is fixed to true, so the first branch is the one taken.
                bool bUseLiveView = true;
                if (bUseLiveView)
                    Application.Run(new FixedVDPlayer(arr));
                else
                    Application.Run(new FixedPlayer(arr));
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }
    }
}
