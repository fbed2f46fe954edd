using System.Collections.Generic;

namespace HHTools.File
{
    /// <summary>
    /// A pack (a root folder of resources) that the content browser lists; PackName is the pack's
    /// physical root, Checked tells whether its files are shown. One instance per pack name, so
    /// items of the same pack share the same filter.
    /// </summary>
    public class PackFilter
    {
        private static readonly Dictionary<string, PackFilter> s_Packs = new Dictionary<string, PackFilter>();

        public string PackName { get; set; }
        public bool Checked { get; set; }

        public PackFilter(string packName)
        {
            PackName = packName;
            Checked = true;
        }

        /// <summary>
        /// Returns the filter registered for this pack name, registering a new one the first time.
        /// </summary>
        public static PackFilter GetRefFromString(string packName)
        {
            lock (s_Packs)
            {
                PackFilter pack;
                if (!s_Packs.TryGetValue(packName, out pack))
                    s_Packs[packName] = pack = new PackFilter(packName);
                return pack;
            }
        }
    }

    /// <summary>
    /// A file or folder listed by EditorBackend.PopulateFiles: FullPath is its virtual path inside
    /// the pack Pack.
    /// </summary>
    public class FileItem
    {
        public string Pack { get; set; }
        public string FullPath { get; set; }
        public bool IsDirectory { get; set; }

        public FileItem(string pack, string fullPath, bool isDirectory)
        {
            Pack = pack;
            FullPath = fullPath;
            IsDirectory = isDirectory;
        }

        public string Extension { get { return System.IO.Path.GetExtension(FullPath); } }
        public string ShortName { get { return System.IO.Path.GetFileNameWithoutExtension(FullPath); } }
        public string AbsolutePath { get { return Pack + "/" + FullPath; } }
    }
}
