/*
 * Presents a particle node's descriptor object to the editor tree and rebuilds that node's
 * children from the descriptor's contents. The descriptor is always reached through the parent
 * node's "Descriptor" link, and every accessor yields null once that link's owner is destroyed or
 * being destroyed. The constructor hooks notifiers on the "Visible" and "States" fields and
 * Dispose unhooks the same two, so these calls must be paired while the descriptor is still
 * reachable. Edits made here, such as toggling visibility or adding a state, run inside a global
 * transaction on the file's action manager. NewDescriptor builds a ready-to-use descriptor with a
 * default spawn script and a Color field.
 */
using HHTools.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Ookii.Dialogs.Wpf;
using System.IO;
using System.Globalization;
using ICSharpCode.AvalonEdit.Highlighting;

namespace HHTools.Editors
{
    public class ParticleDescriptor : DependencyObject, INotifyPropertyChanged, IDisposable
    {
        public ParticleNode                 Parent;
        /// <summary>
        /// Starting with an empty delegate lets OnPropertyChanged invoke the event without a null
        /// check even when no binding has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
        public DelegateCommand<ParticleDescriptor> NewStateCommand { get; set; }

        /// <summary>
        /// Creates three objects in file f: the descriptor, a compiler expression holding the spawn
        /// script, and a field declaration. With initialLife 2 and initialSize 0.5 the script reads
        /// "Life = 2.0;" and "Size = 0.50;"; the invariant culture keeps a dot as the decimal
        /// separator on every locale.
        /// </summary>
        static public HHBaseObject             NewDescriptor(HHBaseObjectFile f, float initialLife = 1.0f, float initialSize = 1.0f)
        {
            HHBaseObject   new_obj = AsyncBaseObjectResult.WaitingNewBaseObject(f, "CParticleDescriptor");
            HHBaseObject   new_compiler = AsyncBaseObjectResult.WaitingNewBaseObject(f, "CCompilerSyntaxNodeExpression");
            HHBaseObjectField fieldSnippet = new_compiler["Expression"];
            fieldSnippet.Value = "function void\tEval()\n"
                + "{\n"
                + "\tLife = " + initialLife.ToString("0.0", CultureInfo.InvariantCulture) + ";\n"
                + "\tSize = " + initialSize.ToString("0.00", CultureInfo.InvariantCulture) + ";\n"
                + "\tVelocity = scene.axisUp();\n"
                + "\tColor = float4(1.0);\n"
                + "}\n";
            // The spawn evaluator is stored as a link to the expression's full name, which is how
            // SpawnScript finds it again.
            new_obj["SpawnEvaluator"].Value = new HHBaseObjectLink(new_compiler.FullName);

            HHBaseObject          new_obj_field = AsyncBaseObjectResult.WaitingNewBaseObject(f, "CParticleFieldDeclaration");
            new_obj_field["FieldName"].Value = "Color";
            new_obj_field["FieldType"].StringValue = "float4";

            // The Color declaration is listed in CustomFields because the default script assigns
            // Color.
            var links = new HHBaseObjectArrayLink();
            links.Add(new HHBaseObjectLink(new_obj_field.FullName));
            new_obj["CustomFields"].Value = links;

            return new_obj;
        }
        public ParticleDescriptor(ParticleNode parent)
        {
            Parent = parent;

            NewStateCommand = new DelegateCommand<ParticleDescriptor>(OnNewState);

            // RendererList is built once here, separately from the renderer nodes that
            // FillRenderers creates on each rebuild.
            RendererList = new ParticleRenderersList(Parent.m_Editor, Parent, this);

            // When no descriptor exists yet, no notifiers are attached; Dispose tests the same
            // condition before detaching.
            if (Descriptor != null)
            {
                {
                    var f = Descriptor["Visible"];
                    f.Notifiers = f.Notifiers + UpdateVisibility;
                }
                {
                    var f = States;
                    f.Notifiers = f.Notifiers + UpdateLayout_States;
                }
            }
        }
        public void Dispose()
        {
            // Detaches the notifiers attached in the constructor by subtracting the same method
            // delegates.
            if (Descriptor != null)
            {
                {
                    var f = States;
                    f.Notifiers = f.Notifiers - UpdateLayout_States;
                }
                {
                    var f = Descriptor["Visible"];
                    f.Notifiers = f.Notifiers - UpdateVisibility;
                }
            }
        }
        /// <summary>
        /// Rebuilds the children when the States field changes. The parent's updating flag blocks a
        /// nested rebuild while one is already running; the method returns true when it rebuilt and
        /// false when it skipped.
        /// </summary>
        public bool UpdateLayout_States(object o)
        {
            if (Parent.IsUpdating() == false)
            {
                Parent.SetIsUpdating(true);

                this.FillProperties();

                Parent.SetIsUpdating(false);
                return true;
            }

            return false;
        }

