/*
 * Shows an audio viewer for a sample given by path, inside its parent particle editor.
 * CreateAudioViewer resolves the object at the path and finds or creates a
 * CNEdEditorAudioViewer_Data object in a cache file based on the parent editor's file. It links
 * that data to the parent's native editor and to the path, loads it and constructs the viewer. A
 * global transaction opened at the start is closed on every branch, and the whole sequence sits
 * between Begin/EndDiscardActions. Once built, the viewer sends undo and redo to the source
 * object's file and save to the parent editor, and runs matching keyboard shortcuts itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using HHTools.Utils;
using System.Windows.Media.Media3D;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace HHTools.Editors
{
    public partial class AudioViewer : BaseEditor
    {
        /// <summary>
        /// Receives the save requests forwarded by OnSave.
        /// </summary>
        private BaseEditor ParentEditor;
        /// <summary>
        /// Created in the constructor; it passes its string parameter to OnSetSampleMode.
        /// </summary>
        public DelegateCommand<string> SetSampleMode { get; set; }

        /// <summary>
        /// The e object goes to the base constructor under the "AudioViewer" key; curve becomes
        /// EditableResource, the target of undo and redo.
        /// </summary>
        public AudioViewer(HHBaseObject e, HHBaseObject curve, bool floating, BaseEditor parentEditor, bool editable)
            : base(e, floating, "AudioViewer")

        {
            ParentEditor = parentEditor;
            EditableResource = curve;

            if (e.HandlerName == "CParticleSamplerCurve")
            {
                HHBaseObject sampler = NativeEditor["ParticleSamplerCurve"].Value as HHBaseObject;

            }
            else if (curve.HandlerName == "CParticleSamplerDoubleCurve")
            {
                HHBaseObject double_sampler = NativeEditor["ParticleSamplerDoubleCurve"].Value as HHBaseObject;
            }


            SetSampleMode = new DelegateCommand<string>(OnSetSampleMode);
            Container.PreviewKeyDown += new KeyEventHandler(_PreviewKeyDown);
        }

        /// <summary>
        /// Forwards the mode string with the native editor's SampleMode property to the shared
        /// string-setter helper.
        /// </summary>
        public void OnSetSampleMode(string mode)
        {
            OnGenericGTTSetFromString(mode, NativeEditor["SampleMode"]);
        }

        protected override void OnDispose()
        {
        }

        /// <summary>
        /// For every routed command bound on the container, each EditorKeyGesture that matches the
        /// key event runs the command with parameter 0 on Container, but only while keyboard focus
        /// is inside it. The event is not marked handled, so it keeps routing, and a key that
        /// matches several gestures runs the command once per match.
        /// </summary>
        public void _PreviewKeyDown(object sender, KeyEventArgs e)
        {
            foreach (CommandBinding CBinding in Container.CommandBindings)
            {
                RoutedCommand CBCommand = CBinding.Command as RoutedCommand;
                if (CBCommand != null)
                {
                    foreach (InputGesture IGesture in CBCommand.InputGestures)
                    {
                        EditorKeyGesture keyGesture = IGesture as EditorKeyGesture;
                        if (keyGesture != null && keyGesture.MatchesF(Container, e) && Container.IsKeyboardFocusWithin)
                        {
                            CBCommand.Execute(0, Container);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the native editor object to run RefreshFromSource asynchronously; the result is
        /// always true.
        /// </summary>
        bool OnRefreshFromSource()
        {
            NativeEditor.AsyncInvokeDelegate("RefreshFromSource");
            return true;
        }

        public override string EditorTitle()
        {
            return "Audio Viewer";
        }
        public override void OnUndo()
        {
            // Undo and redo act on the source object's file rather than on the editor-data file.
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
            AddToolbar(AppSettings.ApplicationDirectory + "/Editor/WPF/AudioViewer/Toolbar.xaml");
            base.RegisterTools();
        }

        public override void OnSave(object s, ExecutedRoutedEventArgs e)
        {
            // Saving is delegated entirely to the parent editor.
            ParentEditor.OnSave(s, e);
        }

        /// <summary>
        /// Returns null when the path resolves to nothing or no editor data can be found or
        /// created; isEditable is passed on to the constructor.
        /// </summary>
        public static AudioViewer CreateAudioViewer(string path, BaseEditor parentEditor, bool isEditable = true, bool showColorBars = true)
        {
            HHActions.ActionManager.BeginDiscardActions();
            // Each branch below ends this transaction with InvokeEndLastTransaction before
            // EndDiscardActions.
            parentEditor.NativeEditor.File.ActionManager.CreateAndRegisterGlobalTransaction("CreateAudioViewer", "Created a CNEdEditorAudioViewer_Data", null);

            AudioViewer result = null;
            AsyncBaseObjectResult curveResult = new AsyncBaseObjectResult();
            HHBaseObjectManager.Instance.BaseObjectAndCreateIFN.Invoke(path, curveResult);
            HHBaseObject curve = curveResult.GetObject();
            // For example, cache folder "cache/" and parent file "fx/a" give "cache/fx/a.editor".
            String filepath = Editor.m_ProjectSettings.GlobalSettings.CacheFolderPath + parentEditor.NativeEditor.File.Path + ".editor";
            // A source named "S1" gives "__EDITOR_AUDIOVIEWER_S1", looked up as filepath + "/" +
            // name.
            String name = curve != null ? "__EDITOR_AUDIOVIEWER_" + curve.Name : null;

            // A path that resolves to nothing closes the transaction and returns null.
            if (curve != null)
            {
                HHBaseObject edData;
                HHBaseObjectFile file = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(filepath, true);
                // Actions recorded in the cache file go to the parent editor's action manager.
                file.ActionManager = parentEditor.ActionManager;
                AsyncBaseObjectResult edDataResult = new AsyncBaseObjectResult();
                HHBaseObjectManager.Instance.BaseObjectAndCreateIFN.Invoke(filepath + "/" + name, edDataResult);
                edData = edDataResult.GetObject();
                // When no editor data exists yet, a new one of this type is created at point (0,
                // 0) under the computed name.
                if (edData == null)
                {
                    edData = AsyncBaseObjectResult.WaitingNewBaseObject(file, "CNEdEditorAudioViewer_Data", name , new System.Windows.Point(0, 0));
                }

                if (edData != null)
                {                     

                    // The editor data links to the parent's native editor by full name and to the
                    // sample by the raw path string, not by the resolved object's FullName.
                    edData["ParticleEditor"].Value = new HHBaseObjectLink(parentEditor.NativeEditor.FullName);
                    edData["ParticleSamplerSpectrum"].Value = new HHBaseObjectLink(path);

                    // Make the edData work
                    HHBaseObjectFile editorFile = parentEditor.NativeEditor.File;
                    // Closes the creation transaction before loading the editor data and building
                    // the viewer.
                    editorFile.ActionManager.InvokeEndLastTransaction();
                    edData.AsyncInvokeDelegate("Load");
                    result = new AudioViewer(edData, curve, false, parentEditor, isEditable);                           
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
