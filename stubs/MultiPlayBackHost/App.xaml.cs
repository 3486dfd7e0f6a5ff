// Stand-in for the suite's shell program that hosts the MultiPlayback control (not in the repo).
using System.Windows;

namespace MultiPlayBackHost
{
    public partial class App : Application
    {
    }
}
