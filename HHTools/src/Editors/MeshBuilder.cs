/*
 * A user control that fills the editor's builder config with source paths from project settings,
 * saves it, and queues a mesh build on the dispatcher. Progress goes to the control's own progress
 * bar, or, when the editor is silent, to an ImportAssetProgression dialog that ForceBuild creates.
 * NotifyEnd copies the config's output path into the native editor's MeshPath and tells the dialog
 * the build has finished. RefreshProperties shows the builder config in the property grid.
 */
using System.Windows.Controls;
using HHTools.Utils;

namespace HHTools.Editors
{
    ///<summary>Interaction logic for MeshBuilder.xaml</summary>
    public partial class MeshBuilder : UserControl
    {
        public MeshEditor       Editor;
        public DelegateCommand  RefreshFbxCommand { get; set; }
        /// <summary>
        /// Only ForceBuild creates this, and only in silent mode. The silent branches of the
        /// progress methods use it, so ForceBuild has to run before progress is reported.
        /// </summary>
        public ImportAssetProgression Progression;

        public MeshBuilder(MeshEditor ed)
        {
            Editor = ed;

            // The control is its own DataContext, so XAML bindings such as RefreshFbxCommand
            // resolve against its members.
            this.DataContext = this;
            InitializeComponent();
        }

        public void RefreshProperties()
        {
            // The property builder takes a list of objects, so the single config is wrapped in a
            // list to show it alone in the grid.
            var ll = new System.Collections.Generic.List<HHBaseObject>();
            ll.Add(Editor.BuilderConfig);

            var l = HBOProperties.BuildPropertyItemsFromObjs(ll);
            _Properties.SelectedObject=l;
        }

        public void NotifyProgressIncrement(float inc)
        {
            if (Editor.Silent==false)
            {
                _ProgressBar.Value += inc;
            }
            else
            {
                Progression.NotifyProgressIncrement(inc);
            }
        }

        /// <summary>
        /// The bar fills as increments add up to this maximum. For example, an amount of 10
        /// followed by ten increments of 1 fills it.
        /// </summary>
        public void RegisterProgressionAmount(float amount)
        {
            if (Editor.Silent == false)
            {
                _ProgressBar.Maximum = amount;
            }
            else
            {
                Progression.RegisterProgressionAmount(amount);
            }
        }
        
        public void NotifyEnd()
        {
            Editor.NativeEditor["MeshPath"].Value=Editor.BuilderConfig["OutputHmmPath"].Value;

            // Progression stays null when the editor is not silent, hence the check.
            if (Progression != null)
            {
                Progression.OnFinished();
            }
        }

        private void OnBuild(object sender, System.Windows.RoutedEventArgs e)
        {
            ForceBuild();
        }

        public void ForceBuild()
        {
            if (Editor.Silent == true)
            {
                // Each silent build gets a new dialog, and later progress calls go to this
                // instance.
                Progression = new ImportAssetProgression();
            }

            // All paths are written and the file is saved before the build is queued, so the saved
            // config holds current settings when the build runs.
            Editor.BuilderConfig["ResourcePath"].Value=Editor.ResourcePath;

            Editor.BuilderConfig["SourceMeshPath"].Value = HHTools.Editor.m_ProjectSettings.GetSourcePathFromType(HHTools.Resources.EResourceType.Mesh);
            Editor.BuilderConfig["TexturesFolderPaths"].Value=HHTools.Editor.m_ProjectSettings.TextureImporterFolder;
            Editor.BuilderConfig["AnimationPath"].Value = HHTools.Editor.m_ProjectSettings.GetSourcePathFromType(HHTools.Resources.EResourceType.Animation);
            Editor.BuilderConfig["MeshPath"].Value = HHTools.Editor.m_ProjectSettings.GetSourcePathFromType(HHTools.Resources.EResourceType.Mesh);
            Editor.BuilderConfig["ModelPath"].Value = HHTools.Editor.m_ProjectSettings.GetSourcePathFromType(HHTools.Resources.EResourceType.Model);
            Editor.BuilderConfig["LevelPath"].Value = HHTools.Editor.m_ProjectSettings.GetSourcePathFromType(HHTools.Resources.EResourceType.Level);
            Editor.BuilderConfig["EntityPath"].Value = HHTools.Editor.m_ProjectSettings.GetSourcePathFromType(HHTools.Resources.EResourceType.Entity);
            Editor.BuilderConfig["MaterialProxyPath"].Value=HHTools.Editor.m_ProjectSettings.GetSourcePathFromType(HHTools.Resources.EResourceType.MaterialProxy);			
            Editor.BuilderConfig["TexturePath"].Value=HHTools.Editor.m_ProjectSettings.GetSourcePathFromType(HHTools.Resources.EResourceType.Texture);
            Editor.BuilderConfig.File.SaveFile(Editor.BuilderConfig.File.Path);


            // BeginInvoke only queues the build. ShowDialog below then blocks this call until the
            // dialog closes, and the queued build runs while it is open.
            DispatcherHelper.HHDispatcher.BeginInvoke(EditorBackend.BuildMesh,EditorBackend.VirtualToPhysical(Editor.ResourcePath));
            if (Progression != null)
            {
                Progression.ShowDialog();
            }
        }
    }
}
