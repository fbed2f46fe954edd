/*
 * Gives a particle sampler declaration its attribute-list entry: an icon name, a description, a
 * remove command and moving up or down in the editor's "SamplerList". The constructor subscribes
 * to the "SamplerDescription" notifier, and for shape-descriptor samplers also to "ShapeType", so
 * the icon and text follow later edits; OnDispose must undo exactly those subscriptions. Removal
 * and both moves each run inside a global transaction that is opened before the first change and
 * ended after the last.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HHTools.Editors
{
    public class AttributeSampler : AttributeDefinition
    {
        public Utils.DelegateCommand RemoveSamplerCommand { get; set; }

        public AttributeSampler( ParticleEditor ed, ParticleEditor_Attributes attrEditor
            , HHBaseObject decl )
            :base(ed, attrEditor, decl)
        {
            RemoveSamplerCommand = new Utils.DelegateCommand( OnRemoveSampler); 
            // Default icon is the handler name plus ".med"; shape samplers then replace it with an
            // icon chosen by the shape below.
            IconName = BaseObject.HandlerName + ".med";
            if (BaseObject.HandlerName == "CParticleSamplerShape")
            {
                HHBaseObject shape = BaseObject["Shape"].Value.BaseObject;
                if (null != shape)
                {
                    // A shape descriptor's icon depends on its ShapeType, so it is the only case
                    // that needs a live subscription; any other shape uses its own handler name.
                    if (shape.HandlerName == "CShapeDescriptor")
                    {
                        shape["ShapeType"].Notifiers += OnShapeTypeChanged;
                        IconName = ParticleShapeDescriptor.ShapeTypeToIconName(shape["ShapeType"].Value) + ".med";
                    }
                    else
                    {
                        IconName = shape.HandlerName + ".med";
                    }
                }
            }
            OnPropertyChanged("IconName");

            BaseObject["SamplerDescription"].Notifiers += OnDescriptionChanged;
            // Called once by hand so the description is filled in before the first notification
            // arrives.
            this.OnDescriptionChanged(BaseObject["SamplerDescription"].Value);
        }

        public override void OnDispose()
        {
            BaseObject["SamplerDescription"].Notifiers -= OnDescriptionChanged;
            // Mirrors the constructor's conditions so the ShapeType handler is removed only where
            // it was added.
            if (BaseObject.HandlerName == "CParticleSamplerShape")
            {
                HHBaseObject shape = BaseObject["Shape"].Value.BaseObject;
                if( null != shape && shape.HandlerName == "CShapeDescriptor")
                {
                    shape["ShapeType"].Notifiers -= OnShapeTypeChanged;
                }
            }
            
        }

        bool OnShapeTypeChanged( object o )
        {
            IconName = ParticleShapeDescriptor.ShapeTypeToIconName((int)o) + ".med";
            OnPropertyChanged("IconName");
            return true;
        }

        void OnRemoveSampler()
        {
            // The deletion is wrapped in a named transaction; the begin and
            // InvokeEndLastTransaction calls must stay paired.
            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("RemoveSampler", "RemoveSampler Node :"+BaseObject.Name);
            BaseObject.File.DeleteInternalConnectedObjects(BaseObject);
            BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }

        public bool OnDescriptionChanged(dynamic o)
        {
            _Description = o as string;
            // Turns each literal backslash-n sequence in the stored text into a real line break,
            // so "a\\nb" shows on two lines.
            _Description = _Description.Replace("\\n","\n");
            OnPropertyChanged("Description");
            OnPropertyChanged("ShortDescription");

            return true;
        }

        override public string GetDescription()
        {
            // With an empty description the list shows the sampler's "SamplerName" value instead.
            return string.IsNullOrEmpty(_Description)?BaseObject["SamplerName"].Value:_Description;
        }

        protected override void OnVirtualMoveUp(AttributeDefinition def)
        {
            var file = this.BaseObject.File;
            file.ActionManager.CreateAndRegisterGlobalTransaction("Attribute MoveDown", "MoveDown Attribute Sampler");
            var decField = EditorAttributes.DeclarationList["SamplerList"];
            var decllink = decField.Value as HHBaseObjectArrayLink;

            // Finds the index of def in the list and removes it, then reinserts it one slot
            // earlier: an item at index 2 comes back at index 1, and an item at index 0 is clamped
            // and stays at 0.
            int i = 0;
            foreach( var link in decllink )
            {
                if( link.BaseObject == def.BaseObject )
                {
                    decllink.Remove(link);
                    break;
                }
                ++i;
            }

            --i;

            i = i < 0 ? 0 : i;

            if( i < decllink.Count )
            {
                decllink.Insert(i, new HHBaseObjectLink(def.BaseObject.FullName) );
            }
            else
            {
                decllink.Add(new HHBaseObjectLink(def.BaseObject.FullName));
            }

            // The edited list is assigned back through the field's Value.
            decField.Value = decllink;


            file.ActionManager.InvokeEndLastTransaction();
        }


        protected override void OnVirtualMoveDown(AttributeDefinition def)
        {
            var file = this.BaseObject.File;
            file.ActionManager.CreateAndRegisterGlobalTransaction("Attribute MoveDown", "MoveDown Attribute Sampler");
            var decField = EditorAttributes.DeclarationList["SamplerList"];
            var decllink = decField.Value as HHBaseObjectArrayLink;

            // i is raised before the match test, so it ends at the old index plus one: in a list
            // of 5, index 2 is reinserted at 3, and the last item (i = 5, count 4 after removal)
            // is appended.
            int i = 0;
            foreach (var link in decllink)
            {
                ++i;
                if (link.BaseObject == def.BaseObject)
                {
                    decllink.Remove(link);
                    break;
                }
            }

            if (i < decllink.Count)
            {
                decllink.Insert(i, new HHBaseObjectLink(def.BaseObject.FullName));
            }
            else
            {
                decllink.Add(new HHBaseObjectLink(def.BaseObject.FullName));
            }

            decField.Value = decllink;


            file.ActionManager.InvokeEndLastTransaction();
        }
    }
}
