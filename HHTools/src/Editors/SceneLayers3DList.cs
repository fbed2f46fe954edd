/*
 * A folder for 3D backdrops, labelled World or Effect by the list field it is given. Like the 2D
 * list, it rebuilds its children through UpdateLayout when that field changes and derives a
 * tri-state checkbox from the children's IsVisible values. It can also hand one notifier callback
 * down to its SceneLayers3D children.
 */
using System;
using HHTools.Data;

namespace HHTools.Editors
{
    public class SceneLayers3DList : BackdropFolder
    {
        Func<object, bool> m_ChildNotifier;
        /// <summary>
        /// Only the first assignment takes effect; while a callback is stored, later ones are
        /// ignored. It is pushed only to the SceneLayers3D children present at that moment.
        /// </summary>
        public Func<object, bool> ChildNotifier
        {
            get
            {
                return m_ChildNotifier;
            }
            set
            {
                if(m_ChildNotifier == null)
                {
                    m_ChildNotifier = value;
                    for(int i = 0; i < this.Childs.Count; ++i)
                    {
                        var child = Childs[i] as SceneLayers3D;
                        if(child != null)
                            child.ChildNotifier = value;
                    }
                }
            }
        }

        public string LayerType { get; set; }

        public override string NodeName()
        {
            return "3D Backdrops (" + LayerType + ")";
        }

        public SceneLayers3DList(HHBaseObject o, ComEditor cEd, AbstractNode parent, string childListFieldName)
            : base(parent, cEd)
        {

            // Exactly "SceneLayers3D" gives World; any other field name gives Effect.
            if (childListFieldName == "SceneLayers3D")
                LayerType = "World";
            else
                LayerType = "Effect";

            this.ChildListFieldName = childListFieldName;
            this.NativeHandlerName = "CNEdEditorBackdrop_Layer3D";

                   
            // Assigned after ChildListFieldName, because the subscription below indexes the field
            // by that name.
            BaseObject = o;
            BaseObject[ChildListFieldName].Notifiers += UpdateLayout;
        }

        /// <summary>
        /// Skips the refill and returns false while an update is already in progress.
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


        protected override void OnExpandedChanged(bool value)
        {
            OnPropertyChanged("FolderIcon");
            base.OnExpandedChanged(value);
        }

        public string FolderIcon { get { return IsExpanded ? "FolderOpen" : "FolderClosed"; } }
        /// <summary>
        /// Two of four children visible gives null; no children at all gives false.
        /// </summary>
        protected override bool? OnGetVisibility()
        {
            int cpt = 0;
            foreach (var node in Childs)
            {
                if (node.BaseObject["IsVisible"].Value)
                    cpt++;
            }

            // no node are visible ?
            if (cpt == 0)
                return false;
            // all nodes are visible ?
            else if (cpt == Childs.Count)
                return true;
            // in-between.
            return null;
        }

        protected override void OnSetVisibility(bool? visibility)
        {
            bool isKeyDown = false;

            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
            {
                // When the Ctrl-driven hide reports true, the children's IsVisible values are left
                // untouched; otherwise every child receives the value, including null.
                isKeyDown = m_Editor.m_Editor.OnHideAllExceptSelectedSpawnerIFP(this);
            }

            if(!isKeyDown)
            {
                foreach (var node in Childs)
                {
                    node.BaseObject["IsVisible"].Value = visibility;
                }
            }
        }

    }
}
