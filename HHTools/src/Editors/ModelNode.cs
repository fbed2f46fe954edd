/*
 * Builds the tree nodes of a mesh editor. A "General" settings node adds six child nodes, and each
 * child shows one category of the same object's properties. A resource node collects material
 * proxy text into an editor property and adds material and animation children. An animation node
 * shows a panel that is built once and then reused. Each settings node keeps only the property
 * items whose Category equals its own string, so these strings must match the categories on the
 * object's properties. Every FillProperties that builds children clears Childs first and then
 * marks the editor dirty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HHTools.Data;
using HHTools.Utils;

namespace HHTools.Editors
{
    /// <summary>
    /// Root of the import settings subtree. It lists only "General" properties and passes its own
    /// BaseObject to six child nodes, so all seven nodes edit one object.
    /// </summary>
    public class MeshImportSettingsNode : MeshNode
    {
        public ImportAssetProgression Progression;

        public LayerGroups LayerGroups { get; set; }

        public override string NodeType()
        {
            // All settings nodes return this same NodeType. They differ only in NodeName and in
            // the category they filter on.
            return "COvenBakeConfig_Mesh";
        }

        public override string NodeName()
        {
            return "General";
        }

        protected override System.Windows.Media.Brush GetDefaultBackgroundColor()
        {
            // BrushConverter parses the ARGB hex string, here an opaque light grey. Each call
            // creates a new converter and a new brush, and the "as" cast gives null if the result
            // is not a Brush.
            return
                new System.Windows.Media.BrushConverter().ConvertFromString("#FFEFEFEF") as
                    System.Windows.Media.Brush;
        }

        public MeshImportSettingsNode(MeshEditor ed, MeshNode parent, HHBaseObject l)
            : base(ed, parent)
        {
            // The constructor stores the object it is given, and FillProperties hands that same
            // reference to every child.
            BaseObject = l;
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        public override bool OnDropNode(AbstractNode draggedNode, int index)
        {
            // Returning false refuses every node dropped here, whatever the index.
            return false;
        }

        public override List<PropertyItem> GetProperties()
        {
            // Builds items for all properties of the object, then keeps those whose Category
            // equals "General" under the case-sensitive string ==. The result is an empty list
            // when none match.
            return HBOProperties.BuildPropertyItems(BaseObject).Where(r => r.Category == "General").ToList();
        }

        public override void FillProperties()
        {
            // Clearing first means a repeated call replaces the six children instead of
            // duplicating them.
            Childs.Clear();
            // Children are appended in this order. Each gets this node as parent and the same
            // BaseObject.
            Childs.Add(new MeshImportSettings_AnimationNode(m_Editor, this, BaseObject));
            Childs.Add(new MeshImportSettings_GeometryNode(m_Editor, this, BaseObject));
            Childs.Add(new MeshImportSettings_KdTreeNode(m_Editor, this, BaseObject));
            Childs.Add(new MeshImportSettings_AccelStructsSampling(m_Editor, this, BaseObject));
            Childs.Add(new MeshImportSettings_AccelStructsUV2PC(m_Editor, this, BaseObject));
            Childs.Add(new MeshImportSettings_BakeNode(m_Editor, this, BaseObject));
            // The dirty flag is raised on every rebuild, even when the object itself did not
            // change.
            m_ComEditor.IsDirty = true;
        }
    }

    /// <summary>
    /// Shows the object's "Animation" properties. It builds no children because its FillProperties
    /// is empty.
    /// </summary>
    public class MeshImportSettings_AnimationNode : MeshNode
    {
        public LayerGroups LayerGroups { get; set; }

        public override string NodeType()
        {
            return "COvenBakeConfig_Mesh";
        }

        public override string NodeName()
        {
            return "Animation";
        }

        protected override System.Windows.Media.Brush GetDefaultBackgroundColor()
        {
            return
                new System.Windows.Media.BrushConverter().ConvertFromString("#FFEFEFEF") as
                    System.Windows.Media.Brush;
        }

        public MeshImportSettings_AnimationNode(MeshEditor ed, MeshNode parent, HHBaseObject l)
            : base(ed, parent)
        {
            BaseObject = l;
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        public override List<PropertyItem> GetProperties()
        {
            // Same filter as the "General" node, keyed on "Animation".
            return HBOProperties.BuildPropertyItems(BaseObject).Where(r => r.Category == "Animation").ToList();
        }

        public override void FillProperties()
        {
        }
    }

    /// <summary>
    /// Shows the object's "Geometry" properties and has no children.
    /// </summary>
    public class MeshImportSettings_GeometryNode : MeshNode
    {
        public LayerGroups LayerGroups { get; set; }

        public override string NodeType()
        {
            return "COvenBakeConfig_Mesh";
        }

        public override string NodeName()
        {
            return "Geometry";
        }

        protected override System.Windows.Media.Brush GetDefaultBackgroundColor()
        {
            return
                new System.Windows.Media.BrushConverter().ConvertFromString("#FFEFEFEF") as
                    System.Windows.Media.Brush;
        }

        public MeshImportSettings_GeometryNode(MeshEditor ed, MeshNode parent, HHBaseObject l)
            : base(ed, parent)
        {
            BaseObject = l;
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        public override List<PropertyItem> GetProperties()
        {
            return HBOProperties.BuildPropertyItems(BaseObject).Where(r => r.Category == "Geometry").ToList();
        }

        public override void FillProperties()
        {
        }
    }

    /// <summary>
    /// Shows the object's "Bake" properties and has no children.
    /// </summary>
    public class MeshImportSettings_BakeNode : MeshNode
    {
        public LayerGroups LayerGroups { get; set; }

        public override string NodeType()
        {
            return "COvenBakeConfig_Mesh";
        }

        public override string NodeName()
        {
            return "Bake";
        }

        protected override System.Windows.Media.Brush GetDefaultBackgroundColor()
        {
            return
                new System.Windows.Media.BrushConverter().ConvertFromString("#FFEFEFEF") as
                    System.Windows.Media.Brush;
        }

        public MeshImportSettings_BakeNode(MeshEditor ed, MeshNode parent, HHBaseObject l)
            : base(ed, parent)
        {
            BaseObject = l;
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        public override List<PropertyItem> GetProperties()
        {
            return HBOProperties.BuildPropertyItems(BaseObject).Where(r => r.Category == "Bake").ToList();
        }

        public override void FillProperties()
        {
        }
    }

    /// <summary>
    /// Shows the object's "Kd-Tree" properties. The hyphen must match the property category
    /// exactly.
    /// </summary>
    public class MeshImportSettings_KdTreeNode : MeshNode
    {
        public LayerGroups LayerGroups { get; set; }

        public override string NodeType()
        {
            return "COvenBakeConfig_Mesh";
        }

        public override string NodeName()
        {
            return "Kd-Tree";
        }

        protected override System.Windows.Media.Brush GetDefaultBackgroundColor()
        {
            return
                new System.Windows.Media.BrushConverter().ConvertFromString("#FFEFEFEF") as
                    System.Windows.Media.Brush;
        }

        public MeshImportSettings_KdTreeNode(MeshEditor ed, MeshNode parent, HHBaseObject l)
            : base(ed, parent)
        {
            BaseObject = l;
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        public override List<PropertyItem> GetProperties()
        {
            return HBOProperties.BuildPropertyItems(BaseObject).Where(r => r.Category == "Kd-Tree").ToList();
        }

        public override void FillProperties()
        {
        }
    }

    /// <summary>
    /// Shows the object's "Sampling" properties and has no children.
    /// </summary>
    public class MeshImportSettings_AccelStructsSampling : MeshNode
    {
        public LayerGroups LayerGroups { get; set; }

        public override string NodeType()
        {
            return "COvenBakeConfig_Mesh";
        }

        public override string NodeName()
        {
            return "Sampling";
        }

        protected override System.Windows.Media.Brush GetDefaultBackgroundColor()
        {
            return
                new System.Windows.Media.BrushConverter().ConvertFromString("#FFEFEFEF") as
                    System.Windows.Media.Brush;
        }

        public MeshImportSettings_AccelStructsSampling(MeshEditor ed, MeshNode parent, HHBaseObject l)
            : base(ed, parent)
        {
            BaseObject = l;
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        public override List<PropertyItem> GetProperties()
        {
            return HBOProperties.BuildPropertyItems(BaseObject).Where(r => r.Category == "Sampling").ToList();
        }

        public override void FillProperties()
        {
        }
    }

    /// <summary>
    /// Shows properties in the "UVToPCoords" category, the string used for both NodeName and the
    /// filter.
    /// </summary>
    public class MeshImportSettings_AccelStructsUV2PC : MeshNode
    {
        public LayerGroups LayerGroups { get; set; }

        public override string NodeType()
        {
            return "COvenBakeConfig_Mesh";
        }

        public override string NodeName()
        {
            return "UVToPCoords";
        }

        protected override System.Windows.Media.Brush GetDefaultBackgroundColor()
        {
            return
                new System.Windows.Media.BrushConverter().ConvertFromString("#FFEFEFEF") as
                    System.Windows.Media.Brush;
        }

        public MeshImportSettings_AccelStructsUV2PC(MeshEditor ed, MeshNode parent, HHBaseObject l)
            : base(ed, parent)
        {
            BaseObject = l;
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        public override List<PropertyItem> GetProperties()
        {
            return HBOProperties.BuildPropertyItems(BaseObject).Where(r => r.Category == "UVToPCoords").ToList();
        }

        public override void FillProperties()
        {
        }
    }

    /// <summary>
    /// Node for the resource object. Its children are a material list for the first skin and, if
    /// any animations are published, an animation node. It also offers a command that gathers
    /// material proxy data.
    /// </summary>
    public class ModelNode : MeshNode
    {
        /// <summary>
        /// Holds the last animation node built. FillProperties overwrites it only when animations
        /// exist, so after a rebuild without animations it can still refer to an older node.
        /// </summary>
        private SkeletonAnimationNode _SkeletonAnimationNode;

        public override string NodeType()
        {
            return "CHmlFactory";
        }

        public override string NodeName()
        {
            return "Resource";
        }

        public DelegateCommand SaveStateCommand { get; set; }

        protected override System.Windows.Media.Brush GetDefaultBackgroundColor()
        {
            return
                new System.Windows.Media.BrushConverter().ConvertFromString("#FFEFEFEF") as
                    System.Windows.Media.Brush;
        }

        public ModelNode(MeshEditor ed, MeshNode parent, HHBaseObject l)
            : base(ed, parent)
        {
            BaseObject = l;
            // Invoking the command runs OnSaveState.
            SaveStateCommand = new DelegateCommand(OnSaveState);
        }

        /// <summary>
        /// Turns the object's file path into a ".pkml" path, loads or creates the "/Resource"
        /// object there, and walks every skin and every material. It joins the string form of each
        /// material proxy's file objects into one string and stores it in the editor's
        /// "MaterialUpgrader" property.
        /// </summary>
        public void OnSaveState()
        {
            try
            {
                var path = this.BaseObject.File.Path;
                // The string stays empty when the path is empty or nothing is found, and in that
                // case MaterialUpgrader is set to "".
                var materialsString = "";

                if (!string.IsNullOrEmpty(path))
                {
                    // For example, "meshes/rock.fbx" becomes "meshes/rock.pkml", and the object
                    // requested is then "meshes/rock.pkml/Resource".
                    var pkmlpath = System.IO.Path.ChangeExtension(path, ".pkml");

                    var entry = new AsyncBaseObjectResult();
                    // The result is read back from entry right after this call, and a null object
                    // skips the collection step.
                    HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(pkmlpath + "/Resource", entry);
                    var hbo = entry.GetObject();

                    if (hbo != null)
                    {
                        // A direct cast, so a "Skins" value of another type throws. The catch then
                        // ends the method before MaterialUpgrader is written.
                        HHBaseObjectArrayLink skinsArray = (HHBaseObjectArrayLink) hbo["Skins"].Value;
                    
                        foreach (HHBaseObjectLink skin in skinsArray)
                        {
                            var skinHbo = skin.BaseObject;
                            if (skinHbo != null)
                            {
                                var materialsArray = skinHbo["Materials"].Value as HHBaseObjectArrayLink;
                                // The "as" cast skips any skin whose "Materials" value is not an
                                // object array.
                                if (materialsArray == null) continue;
                                foreach (HHBaseObjectLink materialObject in materialsArray)
                                {
                                    var materialHbo = materialObject.BaseObject;
                                    if (materialHbo == null) continue;
                                    var materialProxyLink = materialHbo["MaterialProxy"].Value as HHBaseObjectLink;
                                    var materialProxy = materialProxyLink.BaseObject;

                                    if (materialProxy != null)
                                    {
                                        // The proxy's whole file object list is converted, not
                                        // only the proxy object.
                                        var materialProxyString =
                                            HHBaseObjectManager.Instance.ConvertToString(materialProxy.File.Objects);
                                        // Strings are appended with no separator, in skin order
                                        // and then material order.
                                        materialsString += materialProxyString;
                                    }
                                }
                            }
                        }
                    }

                }
                
                // Written only if every earlier step finished without an exception.
                m_Editor.EditableResource["MaterialUpgrader"].Value = materialsString;
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and the editor property keeps its previous
                // value.
                Console.WriteLine(e.Message);
                return;
            }

        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        public override bool OnDropNode(AbstractNode draggedNode, int index)
        {
            return false;
        }

        public override void FillProperties()
        {
            // Clearing first keeps repeated calls from stacking duplicate children.
            Childs.Clear();
            // A direct cast, so a missing or differently typed "Skins" value throws here.
            HHBaseObjectArrayLink skinsArray = (HHBaseObjectArrayLink)BaseObject["Skins"].Value;
            
            if (skinsArray.Count > 0)
            {
                // Only the first skin's materials are shown. Any later skins get no node.
                HHBaseObject skin = skinsArray[0].BaseObject;
                if (skin != null)
                {
                    var _MaterialListNode = new MaterialListNode(m_Editor, this, skin);
                    // The material list fills its own children before it is added.
                    _MaterialListNode.FillProperties();
                    Childs.Add(_MaterialListNode);
                }
            }

            // "PublishedAnims" is checked only for Count. The animation node receives the whole
            // resource object, not this array.
            HHBaseObjectArrayLink animationArray = (HHBaseObjectArrayLink)BaseObject["PublishedAnims"].Value;
            
            if (animationArray.Count > 0)
            {
                _SkeletonAnimationNode = new SkeletonAnimationNode(m_Editor, this, BaseObject);
                _SkeletonAnimationNode.FillProperties();
                Childs.Add(_SkeletonAnimationNode);
            }

            // The editor is marked dirty even when neither child was added.
            m_ComEditor.IsDirty = true;
        }
    }

    /// <summary>
    /// Animation node whose property area is a custom panel instead of a list of property items.
    /// </summary>
    public class SkeletonAnimationNode : MeshNode
    {
        /// <summary>
        /// Created on the first RefreshProperties call and kept for later calls.
        /// </summary>
        public MeshEditor_Animation MeshEditor_AnimationControlPanel;

        public override string NodeType()
        {
            return "SkeletalAnimation";
        }

        public override string NodeName()
        {
            return "Resource";
        }

        protected override System.Windows.Media.Brush GetDefaultBackgroundColor()
        {
            return
                new System.Windows.Media.BrushConverter().ConvertFromString("#FFEFEFEF") as
                    System.Windows.Media.Brush;
        }

        public SkeletonAnimationNode(MeshEditor ed, MeshNode parent, HHBaseObject l)
            : base(ed, parent)
        {
            BaseObject = l;
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        public override System.Windows.Controls.Panel RefreshProperties()
        {
            // The null check builds the panel only once, so every later refresh returns the same
            // instance and the state it holds.
            if (MeshEditor_AnimationControlPanel == null)
            {
                MeshEditor_AnimationControlPanel = new MeshEditor_Animation(m_Editor);
            }
            return MeshEditor_AnimationControlPanel;
        }

        public override bool OnDropNode(AbstractNode draggedNode, int index)
        {
            // Drops onto the animation node are always refused.
            return false;
        }

        /// <summary>
        /// No children, because the panel returned by RefreshProperties carries the whole display.
        /// </summary>
        public override void FillProperties()
        {
        }
    }
}
