using System.Linq;
using System.Windows;

namespace HHTools.Editors
{
    /// <summary>
    /// One window for the capture settings ("Capture" fields) of the editor it was last shown for.
    /// Closing only hides it.
    /// </summary>
    public class CaptureSettings : Window
    {
        public static CaptureSettings Instance = new CaptureSettings();

        private PropertyGrid m_Properties = new PropertyGrid();

        public CaptureSettings()
        {
            Title = "Capture Settings";
            Width = 360;
            Height = 300;
            Content = m_Properties;
            Closing += (s, e) => { e.Cancel = true; Hide(); };
        }

        public void SetEditor(HHBaseObject nativeEditor)
        {
            m_Properties.SelectedObject = HBOProperties.BuildPropertyItems(nativeEditor).Where(r => r.Category == "Capture").ToList();
        }
    }
}
