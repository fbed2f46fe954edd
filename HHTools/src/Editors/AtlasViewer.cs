/*
 * Shows an atlas viewer for a particle billboard renderer, ribbon renderer or texture sampler
 * object. CreateAtlasViewer resolves the source object from a path and finds or creates a
 * companion editor-data object in a cache file derived from the parent editor's file. It links
 * that data to the source, loads it and wraps it in a new viewer. Creation runs inside a global
 * transaction that every branch closes, all bracketed by Begin/EndDiscardActions. After
 * construction, undo and redo act on the source object's file, while save is handed to the parent
 * editor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using HHTools.Utils;

namespace HHTools.Editors
{
    public partial class AtlasViewer : BaseEditor
    {
        /// <summary>
        /// Set in the constructor to call OnSetTextureToShow with the command's string parameter.
        /// </summary>
        public DelegateCommand<string> SetTextureToShow { get; set; }
        /// <summary>
        /// Receives the save requests that this viewer forwards.
        /// </summary>
        private BaseEditor ParentEditor;

        /// <summary>
        /// Hooked to Container.PreviewKeyDown in the constructor; it walks the container's command
        /// bindings and looks only at those whose command is a RoutedCommand.
        /// </summary>
        public void _PreviewKeyDown(object sender, KeyEventArgs e)
        {
            foreach (CommandBinding CBinding in Container.CommandBindings)
            {
                RoutedCommand CBCommand = CBinding.Command as RoutedCommand;
                if (CBCommand != null)
                {
                  }
            }
        }

        /// <summary>
        /// Asks the native editor object to run its RefreshFromSource delegate asynchronously; the
        /// result is always true.
        /// </summary>
        bool OnRefreshFromSource()
        {
            NativeEditor.AsyncInvokeDelegate("RefreshFromSource");
            return true;
        }
        /// <summary>
        /// The e object goes to the base constructor under the "AtlasViewer" key, and curve becomes
        /// EditableResource, whose file's action manager backs undo and redo.
        /// </summary>
        public AtlasViewer(HHBaseObject e, HHBaseObject curve, bool floating, BaseEditor parentEditor)
            : base(e, floating, "AtlasViewer")

        {
            ParentEditor = parentEditor;
            EditableResource = curve;
            Container.PreviewKeyDown += new KeyEventHandler(_PreviewKeyDown);

            SetTextureToShow = new DelegateCommand<string>(OnSetTextureToShow);
        }
        /// <summary>
        /// Passes the mode string, together with the native editor's TextureToShow property, to the
        /// shared string-setter helper.
        /// </summary>
        public void OnSetTextureToShow(string mode)
        {
            OnGenericGTTSetFromString(mode, NativeEditor["TextureToShow"]);
        }

        protected override void OnDispose()
        {
        }

        public override string EditorTitle()
        {
            return "Atlas Viewer";
        }
        public override void OnUndo()
        {
            // Undo goes through the source object's file, not the editor-data file.
            EditableResource.File.ActionManager.Undo();
        }
        public override void OnRedo()
        {
            EditableResource.File.ActionManager.Redo();
        }

        public override void RegisterCommands(FrameworkElement ctrl)
        {
            base.RegisterCommands(ctrl);
        }

        public override void RegisterTools()
        {
            AddToolbar(AppSettings.ApplicationDirectory + "/Editor/WPF/AtlasViewer/Toolbar.xaml");
            base.RegisterTools();
        }

        /// <summary>
        /// The viewer has no save of its own; the parent editor saves.
        /// </summary>
        public override void OnSave(object s, ExecutedRoutedEventArgs e)
        {
            ParentEditor.OnSave(s, e);
        }

        /// <summary>
        /// Returns null when the path resolves to no object or the editor data can neither be found
        /// nor created.
        /// </summary>
        public static AtlasViewer CreateAtlasViewer(string path, BaseEditor parentEditor)
        {
            HHActions.ActionManager.BeginDiscardActions();
            // This transaction is ended by InvokeEndLastTransaction on each of the three branches
            // below before EndDiscardActions runs.
            parentEditor.NativeEditor.File.ActionManager.CreateAndRegisterGlobalTransaction("CreateAtlasViewer", "Created a CNedEditorAtlas_Data", null);

            AtlasViewer result = null;
            AsyncBaseObjectResult curveResult = new AsyncBaseObjectResult();
            HHBaseObjectManager.Instance.BaseObjectAndCreateIFN.Invoke(path, curveResult);
            HHBaseObject curve = curveResult.GetObject();
            // Cache folder plus the parent file path plus ".editor"; for example "cache/" + "fx/a"
            // gives "cache/fx/a.editor".
            String filepath = Editor.m_ProjectSettings.GlobalSettings.CacheFolderPath + parentEditor.NativeEditor.File.Path + ".editor";
            // For a source named "S1" this gives "__EDITOR_ATLASVIEWER_S1", looked up below as
            // filepath + "/" + name.
            String name = curve != null ? "__EDITOR_ATLASVIEWER_" + curve.Name : null;

            // When the path resolves to no object, the transaction is closed and null is returned.
            if (curve != null)
            {
                HHBaseObject edData;
                HHBaseObjectFile file = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(filepath, true);
                // Actions recorded in the cache file go to the parent editor's action manager.
                file.ActionManager = parentEditor.ActionManager;
                AsyncBaseObjectResult edDataResult = new AsyncBaseObjectResult();
                HHBaseObjectManager.Instance.BaseObjectAndCreateIFN.Invoke(filepath + "/" + name, edDataResult);
                edData = edDataResult.GetObject();
                // Reuses existing editor data; otherwise it creates a CNEdEditorAtlasViewer_Data
                // with that name at point (0, 0).
                if (edData == null)
                {
                    edData = AsyncBaseObjectResult.WaitingNewBaseObject(file, "CNEdEditorAtlasViewer_Data", name, new System.Windows.Point(0, 0));
                }

                if (edData != null)
                {
                    // Exactly one link field is set, chosen by handler name; any other handler
                    // leaves all three unset, but the viewer is still built.
                    if (curve.HandlerName == "CParticleRenderer_Billboard")
                    {
                        edData["ParticleRenderer_Billboard"].Value = new HHBaseObjectLink(curve.FullName);
                    }
                    else if (curve.HandlerName == "CParticleRenderer_Ribbon")
                    {
                        edData["ParticleRenderer_Ribbon"].Value = new HHBaseObjectLink(curve.FullName);
                    }
                    else if (curve.HandlerName == "CParticleSamplerTexture")
                    {
                        edData["ParticleSampler_Texture"].Value = new HHBaseObjectLink(curve.FullName);
                    }

                    // Make the edData work
                    HHBaseObjectFile editorFile = parentEditor.NativeEditor.File;
                    // Closes the creation transaction before the editor data is loaded and the
                    // viewer is constructed.
                    editorFile.ActionManager.InvokeEndLastTransaction();
                    edData.AsyncInvokeDelegate("Load");
                    // Always created docked, not floating.
                    result = new AtlasViewer(edData, curve,false,parentEditor);
                }
                else
                {
                    parentEditor.NativeEditor.File.ActionManager.InvokeEndLastTransaction();
                }
            }
            else
            {
                parentEditor.NativeEditor.File.ActionManager.InvokeEndLastTransaction();
            }

            HHActions.ActionManager.EndDiscardActions();
            return result;
        }

    }
}
