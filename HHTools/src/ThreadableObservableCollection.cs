using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Security;

namespace HHTools
{
    /// <summary>
    /// Simple Threadable ObservableCollection
    /// Because otherwise, you WILL have the following error message:
    /// NotSupportedException: This type of CollectionView does not support changes to its SourceCollection from a thread different from the Dispatcher thread
    /// </summary>
    /// 
    /// <see cref="http://support.microsoft.com/kb/938416"/>
    /// 

    public class ThreadableObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Changes are always applied on this dispatcher's thread. Calls from other threads are
        /// queued to it.
        /// </summary>
        private Dispatcher currentDispatcher;

        public Dispatcher CurrentDispatcher
        {
            get { return currentDispatcher; }
        }

        public ThreadableObservableCollection()
        {
            // Binds to the dispatcher from DispatcherHelper.UIThread. Use the other constructor to
            // bind to a different one.
            currentDispatcher = DispatcherHelper.UIThread.GetDispatcher();
        }

        public ThreadableObservableCollection(Dispatcher dispatcher)
        {
            if (dispatcher == null) throw new ArgumentNullException("dispatcher", "dispatcher cannot be set to null");

            currentDispatcher = dispatcher;
        }


        /// <summary>
        /// Overridden to include cross-thread exceptions
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        protected override void InsertItem(int index, T item)
        {
            if (currentDispatcher.CheckAccess())
            {
                base.InsertItem(index, item);
            }
            else
            {
                // Invoke waits until the insert has run on the dispatcher thread, so the next
                // index computed from the list sees this insert.
                currentDispatcher.Invoke(new Action<int, T>(this.InsertItem), index, item);
            }
        }

        protected override void ClearItems()
        {
            if (currentDispatcher.CheckAccess())
            {
                base.ClearItems();
            }
            else
            {
                currentDispatcher.BeginInvoke(new Action(this.ClearItems));
            }
        }

        protected override void RemoveItem(int index)
        {
            if (currentDispatcher.CheckAccess())
            {
                base.RemoveItem(index);
            }
            else
            {
                // Invoke waits until the removal has run on the dispatcher thread, so the next
                // index computed from the list sees this removal.
                currentDispatcher.Invoke(new Action<int>(this.RemoveItem), index);
            }
        }

        protected override void SetItem(int index, T item)
        {
            if (currentDispatcher.CheckAccess())
            {
                base.SetItem(index, item);
            }
            else
            {
                currentDispatcher.BeginInvoke(new Action<int, T>(this.SetItem), index, item);
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (currentDispatcher.CheckAccess())
            {
                base.MoveItem(oldIndex, newIndex);
            }
            else
            {
                currentDispatcher.BeginInvoke(new Action<int, int>(this.MoveItem), oldIndex, newIndex);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (currentDispatcher.CheckAccess())
            {
                base.OnPropertyChanged(e);
            }
            else
            {
                // Count and indexer notifications are marshalled too, so bindings see them only on
                // the dispatcher thread.
                currentDispatcher.BeginInvoke(new Action<PropertyChangedEventArgs>(this.OnPropertyChanged), e);
            }
        }
    }
}
