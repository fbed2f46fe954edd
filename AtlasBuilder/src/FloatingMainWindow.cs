/*
 * Builds the AtlasBuilder editor window and wires its commands. The constructor creates the menu
 * commands and the five dock panels, registers the panels with the FloatingEditor, binds Save,
 * Undo and Redo to it, adds the menu and then restores the saved layout. Undo and redo both drive
 * the shared SoftwareSettings action manager, which the history panel also shows. Show optionally
 * loads and packs a project. Closing asks for confirmation when there are unsaved changes and
 * saves the layout.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HHTools.Utils;
using HHTools.Editors;
using System.Windows.Forms;
using HHTools;
using System.Windows.Media.Imaging;
using HHDock;


namespace AtlasBuilder
{
    public class FloatingMainWindow
    {
        /// <summary>
        /// These commands are exposed as properties because the menu is given this object as its
        /// DataContext.
        /// </summary>
        public DelegateCommand UndoCommand { get; set; }
        public DelegateCommand RedoCommand { get; set; }
        public DelegateCommand ResetViewCommand { get; set; }
        public DelegateCommand SaveProjectCommand { get; set; }

        public FloatingEditor Editor { get; private set; }
        /// <summary>
        /// Holds one HHCommand per name. RegisterCommand fills it, and FindCommandIFP reads it.
        /// </summary>
        private Dictionary<string, HHCommand> m_RegisteredCommands = new Dictionary<string, HHCommand>();

        private ImagesDock ImageListDock;
        private RectanglesDock RectangleListDock;
        private SettingsDock SettingsDock;
        private VisualizerDock AtlasVisualizerDock;
        private HHActions.ActionHistoryPanel ActionHistoryPanelDock;

        public FloatingMainWindow()
        {
            UndoCommand = new DelegateCommand(OnUndo);
            RedoCommand = new DelegateCommand(OnRedo);
            ResetViewCommand = new DelegateCommand(OnResetView);
            SaveProjectCommand = new DelegateCommand(OnSaveAtlasProject);
            Editor = new FloatingEditor("AtlasBuilder");
            Editor.Title = "ZalvoVo : AtlasBuilder";
            Uri iconUri = new Uri("pack://application:,,,/AtlasBuilder;component/EmbeddedResources/AtlasBuilderIcon.png", UriKind.RelativeOrAbsolute);
            Editor.Icon = BitmapFrame.Create(iconUri);
            Editor.Closing += OnCloseApp;

            ImageListDock = new ImagesDock();
            RectangleListDock = new RectanglesDock();
            SettingsDock = new SettingsDock();
            AtlasVisualizerDock = new VisualizerDock();
            // The history panel gets the same ActionManager instance that OnUndo and OnRedo call,
            // so it lists the steps they undo and redo.
            ActionHistoryPanelDock = new HHActions.ActionHistoryPanel(SoftwareSettings.Instance.ActionManager);

            
            Editor.RegisterDockWindow(ImageListDock, HHDock.eDockSide.eDocSideLeft);
            Editor.RegisterDockWindow(RectangleListDock, HHDock.eDockSide.eDocSideLeft);
            Editor.RegisterDockWindow(SettingsDock, eDockSide.eDocSideLeft);
            Editor.RegisterDockWindow(AtlasVisualizerDock, HHDock.eDockSide.eDocSideLeft);
            Editor.RegisterDockWindow(ActionHistoryPanelDock, HHDock.eDockSide.eDocSideRight);

            AtlasBuilderMenu formMainMenu = new AtlasBuilderMenu(this);
            formMainMenu.DataContext = this;

            // Commands are bound to the Editor itself, and the layout is restored only after all
            // five docks are registered. OnCloseApp saves the layout again.
            RegisterCommands(Editor);
            Editor.AddMenu(formMainMenu);
            Editor.LoadLayout();

        }

        public void Show(string projectPath)
        {
            Editor.Show();

            // An empty string means that no project is given. After a load, the images are packed
            // and the history is cleared, so neither the load nor the packing can be undone.
            if (projectPath != "")
            {
                ImportHelper.LoadAtlasProject(projectPath);
                PackTextures.StandardAlgorithmPack();
                SoftwareSettings.Instance.ActionManager.Clear();
            }
        }

        private void OnSaveAtlasProject()
        {
            // With no stored path the user picks a file, and cancelling saves nothing.
            // ExportAtlasProject then stores the chosen path, so later saves skip this dialog.
            if (SoftwareSettings.Instance.ProjectPath == null)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "Atlas Project (*.atl)| *.atl";
                sfd.Title = "Save atlas project";
                sfd.RestoreDirectory = true;
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ExportImagesHelper.ExportAtlasProject(sfd.FileName);
                }
            }
            else
            {
                ExportImagesHelper.ExportAtlasProject(SoftwareSettings.Instance.ProjectPath);
            }
        }

        private void OnUndo()
        {
            SoftwareSettings.Instance.ActionManager.Undo();
        }

        private void OnRedo()
        {
            SoftwareSettings.Instance.ActionManager.Redo();
        }

        private void OnResetView()
        {
            // Resets the zoom of the visualizer panel stored in SoftwareSettings.
            SoftwareSettings.Instance.VisualizerPannel._ZoomViewer.Reset();
        }

        private void OnCloseApp(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Answering No cancels the close. The layout is saved in both cases, even when the
            // window stays open.
            if (SoftwareSettings.Instance.ModifsSaved == false)
            {
                if (System.Windows.MessageBox.Show("You have some unsaved modifications to this project.\nAre you sure you want to quit?", "Modifications not saved", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    e.Cancel = true;
            }
            Editor.SaveLayout();
        }
        #region Commands
        public Dictionary<string, HHCommand> RegisteredCommands
        {
            get { return m_RegisteredCommands; }
        }
        public void OnCanExecuteCommand(object o, CanExecuteRoutedEventArgs e)
        {
            // Every command bound here can always run; none is ever disabled.
            e.CanExecute = true;
        }
        private void RegisterCommands(FrameworkElement input)
        {
            Editor.InputElement = input;

            RegisterCommand("Save", input, OnSaveAtlasProjectE);

            RegisterCommand("Undo", input, OnUndoE);

            RegisterCommand("Redo", input, OnRedoE);
        }

        public HHCommand FindCommandIFP(string commandName)
        {
            if (m_RegisteredCommands.ContainsKey(commandName))
            {
                return m_RegisteredCommands[commandName];
            }
            return null;
        }

        /// <summary>
        /// Reuses an existing command with the same name or creates one. Each call adds h, the
        /// CanExecute handler and the binding again, so registering a name twice on the same
        /// element attaches its handler twice.
        /// </summary>
        public void RegisterCommand(string commandName, FrameworkElement f, ExecutedRoutedEventHandler h)
        {
            HHCommand C = FindCommandIFP(commandName);

            if (C == null)
            {
                m_RegisteredCommands.Add(commandName, new HHCommand(commandName, typeof(DockableEditor)));
                // The lookup straight after Add always finds the new command, so the null check
                // below passes for new names.
                C = FindCommandIFP(commandName);
            }

            if (C != null)
            {
                if (h != null)
                {
                    C.CommandBinding.Executed += h;
                }

                C.CommandBinding.CanExecute += OnCanExecuteCommand;

                f.CommandBindings.Add(C.CommandBinding);
            }
        }

        /// <summary>
        /// Adapts the parameterless handler to the ExecutedRoutedEventHandler signature needed by
        /// the command binding.
        /// </summary>
        private void OnSaveAtlasProjectE(object s, ExecutedRoutedEventArgs e)
        {
            OnSaveAtlasProject();
        }

        private void OnUndoE(object s, ExecutedRoutedEventArgs e)
        {
            OnUndo();
        }

        private void OnRedoE(object s, ExecutedRoutedEventArgs e)
        {
            OnRedo();
        }
        #endregion
    }
}
