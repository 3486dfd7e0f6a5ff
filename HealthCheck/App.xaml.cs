/*
 * Starts the application only when no other process of the same name is found. It passes up to
 * three command-line arguments to the main window and then runs the message loop with it. Missing
 * arguments fall back to defaults, and the third argument has its double quotes stripped.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace HealthCheck
{
    /// <summary>
    /// App.xaml에 대한 상호 作用 논리
    /// </summary>
    public partial class App : Application
    {
        static MainWindow mainWindow = null;

        private App()
        {
            InitializeComponent();
        }

        [STAThread]
        private static void Main(string[] args)
        {

              // The count in IsProcessRunning includes this process itself, so true means a second
              // copy is already running, and Main then exits without showing a window.
              if (IsProcessRunning("HealthCheck") == false)
              {
                    string uData    = "0";
                    string uTheme   = "1";
                    string uLang    = "0";


                  if (args.Length > 0) uData  = args[0];
                  if (args.Length > 1) uTheme = args[1];
                  if (args.Length > 2) uLang  = args[2].Replace("\"", "");

                    App app       = new App();
                    mainWindow    = new MainWindow(uData, uTheme, uLang);

                    app.Run(mainWindow);
              }
        }

        /// <summary>
        /// 현재 실행중인 프로세스가 2개 이상이면 true를 반환한다.
        /// </summary>
        public static Boolean IsProcessRunning(String strProcessName)
        {
            Boolean IsRunning = false;
            int Cnt = 0;


            Process[] ps = Process.GetProcesses();
            for (int i = 0; i < ps.Length; i++)
            {
                try
                {
                    if (ps[i].ProcessName == strProcessName) Cnt++;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
            if (Cnt > 1)
                IsRunning = true;

            return IsRunning;
        }
    }
}
