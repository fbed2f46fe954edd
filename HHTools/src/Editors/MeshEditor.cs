/*
 * Hosts the mesh editor window and the static helpers that decide when an imported mesh source
 * needs building. Opening an editor loads its builder configuration and queues a check on the UI
 * thread. That check, like the batch version, looks for cached .pkmm and .pkan outputs found
 * through the content browser, asks the user, and hands the paths to the backend build on the PK
 * thread. A static flag keeps build requests from piling up. The remaining overrides set up the
 * toolbar, the docked tool panels and the ShowGrid command, and handle saving and attaching the
 * action manager to the native file and its linked component file.
 */
using System;


using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xaml;

using HHTools.Utils;
using HHTools.Resources;
using Microsoft.Win32;

namespace HHTools.Editors
{
    public class MeshEditor : EntityEditor
    {
        // Properties
        public MeshEditor_Treeview ToolTreeview;
        public MeshEditor_Properties ToolProperties;

        // Mesh configuration
        public HHBaseObject BuilderConfig;
        public bool Silent = false;

        // Component Player
        public ComEditor m_ComEditor;

        public MeshEditor(HHBaseObject e, bool floating)
            : base(e, floating, "MeshEditor")
        {
            // The builder configuration lives in a block named Resource inside the edited object's
            // file, and it is fetched or created if absent.
            string configPath = e.File.Path + "/Resource";

            // ResourcePath is switched to the source file's extension, so a path ending in .pkcf
            // becomes the same path ending in .fbx, and that physical path is what the queued
            // build check receives.
            ResourcePath = System.IO.Path.ChangeExtension(ResourcePath, ".fbx");

            AsyncBaseObjectResult result = new AsyncBaseObjectResult();
            HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(configPath, result);
            BuilderConfig = result.GetObject();

            // Tools
            ToolTreeview.RefreshLayers();
            string physResPath = EditorBackend.VirtualToPhysical(ResourcePath);
            // The build check goes through the UI dispatcher asynchronously, so its message box
            // appears after construction returns rather than inside it.
            DispatcherHelper.UIThread.BeginInvoke(new Action<string>(_AutoBuild), physResPath);
        }

        void OnItemExpandedChanged(AbstractNode expanded)
        {
        }

        //***********
        // Export
        //***********
        public static string GetAssociatedResourcePath(string inPhysPath, string extension)
        {
            // Returns null for an empty path or a path the content browser does not know, and
            // callers treat two null results as no cached output.
            if (String.IsNullOrEmpty(inPhysPath))
            {
                return null;
            }

            ContentBrowserItem rootItem = ContentBrowser.Instance.ViewModel.ContentItems.FindItem(inPhysPath);
            if (rootItem != null)
            {
                // Example: pack Base, cache folder Cache/, virtual path Meshes/rock.fbx and
                // extension pkmm give Base/Cache/Meshes/rock.pkmm. No separator is added after the
                // cache folder, so any slash there comes from the setting itself.
                return rootItem.Pack.PackName + "/" + Editor.m_ProjectSettings.GlobalSettings.CacheFolderPath + System.IO.Path.ChangeExtension(rootItem.VirtualPath, extension);
            }

            return null;
        }

        public static void AutoBuildMesh(string physFilePath)
        {
            DispatcherHelper.UIThread.BeginInvoke(new Action<string>(_AutoBuild), physFilePath);
        }

        public static void AutoBuildMeshes(List<string> cleanPhysFilePaths, bool forceBuild, bool regularDialog)
        {
            DispatcherHelper.UIThread.BeginInvoke(new Action<List<string>, bool, bool>(_AutoBuild), cleanPhysFilePaths, forceBuild, regularDialog);
        }

        /// <summary>
        /// Set by BuildMesh and BuildMeshes, and cleared only by OnMeshBuildFinished on the UI
        /// thread.
        /// </summary>
        static bool _IsMeshBuilding = false;

        private static void OnMeshBuildFinished()
        {
            _IsMeshBuilding = false;
        }

        public static void BuildMesh(string physFilePath)
        {
            // Do not trigger several times build process
            if (_IsMeshBuilding == false)
            {
                // The build is queued on the PK thread and the flag reset is queued on the UI
                // thread behind it. While the flag is set, further requests are dropped, not
                // queued.
                _IsMeshBuilding = true;
                DispatcherHelper.PKThread.BeginInvoke(EditorBackend.BuildMesh, physFilePath);
                DispatcherHelper.UIThread.BeginInvoke(new Action(OnMeshBuildFinished));
            }
        }

        public static void BuildMeshes(List<string> physFilePaths)
        {
            // Do not trigger several times build process
            if (_IsMeshBuilding == false)
            {
                _IsMeshBuilding = true;
                // An empty list still sets and clears the flag but queues no build, which is how a
                // declined or empty batch ends.
                if (physFilePaths.Count != 0)
                {
                    DispatcherHelper.PKThread.BeginInvoke(EditorBackend.BuildMeshes, physFilePaths);
                }
                DispatcherHelper.UIThread.BeginInvoke(new Action(OnMeshBuildFinished));
            }
        }

