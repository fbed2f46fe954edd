/*
 * Shows a progress window for asset import, with one instance at a time held in
 * Editor.ImportAssetProgression. CreateAndInitialize and HideAndDestroy queue its creation or
 * closing on the UI thread through the custom UI dispatcher. When called on the worker thread,
 * they keep running the worker's update loop until that field changes. The Notify and Register
 * methods can be called from any thread and update the controls synchronously through the window's
 * own dispatcher.
 */
using HHTools;
using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for ImportAssetProgression.xaml
    /// </summary>
    public partial class ImportAssetProgression : Window
    {
        /// <summary>
        /// Amount the increments add up to; each increment is divided by it before being added to
        /// the bar.
        /// </summary>
        float _ProgressTotal = 0.0f;

        private void m_BorderTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        public ImportAssetProgression(float total = 0)
        {
            _ProgressTotal = total;

            InitializeComponent();

            _Cancel.IsEnabled = false;
        }

        /// <summary>
        /// Runs on the UI thread; does nothing when a window already exists.
        /// </summary>
        static void _CreateAndInitialize(float total)
        {
            if (Editor.ImportAssetProgression == null)
            {
                Editor.ImportAssetProgression = new ImportAssetProgression(total);
                Editor.ImportAssetProgression.Show();
            }
        }

        /// <summary>
        /// Runs on the UI thread; clearing the field is what releases a worker waiting in
        /// HideAndDestroy.
        /// </summary>
        static void _HideAndDestroy()
        {
            if (Editor.ImportAssetProgression != null)
            {
                Editor.ImportAssetProgression.OnFinished();
                Editor.ImportAssetProgression = null;
            }
        }

        public static void CreateAndInitialize(float total)
        {
            DispatcherHelper.UIThread.BeginInvoke(new Action<float>(_CreateAndInitialize), total);

            // Requires threaded mode, as PKThread is dereferenced. From the UI thread the call
            // returns at once, since the window is only created on a later Run of the UI
            // dispatcher.
            if (DispatcherHelper.PKThread.CheckAccess())
            {
                // The worker keeps running its UpdateLoop until the UI thread has set the field.
                while (Editor.ImportAssetProgression == null)
                    DispatcherHelper.PKThread.UpdateLoop();
            }
        }

        public static void HideAndDestroy()
        {
            DispatcherHelper.UIThread.BeginInvoke(new Action(_HideAndDestroy));

            if (DispatcherHelper.PKThread.CheckAccess())
            {
                // Waits on the worker until _HideAndDestroy has run and cleared the field.
                while (Editor.ImportAssetProgression != null)
                    DispatcherHelper.PKThread.UpdateLoop();
            }
        }

        public void NotifyCurrentAssetName(string name)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    _AssetName.Text = "Importing : " + name;
                }));
        }

        public void NotifyProgressIncrement(float inc)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // A total of zero or less ignores every increment, which also avoids dividing by
                // zero.
                if (_ProgressTotal <= 0.0f) return;

                // Example: with total 4 and a Maximum of 1 set by RegisterProgressionAmount, an
                // increment of 1 adds 0.25 and the text shows 25 %; Min caps the text at 100 %.
                _ProgressBar.Value += (inc / _ProgressTotal);
                float val = Math.Min(100.0f * (float)(_ProgressBar.Value / _ProgressBar.Maximum), 100.0f);
                _Progression.Text = ((int)val).ToString() + " %";
            }));
        }

        public void RegisterProgressionAmount(float amount)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Sets the bar's scale; since increments are already divided by the total, a
                // Maximum of 1 fills the bar once the increments reach the total.
                _ProgressBar.Maximum = amount;
            }));
        }

        public void NotifyProgressMessage(string message)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                _AssetMessage.Text = message;
            }));
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
        }

        public void OnFinished()
        {
            // Close before the window has loaded is not expected to take effect, so it is deferred
            // until Loaded. It runs on the UI thread through BeginInvoke.
            if (this.IsLoaded == false)
            {
                this.Loaded += new RoutedEventHandler((s, args) =>
                {
                    try
                    {
                        Close();
                    }
                    catch
                    {
                    }
                });
                return;
            }

            try
            {
                Close();
            }
            catch
            {
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
