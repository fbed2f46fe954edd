using System;
using System.Windows;

namespace AtlasBuilder
{
    /// <summary>
    /// The atlas builder's start: its main window, opening the .atl project given as argument.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main(string[] args)
        {
            App app = new App();
            FloatingMainWindow main = new FloatingMainWindow();
            app.MainWindow = main.Editor;
            main.Show(args.Length > 0 ? args[0] : "");
            app.Run();
        }
    }
}