        public ParticleRenderersList RendererList { get; private set;}
        /// <summary>
        /// Only raises IsVisible so bindings read the current "Visible" value again.
        /// </summary>
        public bool UpdateVisibility(object o)
        {
            OnPropertyChanged("IsVisible");
            return true;
        }
        public bool IsVisible
        {
            get
            {
                if (Descriptor == null)
                    return false;
                return Descriptor["Visible"].Value;
            }
            // Sets MergeMediumIFP and Visible to the same value inside one transaction, then tells
            // the particle effect layer to refresh IsAllLayersVisible. With no descriptor the
            // assignment does nothing.
            set
            {
                if (Descriptor != null)
                {
                    Descriptor.File.ActionManager.CreateAndRegisterGlobalTransaction("SetVisibility", "Set node visibility", null);
                    Descriptor["MergeMediumIFP"].Value = value;
                    Descriptor["Visible"].Value = value;
                    Parent.m_Editor.ToolLayers.m_ParticleEffect.OnPropertyChanged("IsAllLayersVisible");
                    Descriptor.File.ActionManager.InvokeEndLastTransaction();
                }

            }
        }
        /// <summary>
        /// Returns null while the parent's base object is destroyed or being destroyed, otherwise
        /// the target of its "Descriptor" link; the other accessors rely on this null check.
        /// </summary>
        public HHBaseObject                 Descriptor
        {
            get
            {
                if (Parent.BaseObject.IsDestroyed || Parent.BaseObject.IsDestroying)
                    return null;

                var field = Parent.BaseObject["Descriptor"];
                var link = field.Value;
                return link.BaseObject;
            }
        }
        public HHBaseObject SpawnScript
        {
            get
            {
                if (Descriptor == null)
                    return null;
              
                var               field = Descriptor["SpawnEvaluator"];
                var               link = field.Value;
                // An empty link, or a target that is not a compiler expression, yields null
                // instead of an object of the wrong kind.
                if (string.IsNullOrEmpty(link.TargetPath)
                    || !link.BaseObject.IsTypeOf("CCompilerSyntaxNodeExpression"))
                {
                    return null;
                }
                return link.BaseObject;
            }
        }

        public HHBaseObject                Renderer
        {
            get
            {
                if (Descriptor == null)
                    return null;

                var         field = Descriptor["Renderer"];
                var         link = field.Value;
                // An empty target path means no renderer is assigned, so null is returned.
                if (!string.IsNullOrEmpty(link.TargetPath))
                    return link.BaseObject;

                return null;
            }
        }


        public HHBaseObjectField States
        {
            get
            {
                if (Descriptor != null)
                    return Descriptor["States"];
                return null;
            }
        }
        public HHBaseObjectField Events
        {
            get
            {
                if (Descriptor != null)
                    return Descriptor["CustomEvents"];
                return null;
            }
        }
        public HHBaseObjectField Samplers
        {
            get
            {
                if (Descriptor != null)
                    return Descriptor["Samplers"];
                return null;
            }
        }

        /// <summary>
        /// Maps sampler handler names to short name prefixes; both curve kinds share "Curve", and
        /// any unlisted type falls back to "Sampler_".
        /// </summary>
        static public Dictionary<string, string> SamplerNameToNick = new Dictionary<string, string>
        {
            { "CParticleSamplerCurve", "Curve" },
            { "CParticleSamplerDoubleCurve", "Curve" },
            { "CParticleSamplerTexture", "Image" },
            { "CParticleSamplerShape", "Shape" },
            { "CParticleSamplerProceduralTurbulence", "Turb" },
            { "CParticleSamplerAnimTrack", "Path" },
            { "CParticleSamplerSpectrum", "Audio" }
        };

