namespace HHTools
{
    /// <summary>
    /// One file of a dependency list (EditorBackend.GetDependencies, Package.Export): its virtual
    /// path inside the project and where it is on disk.
    /// </summary>
    public class CDependencyEntryDesc
    {
        public string VirtualPath;
        public string AbsolutePath;

        public CDependencyEntryDesc(string virtualPath, string absolutePath)
        {
            VirtualPath = virtualPath;
            AbsolutePath = absolutePath;
        }
    }

    /// <summary>
    /// A request to load and cache an image by virtual path (EditorBackend.LoadAndCacheNativeImageFromPath).
    /// IsEditorImage marks the editor's own placeholder images; ForceReload drops a cached copy first.
    /// </summary>
    public class ImageLoadQueryDesc
    {
        public string Path;
        public bool IsEditorImage;
        public bool ForceReload;

        public ImageLoadQueryDesc(string path, bool isEditorImage, bool forceReload = false)
        {
            Path = path;
            IsEditorImage = isEditorImage;
            ForceReload = forceReload;
        }
    }
}
