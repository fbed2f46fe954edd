using System.Windows;
using HHTools.Utils;

namespace HHTools.Editors
{
    /// <summary>
    /// Before a resource opens, offers the autosave copy left beside it ("&lt;file&gt;.tmp"): Yes puts
    /// it in place of the saved file, No discards it, Cancel does not open the resource.
    /// </summary>
    public class LoadAutoSave
    {
        /// <summary>The autosave copy, or "" when there is none.</summary>
        public string File = "";
        public bool m_Canceled;
        private string m_SavedFile;

        public LoadAutoSave(string resourcePath)
        {
            m_SavedFile = EditorBackend.VirtualToPhysical(resourcePath);
            if (System.IO.File.Exists(m_SavedFile + ".tmp"))
                File = m_SavedFile + ".tmp";
        }

        public void ShowDialog()
        {
            MessageBoxResult answer = MessageBox.Show("An autosave of \"" + m_SavedFile + "\" was found.\nOpen the autosave (Yes) or the saved file, discarding the autosave (No)?", "Autosave", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            m_Canceled = answer == MessageBoxResult.Cancel;
            if (answer == MessageBoxResult.Yes)
                System.IO.File.Copy(File, m_SavedFile, true);
            if (!m_Canceled)
                FileOperations.DeleteFileOrFolder(File, true);
        }
    }
}
