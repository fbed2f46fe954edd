using System.Collections.Generic;
using HHTools.Utils;

namespace HHTools.Resources
{
    /// <summary>
    /// A   registry data file that lists tags associated with a pack.
    /// </summary>
    public class RegistryEntry : AbstractRegistryEntry
    {
        /// <summary>
        /// An Empty RegistryEntry object used to create new Json registry datas.
        /// </summary>
        public RegistryEntry()
        {
            // New entries start with an empty tag list so tags can be added straight away.
            ListTags = new List<string>();
        }

        /// <summary>
        /// A RegistryEntry object allows us to match json serialized tags associated with a pack.
        /// </summary>
        /// <param name="fullPath">The full normalized path of the folder/pack to match</param>
        /// <param name="tags">A list of tags associated to that pack</param>
        public RegistryEntry(bool isDirectory, string fullPath, string pack, List<string> tags, List<string> platforms)
        {
            // A null tag list becomes an empty one, so ListTags is never null after this
            // constructor.
            if (tags == null)
                ListTags = new List<string>();
            else
                ListTags = tags;

            IsDirectory = isDirectory;
            VirtualPath = fullPath;
            // The pack name is stored with slashes trimmed, as in the ContentBrowserItem
            // constructor, so entries match by name.
            PackName = UTPath.TrimSlashes(pack);
        }

        /// <summary>
        /// From a Filepath create a directory/file registry entry.
        /// </summary>
        /// <param name="it">The concerned asset information</param>
        public RegistryEntry(ContentBrowserItem it)
        {
            IsDirectory = it.IsDirectory;
            VirtualPath = it.VirtualPath;
            ListTags = it.ListTags;
            PackName = UTPath.TrimSlashes(it.PackName);
        }

    }
}
