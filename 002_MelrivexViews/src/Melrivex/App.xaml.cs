using Melrivex.Common;
using System.Windows;

namespace Melrivex
{
    public partial class App : Application
    {
        /// <summary>
        /// The Excel add-in starts the program with a .rep path as the first argument.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var window = new MainWindow();
            AppState.MainWindow = window;
            window.Show();
            AppState.Startup();
            if (e.Args.Length > 0)
            {
                window.OpenFile(e.Args[0]);
            }
        }
    }
}
