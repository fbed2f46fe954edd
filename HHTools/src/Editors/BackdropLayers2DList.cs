/*
 * A folder for one object's 2D backdrops, either background or foreground, as chosen at
 * construction. That choice picks which list field the folder reads and the handler name used for
 * pasting. The constructor subscribes UpdateLayout to the field, so edits to it rebuild the
 * children. The checkbox is tri-state, computed from the children's IsVisible values and, when
 * set, written to every child.
 */
using System;
using System.Linq;
using HHTools.Data;

namespace HHTools.Editors
{
    public class BackdropLayers2DList : BackdropFolder
    {
        bool m_IsBackground;
        public bool IsBackground
        {
            get
            {
                return m_IsBackground;
            }
            set
            {
                m_IsBackground = value;
                // ChildListFieldName has to be set through this setter before the constructor
                // subscribes, since the subscription indexes by that name.
                ChildListFieldName = m_IsBackground ? "BackgroundLayers2D" : "ForegroundLayers2D";
                NativeHandlerName = "CNEdEditorBackdrop_Layer2D";
            }
        }

        public BackdropLayers2DList(HHBaseObject o, ComEditor cEd, AbstractNode parent, bool isBackground)
            : base(parent, cEd)
        {
            BaseObject = o;
            IsBackground = isBackground;
            LayerInfo = IsBackground ? " (Background)" : " (Foreground)";

            BaseObject[ChildListFieldName].Notifiers += UpdateLayout;
        }

        /// <summary>
        /// A field change arriving during a drop or another fill returns false without refilling,
        /// which also prevents re-entrant fills.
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
            // FolderIcon depends on IsExpanded, so it is raised together with the expansion
            // change.
            OnPropertyChanged("FolderIcon");
            base.OnExpandedChanged(value);
        }



        public string LayerInfo { get; set; }

        public override string NodeName()
        {
            return "2D Backdrops" + LayerInfo;
        }

        public string FolderIcon { get { return IsExpanded ? "FolderOpen" : "FolderClosed"; } }



        /// <summary>
        /// With 3 children and 2 visible, the result is null (mixed). No visible children, or no
        /// children at all, gives false.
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
            // Holding left Ctrl also asks the editor to hide the others, but the visibility below
            // is applied to all children regardless of its result.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
            {
                m_Editor.m_Editor.OnHideAllExceptSelectedSpawnerIFP(this);
            }

            foreach (var node in Childs)
            {
                // A null (mixed) value is written as is to each child's IsVisible.
                node.BaseObject["IsVisible"].Value = visibility;
            }

        }
    }
}
