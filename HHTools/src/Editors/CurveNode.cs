/*
 * Shows a curve editor for the native editor's active external curve and copies that editor's
 * cursor X position back into the native editor. RefreshEditor builds the curve editor lazily. If
 * no usable external curve is set, it first gets or creates this node's CSamplerCurve and makes it
 * the active curve. InstallCurveEditor subscribes to cursor changes and UninstallCurveEditor
 * unsubscribes. RefreshCurveEditor therefore drops the current editor before the node is rebuilt.
 * SelfInsert adds a new curve backdrop object to a parent folder's child list.
 */
using System.Windows;
using System.Windows.Controls;
using HHTools.Data;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace HHTools.Editors
{
    class CurveNode: SceneLayers3D
    {
        public CurveEditor _CurveEditor;
        public CurveNode(HHBaseObject o, ComEditor cEd, BackdropNode parent): base(o, cEd, parent)
        {
        }
        public void InstallCurveEditor(CurveEditor editor)
        {
            _CurveEditor = editor;
            if (_CurveEditor != null)
                _CurveEditor.NativeEditor["CursorCoordX"].Notifiers += OnCursorMoved;
        }
        public void UninstallCurveEditor()
        {
            if (_CurveEditor != null)
                _CurveEditor.NativeEditor["CursorCoordX"].Notifiers -= OnCursorMoved;
            _CurveEditor = null;
        }
        /// <summary>
        /// Writes 0 to ActiveExternalCurveCursor when no curve editor is installed, and otherwise
        /// forwards the editor's current CursorCoordX.
        /// </summary>
        public bool OnCursorMoved (object o)
        {
            float val = 0f;
            if (_CurveEditor != null)
            {
                val = _CurveEditor.NativeEditor["CursorCoordX"].Value;
            }
            if (m_Editor.m_NativeEditor != null)
            {
                m_Editor.m_NativeEditor["ActiveExternalCurveCursor"].Value = val;
            }
            return true;
        }
        /// <summary>
        /// Reuses the link in this node's SamplerCurve field. Only when it is null or points at no
        /// object does it create one, store a link by FullName, and then read the field back so the
        /// returned link is the stored one.
        /// </summary>
        HHBaseObjectLink CreateSamplerCurveIFN()
        {
            HHBaseObjectLink ol = BaseObject["SamplerCurve"].Value;
            if (ol == null || ol.BaseObject == null)
            {
                HHBaseObject o = AsyncBaseObjectResult.WaitingNewBaseObject(m_Editor.m_NativeEditor.File, "CSamplerCurve", null, new Point(0, 0));
                BaseObject["SamplerCurve"].Value = new HHBaseObjectLink(o.FullName);
                ol = BaseObject["SamplerCurve"].Value;
            }
            return ol;
        }
        public override UserControl RefreshEditor()
        {
            if (_CurveEditor == null)
            {
                // Look through ExternalCurve
                HHBaseObjectLink ol = m_Editor.m_NativeEditor["ActiveExternalCurve"].Value as HHBaseObjectLink;
                // This flag is read before any sampler curve is created, and the same value is
                // passed on to the new editor.
                bool isEditable = m_Editor.m_NativeEditor["ActiveExternalCurveIsEditable"].Value;
                // No ExternalCurve, create one
                if (ol == null || ol.BaseObject == null)
                {
                    // Create SamplerCurve if not
                    ol = CreateSamplerCurveIFN();
                    m_Editor.m_NativeEditor["ActiveExternalCurve"].Value = ol;
                }
                if (ol != null && ol.BaseObject != null)
                {
                    // Install new curve editor
                    InstallCurveEditor(CurveEditor.CreateCurveEditor(ol.BaseObject.FullName, m_Editor.m_RootEditor, isEditable, false));
                }
            }
            // Later calls return the existing editor unchanged. The result is null if no curve
            // could be linked.
            return _CurveEditor;
        }
        public void RefreshCurveEditor()
        {
            // Uninstalling clears _CurveEditor so that RefreshEditor's null check builds a fresh
            // editor, and it detaches the old editor's cursor notifier.
            UninstallCurveEditor();
            m_Editor.m_Editor.ToolLayers.RefreshCurrentNode();
        }
        public override void CopyFields(BackdropNode node)
        {
            base.CopyFields(node);
        }
        static public void SelfInsert(BackdropFolder parent, ContentBrowserItem src)
        {
            HHBaseObject item = AsyncBaseObjectResult.WaitingNewBaseObject(parent.m_Editor.m_NativeEditor.File, "CNEdEditorBackdrop_Curve", null, new Point(0, 0));
            HHBaseObjectArrayLink ol = parent.BaseObject[parent.ChildListFieldName].Value as HHBaseObjectArrayLink;
            ol.Add(new HHBaseObjectLink(item.FullName));
            // The changed array link is assigned back through the field after Add.
            parent.BaseObject[parent.ChildListFieldName].Value = ol;
        }
    }
}
