using System.Linq;
using HHTools.Resources;
using HHTools.Utils;

namespace HHTools.File
{
    /// <summary>
    /// Picks a resource of the project with the system's open-file dialog.
    /// </summary>
    public static class HHFileDialog
    {
        /// <summary>
        /// The dialog opens in the current path's folder, lists the files of the resource type's
        /// extensions, and returns the chosen file's virtual path. Cancelling, or choosing a file
        /// outside the project, returns the path unchanged. onModify is not used by this modal
        /// dialog: the result is returned.
        /// </summary>
        public static string SelectResource(System.Windows.Window owner, string path, DelegateCommand<string> onModify, EResourcePathType type)
        {
            var exts = Editor.m_ProjectSettings.GlobalSettings.ResourcesTypes[(int)type].SupportedExtensions;
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = type + "|" + (exts.Count > 0 ? string.Join(";", exts.Select(e => "*" + e)) : "*.*");
            string current = string.IsNullOrEmpty(path) ? Editor.m_ProjectSettings.RootProjectFolder : EditorBackend.VirtualToPhysical(path);
            dlg.InitialDirectory = System.IO.Directory.Exists(current) ? current.Replace('/', '\\') : System.IO.Path.GetDirectoryName(current);
            if (dlg.ShowDialog() != true)
                return path;
            string vpath = EditorBackend.PhysicalToVirtual(UTPath.NormalizePath(dlg.FileName));
            return string.IsNullOrEmpty(vpath) ? path : vpath;
        }
    }
}
