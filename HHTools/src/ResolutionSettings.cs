/*
 * Provides one shared window for choosing a preset rendering resolution and applying it to an
 * editor. The static instance is built when the class is first used, and callers set m_Editor
 * before showing it. Closing only hides the window, so the same instance and its current selection
 * are reused each time. Ok applies the selected size and closes only when an editor is set, while
 * Default sends NaN by NaN when an editor is set and closes in every case.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for ResolutionSettings.xaml
    /// </summary>
    public partial class ResolutionSettings : Window
    {
        public class ResolutionItem
        {
            public ResolutionItem(double w, double h)
            { Resolution = new Size(w, h); }
            public ResolutionItem(Size s)
            { Resolution = s; }
            public Size Resolution
            { get; set; }

            public override string ToString()
            {
                // For example, the item built from 1024 and 768 shows in the list as "1024 x 768".
                return Resolution.Width + " x " + Resolution.Height;
            }
        }

        public static ResolutionSettings Instance
        {
            get { return _uniqueInstance; }
        }

        private ObservableCollection<ResolutionItem> ResolutionList
        { get; set; }

        public HHTools.Editors.DockableEditor m_Editor = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public ResolutionSettings()
        {
            ResolutionList = new ObservableCollection<ResolutionItem>();
            ResolutionList.Add(new ResolutionItem(800, 600));
            ResolutionList.Add(new ResolutionItem(1024, 768));
            ResolutionList.Add(new ResolutionItem(1280, 1024));
            ResolutionList.Add(new ResolutionItem(1920, 1080));
            ResolutionList.Add(new ResolutionItem(1920, 1200));

            // Making the window its own data context lets the XAML bindings reach its members.
            this.DataContext = this;

            InitializeComponent();

            _ResolutionList.ItemsSource = ResolutionList;
            _ResolutionList.Items.Refresh();
            _ResolutionList.SelectedIndex = 0;
        }

        /// <summary>
        /// Event, when the window is closing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClosing( object sender, CancelEventArgs e )
        {
            this.Hide();
            // Cancelling the close keeps the reused static instance usable, so the Close calls in
            // the button handlers end up only hiding it when this handler is attached to Closing.
            e.Cancel = true;
        }

        /// <summary>
        /// Event, when pressed "Ok".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOk( object sender, RoutedEventArgs e )
        {
            if (null != m_Editor)
            {
                ResolutionItem item = _ResolutionList.SelectedItem as ResolutionItem;
                m_Editor.SetResolution(item.Resolution);
                this.Close();
            }
        }

        /// <summary>
        /// Event, when pressed "Default".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDefault( object sender, RoutedEventArgs e )
        {
            if (null != m_Editor)
            {
                // A size whose width and height are both NaN is the request sent for the default
                // resolution.
                m_Editor.SetResolution( new Size(Double.NaN, Double.NaN) );
            }
            this.Close();
        }

        /// <summary>
        /// The field initializer creates the window, and runs InitializeComponent, once before
        /// Instance is first read.
        /// </summary>
        private static ResolutionSettings _uniqueInstance = new ResolutionSettings();
    }
}
