using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HHTools;
using HHTools.Data;
using HHTools.Editors;
using HHTools.Utils;
using System.ComponentModel;

namespace HHTools.Editors
{
    /// <summary>
    /// Tree node for a sampler whose "Shape" link targets either one shape descriptor or a
    /// "CShapeDescriptorCollection". Its child nodes, property list and icon all change with that
    /// link's target.
    /// </summary>
    public class ParticleSamplerShape : ParticleSampler
    {
        /// <summary>
        /// Commands bound by the view. Each gets the node as its argument, but only
        /// OnCreateShapeCollection uses it; the add and remove handlers act on this instance.
        /// </summary>
        public DelegateCommand<ParticleSamplerShape> AddShapeCommand { get; set; }
        public DelegateCommand<ParticleSamplerShape> CreateShapeCollection { get; set; }
        public DelegateCommand<ParticleSamplerShape> RemoveShapeCollection { get; set; }

        public string IconName
        {
            get
            {
                // The collection's handler name when Shape links to a collection; otherwise the
                // sampler object's own handler name, not the linked shape's.
                if (IsShapeCollection) return "CShapeDescriptorCollection";
                return BaseObject.HandlerName;
            }
        }

        public ParticleSamplerShape(ParticleEditor ed, ParticleNode parent, HHBaseObjectField samplerListField, HHBaseObject pSampler) : base(ed, parent, samplerListField, pSampler)
        {
            AddShapeCommand = new DelegateCommand<ParticleSamplerShape>(OnAddShape);
            CreateShapeCollection = new DelegateCommand<ParticleSamplerShape>(OnCreateShapeCollection);
            RemoveShapeCollection = new DelegateCommand<ParticleSamplerShape>(OnRemoveShapeCollection);

            // Changing the "Shape" link, for example switching to a collection, rebuilds the
            // children through UpdateLayout. An existing collection's "SubShapes" is watched too,
            // so adding or removing sub-shapes also refreshes the node.
            var field = BaseObject["Shape"];
            field.Notifiers += UpdateLayout;
            if (ShapeCollection != null)
            {
                var field2 = ShapeCollection["SubShapes"];
                field2.Notifiers += UpdateLayout;
            }
            
        }

        public override void OnDispose()
        {
            // Detaches the same handlers the constructor attached, looking the collection up again
            // by the current link.
            var field = BaseObject["Shape"];
            field.Notifiers -= UpdateLayout;
            if (ShapeCollection != null)
            {
                var field2 = ShapeCollection["SubShapes"];
                field2.Notifiers -= UpdateLayout;
            }
            base.OnDispose();
        }

        /// <summary>
        /// Notifier callback. Returns true when it refreshed and false when a refresh was already
        /// in progress.
        /// </summary>
        public bool UpdateLayout(object o)
        {
            // A collection created after construction would not notify this node yet, so the
            // callback subscribes itself here. It checks the invocation list first so repeated
            // calls don't stack duplicate subscriptions.
            if (ShapeCollection != null)
            {
                Func<object, bool> cbck = UpdateLayout;
                var invokeList = ShapeCollection["SubShapes"].Notifiers;
                if (invokeList == null || !invokeList.GetInvocationList().Contains(cbck))
                    ShapeCollection["SubShapes"].Notifiers += cbck;
            }

            // Re-entry guard. FillProperties can write fields, since reading Shape may create and
            // link a descriptor, and those writes can call back here; nested calls then just
            // return false.
            if (!IsUpdating())
            {
                SetIsUpdating(true);
                OnPropertyChanged("IconName");
                FillProperties();
                SetIsUpdating(false);
                return true;
            }
            return false;
        }

        public override string NodeName()
        {
            if(IsShapeCollection) return "SamplerShape [Collection]";
            else return "SamplerShape [Simple]";
        }
        public override List<PropertyItem> GetProperties()
        {
            if (BaseObject != null)
            {
                var pg = new PropertyGrid();
                
                // Keeps only fields in displayable categories, dropping link inputs and link
                // outputs.
                var vFields = HBOProperties.BuildPropertyItems(BaseObject).Where(r => AbstractNode.ShouldDisplayCategory(r.Category) && (r.ReferenceField.IsLink == false && r.ReferenceField.IsLinkOutput == false)).ToList();
                if (IsShapeCollection)
                {
                    // In collection mode Shape resolves to the collection object. Its fields are
                    // appended with a prefixed category, so "General" becomes "ShapeCollection
                    // [General]".
                    var vFields2 = HBOProperties.BuildPropertyItems(Shape).Where(r => AbstractNode.ShouldDisplayCategory(r.Category) && (r.ReferenceField.IsLink == false && r.ReferenceField.IsLinkOutput == false)).ToList();
                    vFields2.ForEach(it => it.Category = "ShapeCollection [" + it.Category + "]");
                    vFields.AddRange(vFields2);
                }

                return vFields;
            }
            return new List<PropertyItem>();
        }


