/*
 * Presents a particle layer as a draggable timeline track in the particle editor's node tree,
 * backed by a base object and a separate ParticleDescriptor. Timing is read from and written to
 * the layer's Delay, DurationInSeconds and Infinite fields. The optional Evaluator and
 * FluxFunction links decide which script and curve child nodes are built. Changes to those links,
 * or to the descriptor's Visible field, flow back through notifier callbacks that are subscribed
 * in the constructor and removed in OnDispose. Visibility is a tri-state that combines the layer
 * with every trail evolver below it.
 */
using HHTools.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.CodeDom;
using System.Windows.Media.Media3D;
using HHTools.Utils;
using System.Windows.Input;
using System.IO;

namespace HHTools.Editors
{
    public class ParticleLayer : ParticleNode
    {
        public ParticleEffect ParticleEffect;

        /// <summary>
        /// Registered with empty metadata, so there is no default value and no change callback; the
        /// CLR property below only wraps GetValue/SetValue.
        /// </summary>
        public static DependencyProperty DescriptorProperty = DependencyProperty.Register("Descriptor", typeof(ParticleDescriptor), typeof(ParticleLayer), new PropertyMetadata());
        public DelegateCommand<ParticleLayer> NewFluxFunctionCommand { get; set; }
        public DelegateCommand NewEvaluatorCommand { get; set; }

        public ParticleDescriptor Descriptor
        {
            get { return (ParticleDescriptor)this.GetValue(DescriptorProperty); }
            set { this.SetValue(DescriptorProperty, value); }
        }

        protected override Brush GetDefaultBackgroundColor()
        {
            return (Brush)(new BrushConverter().ConvertFromString("#FFFF1414"));
        }
        public ParticleLayer(ParticleEditor b, ParticleNode parent, ParticleEffect ps, HHBaseObject l)
            : base(b, parent, l)
        {
            IsDraggable = true;
            ParticleEffect = ps;
            // The descriptor must exist before the Visible subscription below, which reads
            // Descriptor.Descriptor.
            Descriptor = new ParticleDescriptor(this);

            NewFluxFunctionCommand = new DelegateCommand<ParticleLayer>(OnNewFluxFunction);
            NewEvaluatorCommand = new DelegateCommand(OnNewEvaluator);


            // Replacing either link reruns UpdateLayout, which rebuilds the child nodes through
            // FillProperties; OnDispose removes both handlers.
            BaseObject["FluxFunction"].Notifiers += UpdateLayout;
            BaseObject["Evaluator"].Notifiers += UpdateLayout;
            // The handler is attached only when an inner descriptor exists, and OnDispose checks
            // the same condition before detaching it.
            if (Descriptor.Descriptor != null)
                Descriptor.Descriptor["Visible"].Notifiers += UpdateVisibility;
        }
        public override bool HasVisibility { get { return true; } }