        static void _AutoBuild(List<string> cleanPhysFilePaths, bool forceBuild, bool regularDialog)
        {
            List<string> filesToImport = new List<string>();

            foreach (string physPath in cleanPhysFilePaths)
            {
                string logicPath = EditorBackend.PhysicalToVirtual(physPath);

                // Check if there's an existing resource for this fbx already. if yes, don't autobuild it.
                bool hasResources = forceBuild;

                // Despite its name, hasResources is true when the file should be built: when the
                // build is forced, when neither output path resolves, or when neither output file
                // exists. For example, an existing .pkmm with a missing .pkan gives false, so that
                // file is skipped.
                if (!hasResources)
                {
                    string fileResPath = GetAssociatedResourcePath(physPath, "pkmm");
                    string skeletonResPath = GetAssociatedResourcePath(physPath, "pkan");

                    hasResources = String.IsNullOrEmpty(fileResPath) && String.IsNullOrEmpty(skeletonResPath);
                    if (hasResources == false)
                    {
                        hasResources = System.IO.File.Exists(fileResPath) == false && System.IO.File.Exists(skeletonResPath) == false;
                    }
                }

                if (hasResources)
                {
                    filesToImport.Add(physPath);
                }
            }

            // Ask user confirmation only if more than 1 files
            if (filesToImport.Count > 0)
            {
                bool confirm = true;
                // Without regularDialog, confirmation defaults to yes. The message is pluralised
                // from the count, so 3 files read "3 assets need rebuilding".
                if (regularDialog)
                {
                    string message = filesToImport.Count > 1 ? " assets need rebuilding. Do you want to build them ?" : " asset needs rebuilding. Do you want to build it ?";
                    confirm = MessageBox.Show(filesToImport.Count + message, "Import", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes;
                }

                // Declining empties the list instead of returning, so BuildMeshes still runs with
                // nothing to build.
                if (confirm == false)
                {
                    filesToImport.Clear();
                }
            }

            BuildMeshes(filesToImport);
        }

        static void _AutoBuild(string physFilePath)
        {
            // This single-file variant is used by the constructor and AutoBuildMesh. It normalises
            // the path with PurifyPath, applies the same missing-output test as the batch version,
            // and always asks before building.
            string cleanPhysFilePath = EditorBackend.PurifyPath(physFilePath);

            bool hasResources = false;
            string fileResPath = GetAssociatedResourcePath(cleanPhysFilePath, "pkmm");
            string skeletonResPath = GetAssociatedResourcePath(cleanPhysFilePath, "pkan");

            hasResources = String.IsNullOrEmpty(fileResPath) && String.IsNullOrEmpty(skeletonResPath);
            if (hasResources == false)
            {
                hasResources = System.IO.File.Exists(fileResPath) == false && System.IO.File.Exists(skeletonResPath) == false;
            }

            if (hasResources)
            {
                if (MessageBox.Show("Asset not built. Do you want to build this asset ?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    BuildMesh(cleanPhysFilePath);
                }
            }
        }

        public override string EditorTitle()
        {
            return "Mesh Editor";
        }

        void OnDelete()
        {
        }

        void OnCopy()
        {
        }

        public override void RegisterTools()
        {
            // The component editor gets the empty expand, copy and delete handlers before the base
            // registration runs.
            m_ComEditor = new ComEditor(OnItemExpandedChanged, OnCopy, OnDelete);

            // Inject
            base.RegisterTools();

            AddToolbar(AppSettings.ApplicationDirectory + "/Editor/WPF/MeshEditor/Toolbar.xaml");

            // Tools
            ToolTreeview = new MeshEditor_Treeview(this);
            ToolProperties = new MeshEditor_Properties(this);

            // Both panels are docked to the floating editor, one on each side, and closed right
            // after registration.
            m_FloatingEditor.RegisterDockWindow(ToolTreeview, HHDock.eDockSide.Left);
            m_FloatingEditor.RegisterDockWindow(ToolProperties, HHDock.eDockSide.Right);

            ToolTreeview.Close();
            ToolProperties.Close();
        }




        public override void RegisterActionManager()
        {
            // Without a native editor there is no file to attach, so nothing is registered.
            if (NativeEditor == null)
            {
                return;
            }
            HHBaseObjectFile file = NativeEditor.File;
            file.ActionManager = ActionManager;
            // The object linked through the HmlFactory field has its own file, and that file
            // shares this editor's action manager. An empty link is left alone.
            HHBaseObjectLink componentsLink = NativeEditor["HmlFactory"].Value;
            if (componentsLink.BaseObject != null)
            {
                componentsLink.BaseObject.File.ActionManager = ActionManager;
            }
            // Recording is enabled only after both files have been attached.
            file.ActionManager.ReadyToRecord();
        }


        public override void RegisterCommands(FrameworkElement ctrl)
        {
            base.RegisterCommands(ctrl);

            // Specific actions
            RegisterCommand("ShowGrid", ctrl, OnShowGrid);
        }

        public void OnShowGrid(object s, ExecutedRoutedEventArgs e)
        {
            HHBaseObjectField field = NativeEditor["ShowGrid"];
            // Flips the boolean ShowGrid field on the native editor object.
            field.Value = !NativeEditor["ShowGrid"].Value;
        }





        public override void OnSave(object s, ExecutedRoutedEventArgs e)
        {
            // Saves every file registered with the action manager and skips null entries, then
            // zeroes the elapsed-time counter and refreshes the title.
            foreach (HHBaseObjectFile file in ActionManager.RegisteredFiles)
            {
                if (file != null)
                {
                    file.SaveFile("", false, false);
                }
            }
            m_ElapsedTimeBeforeLastSave = 0;
            UpdateTitlebar();
        }


        public override void UnregisterActionManager()
        {
            // Detaches the action manager from the linked HmlFactory file and then from the native
            // file, undoing what RegisterActionManager attached.
            HHBaseObjectLink componentsLink = NativeEditor["HmlFactory"].Value;
            if (componentsLink.BaseObject != null)
            {
                componentsLink.BaseObject.File.ActionManager = null;
            }
            HHBaseObjectFile file = NativeEditor.File;
            file.ActionManager = null;
        }
    }
}
