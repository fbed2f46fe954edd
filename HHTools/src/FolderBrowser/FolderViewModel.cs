namespace HHTools.FolderBrowser
{
    /// <summary>
    /// One folder (a drive) of the browser's tree.
    /// </summary>
    public class FolderViewModel : ViewModelBase
    {
        public BrowserViewModel Root { get; set; }
        public string FolderPath { get; set; }
        public string FolderName { get; set; }
        public string FolderIcon { get; set; }
    }
}