        public override bool UpdateVisibility(object o)
        {
            // The parent is refreshed first, so an ancestor's mixed or uniform state takes this
            // layer's change into account.
            ParentNode.UpdateVisibility(o);
            return base.UpdateVisibility(o);
        }
        protected override void OnSetVisibility(bool? visibility)
        {
            bool executed = false;
            // With left Ctrl held, the editor is asked to isolate this spawner; if it reports that
            // nothing ran, the normal toggle below runs instead.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                executed = m_Editor.OnHideAllExceptSelectedSpawnerIFP(this);
            }
            if (!executed)
            {
                // Expects a non-null visibility, since .Value is read. The layer and all its trail
                // evolvers change inside one global transaction, so the toggle is a single
                // undoable action.
                using (new Scope())
                {
                    BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("SetVisibility", "SetVisibility Node");

                    Descriptor.IsVisible = visibility.Value;
                    var evoS = GetAllSubParticleNodeType<ParticleEvolverTrail>(this);
                    foreach (var evo in evoS)
                    {
                        evo.Descriptor.IsVisible = visibility.Value;
                    }
                    BaseObject.File.ActionManager.InvokeEndLastTransaction();
                }
            }
        }
        /// <summary>
        /// Example: if the layer and all trails are visible, the result is true; if the layer and
        /// all trails are hidden, it is false; any mix gives null. With no trails, both All checks
        /// are true, so the result follows the layer alone.
        /// </summary>
        protected override bool? OnGetVisibility()
        {
            bool atleastONE = false;
            var evoS = GetAllSubParticleNodeType<ParticleEvolverTrail>(this);
            if (Descriptor.IsVisible)
                atleastONE = true;
            bool ALLVisible = evoS.All((EvolverTrail) => EvolverTrail.Descriptor.IsVisible);
            if (Descriptor.IsVisible && ALLVisible)
                return true;
            bool ALLUNVisible = evoS.All((EvolverTrail) => !EvolverTrail.Descriptor.IsVisible);
            if (!atleastONE && ALLUNVisible)
                return false;
            return null;
        }
        public override void OnDispose()
        {
            // Handlers are detached before the descriptor is disposed, so no notifier fires into a
            // disposed descriptor.
            if (Descriptor != null && Descriptor.Descriptor != null)
                Descriptor.Descriptor["Visible"].Notifiers -= UpdateVisibility;
            Descriptor.Dispose();
            BaseObject["FluxFunction"].Notifiers -= UpdateLayout;
            BaseObject["Evaluator"].Notifiers -= UpdateLayout;
            base.OnDispose();
        }
        /// <summary>
        /// Reentrancy guard: a call made while an update is already running returns false and
        /// leaves the children alone. Returns true only when FillProperties actually ran.
        /// </summary>
        public bool UpdateLayout(object o)
        {
            if (!IsUpdating())
            {
                SetIsUpdating(true);

                FillProperties();

                SetIsUpdating(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// An empty or null TargetPath counts as no flux function, whatever BaseObject the link
        /// would resolve to.
        /// </summary>
        HHBaseObject FluxFunction
        {
            get
            {
                var field = BaseObject["FluxFunction"];
                if (string.IsNullOrEmpty(field.Value.TargetPath))
                    return null;
                return field.Value.BaseObject;
            }
        }
        HHBaseObject Evaluator
        {
            get
            {
                var field = BaseObject["Evaluator"];
                if (string.IsNullOrEmpty(field.Value.TargetPath))
                    return null;
                return field.Value.BaseObject;
            }
        }
        /// <summary>
        /// Infinite layers keep their stored duration unchanged. The double is narrowed to float,
        /// so fine precision is lost.
        /// </summary>
        public override void _SetDuration(double duration)
        {
            if (!(bool)BaseObject["Infinite"].Value)
                BaseObject["DurationInSeconds"].Value = Convert.ToSingle(duration);

        }
        public override void _SetStartTime(double startTime)
        {
            BaseObject["Delay"].Value = Convert.ToSingle(startTime);
        }
        /// <summary>
        /// Infinite layers report PositiveInfinity instead of the stored DurationInSeconds.
        /// </summary>
        public override float _GetDuration()
        {
            if ((bool)BaseObject["Infinite"].Value)
                return Single.PositiveInfinity;
            return (float)BaseObject["DurationInSeconds"].Value;
        }
        public override float _GetStartTime()
        {
            return (float)BaseObject["Delay"].Value;
        }
        public override bool _IsTrack()
        {
            return true;
        }
        /// <summary>
        /// A layer may only be dropped under an events list or a layer-folder kind of node.
        /// </summary>
        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            return nd.GetType() == typeof(ParticleEventsList) || nd.IsKindOfLayerFolderType();
        }
        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            return nd.IsKindOfLayerType();
        }
        public override string NodeName()
        {
            return BaseObject.Name;
        }
        /// <summary>
        /// Both inserts go to index 0, so the flux function node ends up first and the evaluator
        /// second, ahead of any children the descriptor added. Marks the editor dirty afterwards.
        /// </summary>
        public override void FillProperties()
        {
            Descriptor.FillProperties();
            InsertEvaluatorIFP();
            InsertFluxFunctionIFP();
            m_ComEditor.IsDirty = true;
        }
        public void InsertEvaluatorIFP()
        {
            var field = Evaluator;
            if (field != null)
            {
                var t = new LayerScript(m_Editor, this, field);
                Childs.Insert(0, t);
            }
        }
        public void InsertFluxFunctionIFP()
        {
            var field = FluxFunction;
            if (field != null)
            {
                var t = new ParticleFluxFunction(m_Editor, this, FluxFunction);
                Childs.Insert(0, t);
            }

        }
        public override void OnDelete()
        {
            DeleteAction.Execute(this);
        }
        /// <summary>
        /// Does nothing if an evaluator is already linked. Creating the expression object, seeding
        /// its template Run function and linking it by full name all happen in one transaction.
        /// </summary>
        void OnNewEvaluator()
        {
            if (Evaluator == null)
            {
                BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("NewEvaluator", "New Evaluator Node");
                var newBO = AsyncBaseObjectResult.WaitingNewBaseObject(BaseObject.File, "CCompilerSyntaxNodeExpression", null, new Point(0, 0));
                (newBO["Expression"]).Value = "function void\tRun()\n{\n}\n";
                BaseObject["Evaluator"].Value = new HHBaseObjectLink(newBO.FullName);
                BaseObject.File.ActionManager.InvokeEndLastTransaction();
            }
        }
        /// <summary>
        /// Does nothing if a flux function already exists. Creates a curve sampler with fixed
        /// starting vectors and links it by full name, all inside one transaction.
        /// </summary>
        void OnNewFluxFunction(ParticleLayer desc)
        {
            if (FluxFunction == null)
            {
                BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("NewFluxFunction", "New FluxFunction Node");

                var newBO = AsyncBaseObjectResult.WaitingNewBaseObject(BaseObject.File, "CParticleSamplerCurve", null, new Point(0, 0));
                newBO["MinLimits"].Value = new HHBaseObjectVector<float>() { 0, 0, 0, 0 };
                newBO["FloatValues"].Value = new HHBaseObjectVector<float>() { 1, 1 };
                newBO["FloatTangents"].Value = new HHBaseObjectVector<float>() { 0, 0, 0, 0 };
                BaseObject["FluxFunction"].Value = new HHBaseObjectLink(newBO.FullName);
                BaseObject.File.ActionManager.InvokeEndLastTransaction();
            }
        }
        /// <summary>
        /// Merges the editable fields of the layer object with those of its descriptor object, with
        /// the layer's fields first. Both lists drop hidden categories and any link or link-output
        /// field.
        /// </summary>
        public override List<PropertyItem> GetProperties()
        {
            var displayedProps = HBOProperties.BuildPropertyItems(BaseObject)
                .Where(r => ShouldDisplayCategory(r.Category) && (r.ReferenceField.IsLink == false && r.ReferenceField.IsLinkOutput == false)
                ).ToList();
            var displayedProps2 = HBOProperties.BuildPropertyItems(Descriptor.Descriptor).Where(r => ShouldDisplayCategory(r.Category) && (r.ReferenceField.IsLink == false && r.ReferenceField.IsLinkOutput == false)
                ).ToList();
            List<PropertyItem> allProps = new List<PropertyItem>();
            allProps.AddRange(displayedProps);
            allProps.AddRange(displayedProps2);
            return allProps;
        }
    }
}
