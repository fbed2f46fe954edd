/*
 * Defines the tree nodes for particle sampler objects. Each node wraps an HHBaseObject and
 * supplies a display name, an editor control for the side panel, and drag-and-drop placement
 * rules. Subclasses build their viewer control on first use in RefreshEditor and cache it there.
 * Their RefreshCurveEditor methods drop that cache and ask ToolLayers to refresh the current node,
 * so the next RefreshEditor call builds a fresh control. The anim-track sampler keeps a list of
 * shape samplers to choose from, and it passes cursor moves from its curve editor to the native
 * editor through notifier subscriptions that it adds and removes in pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;

namespace HHTools.Editors
{
    /// <summary>
    /// Base sampler node that all sampler types derive from; it handles deletion as one undoable
    /// step and decides where a sampler may be dropped.
    /// </summary>
    public class ParticleSampler : ParticleNode
    {
        // m_SamplerListField is a field containing a list of samplers : Sampler is inserted or removed to this field
        public HHBaseObjectField m_SamplerListField;

        public ParticleSampler(ParticleEditor b, ParticleNode parent, HHBaseObjectField samplerListField,HHBaseObject pSampler)
            : base(b, parent, pSampler)
        {
            IsDraggable = true;
            m_SamplerListField = samplerListField;
        }

        public override string NodeName()
        {
            // Reads the object's "SamplerName" field; because of the 'as' cast, a value that is
            // not a string gives a null name.
            return BaseObject["SamplerName"].Value as string;
        }

        public override void OnDelete()
        {
            // Opening a global transaction before deleting and closing it afterwards groups the
            // removal of the object and everything connected to it into a single undo entry.
            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("DeleteNode", "Delete Node", null);
            BaseObject.File.DeleteInternalConnectedObjects(BaseObject);
            BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }

        // is the target node a possible parent
        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            // Only sampler-list or attribute nodes may become the parent of a dragged sampler; any
            // other target refuses the drop.
            if (nd is ParticleSamplersList || nd is Attributes)
            {
                return true;
            }
            return false;
        }
        // is the target node at the same level
        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            // Any ParticleSampler counts as a sibling, subclasses included, so a curve sampler can
            // be placed next to an image sampler.
            if (nd is ParticleSampler)
            {
                return true;
            }
            return false;
        }

    }

    public class ParticleSamplerSpectrum : ParticleSampler
    {
        /// <summary>
        /// Cached viewer; RefreshEditor creates it, and RefreshCurveEditor clears it so it will be
        /// built again.
        /// </summary>
        public AudioViewer _AudioViewer;

        public ParticleSamplerSpectrum(ParticleEditor b, ParticleNode parent, HHBaseObjectField samplerListField, HHBaseObject pSampler)
            : base(b, parent, samplerListField, pSampler)
        {
        }

        public override UserControl RefreshEditor()
        {
            if (_AudioViewer == null)
            {
                // ParentNode must be a ParticleNode here, because its editor is passed to the
                // viewer along with the object's full name.
                _AudioViewer = AudioViewer.CreateAudioViewer(BaseObject.FullName, (ParentNode as ParticleNode).m_Editor, true, true);
            }
            return _AudioViewer;
        }

        public void RefreshCurveEditor()
        {
            // Clearing the cache before the layer refresh makes the next RefreshEditor call build
            // a new viewer rather than reuse the old one.
            _AudioViewer = null;
            m_Editor.ToolLayers.RefreshCurrentNode();
        }
    }
    /// <summary>
    /// Shows an int binding value plus one, for example 0 becomes 1; the value must be a boxed int
    /// or the cast throws, and ConvertBack returns null, so edits are not written back.
    /// </summary>
    public class DimensionConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            int intVal = (int)o;
            intVal++;
            return intVal;
        }
        public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class ParticleSamplerCurve : ParticleSampler
    {
        /// <summary>
        /// Cached curve editor for this sampler's own object, rebuilt after RefreshCurveEditor.
        /// </summary>
        public CurveEditor _CurveEditor;

        public ParticleSamplerCurve(ParticleEditor ed, ParticleNode parent, HHBaseObjectField samplerListField, HHBaseObject pSampler)
            : base(ed, parent, samplerListField, pSampler)
        {
        }

        public override string NodeName()
        {
            return "SamplerCurve";
        }


        // This function gets the possible parameters in the form of PropertyItem
        // you have to filter out the properties with name
        public override List<PropertyItem> GetProperties()
        {
            if (BaseObject != null)
            {
                // Only these eight properties are shown in the property grid; every other property
                // of the object stays hidden.
                return HBOProperties.BuildPropertyItems(BaseObject).Where(r => (r.DisplayName == "SamplerName"
                                                                || r.DisplayName == "SamplerDescription"
                                                                || r.DisplayName == "UserData"
                                                                || r.DisplayName == "AttributeSamplerAtEvolve"
                                                                || r.DisplayName == "MinLimits"
                                                                || r.DisplayName == "MaxLimits"
                                                                || r.DisplayName == "IsProbabilityCurve"
                                                                || r.DisplayName == "Quality")).ToList();
            }
            // With no object, an empty list is returned rather than null, so callers can always
            // iterate the result.
            return new List<PropertyItem>();
        }

        public override UserControl RefreshEditor()
        {
            if (_CurveEditor == null)
            {
                _CurveEditor = CurveEditor.CreateCurveEditor(BaseObject.FullName, (ParentNode as ParticleNode).m_Editor, true, true);
            }
            return _CurveEditor;
        }

        public void RefreshCurveEditor()
        {
            _CurveEditor = null;
            // to refresh a particular editor you need to call for the current layer
            // the curve will be auto re-created
            m_Editor.ToolLayers.RefreshCurrentNode();
        }


        /// <summary>
        /// overload of the cut/copy/paste function this modification is meant to restore the CurveValue in the 'SplineData'
        /// member property in addition to the base copy
        /// </summary>
        /// <param name="index"></param>
        public override void OnPaste(int index)
        {
            // The clipboard text is passed unchanged to the spline paste routine, which restores
            // the curve values at the given index.
            String Data = System.Windows.Clipboard.GetText();
            HHBaseObjectFile file = BaseObject.File;
            // this transaction is needed to avoir a double undo problem
            file.ActionManager.CreateAndRegisterGlobalTransaction("PasteNode", "Paste Node", null);
            using (new Scope())
            {
                ParticleEvolverSpline.PasteCurveValues(BaseObject, Data, index);
            }
            // The transaction is closed only after the paste scope ends, so everything the paste
            // changes falls inside it.
            file.ActionManager.InvokeEndLastTransaction();
            // The cached curve editor is dropped so the pasted curve values appear in the rebuilt
            // editor.
            RefreshCurveEditor();
        }
    }

    /// <summary>
    /// Inherits the filtered properties, paste handling and curve editor unchanged; only the node
    /// name differs.
    /// </summary>
    public class ParticleSamplerDoubleCurve : ParticleSamplerCurve
    {

        public ParticleSamplerDoubleCurve(ParticleEditor ed, ParticleNode parent, HHBaseObjectField samplerListField, HHBaseObject pSampler)
            : base(ed, parent, samplerListField, pSampler)
        {
        }

        public override string NodeName()
        {
            return "SamplerDoubleCurve";
        }
    }

    public class ParticleSamplerImage : ParticleSampler
    {
        /// <summary>
        /// Built on first RefreshEditor and kept for the life of the node, since this class has no
        /// method that clears it.
        /// </summary>
        private AtlasViewer m_AtlasViewer;

        public ParticleSamplerImage(ParticleEditor ed, ParticleNode parent, HHBaseObjectField samplerListField, HHBaseObject pSampler)
            : base(ed, parent, samplerListField, pSampler)
        {
        }

        public override string NodeName()
        {
            return "SamplerImage";
        }
        public override UserControl RefreshEditor()
        {
            if (m_AtlasViewer == null)
            {
                m_AtlasViewer = AtlasViewer.CreateAtlasViewer(BaseObject.FullName, (ParentNode as ParticleNode).m_Editor);
            }

            return m_AtlasViewer;
        }

    }

    public class SamplerTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            HHBaseObject sampler = value as HHBaseObject;
            if (sampler == null || sampler.NativeBaseObject == IntPtr.Zero)
            {
                return "<none>";
            }
            else
            {
                return sampler["SamplerName"].Value;
            }    
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class ParticleSamplerAnimTrack : ParticleSampler
    {
        public CurveEditor _CurveEditor;

        public List<HHBaseObject> SamplerShapes
        {
            get;
            private set;
        }

        /// <summary>
        /// Placeholder meaning "no sampler"; the constructor sets its native pointer to zero, and
        /// TargetSampler uses that zero to mean an empty link.
        /// </summary>
        private HHBaseObject DummyObject = new HHBaseObject();

        public ParticleSamplerAnimTrack(ParticleEditor ed, ParticleNode parent, HHBaseObjectField samplerListField, HHBaseObject pSampler)
            : base(ed, parent, samplerListField, pSampler)
        {
            SamplerShapes = new List<HHBaseObject>();

            HHBaseObjectArrayLink samplers = samplerListField.Value as HHBaseObjectArrayLink;
            DummyObject.NativeBaseObject = IntPtr.Zero;
            SamplerShapes.Add(DummyObject);

            foreach (HHBaseObjectLink val in samplers)
            {
                // Only shape samplers from the same sampler list are offered; links with no object
                // and samplers of other types are skipped.
                if ((val.BaseObject != null) && (val.BaseObject.IsTypeOf("CParticleSamplerShape")))
                {
                    HHBaseObject curSamplerShape = val.BaseObject;
                    SamplerShapes.Add(curSamplerShape);
                }
            }

            // This subscription must be removed in OnDispose; otherwise the native editor keeps
            // calling back into a disposed node.
            m_Editor.NativeEditor["ActiveExternalCurve"].Notifiers += OnActiveExternalCurveModified;
        }

        public override void OnDispose()
        {
            // Detaches the cursor handler from the current curve editor before the active-curve
            // handler is removed and base disposal runs.
            UninstallCurveEditor();
            m_Editor.NativeEditor["ActiveExternalCurve"].Notifiers -= OnActiveExternalCurveModified;
            base.OnDispose();
        }

        public bool OnActiveExternalCurveModified(object o)
        {
            RefreshCurveEditor();
            return true;
        }

        public bool OnCursorMoved(object o)
        {
            // When no curve editor is installed, the native cursor is reset to 0.
            float curValueAtCurrValue = 0.0f;
            if (_CurveEditor != null)
            {
                // Copies the curve editor's cursor X onto the native editor's
                // "ActiveExternalCurveCursor", so the cursor position is shared.
                curValueAtCurrValue = _CurveEditor.NativeEditor["CursorCoordX"].Value;
            }

            if (m_Editor.NativeEditor != null)
            {
                m_Editor.NativeEditor["ActiveExternalCurveCursor"].Value = curValueAtCurrValue;
            }

            return true;
        }

        public void InstallCurveEditor(CurveEditor editor)
        {
            // A null editor may be installed; in that case no cursor subscription is made, and
            // RefreshEditor returns null.
            _CurveEditor = editor;

            if (_CurveEditor != null)
            {
                _CurveEditor.NativeEditor["CursorCoordX"].Notifiers += OnCursorMoved;
            }
        }

        public void UninstallCurveEditor()
        {
            if (_CurveEditor != null)
            {
                _CurveEditor.NativeEditor["CursorCoordX"].Notifiers -= OnCursorMoved;
            }
            _CurveEditor = null;
        }

        public override UserControl RefreshEditor()
        {
            if (_CurveEditor == null)
            {
                // The curve shown is not this sampler's own object but whichever curve the native
                // editor marks as active, with its editable flag taken from the editor too.
                HHBaseObjectLink link = m_Editor.NativeEditor["ActiveExternalCurve"].Value as HHBaseObjectLink;
                bool isEditable = m_Editor.NativeEditor["ActiveExternalCurveIsEditable"].Value;

                // With no active curve, no editor is created and null is returned, so the panel
                // receives no control.
                if (link != null && link.BaseObject != null)
                {
                    InstallCurveEditor(CurveEditor.CreateCurveEditor(link.BaseObject.FullName, (ParentNode as ParticleNode).m_Editor, isEditable, false));
                }
            }
            return _CurveEditor;
        }

        public void RefreshCurveEditor()
        {
            // Uninstalling both detaches the cursor handler and clears the cache, so the refresh
            // builds an editor for the currently active curve.
            UninstallCurveEditor();
            m_Editor.ToolLayers.RefreshCurrentNode();
        }

        public override string NodeName()
        {
            return "SamplerAnimTrack";
        }
        
        public HHBaseObject TargetSampler
        {
            get
            {
                HHBaseObjectLink curSampler = BaseObject["Sampler"].Value;
                if (curSampler.BaseObject != null)
                {
                    return curSampler.BaseObject;
                }
                else
                {
                    return DummyObject;
                }
            }
            set
            {
                HHBaseObject curSampler = value;
                // Choosing the placeholder, recognised by its zero native pointer, clears the link
                // by storing an empty name.
                if (curSampler.NativeBaseObject == IntPtr.Zero)
                {
                    BaseObject["Sampler"].Value = new HHBaseObjectLink("");
                    return;
                }

                // The link is set only when a sibling shape-sampler node has the same full name;
                // for example, a value whose name matches no sibling leaves "Sampler" unchanged.
                foreach(AbstractNode nd in ParentNode.Childs)
                {
                    if (nd is ParticleSamplerShape)
                    {
                        ParticleSamplerShape samplerShapeNode = nd as ParticleSamplerShape;
                        if (samplerShapeNode.BaseObject.FullName == value.FullName)
                        {
                            BaseObject["Sampler"].Value = new HHBaseObjectLink(samplerShapeNode.BaseObject.FullName);
                        }
                    }
                }

            }
        }
    }

    public class ParticleSamplerTurbulence : ParticleSampler
    {
        /// <summary>
        /// Built from this sampler's object on first RefreshEditor and then reused.
        /// </summary>
        private ParticleEditor_3DFieldViewer FieldViewer;

        public ParticleSamplerTurbulence(ParticleEditor ed, ParticleNode parent, HHBaseObjectField samplerListField, HHBaseObject pSampler)
            : base(ed, parent, samplerListField, pSampler)
        {
        }

        public override string NodeName()
        {
            return "SamplerTurbulence";
        }
        public override UserControl RefreshEditor()
        {
            if (FieldViewer == null)
            {
                FieldViewer = new ParticleEditor_3DFieldViewer(BaseObject);
            }

            return FieldViewer;
        }

    }





}
