/*
 * Hosts a nodal editor for one object file inside a dockable window. The constructor builds the
 * editor and registers its properties, layer and side panels as closed dock windows. It then binds
 * the file and layout commands to the floating editor, or to the container when there is none, and
 * adds the menu, toolbar and focus before loading the saved layout. The command handlers forward
 * to the editor's file or to the floating editor's layout methods. Closing saves the layout and
 * removes the file's workspace from the manager.
 */
using HHTools.Utils;
using HHTools.Editors;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HHTools.Editors
{
    public class NodalEditorDock : DockableEditor, IResourceEditor
    {
        public NodalEditor Editor { get; set; }

        public NodalEditorDock(HHBaseObjectFile file) : base(true, "NodalEditor")
        {
            // The title shows the full path; the tab header shows only the file name without its
            // extension.
            SetTitle(file.Path);
            Editor = new NodalEditor(file);

            m_Content.Header = System.IO.Path.GetFileNameWithoutExtension(file.Path);

            ObjectProperties properties = new ObjectProperties(Editor);
            Editor.ObjectProperties = properties;
            m_FloatingEditor.RegisterDockWindow(properties, HHDock.eDockSide.Right);
            // Each panel is registered and then closed, so it starts hidden until the layout
            // loaded at the end sets the docked windows' state.
            properties.Close();

            LayerProperties layerProperties = new LayerProperties(Editor);
            m_FloatingEditor.RegisterDockWindow(layerProperties, HHDock.eDockSide.Right);
            layerProperties.Close();

            NodalEditor_Docker zDocker = new NodalEditor_Docker(Editor);
            m_FloatingEditor.RegisterDockWindow(zDocker, HHDock.eDockSide.Left);
            zDocker.Close();

            ///Register commands
            if (m_FloatingEditor != null)
            {
                RegisterCommands(m_FloatingEditor);
                m_FloatingEditor.InputElement = Container;
            }
            else
                RegisterCommands(Container);

            // The menu binds RegisteredCommands when loaded, so it comes after the commands.
            AddMenu(AppSettings.ApplicationDirectory + @"/Editor/WPF/NodalEditor/Menu.xaml");

            Editor.Docker = zDocker;

            Container.Background = new SolidColorBrush(System.Windows.Media.Colors.DimGray);
            Container.Focusable = true;

            Editor.Focusable = true;
            Container.Children.Add(Editor);

            AddToolbar(m_FloatingEditor.EditorConfigFolderPath() + "ToolBar.xaml");

            System.Windows.Input.FocusManager.SetFocusedElement(this, Editor);

            ///Load layout to restore the docked window properties
            m_FloatingEditor.LoadLayout();
        }

        public virtual void RegisterCommands(System.Windows.FrameworkElement ctrl)
        {
            // Each command name maps to a handler below, and the menu added afterwards binds to
            // these names.
            RegisterCommand("ReloadFile", ctrl, new ExecutedRoutedEventHandler(OnReloadFile));
            RegisterCommand("LoadLayout", ctrl, new System.Windows.Input.ExecutedRoutedEventHandler(OnLoadLayout));
            RegisterCommand("SaveLayout", ctrl, new System.Windows.Input.ExecutedRoutedEventHandler(OnSaveLayout));
            RegisterCommand("ResetLayout", ctrl, new System.Windows.Input.ExecutedRoutedEventHandler(OnResetLayout));
            RegisterCommand("Save", ctrl, new ExecutedRoutedEventHandler(OnSave));
            RegisterCommand("SaveAs", ctrl, new ExecutedRoutedEventHandler(OnSaveAs));
        }

        public void OnReloadFile(object s, ExecutedRoutedEventArgs e)
        {
            Editor.m_File.Reload();
            // Reloading does not report a change of the file's objects, so the graph is rebuilt here.
            Editor.Rebuild();
        }

        public void OnSaveLayout(object s, ExecutedRoutedEventArgs e)
        {
            // Saving and loading use the fixed configuration name ContentBrowser rather than the
            // file name, so every nodal editor dock shares this layout.
            string configFile = "ContentBrowser";
            if (m_FloatingEditor != null)
                m_FloatingEditor.OnSaveLayout(configFile);
        }

        public void OnLoadLayout(object s, ExecutedRoutedEventArgs e)
        {
            string configFile = "ContentBrowser";
            if (m_FloatingEditor != null)
                m_FloatingEditor.OnLoadLayout(configFile);
        }

        public void OnResetLayout(object s, ExecutedRoutedEventArgs e)
        {
            if (m_FloatingEditor != null)
                m_FloatingEditor.OnResetLayout();
        }

        public void OnSave(object s, ExecutedRoutedEventArgs e)
        {
            Editor.m_File.SaveFile("", false, false);
        }

        /// <summary>
        /// Writes the file under the name picked in its folder; the editor keeps the original file.
        /// </summary>
        public void OnSaveAs(object s, ExecutedRoutedEventArgs e)
        {
            HHBaseObjectFile file = Editor.m_File;
            // The dialog opens at the physical location of the file and suggests its current name.
            SaveAs dialog = new SaveAs(EditorBackend.VirtualToPhysical(file.Path), System.IO.Path.GetFileNameWithoutExtension(file.Path));
            // The new path keeps the virtual path up to and including its last '/'. For example,
            // saving a/b/c.x as d with extension .y gives a/b/d.y.
            if (dialog.ShowDialog() == true)
                file.SaveFile(file.Path.Substring(0, file.Path.LastIndexOf('/') + 1) + dialog.FileName + dialog.Extension);
        }

        /// <summary>
        /// Close saves the layout and removes the workspace of the file from the manager
        /// </summary>
        public override void OnClosed()
        {
            // The layout is saved before the workspace is removed and the editor reference is
            // cleared.
            m_FloatingEditor.SaveLayout();
            HHTools.Editors.NodalEditorManager.Instance.RemoveWorkSpace(Editor.m_File.Path);
            Editor = null;
        }
    }
}
