using System;
using System.Windows;
using System.Windows.Input;
using HHTools.Utils;

namespace HHTools.Editors
{
    /// <summary>
    /// Curve editor of a sampler curve, built like AtlasViewer and AudioViewer: its editor data
    /// ("__EDITOR_CURVE_" + curve name) lives in the parent's ".editor" cache file and the native
    /// side draws and edits the curve.
    /// </summary>
    public partial class CurveEditor : BaseEditor
    {
        private BaseEditor ParentEditor;

        public CurveEditor(HHBaseObject e, HHBaseObject curve, bool floating, BaseEditor parentEditor, bool editable)
            : base(e, floating, "CurveEditor")
        {
            ParentEditor = parentEditor;
            EditableResource = curve;
            NativeEditor["IsEditable"].Value = editable;
        }

        /// <summary>
        /// Read by the toolbar, which is loaded by the base constructor, before this one runs.
        /// </summary>
        public DelegateCommand ShowPresets
        {
            get { return new DelegateCommand(OnShowPresets); }
        }

        public override void RegisterTools()
        {
            AddToolbar(AppSettings.ApplicationDirectory + "/Editor/WPF/CurveEditor/ToolBar.xaml");
            base.RegisterTools();
        }

        /// <summary>
        /// A read-only curve (IsEditable false, as for an external curve) offers no presets.
        /// </summary>
        public void OnShowPresets()
        {
            if (NativeEditor["IsEditable"].Value)
                new CurvePresets(this).ShowDialog();
        }

        public override string EditorTitle()
        {
            return "Curve Editor";
        }

        public override void OnUndo()
        {
            EditableResource.File.ActionManager.Undo();
        }

        public override void OnRedo()
        {
            EditableResource.File.ActionManager.Redo();
        }

        public override void OnSave(object s, ExecutedRoutedEventArgs e)
        {
            if (ParentEditor != null)
                ParentEditor.OnSave(s, e);
            else
                EditableResource.File.SaveFile("", false, false);
        }

        /// <summary>
        /// ValueType 0..3 holds a curve of 1..4 dimensions.
        /// </summary>
        public void OnSetDimension(int dimension)
        {
            EditableResource["ValueType"].Value = dimension - 1;
            NativeEditor.AsyncInvokeDelegate("RefreshFromSource");
        }

        /// <summary>
        /// Rebuilds the curve from a preset's formula; the native side evaluates the script.
        /// </summary>
        public void OnApplyFormula(string script, int nbControlPoints, bool isLinear)
        {
            NativeEditor.AsyncInvokeDelegate("ApplyFormula", script, nbControlPoints, isLinear);
        }

        public static CurveEditor CreateCurveEditor(string path, BaseEditor parentEditor, bool isEditable = true, bool showColorBars = true)
        {
            HHActions.ActionManager.BeginDiscardActions();
            CurveEditor result = null;
            AsyncBaseObjectResult curveResult = new AsyncBaseObjectResult();
            HHBaseObjectManager.Instance.BaseObjectAndCreateIFN.Invoke(path, curveResult);
            HHBaseObject curve = curveResult.GetObject();
            if (curve != null)
            {
                // Without a parent editor (nodal editor), the cache file follows the curve's file.
                HHBaseObjectFile owner = parentEditor != null ? parentEditor.NativeEditor.File : curve.File;
                String filepath = Editor.m_ProjectSettings.GlobalSettings.CacheFolderPath + owner.Path + ".editor";
                String name = "__EDITOR_CURVE_" + curve.Name;
                HHBaseObjectFile file = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(filepath, true);
                file.ActionManager = owner.ActionManager;
                AsyncBaseObjectResult edDataResult = new AsyncBaseObjectResult();
                HHBaseObjectManager.Instance.BaseObjectAndCreateIFN.Invoke(filepath + "/" + name, edDataResult);
                HHBaseObject edData = edDataResult.GetObject();
                if (edData == null)
                    edData = AsyncBaseObjectResult.WaitingNewBaseObject(file, "CNEdEditorCurve_Data", name, new Point(0, 0));
                if (edData != null)
                {
                    edData["ShowColorBars"].Value = showColorBars;
                    // The link field is named after the curve's handler, e.g. "ParticleSamplerCurve".
                    if (edData.ContainsField(curve.HandlerName.Substring(1)))
                        edData[curve.HandlerName.Substring(1)].Value = new HHBaseObjectLink(curve.FullName);
                    edData.AsyncInvokeDelegate("Load");
                    result = new CurveEditor(edData, curve, false, parentEditor, isEditable);
                    // The engine applies the fields later: wait for them so their changes are discarded too.
                    foreach (HHBaseObjectField field in edData.Fields)
                        field.Wait();
                }
            }
            HHActions.ActionManager.EndDiscardActions();
            return result;
        }
    }
}
