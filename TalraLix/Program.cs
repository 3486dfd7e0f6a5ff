/*
 * Starts the application: enables visual styles, then runs a player form with the command-line
 * arguments until that form closes. Because bUseVD is fixed to true, AdvVDPlayer is the form that
 * runs. Any exception that escapes the message loop is written to debug output, and then Main
 * returns.
 */
using System;
using System.Windows.Forms;
namespace TalraLix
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
                bool bUseVD = true;
                if(bUseVD) {

                    Application.Run(new AdvVDPlayer( arr));

                }
                else {

                    Application.Run(new AdvNewPlayer( arr));

                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Source);
                System.Diagnostics.Debug.WriteLine(ex.Message); 

            }
        }
    }
}
