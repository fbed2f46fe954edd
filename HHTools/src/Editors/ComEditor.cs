/*
 * Editor context passed to backdrop nodes: it raises property-change notifications and holds
 * callbacks for expand, copy and delete, plus a dirty flag.
 */
using System;
using System.ComponentModel;

namespace HHTools.Editors
{

    public class ComEditor : INotifyPropertyChanged
    {

        #region Methods

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public Action<AbstractNode> DelegateExpandedChanged;
        public Action DelegateCopy;
        public Action DelegateDelete;
        #endregion

        /// <summary>
        /// Starts false; nothing in this class sets it.
        /// </summary>
        public bool IsDirty = false;

        public ComEditor()
        {
        }

        /// <summary>
        /// The callbacks are stored exactly as passed in.
        /// </summary>
        public ComEditor(Action<AbstractNode> action, Action copyAction, Action deleteAction)
        {
            this.DelegateExpandedChanged = action;
            this.DelegateCopy = copyAction;
            this.DelegateDelete = deleteAction;
        }
    }
}