        /// <summary>
        /// Resolves the "Shape" link to its target, whether a single descriptor or a collection. If
        /// the link is empty, reading this creates a "CShapeDescriptor" at point (0,0) in the same
        /// file, waits for it, and writes the link. The getter therefore modifies the object.
        /// </summary>
        public HHBaseObject Shape
        {
            get
            {
                // Returns null while the sampler object is being destroyed or after it has been
                // destroyed.
                if (BaseObject.IsDestroyed || BaseObject.IsDestroying) return null;
                var shapeField = BaseObject["Shape"];
                if (string.IsNullOrEmpty(shapeField.Value.TargetPath))
                {
                    var newHbo = AsyncBaseObjectResult.WaitingNewBaseObject(BaseObject.File, "CShapeDescriptor", null, new System.Windows.Point(0, 0));
                    shapeField.Value = new HHBaseObjectLink(newHbo.FullName);
                    return newHbo;
                }
                else
                {
                    return shapeField.Value.BaseObject;
                }
            }
        }

        /// <summary>
        /// Non-null only when the link target's handler is exactly "CShapeDescriptorCollection".
        /// Unlike Shape, it never creates an object.
        /// </summary>
        public HHBaseObject ShapeCollection
        {
            get
            {
                if (BaseObject.IsDestroyed || BaseObject.IsDestroying) return null;
                var shapeField = BaseObject["Shape"];
                if (!string.IsNullOrEmpty(shapeField.Value.TargetPath))
                {
                    HHBaseObject hbo = shapeField.Value.BaseObject;
                    if (hbo != null && hbo.HandlerName == "CShapeDescriptorCollection")
                    {
                        return hbo;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Builds one ParticleShapeDescriptor child per sub-shape link in collection mode, or a
        /// single child for a lone shape. It then swaps them in as this node's children.
        /// </summary>
        public override void FillProperties()
        {
            List<AbstractNode> fill = new List<AbstractNode>();

            var hboShape = Shape;
            if (ShapeCollection != null)
            {
                // Shape and ShapeCollection resolve to the same object here. An empty "SubShapes"
                // array leaves the node with no children.
                HHBaseObjectField subShapesField = Shape["SubShapes"];
                foreach (var s in subShapesField.Value)
                {
                    ParticleShapeDescriptor psSampler = new ParticleShapeDescriptor(m_Editor, this, s.BaseObject);
                    fill.Add(psSampler);
                }
            }
            else if (hboShape != null)
            {
                ParticleShapeDescriptor psSampler = new ParticleShapeDescriptor(m_Editor, this, hboShape);
                fill.Add(psSampler);
            }

            ReplaceChilds(fill);
            base.FillProperties();
        }

        /// <summary>
        /// Both resolve the link again on every read, so they follow the current target.
        /// </summary>
        public bool IsShapeCollection => ShapeCollection != null;
        public bool IsSingleShape => ShapeCollection == null;

        private bool _RefreshShapeProperties()
        {
            OnPropertyChanged("IsShapeCollection");
            OnPropertyChanged("IsSingleShape");
            OnPropertyChanged("Name");
            m_Editor.ToolLayers.RefreshCurrentNode();
            return true;
        }

        private void RefreshShapeProperties()
        {
            // Queues the notifications and tree refresh on the UI thread without waiting for them.
            DispatcherHelper.UIThread.BeginInvoke(new Func<bool>(_RefreshShapeProperties));
        }

        private void OnCreateShapeCollection(ParticleSamplerShape sFn)
        {
            // Waits for the PK thread's pending tasks so callers such as AddMultipleMesh and
            // OnPaste can read ShapeCollection right after this returns.
            ActionShape.CheckShapeCollectionAndCreateIFN(sFn);
            DispatcherHelper.PKThread.WaitEndOfTasks();
        }
        private void OnRemoveShapeCollection(ParticleSamplerShape sFn)
        {
            var shapeCollectionHBO = ShapeCollection;
            if (shapeCollectionHBO != null)
            {
                // The conversion runs as one global transaction, ended after the scope, so it
                // undoes as a single step.
                this.BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Delete ShapeDescriptorCollection", "Delete ShapeDescriptorCollection Node", null);
                using (var scope = new Scope())
                {
                    var subShapesField = shapeCollectionHBO["SubShapes"];
                    HHBaseObjectArrayLink shapes = subShapesField.Value;
                    HHBaseObject mainShape = null;
                    // With more than one sub-shape the user must confirm, because only the first
                    // is kept. Answering No leaves mainShape null, so nothing is changed inside
                    // the transaction.
                    if (shapes.Count > 1)
                    {
                        if (MessageBox.Show("Converting the shape collection back to a single shape will only keep the first shape.\nAre you sure you want to continue ?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        {
                            if(!string.IsNullOrEmpty(shapes[0].TargetPath))
                                mainShape = shapes[0].BaseObject;
                        }
                    }
                    else if (shapes.Count > 0 && !string.IsNullOrEmpty(shapes[0].TargetPath))
                    {
                        // A first link with an empty target path leaves mainShape null, and the
                        // collection stays in place.
                        mainShape = shapes[0].BaseObject;
                    }

                    if (mainShape != null)
                    {
                        // The collection's sub-shape array is emptied and the sampler relinked to
                        // the kept shape before the collection is deleted.
                        shapeCollectionHBO["SubShapes"].Value = new HHBaseObjectArrayLink();
                        if (mainShape != null)
                        {
                            BaseObject["Shape"].Value = new HHBaseObjectLink(mainShape.FullName);
                        }
                        shapeCollectionHBO.File.DeleteInternalConnectedObjects(shapeCollectionHBO);
                    }
                }
                this.BaseObject.File.ActionManager.InvokeEndLastTransaction();
            }
        }
        private void OnAddShape(ParticleSamplerShape sFn)
        {
            ActionShape.CreateShape(BaseObject, this);
        }

        public override bool IsContentBrowserNodeCompatible(ContentBrowserItem item)
        {
            // Only mesh resources can be dropped on this node.
            return item.ResourceTypeID == HHTools.Resources.EResourceType.Mesh;
        }

        public override bool DropContentBrowserItem(ContentBrowserItem item, ParticleEditor_Treeview treeView)
        {
            if (item.ResourceTypeID == HHTools.Resources.EResourceType.Mesh)
            {
                return OnDropMesh(item);
            }
            return false;
        }


        public void AddMultipleMesh(string resourcePath)
        {
            // Gets the sub-mesh names from the backend. It converts a single shape into a
            // collection first, because meshes are always added as collection entries.
            List<string> meshNames = EditorBackend.GetMeshSubNames(resourcePath);
            if (!IsShapeCollection)
            {
                OnCreateShapeCollection(this);
            }
            HHBaseObject hboShapeCollection = ShapeCollection;
            // Sets the collection's sampling heuristic to 2 before the meshes are added.
            hboShapeCollection["SamplingHeuristic"].Value = 2;
            ParticleEditor_Treeview.AddMeshInShapeCollection(hboShapeCollection, resourcePath, meshNames);
        }

        public bool OnDropMesh(ContentBrowserItem item)
        {
            string resourcePath = item.VirtualPath;
            var file = BaseObject.File;
            // One "Drop" transaction wraps the collection creation and every added mesh, so a
            // single undo reverts the whole drop.
            file.ActionManager.CreateAndRegisterGlobalTransaction("Drop", "Drop " + item.FullKey, null);
            AddMultipleMesh(resourcePath);

            file.ActionManager.InvokeEndLastTransaction();
            return true;
        }

        public override void OnPaste(int index)
        {
            using (var scope = new Scope())
            {
                var file = BaseObject.File;
                file.ActionManager.CreateAndRegisterGlobalTransaction("Paste", "Paste Node", null);
                string copyBuffer = Clipboard.GetText();
                // Merges the clipboard text into this file and returns the objects it produced.
                List<HHBaseObject> allHbo = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(file, copyBuffer);

                foreach (var hbo in allHbo)
                {
                    // Only descriptors that no other object references are attached, so shapes
                    // nested inside pasted objects are not added a second time. A single shape
                    // becomes a collection before the first one is added.
                    if (hbo.IsTypeOf("CShapeDescriptor") && hbo.ReferencingObjects.Count == 0)
                    {
                        if (!IsShapeCollection)
                        {
                            OnCreateShapeCollection(this);
                        }
                        HHBaseObjectField subShapeField = ShapeCollection["SubShapes"];
                        HHBaseObjectArrayLink newArray = subShapeField.Value;
                        newArray.Add(new HHBaseObjectLink(hbo.FullName));
                        // The array is written back through the field's Value setter rather than
                        // only modified in place.
                        subShapeField.Value = newArray;
                    }
                }
                file.ActionManager.InvokeEndLastTransaction();
            }
        }

        
    }
}
