/*
 * Base class for bindable objects whose PropertyChanged handlers always run on one dispatcher's
 * thread. That dispatcher is chosen at construction and never changes. Calls made from other
 * threads are queued to it.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace HHTools
{
    /// <summary>
    /// Bindable object that raises PropertyChanged on its dispatcher thread
    /// </summary>
    public abstract class ThreadableBindableObject : INotifyPropertyChanged
    {
        private Dispatcher currentDispatcher;

        public Dispatcher CurrentDispatcher
        {
            get { return currentDispatcher; }
        }

        public ThreadableBindableObject()
        {
            currentDispatcher = DispatcherHelper.UIThread.GetDispatcher();
        }

        public ThreadableBindableObject(Dispatcher dispatcher)
        {
            // Null is rejected here so that OnPropertyChanged never has to check the dispatcher.
            if (dispatcher == null) throw new ArgumentNullException("dispatcher", "dispatcher cannot be set to null");

            currentDispatcher = dispatcher;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // On the dispatcher thread, handlers run at once. From any other thread, the call
                // is queued with BeginInvoke and returns immediately, so handlers run later, and
                // the handler list is read again at that time.
                if (currentDispatcher.CheckAccess())
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
                else
                {
                    currentDispatcher.BeginInvoke(new Action<string>(this.OnPropertyChanged), propertyName);
                }
            }
        }
    }
}
