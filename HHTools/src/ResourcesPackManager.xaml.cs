/*
 * A WPF window edits one project's ProjectLocalSettings, including the lists held in its
 * GlobalSettings, through a single reused instance. Pop, PopModal and PopDisabled each call Bind,
 * which sets the settings object as the binding source and rebuilds the XAML content before the
 * window is shown. Closing the window hides it and unbinds it, so the same object can be shown
 * again. Selection handlers on three list boxes show one of nine panels at a time. The add and
 * remove handlers change plain lists in GlobalSettings and then refresh the bound item controls by
 * hand. OK saves through SaveAll after an optional confirmation prompt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using HHTools.Resources;
using HHTools.Utils;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for AdvancedProjectSettings.xaml
    /// </summary>
    public partial class AdvancedProjectSettings : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created eagerly when the type is first used and returned by Instance. The constructor is
        /// still public, so other instances can exist, but the Pop methods are meant to be called
        /// on this shared one.
        /// </summary>
        private static AdvancedProjectSettings _uniqueInstance = new AdvancedProjectSettings();

        /// <summary>
        /// Declared with new to hide any inherited member of the same name. Bindings reach it
        /// through the INotifyPropertyChanged interface that this class implements.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed between the
        /// test and the call cannot leave a null to invoke.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Set to true just before SaveAll runs and to false when saving throws. It is left
        /// unchanged if the user declines the folder-creation prompt in OnValidate.
        /// </summary>
        public bool Validate;

        /// <summary>
        /// Always returns the instance created by the static initializer, never a new one.
        /// </summary>
        public static AdvancedProjectSettings Instance
        {
            get
            {
                return _uniqueInstance;
            }
        }

        /// <summary>
        /// This is null after the window has been closed, because OnClosing calls Bind(null).
        /// Members that read it, such as ResourceTypeList and the add handlers, expect a bound
        /// settings object.
        /// </summary>
        public ProjectLocalSettings CurrentProjectSettings { get; set; }

        /// <summary>
        /// InitializeComponent is not called here, so the named XAML elements stay unassigned until
        /// the first Bind. A default settings object keeps CurrentProjectSettings non-null until
        /// then.
        /// </summary>
        public AdvancedProjectSettings()
        {
            CurrentProjectSettings = new ProjectLocalSettings();
        }

        /// <summary>
        /// This is the common setup step for every Pop variant and for OnClosing. It swaps in the
        /// settings, loads the XAML, and resets all panels to editable.
        /// </summary>
        public void Bind(ProjectLocalSettings settings)
        {
            CurrentProjectSettings = settings;
            DataContext = this;
            // This runs on every Bind, not once, so the named panels and lists are loaded again
            // from XAML each time the window is bound.
            InitializeComponent();

            // Tells bindings that read through CurrentProjectSettings to fetch values from the
            // newly assigned object.
            OnPropertyChanged("CurrentProjectSettings");
            // Clears any greyed-out state left by an earlier PopDisabled, so each Bind starts with
            // every panel enabled.
            EnablePanelsForEdit();

            // With null, as OnClosing passes, the title keeps whatever text it had before.
            if (settings != null)
            {
                Title = "Project Settings : " + settings.ProjectName;
            }
        }
        /// <summary>
        /// Shows the window modelessly; Activate brings it to the front when it was already
        /// visible.
        /// </summary>
        public void Pop(ProjectLocalSettings settings)
        {
            Bind(settings);

            Show();
            Activate();
        }

        /// <summary>
        /// Blocks the caller in ShowDialog until the dialog ends.
        /// </summary>
        public void PopModal(ProjectLocalSettings settings)
        {
            Bind(settings);
            ShowDialog();
        }

        /// <summary>
        /// The panels are disabled after Bind, because Bind re-enables everything through
        /// EnablePanelsForEdit.
        /// </summary>
        public void PopDisabled(ProjectLocalSettings settings)
        {
            Bind(settings);
            // Greys out the project-level sections, leaving only import, baking and user settings
            // editable, and switches the view to the user panel.
            DisablePanelsForEditFromProject();

            Show();
            Activate();
        }

        /// <summary>
        /// Keeps the shared window alive instead of letting it close, because a WPF Window that has
        /// closed cannot be shown again. This is what makes the Pop methods reusable on Instance.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Hides the window before unbinding, so the reset done by Bind(null) happens off
            // screen.
            this.Hide();
            // Drops the reference to the edited settings and reloads the XAML content with all
            // panels enabled.
            Bind(null);
            // Cancelling the Closing event stops the window from being destroyed, so the singleton
            // stays usable.
            e.Cancel = true;
        }

        /// <summary>
        /// Close raises the Closing event, so cancelling leads to a hide and unbind with no save.
        /// Edits already pushed into the bound objects are not rolled back here.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Saves the bound settings. If the root project folder is missing, the user must first
        /// agree to have a default pack created there.
        /// </summary>
        public void OnValidate()
        {
            try
            {
                // If the folder is missing and the user answers anything other than Yes, the
                // method returns without saving and without touching Validate.
                if (Directory.Exists(CurrentProjectSettings.RootProjectFolder) == false)
                {
                    string msg = "'" + CurrentProjectSettings.RootProjectFolder + "'\ndoes not exist.\n" +
                        "Do you want to create a new default pack there ?";
                    if (MessageBox.Show(msg, "Info", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                        return;
                }

                // Set before SaveAll, so it stays true only when SaveAll returns without throwing.
                Validate = true;

                // Exceptions from SaveAll set Validate to false and are reported in a message.
                CurrentProjectSettings.SaveAll();
            }
            catch (Exception ex)
            {
                // Any exception from the folder check or from SaveAll ends up here. The failure is
                // reported with the exception message, and nothing is rethrown.
                Validate = false;
                MessageBox.Show("Saving the settings failed:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Close runs whether or not saving succeeded or was declined, so a failed save still hides
        /// the window. Validate is the only record of the outcome.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            OnValidate();
            Close();
        }

        /// <summary>
        /// Changes no data. Answering Yes raises a change for CurrentProjectSettings, so every
        /// binding under it re-reads its values.
        /// </summary>
        private void OnApplyNewPackPath(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to regenerate source paths ?", "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                OnPropertyChanged("CurrentProjectSettings");
        }

        /// <summary>
        /// Plain auto-properties that raise no change events, so values assigned in code do not
        /// reach bound controls on their own.
        /// </summary>
        public bool IsNewProjectEnabled { get; set; }
        public string NewImporterPath { get; set; }

        /// <summary>
        /// Appends the typed path exactly as entered. No empty-string or duplicate check is done
        /// here.
        /// </summary>
        private void OnNewTextureFolder(object sender, RoutedEventArgs e)
        {
            // The button's own property values are not used; the path comes from the
            // NewImporterPath binding.
            CurrentProjectSettings.TextureImporterFolder.Add(NewImporterPath);
            NewImporterPath = "";
            IsNewProjectEnabled = false;
        }

        /// <summary>
        /// The clicked element's Tag holds the path string to remove. If nothing matches, Remove
        /// leaves the list unchanged.
        /// </summary>
        private void OnRemovePath(object sender, RoutedEventArgs e)
        {
            var path = sender as FrameworkElement;
            CurrentProjectSettings.TextureImporterFolder.Remove(path.Tag as string);
        }

        /// <summary>
        /// Describes the first filtering pass: everything starts included, and a path whose start
        /// matches an entry is dropped.
        /// </summary>
        public string ExcludePathsTooltip
        {
            get
            {
                return "All paths that start with these will be excluded " +
                    "from the content browser file listing.\nThey are applied before include paths.\n" +
                    "By default, everything is included before this exclude pass.";
            }
        }

        /// <summary>
        /// Describes the second pass, which runs after the exclude pass, so a matching include
        /// entry puts a path back even if an exclude entry removed it.
        /// </summary>
        public string IncludePathsTooltip
        {
            get
            {
                return "All paths that start with these will be " +
                    "forced-included to the content browser file listing.\nThey are applied after exclude paths.";
            }
        }

        /// <summary>
        /// Builds a new list on every read, so callers get a snapshot, and changes to the returned
        /// list do not affect GlobalSettings.ResourcesTypes.
        /// </summary>
        public List<AbstractResourceType> ResourceTypeList
        {
            get
            {
                List<AbstractResourceType> result = new List<AbstractResourceType>();

                foreach (var resourceType in CurrentProjectSettings.GlobalSettings.ResourcesTypes)
                {
                    // Only Collapsed types are left out; Visible and Hidden types are both listed.
                    // For example, three types marked Visible, Hidden and Collapsed give a
                    // two-item list.
                    if (resourceType.ResourceTypeVisibility != Visibility.Collapsed)
                    {
                        result.Add(resourceType);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// These plain auto-properties are bound from XAML. CurrentResourceType must be set before
        /// the extension add and remove handlers run, because they dereference it.
        /// </summary>
        public AbstractResourceType CurrentResourceType { get; set; }
        public string NewExtension { get; set; }
        public string CurrentExtension { get; set; }

        /// <summary>
        /// Undoes DisablePanelsForEditFromProject for the six project and asset sections. The
        /// import, baking and user panels are not touched here, and the disabling method never
        /// turns them off.
        /// </summary>
        private void EnablePanelsForEdit()
        {
            // ClearValue removes the local grey brush, so each header returns to its inherited or
            // styled foreground instead of getting a hard-coded colour.
            _ListBoxProject_TextGeneral.ClearValue(ForegroundProperty);
            _ListBoxProject_TextScene.ClearValue(ForegroundProperty);
            _ListBoxProject_TextPaths.ClearValue(ForegroundProperty);
            _ListBoxProject_TextUpgrader.ClearValue(ForegroundProperty);
            _ListBoxAssets_TextPaths.ClearValue(ForegroundProperty);
            _ListBoxAssets_TextExtensions.ClearValue(ForegroundProperty);

            // Re-enables the contents of each section, because PopDisabled may have disabled them
            // in an earlier session.
            _PanelGeneralContents.IsEnabled = true;
            _PanelSceneContents.IsEnabled = true;
            _PanelProjectPathsContents.IsEnabled = true;
            _PanelUpgraderContents.IsEnabled = true;
            _PanelResourcePathsContents.IsEnabled = true;
            _PanelResourceExtensionsContents.IsEnabled = true;

            _PanelGeneralWarn.Visibility = Visibility.Collapsed;
            _PanelSceneWarn.Visibility = Visibility.Collapsed;
            _PanelProjectPathsWarn.Visibility = Visibility.Collapsed;
            _PanelUpgraderWarn.Visibility = Visibility.Collapsed;
            _PanelResourcePathsWarn.Visibility = Visibility.Collapsed;
            _PanelResourceExtensionsWarn.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Used when the settings come from the project itself. Project-wide sections become
        /// read-only and show their warning headers, while per-user, baking and import settings
        /// stay editable.
        /// </summary>
        private void DisablePanelsForEditFromProject()
        {
            var grayBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);

            // Header coloration and enablement
            _ListBoxProject_TextGeneral.Foreground = grayBrush;
            // One brush instance is shared by all six headers.
            _ListBoxProject_TextScene.Foreground = grayBrush;
            _ListBoxProject_TextPaths.Foreground = grayBrush;
            _ListBoxProject_TextUpgrader.Foreground = grayBrush;
            _ListBoxAssets_TextPaths.Foreground = grayBrush;
            _ListBoxAssets_TextExtensions.Foreground = grayBrush;


            // Disabling a panel also disables every control inside it, so the bound values cannot
            // be edited in these sections.
            _PanelGeneralContents.IsEnabled = false;
            _PanelSceneContents.IsEnabled = false;
            _PanelProjectPathsContents.IsEnabled = false;
            _PanelUpgraderContents.IsEnabled = false;

            // These panels are set to enabled explicitly so that they stay editable in this mode.
            _PanelResourceImportContents.IsEnabled = true;
            _PanelResourcePathsContents.IsEnabled = false;
            _PanelResourceExtensionsContents.IsEnabled = false;

            _PanelBakingContents.IsEnabled = true;
            _PanelUserContents.IsEnabled = true;


            // Warning header visibility
            _PanelGeneralWarn.Visibility = Visibility.Visible;
            _PanelSceneWarn.Visibility = Visibility.Visible;
            _PanelProjectPathsWarn.Visibility = Visibility.Visible;
            _PanelUpgraderWarn.Visibility = Visibility.Visible;

            _PanelResourcePathsWarn.Visibility = Visibility.Visible;
            _PanelResourceExtensionsWarn.Visibility = Visibility.Visible;

            // Shows the user panel directly, then selects the first user entry so that the list
            // selection matches the panel on display.
            OnUserSettingsSelected(null, null);
            _ListBoxUser.SelectedIndex = 0;
        }

        /// <summary>
        /// The nine selection handlers share one pattern: show one panel, collapse the other eight,
        /// and clear the selection in the other list boxes.
        /// </summary>
        private void OnGeneralSelected(object sender, RoutedEventArgs e)
        {
            // Returns early while the named panels are unassigned, which is the case before the
            // first Bind has run InitializeComponent.
            if (_PanelGeneral == null)
                return;

            _PanelGeneral.Visibility = Visibility.Visible;
            _PanelScene.Visibility = Visibility.Collapsed;
            _PanelProjectPaths.Visibility = Visibility.Collapsed;
            _PanelUpgrader.Visibility = Visibility.Collapsed;
            _PanelResourceImport.Visibility = Visibility.Collapsed;
            _PanelResourcePaths.Visibility = Visibility.Collapsed;
            _PanelResourceExtensions.Visibility = Visibility.Collapsed;
            _PanelBaking.Visibility = Visibility.Collapsed;
            _PanelUser.Visibility = Visibility.Collapsed;

            // Clearing the selection in the asset and user lists leaves the project list as the
            // only one with a selected entry.
            _ListBoxAssets.SelectedItem = null;
            _ListBoxUser.SelectedItem = null;
        }

        private void OnSceneSelected(object sender, RoutedEventArgs e)
        {
            if (_PanelGeneral == null)
                return;

            _PanelGeneral.Visibility = Visibility.Collapsed;
            _PanelScene.Visibility = Visibility.Visible;
            _PanelProjectPaths.Visibility = Visibility.Collapsed;
            _PanelUpgrader.Visibility = Visibility.Collapsed;
            _PanelResourceImport.Visibility = Visibility.Collapsed;
            _PanelResourcePaths.Visibility = Visibility.Collapsed;
            _PanelResourceExtensions.Visibility = Visibility.Collapsed;
            _PanelBaking.Visibility = Visibility.Collapsed;
            _PanelUser.Visibility = Visibility.Collapsed;

            _ListBoxAssets.SelectedItem = null;
            _ListBoxUser.SelectedItem = null;
        }

        private void OnProjectPathsSelected(object sender, RoutedEventArgs e)
        {
            if (_PanelGeneral == null)
                return;

            _PanelGeneral.Visibility = Visibility.Collapsed;
            _PanelScene.Visibility = Visibility.Collapsed;
            _PanelProjectPaths.Visibility = Visibility.Visible;
            _PanelUpgrader.Visibility = Visibility.Collapsed;
            _PanelResourceImport.Visibility = Visibility.Collapsed;
            _PanelResourcePaths.Visibility = Visibility.Collapsed;
            _PanelResourceExtensions.Visibility = Visibility.Collapsed;
            _PanelBaking.Visibility = Visibility.Collapsed;
            _PanelUser.Visibility = Visibility.Collapsed;

            _ListBoxAssets.SelectedItem = null;
            _ListBoxUser.SelectedItem = null;
        }

        private void OnUpgraderSelected(object sender, RoutedEventArgs e)
        {
            if (_PanelGeneral == null)
                return;

            _PanelGeneral.Visibility = Visibility.Collapsed;
            _PanelScene.Visibility = Visibility.Collapsed;
            _PanelProjectPaths.Visibility = Visibility.Collapsed;
            _PanelUpgrader.Visibility = Visibility.Visible;
            _PanelResourceImport.Visibility = Visibility.Collapsed;
            _PanelResourcePaths.Visibility = Visibility.Collapsed;
            _PanelResourceExtensions.Visibility = Visibility.Collapsed;
            _PanelBaking.Visibility = Visibility.Collapsed;
            _PanelUser.Visibility = Visibility.Collapsed;

            _ListBoxAssets.SelectedItem = null;
            _ListBoxUser.SelectedItem = null;
        }

        /// <summary>
        /// Asset-side handlers clear the project and user lists instead of the asset list, so the
        /// item just picked in the asset list stays selected.
        /// </summary>
        private void OnResourceImportSelected(object sender, RoutedEventArgs e)
        {
            if (_PanelGeneral == null)
                return;

            _PanelGeneral.Visibility = Visibility.Collapsed;
            _PanelScene.Visibility = Visibility.Collapsed;
            _PanelProjectPaths.Visibility = Visibility.Collapsed;
            _PanelUpgrader.Visibility = Visibility.Collapsed;
            _PanelResourceImport.Visibility = Visibility.Visible;
            _PanelResourcePaths.Visibility = Visibility.Collapsed;
            _PanelResourceExtensions.Visibility = Visibility.Collapsed;
            _PanelBaking.Visibility = Visibility.Collapsed;
            _PanelUser.Visibility = Visibility.Collapsed;

            // Clearing another list's selection can raise that list's own selection events. Each
            // handler only collapses panels and clears selections in other lists, so these calls
            // settle instead of cycling.
            _ListBoxProject.SelectedItem = null;
            _ListBoxUser.SelectedItem = null;
        }

        private void OnResourcePathsSelected(object sender, RoutedEventArgs e)
        {
            if (_PanelGeneral == null)
                return;

            _PanelGeneral.Visibility = Visibility.Collapsed;
            _PanelScene.Visibility = Visibility.Collapsed;
            _PanelProjectPaths.Visibility = Visibility.Collapsed;
            _PanelUpgrader.Visibility = Visibility.Collapsed;
            _PanelResourceImport.Visibility = Visibility.Collapsed;
            _PanelResourcePaths.Visibility = Visibility.Visible;
            _PanelResourceExtensions.Visibility = Visibility.Collapsed;
            _PanelBaking.Visibility = Visibility.Collapsed;
            _PanelUser.Visibility = Visibility.Collapsed;

            _ListBoxProject.SelectedItem = null;
            _ListBoxUser.SelectedItem = null;
        }

        private void OnResourceExtensionsSelected(object sender, RoutedEventArgs e)
        {
            if (_PanelGeneral == null)
                return;

            _PanelGeneral.Visibility = Visibility.Collapsed;
            _PanelScene.Visibility = Visibility.Collapsed;
            _PanelProjectPaths.Visibility = Visibility.Collapsed;
            _PanelUpgrader.Visibility = Visibility.Collapsed;
            _PanelResourceImport.Visibility = Visibility.Collapsed;
            _PanelResourcePaths.Visibility = Visibility.Collapsed;
            _PanelResourceExtensions.Visibility = Visibility.Visible;
            _PanelBaking.Visibility = Visibility.Collapsed;
            _PanelUser.Visibility = Visibility.Collapsed;

            _ListBoxProject.SelectedItem = null;
            _ListBoxUser.SelectedItem = null;
        }

        /// <summary>
        /// Baking is handled like the asset entries: it clears the project and user lists and
        /// leaves the asset list alone.
        /// </summary>
        private void OnBakingSelected(object sender, RoutedEventArgs e)
        {
            if (_PanelGeneral == null)
                return;

            _PanelGeneral.Visibility = Visibility.Collapsed;
            _PanelScene.Visibility = Visibility.Collapsed;
            _PanelProjectPaths.Visibility = Visibility.Collapsed;
            _PanelUpgrader.Visibility = Visibility.Collapsed;
            _PanelResourceImport.Visibility = Visibility.Collapsed;
            _PanelResourcePaths.Visibility = Visibility.Collapsed;
            _PanelResourceExtensions.Visibility = Visibility.Collapsed;
            _PanelBaking.Visibility = Visibility.Visible;
            _PanelUser.Visibility = Visibility.Collapsed;

            _ListBoxProject.SelectedItem = null;
            _ListBoxUser.SelectedItem = null;
        }


        /// <summary>
        /// Shows the user panel. This handler is also called directly with null arguments from
        /// DisablePanelsForEditFromProject, and the arguments are not used.
        /// </summary>
        private void OnUserSettingsSelected(object sender, RoutedEventArgs e)
        {
            if (_PanelGeneral == null)
                return;

            _PanelGeneral.Visibility = Visibility.Collapsed;
            _PanelScene.Visibility = Visibility.Collapsed;
            _PanelProjectPaths.Visibility = Visibility.Collapsed;
            _PanelUpgrader.Visibility = Visibility.Collapsed;
            _PanelResourceImport.Visibility = Visibility.Collapsed;
            _PanelResourcePaths.Visibility = Visibility.Collapsed;
            _PanelResourceExtensions.Visibility = Visibility.Collapsed;
            _PanelBaking.Visibility = Visibility.Collapsed;
            _PanelUser.Visibility = Visibility.Visible;

            // Only the project and asset lists are cleared; the user list keeps its selection.
            _ListBoxProject.SelectedItem = null;
            _ListBoxAssets.SelectedItem = null;
        }

        public string NewSimCacheAttrFilterName { get; set; }
        public string CurrentSimCacheAttrFilter { get; set; }

        public string NewResourcePath { get; set; }
        public string CurrentExternalResourcePath { get; set; }

        public string NewExcludePath { get; set; }
        public string CurrentExcludePath { get; set; }
        public string NewIncludePath { get; set; }
        public string CurrentIncludePath { get; set; }

        /// <summary>
        /// Pressing Delete removes the entry currently bound as CurrentExternalResourcePath. If it
        /// is null or not in the list, Remove changes nothing.
        /// </summary>
        private void _ListResourcePath_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // List Remove deletes only the first matching entry.
                CurrentProjectSettings.GlobalSettings.ExternalResourcesPathList.Remove(CurrentExternalResourcePath);

                // Raising a change for the list property alone does not update the view of an
                // existing list. Items.Refresh below makes the control re-read the items.
                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("ExternalResourcesPathList");
                // A plain List raises no collection-change events, so the control's view is
                // refreshed here by hand.
                _ListResourcePath.Items.Refresh();
            }
        }
        /// <summary>
        /// Removes the selected exclude entry on Delete, then refreshes, in the same way as the
        /// resource-path list.
        /// </summary>
        private void _ListExcludePath_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                CurrentProjectSettings.GlobalSettings.ExcludePathList.Remove(CurrentExcludePath);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("ExcludePathList");
                _ListExcludePath.Items.Refresh();
            }
        }
        /// <summary>
        /// Removes the selected include entry on Delete, then refreshes, in the same way as the
        /// other path lists.
        /// </summary>
        private void _ListIncludePath_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                CurrentProjectSettings.GlobalSettings.IncludePathList.Remove(CurrentIncludePath);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("IncludePathList");
                _ListIncludePath.Items.Refresh();
            }
        }

        /// <summary>
        /// Removes the selected attribute filter name on Delete, then refreshes the list control.
        /// </summary>
        private void _ListSimCacheAttrFilters_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                CurrentProjectSettings.GlobalSettings.SimCacheAttrFiltersList.Remove(CurrentSimCacheAttrFilter);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("SimCacheAttrFilters");
                _ListSimCacheAttrFilters.Items.Refresh();
            }
        }

        /// <summary>
        /// The button and the Enter key in the text box share one add routine, so both follow the
        /// same checks.
        /// </summary>
        private void OnNewResourcePath(object sender, RoutedEventArgs e)
        {
            _OnNewResourcePath();
        }

        /// <summary>
        /// Adds NewResourcePath to the external resource list. An empty input or an exact duplicate
        /// is reported in a message box, and the list is left unchanged.
        /// </summary>
        private void _OnNewResourcePath()
        {
            if (!string.IsNullOrEmpty(NewResourcePath))
            {
                // The duplicate test compares the text as typed, while the entry that gets stored
                // is the normalized form from UTPath.NormalizePath.
                if (CurrentProjectSettings.GlobalSettings.ExternalResourcesPathList.Contains(NewResourcePath))
                {
                    MessageBox.Show(NewResourcePath + " already exists !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The false argument is passed as-is to UTPath.NormalizePath for every path this
                // window normalizes.
                CurrentProjectSettings.GlobalSettings.ExternalResourcesPathList.Add(UTPath.NormalizePath(NewResourcePath, false));
                _ListResourcePath.Items.Refresh();

                // The auto-property raises no event by itself, so the explicit notification makes
                // the bound text box show the cleared value.
                NewResourcePath = "";
                OnPropertyChanged("NewResourcePath");
            }
            else
            {
                MessageBox.Show("New External Resource Path must not be empty !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void OnRemoveResourcePath(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to remove this external resource path ?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var path = sender as FrameworkElement;
                var pathValue = path.Tag as string;
                CurrentProjectSettings.GlobalSettings.ExternalResourcesPathList.Remove(pathValue);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("ExternalResourcesPathList");
                _ListResourcePath.Items.Refresh();
            }
        }

        /// <summary>
        /// The surface-type and collision-filter sections work the same way: a New*Name text, a
        /// current selection property that notifies, and add, delete-key and remove-button
        /// handlers.
        /// </summary>
        public string NewSurfaceTypeName { get; set; }
        private SettingsNamedValue _CurrentSurfaceType;
        /// <summary>
        /// The setter always raises a change, even when the same value is assigned again.
        /// </summary>
        public SettingsNamedValue CurrentSurfaceType
        {
            get { return _CurrentSurfaceType; }
            set
            {
                _CurrentSurfaceType = value;
                OnPropertyChanged("CurrentSurfaceType");
            }
        }

        private void OnNewSurfaceType(object sender, RoutedEventArgs e)
        {
            _OnNewSurfaceType();
        }

        /// <summary>
        /// Adds a named surface type with an initial value of 0. An empty or duplicate name is
        /// rejected with a message box.
        /// </summary>
        private void _OnNewSurfaceType()
        {
            if (!string.IsNullOrEmpty(NewSurfaceTypeName))
            {
                // Null entries in the list are skipped, and names match only when they are exactly
                // equal, including case.
                if (CurrentProjectSettings.GlobalSettings.PhysicsSurfaceTypeList.Where(p => p != null && p.Name == NewSurfaceTypeName).ToList().Count > 0)
                {
                    MessageBox.Show(NewSurfaceTypeName + " already exists !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Every new entry starts at value 0, whatever values the existing entries hold.
                SettingsNamedValue newSType = new SettingsNamedValue(NewSurfaceTypeName);
                newSType.Value = 0;
                CurrentProjectSettings.GlobalSettings.PhysicsSurfaceTypeList.Add(newSType);
                _ListSurfaceTypes.Items.Refresh();

                NewSurfaceTypeName = "";
                OnPropertyChanged("NewSurfaceTypeName");
            }
            else
            {
                MessageBox.Show("Please type a collision filter name", "Invalid collision filter", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Removes the selected surface type on Delete. Unlike the remove button, this path does
        /// not call Items.Refresh.
        /// </summary>
        private void _ListSurfaceTypes_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                CurrentProjectSettings.GlobalSettings.PhysicsSurfaceTypeList.Remove(CurrentSurfaceType);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("PhysicsSurfaceTypeList");
            }
        }

        /// <summary>
        /// The button's Tag carries the SettingsNamedValue for its row, and its Name is shown in
        /// the confirmation prompt.
        /// </summary>
        private void OnRemoveSurfaceType(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            // The object is removed by reference, so the exact entry from the clicked row is the
            // one deleted.
            var st = button.Tag as SettingsNamedValue;

            if (MessageBox.Show("Are you sure you want to remove collision filter \"" + st.Name + "\" ?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                CurrentProjectSettings.GlobalSettings.PhysicsSurfaceTypeList.Remove(st);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("PhysicsSurfaceTypeList");
                _ListSurfaceTypes.Items.Refresh();
            }
        }

        public string NewCollisionFilterName { get; set; }
        private SettingsNamedValue _CurrentCollisionFilter;
        public SettingsNamedValue CurrentCollisionFilter
        {
            get { return _CurrentCollisionFilter; }
            set
            {
                _CurrentCollisionFilter = value;
                OnPropertyChanged("CurrentCollisionFilter");
            }
        }

        private void OnNewCollisionFilter(object sender, RoutedEventArgs e)
        {
            _OnNewCollisionFilter();
        }

        /// <summary>
        /// Adds a named collision filter starting at value 0. An empty or duplicate name is
        /// rejected with a message box.
        /// </summary>
        private void _OnNewCollisionFilter()
        {
            if (!string.IsNullOrEmpty(NewCollisionFilterName))
            {
                // Duplicates are found by exact Name equality, and null entries are skipped.
                if (CurrentProjectSettings.GlobalSettings.PhysicsCollisionFilterList.Where(p => p != null && p.Name == NewCollisionFilterName).ToList().Count > 0)
                {
                    MessageBox.Show(NewCollisionFilterName + " already exists !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                SettingsNamedValue newCFilter = new SettingsNamedValue(NewCollisionFilterName);
                newCFilter.Value = 0;
                CurrentProjectSettings.GlobalSettings.PhysicsCollisionFilterList.Add(newCFilter);
                _ListCollisionFilters.Items.Refresh();

                NewCollisionFilterName = "";
                OnPropertyChanged("NewCollisionFilterName");
            }
            else
            {
                MessageBox.Show("Please type a collision filter name", "Invalid collision filter", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Removes the selected collision filter on Delete, without refreshing the item control.
        /// </summary>
        private void _ListCollisionFilters_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                CurrentProjectSettings.GlobalSettings.PhysicsCollisionFilterList.Remove(CurrentCollisionFilter);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("PhysicsCollisionFilterList");
            }
        }

        /// <summary>
        /// Removes the row's filter after confirmation, then refreshes the control so the row
        /// disappears.
        /// </summary>
        private void OnRemoveCollisionFilter(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            var st = button.Tag as SettingsNamedValue;
            if (MessageBox.Show("Are you sure you want to remove collision filter \"" + st.Name + "\" ?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                CurrentProjectSettings.GlobalSettings.PhysicsCollisionFilterList.Remove(st);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("PhysicsCollisionFilterList");
                _ListCollisionFilters.Items.Refresh();
            }
        }

        /// <summary>
        /// NewPlatformName holds the text for the next platform. CurrentPlatformSettings follows
        /// the selected row and notifies on every set.
        /// </summary>
        public string NewPlatformName { get; set; }
        private PlatformSettings _CurrentPlatformSettings;
        public PlatformSettings CurrentPlatformSettings
        {
            get { return _CurrentPlatformSettings; }
            set
            {
                _CurrentPlatformSettings = value;
                OnPropertyChanged("CurrentPlatformSettings");
            }
        }

        private void OnNewPlatform(object sender, RoutedEventArgs e)
        {
            _OnNewPlatform();
        }

        /// <summary>
        /// Creates a PlatformSettings for a new, non-empty and unique platform name and gives it a
        /// default build output path.
        /// </summary>
        private void _OnNewPlatform()
        {
            if (!string.IsNullOrEmpty(NewPlatformName))
            {
                if (CurrentProjectSettings.GlobalSettings.PlatformSettingsList.Where(p => p != null && p.PlatformName == NewPlatformName).ToList().Count > 0)
                {
                    MessageBox.Show(NewPlatformName + " already exists !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                PlatformSettings newPfSettings = new PlatformSettings(NewPlatformName);
                // The default path is relative and built from the platform and project names. For
                // example, platform "PC" with project "Demo" gives "../Builds/PC/Demo/".
                newPfSettings.BuildOutputPath = "../Builds/" + NewPlatformName + "/" + CurrentProjectSettings.ProjectName + "/";
                CurrentProjectSettings.GlobalSettings.PlatformSettingsList.Add(newPfSettings);
                _ListPlatforms.Items.Refresh();

                NewPlatformName = "";
                OnPropertyChanged("NewPlatformName");
            }
            else
            {
                MessageBox.Show("Please type a platform name", "Invalid platform", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Removes the selected platform on Delete, without refreshing the item control.
        /// </summary>
        private void _ListPlatforms_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                CurrentProjectSettings.GlobalSettings.PlatformSettingsList.Remove(CurrentPlatformSettings);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("PlatformSettingsList");
            }
        }

        /// <summary>
        /// Uses the row's Tag to find the platform, asks for confirmation using its name, and
        /// removes it by reference.
        /// </summary>
        private void OnRemovePlatform(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            var platform = button.Tag as PlatformSettings;
            if (MessageBox.Show("Are you sure you want to remove platform \"" + platform.PlatformName + "\" ?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                CurrentProjectSettings.GlobalSettings.PlatformSettingsList.Remove(platform);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("PlatformSettingsList");
                _ListPlatforms.Items.Refresh();
            }
        }

        /// <summary>
        /// Lets the user pick a platform's build output folder and stores it relative to the folder
        /// that holds the project file.
        /// </summary>
        private void OnSelectFolder(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            var platform = button.Tag as PlatformSettings;
            var pathDialog = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();

            // ProjectPath is a file path, so GetDirectoryName gives the folder that contains it.
            // That folder is both the dialog's starting place and the base for making the path
            // relative.
            var projectPath = Path.GetDirectoryName(CurrentProjectSettings.ProjectPath);
            pathDialog.SelectedPath = projectPath + "\\";

            // ShowDialog returns a nullable bool, and Value reads it directly; it is true only
            // when the user confirms a folder.
            if (pathDialog.ShowDialog().Value)
            {
                try
                {
                    var cleanSelectedPath = UTPath.NormalizePath(pathDialog.SelectedPath, false);
                    var projectParent = UTPath.NormalizePath(projectPath, false);
                    // Both inputs are normalized the same way first, so the comparison and the
                    // relative result do not depend on how the separators or ending were written.
                    var relativePath = UTPath.MakeRelativePath(projectParent, cleanSelectedPath);

                    // A result equal to the absolute input is taken to mean no relative form was
                    // produced. Throwing sends control to the catch block, which shows the error
                    // and leaves BuildOutputPath unchanged.
                    if (relativePath == cleanSelectedPath)
                        throw new Exception();

                    platform.BuildOutputPath = relativePath;
                    OnPropertyChanged("BuildOutputPath");

                    _ListPlatforms.Items.Refresh();
                }
                catch
                {
                    MessageBox.Show("Can't Relativize this folder path", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Picks the root location folder and stores it relative to the project file's folder. The
        /// dialog opens at its default location.
        /// </summary>
        private void OnOpenFolderRootLocation(object sender, RoutedEventArgs e)
        {
            var pathDialog = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();
            if (pathDialog.ShowDialog().Value)
            {
                try
                {
                    var cleanSelectedPath = UTPath.NormalizePath(pathDialog.SelectedPath, false);
                    // Unlike OnSelectFolder, no check is made that the result actually became
                    // relative; only an exception from the path helpers shows the error.
                    var projectParent = UTPath.NormalizePath(Path.GetDirectoryName(CurrentProjectSettings.ProjectPath), false);
                    var relativePath = UTPath.MakeRelativePath(projectParent, cleanSelectedPath);
                    CurrentProjectSettings.GlobalSettings.RootLocation = relativePath;
                    CurrentProjectSettings.GlobalSettings.OnPropertyChanged("RootLocation");
                }
                catch
                {
                    MessageBox.Show("Can't Relativize this folder path", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void OnNewExtension(object sender, RoutedEventArgs e)
        {
            _OnNewExtension();
        }

        /// <summary>
        /// Adds NewExtension to the current resource type. An empty input is ignored silently, and
        /// an existing entry triggers a warning.
        /// </summary>
        private void _OnNewExtension()
        {
            if (!string.IsNullOrEmpty(NewExtension))
            {
                // Matching uses default string equality, so it is case-sensitive: ".PNG" and
                // ".png" count as different extensions.
                if (CurrentResourceType.SupportedExtensions.Contains(NewExtension))
                {
                    MessageBox.Show(NewExtension + " already exists !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Builds a new list and assigns it back, so the property receives a new instance
                // rather than the old list changed in place.
                List<string> newList = new List<string>(CurrentResourceType.SupportedExtensions);
                newList.Add(NewExtension);
                CurrentResourceType.SupportedExtensions = newList;

                NewExtension = "";

                // Three notifications follow: the type's own list, the cleared input box, and the
                // window's CurrentResourceType, so controls bound through either path re-read the
                // list.
                CurrentResourceType.OnPropertyChanged("SupportedExtensions");
                OnPropertyChanged("NewExtension");

                OnPropertyChanged("CurrentResourceType");
            }
        }

        /// <summary>
        /// Removes the extension stored in the clicked row's Tag after confirmation, again by
        /// assigning a new copied list.
        /// </summary>
        private void OnRemoveExtension(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to remove this extension ?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var button = sender as FrameworkElement;
                var ext = button.Tag as string;

                List<string> newList = new List<string>(CurrentResourceType.SupportedExtensions);
                newList.Remove(ext);
                CurrentResourceType.SupportedExtensions = newList;

                CurrentResourceType.OnPropertyChanged("SupportedExtensions");
                OnPropertyChanged("CurrentResourceType");
            }
        }

        /// <summary>
        /// Removes the selected extension on Delete. This path changes the existing list in place
        /// and only notifies the resource type.
        /// </summary>
        private void _ListExtension_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // If CurrentExtension is null or not present, nothing is removed, but the change
                // notification is still raised.
                CurrentResourceType.SupportedExtensions.Remove(CurrentExtension);

                CurrentResourceType.OnPropertyChanged("SupportedExtensions");
            }
        }

        private void OnNewExcludePath(object sender, RoutedEventArgs e)
        {
            _OnNewExcludePath();
        }

        /// <summary>
        /// Adds a new exclude entry exactly as typed, with no normalization. Empty input is ignored
        /// silently, and duplicates are refused with a warning.
        /// </summary>
        private void _OnNewExcludePath()
        {
            if (!string.IsNullOrEmpty(NewExcludePath))
            {
                if (CurrentProjectSettings.GlobalSettings.ExcludePathList.Contains(NewExcludePath))
                {
                    MessageBox.Show(NewExcludePath + " already exists !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Entries act as prefixes, as the tooltip says, so the order in the list has no
                // effect on what gets matched.
                CurrentProjectSettings.GlobalSettings.ExcludePathList.Add(NewExcludePath);
                _ListExcludePath.Items.Refresh();

                NewExcludePath = "";
                OnPropertyChanged("NewExcludePath");
            }
        }

        private void OnRemoveExcludePath(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to remove this exclude path ?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var pathObj = sender as FrameworkElement;
                var path = pathObj.Tag as string;
                CurrentProjectSettings.GlobalSettings.ExcludePathList.Remove(path);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("ExcludePathList");
                _ListExcludePath.Items.Refresh();
            }
        }

        private void OnNewSimCacheAttrFilter(object sender, RoutedEventArgs e)
        {
            _OnNewSimCacheAttrFilter();
        }

        /// <summary>
        /// Adds an attribute filter name. An empty name returns without a message, and a name that
        /// is already listed triggers a warning.
        /// </summary>
        private void _OnNewSimCacheAttrFilter()
        {
            if (string.IsNullOrEmpty(NewSimCacheAttrFilterName))
                return;

            // Finds exact, case-sensitive matches. Any result with one or more items counts as a
            // duplicate.
            var alreadyExist = CurrentProjectSettings.GlobalSettings.SimCacheAttrFiltersList.Where(a => a == NewSimCacheAttrFilterName).ToList();

            if (alreadyExist.Count > 0)
            {
                MessageBox.Show(NewSimCacheAttrFilterName + " already exists !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            CurrentProjectSettings.GlobalSettings.SimCacheAttrFiltersList.Add(NewSimCacheAttrFilterName);
            _ListSimCacheAttrFilters.Items.Refresh();

            NewSimCacheAttrFilterName = "";
            OnPropertyChanged("NewSimCacheAttrFilterName");
        }

        /// <summary>
        /// The filter name is read from Tag before the prompt because the confirmation message
        /// includes it.
        /// </summary>
        private void OnRemoveSimCacheAttrFilter(object sender, RoutedEventArgs e)
        {
            var path = sender as FrameworkElement;
            var pathValue = path.Tag as string;

            if (MessageBox.Show("Are you sure you want to remove the attribute filter named '" + pathValue + "' ?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                CurrentProjectSettings.GlobalSettings.SimCacheAttrFiltersList.Remove(pathValue);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("SimCacheAttrFiltersList");
                _ListSimCacheAttrFilters.Items.Refresh();
            }
        }

        private void OnNewIncludePath(object sender, RoutedEventArgs e)
        {
            _OnNewIncludePath();
        }

        /// <summary>
        /// Adds a new include entry as typed. It mirrors the exclude-path routine, including
        /// ignoring empty input silently.
        /// </summary>
        private void _OnNewIncludePath()
        {
            if (!string.IsNullOrEmpty(NewIncludePath))
            {
                if (CurrentProjectSettings.GlobalSettings.IncludePathList.Contains(NewIncludePath))
                {
                    MessageBox.Show(NewIncludePath + " already exists !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Include entries are applied after exclusions, so adding one here can restore
                // paths that an exclude prefix removed.
                CurrentProjectSettings.GlobalSettings.IncludePathList.Add(NewIncludePath);
                _ListIncludePath.Items.Refresh();

                NewIncludePath = "";
                OnPropertyChanged("NewIncludePath");
            }
        }

        private void OnRemoveIncludePath(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to remove this include path ?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var path = sender as FrameworkElement;
                var pathValue = path.Tag as string;
                CurrentProjectSettings.GlobalSettings.IncludePathList.Remove(pathValue);

                CurrentProjectSettings.GlobalSettings.OnPropertyChanged("IncludePathList");
                _ListIncludePath.Items.Refresh();
            }
        }

        /// <summary>
        /// Each of these PreviewKeyDown handlers runs the same add routine as its button when Enter
        /// is pressed in the matching text box.
        /// </summary>
        private void _NewCollisionFilterTBOX_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _OnNewCollisionFilter();
                // Marking the event handled stops the Enter press from being processed further by
                // the text box or its ancestors.
                e.Handled = true;
            }
        }

        private void _NewSurfaceTypeTBOX_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _OnNewSurfaceType();
                e.Handled = true;
            }
        }

        private void _NewPlatformNameTBOX_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _OnNewPlatform();
                e.Handled = true;
            }
        }

        private void _NewExtensionTBOX_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _OnNewExtension();
                e.Handled = true;
            }
        }

        private void _NewResourcePathTBOX_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _OnNewResourcePath();
                e.Handled = true;
            }
        }

        private void _NewSimCacheAttrFilterTBOX_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _OnNewSimCacheAttrFilter();
                e.Handled = true;
            }
        }

        private void _NewIncludePathTBOX_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _OnNewIncludePath();
                e.Handled = true;
            }
        }

        private void _NewExcludePathTBOX_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _OnNewExcludePath();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Escape anywhere in the window acts as Cancel: the window is hidden and unbound through
        /// OnClosing, with no save.
        /// </summary>
        private void Global_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // The key event arguments are passed as the RoutedEventArgs. OnCancel does not
                // read them.
                OnCancel(sender, e);
                e.Handled = true;
            }
        }
    }
}
