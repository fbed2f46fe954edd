using System;
using System.Windows;

namespace AtlasBuilder
{
    /// <summary>
    /// The atlas builder's start: the UI task queue, then its main window, opening the .atl project
    /// given as argument.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main(string[] args)
        {
            App app = new App();
            // The UI queue that the history panel and the undo engine post to runs from here on.
            HHTools.DispatcherHelper.Start();
            FloatingMainWindow main = new FloatingMainWindow();
            app.MainWindow = main.Editor;
            main.Show(args.Length > 0 ? args[0] : "");
            app.Run();
        }
    }
}
