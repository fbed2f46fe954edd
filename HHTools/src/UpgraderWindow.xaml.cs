/*
 * Runs a modal dialog that upgrades a project's package to a chosen editor revision. Opening it
 * assigns the project settings to both this window and `Editor.m_ProjectSettings`, then lists the
 * known conversions newest first. An upgrade starts either from the OK button, using the revision
 * picked in the list, or from a per-row button whose `Tag` carries the conversion. Both paths
 * clear the two output logs, run `Editor.UpgradePackageIFN` with a fresh `Logger`, then refresh
 * the list and raise change notifications so the version text, its colour and the OK label
 * re-bind.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using HHTools.Controls;
using HHTools.Helper;
using HHTools.Resources;

using HHTools.Utils;
using System.Runtime.CompilerServices;

namespace HHTools
{
    /// <summary>
    /// Logique d'interaction pour UpgraderWindow.xaml
    /// </summary>
    public partial class UpgraderWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises `PropertyChanged` for plain CLR properties such as `ProjectVersion` and
        /// `OkButtonContent`, which have no dependency property to notify bindings themselves.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool Validate;
        /// <summary>
        /// Holds the revision of the last conversion selected in the list. It stays null until a
        /// row is selected, and it keeps its old value when the selection is cleared.
        /// </summary>
        public Version SelectedRevision;
        public string OkButtonContent { get; set; }

        public UpgraderWindow(ProjectLocalSettings pj)
        {
            OkButtonContent = "Apply";
            CurrentProjectSettings = pj;
            Editor.m_ProjectSettings = pj;

            Validate = false;
            // The data context must be set before `InitializeComponent`, so that XAML bindings
            // resolve against this window as soon as they are created.
            this.DataContext = this;

            // The conversions are sorted by descending revision, so the newest upgrade is shown
            // first.
            UpgradersList = Editor.ConversionList.OrderByDescending(c => c.Revision).ToList();

            InitializeComponent();

            // Centres the window on the primary screen's working area. This must run after
            // `InitializeComponent`, which supplies `Width` and `Height`. For example, with a
            // working area at Left 0 and Width 1920, and an 800-wide window, Left becomes 0 +
            // (1920 - 800) / 2 = 560.
            this.Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left +
                (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
            this.Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top +
                (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
        }

        public string EditorVersion { get { return Editor.Version; } }

        /// <summary>
        /// Shows the project's full revision. " Up to date !" is appended only when that revision
        /// equals `Editor.Revision`.
        /// </summary>
        public string ProjectVersion
        {
            get
            {
                string val = CurrentProjectSettings.GetProjectFullRevision().ToString();
                if (CurrentProjectSettings.GetProjectFullRevision() == Editor.Revision)
                    val += " Up to date !";
                return val;
            }
        }

        /// <summary>
        /// Returns a colour string for binding: bright green when the project revision matches
        /// `Editor.Revision`, and red otherwise.
        /// </summary>
        public string ProjectVersionColor
        {
            get
            {
                if (CurrentProjectSettings.GetProjectFullRevision() == Editor.Revision)
                    return "#FF27FF0D";
                else
                    return "Red";
            }
        }

        public List<ConversionAction> UpgradersList { get; set; }

        public static readonly DependencyProperty SelectedUpgraderProperty =
            DependencyProperty.Register("SelectedUpgrader", typeof(ConversionAction), typeof(UpgraderWindow));
        public ConversionAction SelectedUpgrader
        {
            get { return (ConversionAction)GetValue(SelectedUpgraderProperty); }
            set { SetValue(SelectedUpgraderProperty, value); }
        }

        /// <summary>
        /// When the project settings change, the callback raises a `PropertyChanged` notification
        /// through the window.
        /// </summary>
        public static readonly DependencyProperty CurrentProjectSettingsProperty =
            DependencyProperty.Register("CurrentProjectSettings", typeof(ProjectLocalSettings),
            typeof(UpgraderWindow), new PropertyMetadata(null, OnTextPropertyChanged));

        public ProjectLocalSettings CurrentProjectSettings
        {
            get { return (ProjectLocalSettings)GetValue(CurrentProjectSettingsProperty); }
            set { SetValue(CurrentProjectSettingsProperty, value); }
        }

        public static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var w = d as UpgraderWindow;
            w.OnPropertyChanged("IsProjectSettingsEnabled");
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // When the project is not out of date, OK simply closes the window. When it is out of
            // date, OK applies the selected upgrade and leaves the window open.
            if (Editor.IsProjectOutOfDate(CurrentProjectSettings.ProjectFolder) == true)
            {
                Version currentVersionId = Editor.GetPackageRevisionID(CurrentProjectSettings.ProjectFolder);
                // The upgrade runs only for a revision newer than the package's current one. If
                // nothing was selected, `SelectedRevision` is null, the comparison is false, and
                // the click does nothing.
                if (SelectedRevision > currentVersionId)
                {
                    Editor.m_ProjectSettings = CurrentProjectSettings;

                    // Both logs are cleared before the run, so they show output from this upgrade
                    // only.
                    _OutputLogInfo.ClearLog();
                    _OutputLogError.ClearLog();
                    Logger Output = new Logger(_OutputLogInfo, _OutputLogError);
                    Editor.UpgradePackageIFN(CurrentProjectSettings.ProjectFolder, CurrentProjectSettings.FilePath(),
                                             CurrentProjectSettings.RootProjectFolder, CurrentProjectSettings.RootProjectFolder, null, Output, SelectedRevision);
                    // Project settings are re-read after the upgrade. The list items are then
                    // refreshed and the version properties re-notified, so the displayed state
                    // matches the new package revision.
                    CurrentProjectSettings.Refresh();
                    _ListUpgraders.Items.Refresh();
                    this.OnPropertyChanged("ProjectVersion");
                    this.OnPropertyChanged("ProjectVersionColor");

                    // Once the project is no longer out of date, the OK button is relabelled "OK".
                    if (CurrentProjectSettings != null && CurrentProjectSettings.IsOutOfDate() == false)
                    {
                        OkButtonContent = "OK";
                        this.OnPropertyChanged("OkButtonContent");
                    }
                }
            }
            else
            {
                Close();
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _OK.Focus();
        }

        private void OnDbClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Handles the upgrade button on an individual list row. The target revision comes from the
        /// `ConversionAction` stored in the button's `Tag`. Unlike `OnOk`, this handler does not
        /// compare that revision against the current one before calling the upgrader.
        /// </summary>
        private void OnUpdateProject(object sender, RoutedEventArgs e)
        {
            FrameworkElement elem = sender as FrameworkElement;
            ConversionAction currentAction = elem.Tag as ConversionAction;
            Version currentVersionId = Editor.GetPackageRevisionID(CurrentProjectSettings.ProjectFolder);

            Editor.m_ProjectSettings = CurrentProjectSettings;

            _OutputLogInfo.ClearLog();
            _OutputLogError.ClearLog();
            Logger Output = new Logger(_OutputLogInfo, _OutputLogError);
            Editor.UpgradePackageIFN(CurrentProjectSettings.ProjectFolder, CurrentProjectSettings.FilePath(),
                                     CurrentProjectSettings.RootProjectFolder, CurrentProjectSettings.RootProjectFolder, null, Output, currentAction.Revision);
            CurrentProjectSettings.Refresh();
            _ListUpgraders.Items.Refresh();
            this.OnPropertyChanged("ProjectVersion");
            this.OnPropertyChanged("ProjectVersionColor");

            if (CurrentProjectSettings.IsOutOfDate() == false)
            {
                OkButtonContent = "OK";
                this.OnPropertyChanged("OkButtonContent");
            }
        }

        /// <summary>
        /// Keeps `SelectedRevision` in sync with the list selection, so that `OnOk` knows which
        /// revision to apply.
        /// </summary>
        private void OnUpgraderChanged(object sender, SelectionChangedEventArgs e)
        {
            FrameworkElement elem = sender as FrameworkElement;
            ListBox listBox = elem as ListBox;
            ConversionAction action = listBox.SelectedItem as ConversionAction;
            if (action != null)
            {
                SelectedRevision = action.Revision;
            }
            this.OnPropertyChanged("SelectedUpgrader");
        }
    }
}
