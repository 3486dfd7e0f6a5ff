// Stand-in for the suite's shell window: it holds one MultiPlayback and sets, before it loads, what
// the shell would. Arguments: [mysql-ip [user-id [nvr-mode [target [sqlite-file]]]]], e.g.
// "127.0.0.1 1 false MELBETRA_Storage" (the defaults) or "127.0.0.1 1 false CMS_Record".
using System;
using System.Windows;
using MultiPlayBack.UI;

namespace MultiPlayBackHost
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            string[] args = Environment.GetCommandLineArgs();
            var playback = new MultiPlayback();
            playback.MySQLIP = args.Length > 1 ? args[1] : "127.0.0.1";
            playback.UserID = args.Length > 2 ? int.Parse(args[2]) : 1;
            playback.ShowNVRMode = args.Length > 3 && bool.Parse(args[3]);
            playback.PlaybackTarget = args.Length > 4
                ? (MultiPlayback.PlaybackTargets)Enum.Parse(typeof(MultiPlayback.PlaybackTargets), args[4])
                : MultiPlayback.PlaybackTargets.MELBETRA_Storage;
            playback.SQLite = args.Length > 5 ? args[5] : null;
            content.Content = playback;
        }
    }
}