        /// <summary>
        /// Picks a prefix from the published handler name, gathers existing sampler links and hands
        /// them to GetNextNumberedPropertyName together with the "SamplerName" property. For
        /// "CParticleSamplerTexture" the prefix is "Image_".
        /// </summary>
        static public string GenerateNewSamplerName(HHBaseObject particleEffect, HHBaseObjectField samplerField, string publishedName)
        {
            string prefix = "Sampler_";
            if (SamplerNameToNick.ContainsKey(publishedName))
                prefix = SamplerNameToNick[publishedName] + "_";

            var objects    = samplerField.Value as HHBaseObjectArrayLink;
            var psamplers  = samplerField.ParentObject;
            // Samplers owned by "_GlobalAttributes" are compared against the samplers of every
            // descriptor in the file; other samplers are compared against the effect's custom
            // attribute SamplerList when that link resolves.
            if (psamplers.Name == "_GlobalAttributes")
            {
                var file = particleEffect.File;
                foreach (HHBaseObject obj in file.Objects)
                {
                    if (obj.HandlerName.Contains("CParticleDescriptor"))
                    {
                        var arr = obj["Samplers"].Value as HHBaseObjectArrayLink;
                        objects.AddRange(arr);
                    }
                }
            }
            else if (particleEffect != null)
            {
                var attribs = particleEffect["CustomAttributes"];
                var link = attribs.Value;
                if (link != null && link.BaseObject != null)
                {
                    HHBaseObjectField render = link.BaseObject["SamplerList"];
                    var arr = render.Value as HHBaseObjectArrayLink;
                    objects.AddRange(arr);
                }
            }

            return Utils.Tools.GetNextNumberedPropertyName(prefix, "SamplerName", objects, 1, 1);
        }
        /// <summary>
        /// Each Fill helper creates one list node for this descriptor, fills it and appends it to
        /// the pending child list.
        /// </summary>
        private void FillSamplers(ref List<AbstractNode> newChilds)
        {
            var node = new ParticleSamplersList(Parent.m_Editor, Parent, this);
            node.FillProperties();
            newChilds.Add(node);
        }
        private void FillRenderers(ref List<AbstractNode> newChilds)
        {
            var node = new ParticleRenderersList(Parent.m_Editor, Parent, this);
            node.FillProperties();
            newChilds.Add(node);
        }
        private void FillFields(ref List<AbstractNode> newChilds)
        {
            var node = new ParticleFields(Parent.m_Editor, Parent, this);
            node.FillProperties();
            newChilds.Add(node);
        }
        private void FillEvents(ref List<AbstractNode> newChilds)
        {
            var node = new ParticleEventsList(Parent.m_Editor, Parent, this);
            node.FillProperties();
            newChilds.Add(node);
        }
        /// <summary>
        /// Adds one ParticleState per States link straight onto the parent's children, each with
        /// its evolvers already filled.
        /// </summary>
        private void FillStates()
        {
            if (States != null)
            {
                var arr = States.Value;

                foreach (var link in arr)
                {
                    ParticleState state = new ParticleState(Parent.m_Editor, Parent, this, link.BaseObject);
                    state.FillEvolvers();
                    Parent.Childs.Add(state);
                }
            }
        }
        /// <summary>
        /// Does nothing when the descriptor is missing or being torn down. Children are ordered
        /// fields, events, samplers, renderers, spawner script, then states.
        /// </summary>
        public void FillProperties()
        {
            var desc_ = Descriptor;
            if (desc_ == null || desc_.IsDestroyed || desc_.IsDestroying)
                return;

            var newChilds = new List<AbstractNode>();

            FillFields(ref newChilds);
            FillEvents(ref newChilds);
            FillSamplers(ref newChilds);
            FillRenderers(ref newChilds);
            newChilds.Add(new ParticleSpawnerScript(Parent.m_Editor, Parent, this, SpawnScript));
            // Replacing first matters: FillStates appends to the children afterwards, so states
            // end up after the fixed nodes and are not discarded by the replacement.
            Parent.ReplaceChilds(newChilds);


            FillStates();
        }
        /// <summary>
        /// Works on the command parameter rather than this instance and wraps CreateStateAction in
        /// a "NewState" transaction; a missing descriptor makes it a no-op.
        /// </summary>
        private void OnNewState(ParticleDescriptor desc)
        {
            if (desc.Descriptor == null)
                return;
            desc.Descriptor.File.ActionManager.CreateAndRegisterGlobalTransaction("NewState", "Create New State", null);
            CreateStateAction.Execute(desc.Descriptor);
            desc.Descriptor.File.ActionManager.InvokeEndLastTransaction();
        }
    }
}
