/*
 * Represents one 2D backdrop layer object under its list node. The constructor subscribes to the
 * object's visibility, layer name and minification changes. A visibility change refreshes this
 * node's checkbox and the parent list's tri-state one, and minification drives the expanded state.
 * Deletion happens inside one global transaction, and drops are limited to 2D layers and 2D layer
 * lists.
 */
using HHTools.Data;
using System;
using System.Xml.XPath;

using System.Windows;
using System.Windows.Controls;
using HHTools.Utils;
using Ookii.Dialogs.Wpf;


using HHTools.Editors;

namespace HHTools.Editors
{
    public class BackdropLayers2D : BackdropNode
    {
        /// <summary>
        /// Typed reference to the owning list, kept so OnVisibilityChanged can raise IsVisible on
        /// it.
        /// </summary>
        BackdropLayers2DList Parent;

        public BackdropLayers2D(HHBaseObject o, ComEditor cEd, BackdropLayers2DList parent)
            : base(parent, cEd)
        {
            Parent = parent;
            // BaseObject must be assigned before the subscriptions below, which index it.
            BaseObject = o;
            // A change to this layer's visibility refreshes its own checkbox and makes the parent
            // recompute its tri-state one.
            BaseObject["IsVisible"].Notifiers += OnVisibilityChanged;
            BaseObject["LayerName"].Notifiers += OnLayerNameChanged;

            HookExpandedStateOnBaseObjectMinificationMode = true;

            if (o != null && !o.IsDestroyed)
                o.MinificationNotifier += _OnMinificationChanged;
        }
        void _OnMinificationChanged(HHBaseObject.EMinificationMode mode)
        {
            OnPropertyChanged("IsExpanded");
            // The node is shown expanded only for the Normal mode; every other minification mode
            // collapses it.
            OnExpandedChanged(mode == HHBaseObject.EMinificationMode.Normal);
        }

        public override UserControl RefreshEditor()
        {

            // Without a ResourceType there is no editor. Otherwise one entry selector is created
            // on first use, then reused and refreshed on each call.
            if (ResourceType == null)
                return null;

            if (m_EntrySelector == null)
                m_EntrySelector = new EntityEditor_EntrySelector(BaseObject, ResourceType, TargetFieldName);

            m_EntrySelector.OnRefreshEntrySelector();
            return m_EntrySelector;
        }

        bool OnVisibilityChanged(Object v)
        {
            OnPropertyChanged("IsVisible");
            Parent.OnPropertyChanged("IsVisible");
            return true;
        }

        public override void OnDelete()
        {
            // Removes the object together with its internally connected objects, registered as one
            // transaction.
            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("BackdropList_Delete", "Delete backdrop list", null);
            BaseObject.File.DeleteInternalConnectedObjects(BaseObject);
            BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }

        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            return nd is BackdropLayers2D;
        }

        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            return nd is BackdropLayers2DList;
        }


    }
}
