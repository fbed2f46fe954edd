using System;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using HHTools.Utils;

namespace HHTools.Helper
{
    public static class ThemeManager
    {
        /// <summary>
        /// Merges the skin Editor/WPF/Themes/NAME.xaml (beside the executable) into the
        /// application's resources; a missing or broken skin is logged and the default look stays.
        /// </summary>
        public static void ApplyTheme(Application app, string themeName)
        {
            string path = AppSettings.ApplicationDirectory + "/Editor/WPF/Themes/" + themeName + ".xaml";
            try
            {
                using (FileStream stream = System.IO.File.OpenRead(path))
                    app.Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(stream));
            }
            catch (Exception e)
            {
                FileLogger.Instance.AddMessageLog(ELogSeverity.Warning, "ThemeManager", "Theme " + path + " not applied : " + e.Message);
            }
        }
    }
}
