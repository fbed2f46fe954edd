/*
 * Describes a template file from which a new asset can be created. The file's extension decides
 * the resource type, and its file name without the extension is the display name. The command asks
 * the content browser to create the asset in the selected folder. If no folder is selected it
 * falls back to the first implicitly selected one, and it does nothing when neither exists.
 */
using System;
using System.IO;
using HHTools.Resources;
using System.Windows;

namespace HHTools
{
    public class ResourceTemplate : DependencyObject
    {
        #region Properties
        public Utils.DelegateCommand CreateAssetCommand { get; set; }
        public string AbsoluteFilePath { get; set; }
        /// <summary>
        /// Computed on every read, so changing AbsoluteFilePath also changes Extension, the
        /// resource type and Name.
        /// </summary>
        public string Extension { get { return Path.GetExtension(AbsoluteFilePath); } }
        public EResourceType AbstractResourceType { get { return HHTools.Resources.AbstractResourceType.GetResourceTypeIDFromExtension(Extension); } }
        #endregion

        #region Constructor
        public ResourceTemplate(string filePath)
            : this()
        {
            AbsoluteFilePath = filePath;
        }

        public ResourceTemplate()
        {
            CreateAssetCommand = new Utils.DelegateCommand(new Action(OnCreateAssetCommand));
        }
        #endregion

        #region Variables
        public string ResourceTypeName { get { return AbstractResourceType.ToString(); } }
        public string Name { get { return Path.GetFileNameWithoutExtension(AbsoluteFilePath); } }
        #endregion

        #region Commands
        private void OnCreateAssetCommand()
        {
            ContentBrowserItem selectedFolder = ContentBrowserViewModel.ViewModel.SelectedFolder;
            if ( selectedFolder == null && ContentBrowserViewModel.ViewModel.ImplicitSelectedFolders.Count > 0 )
                selectedFolder = ContentBrowserViewModel.ViewModel.ImplicitSelectedFolders[0];
            if ( selectedFolder != null )
                ContentBrowserViewModel.ViewModel.OnCreateAsset(this, selectedFolder.AbsolutePath);
        }
        #endregion
    }
}
