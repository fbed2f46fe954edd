/*
 * CurvePresets is a window that lists the presets loaded from the presets folder and binds to
 * itself as DataContext. It lets the user create, capture, save and delete presets, and apply the
 * selected one (CurrentCurvePreset) to the CurveEditor's editable resource. Opening the window
 * asks the native editor to make a backup. Cancel restores that backup, while OK applies the
 * preset and closes. A script preset is applied through OnApplyFormula. A captured preset is
 * merged into the editor's file, its common fields are copied, and the temporary objects are
 * removed.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using HHTools.Utils;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for CurvePresets.xaml
    /// </summary>
    public partial class CurvePresets : Window
    {
        /// <summary>
        /// Registered with no default value or callback, so the XAML can bind the list selection to
        /// CurrentCurvePreset.
        /// </summary>
        public static readonly DependencyProperty CurrentCurvePresetProperty = DependencyProperty.Register("CurrentCurvePreset", typeof(HHTools.Editors.CurvePreset), typeof(HHTools.Editors.CurvePresets), new PropertyMetadata());
        protected string _NewPresetName;
        public string NewPresetName
        {
            get
            {
                return _NewPresetName;
            }
            set
            {
                // The New button is enabled only for a non-empty name that no loaded preset
                // already uses; with presets "A" and "B", typing "A" disables it.
                _NewPresetName = value;
                if (String.IsNullOrEmpty(NewPresetName) || Presets.Where(p => p.PresetName == NewPresetName).ToList().Count > 0)
                    _BtNewProject.IsEnabled = false;
                else
                    _BtNewProject.IsEnabled = true;
            }
        }

        public HHTools.Editors.CurvePreset CurrentCurvePreset
        {
            get
            {
                return (HHTools.Editors.CurvePreset)GetValue(HHTools.Editors.CurvePresets.CurrentCurvePresetProperty);
            }
            set
            {
                SetValue(HHTools.Editors.CurvePresets.CurrentCurvePresetProperty, value);
            }
        }

        public CurveEditor CurveEditor;

        /// <summary>
        /// Initializes a new instance of the <see cref="CurvePresets"/> class.
        /// </summary>
        public CurvePresets(CurveEditor ed)
        {
            CurveEditor = ed;
            // LoadConfig runs before InitializeComponent, so bindings to Presets already see the
            // loaded list when the XAML is built.
            Presets = new List<CurvePreset>();
            DataContext = this;
            LoadConfig();
            InitializeComponent();
            _BtNewProject.IsEnabled = false;
            // This backup is what OnCancel's "RestoreBackup" returns to, so changes applied while
            // the window is open can be undone.
            CurveEditor.NativeEditor.AsyncInvokeDelegate("Backup");
        }
        /// <summary>
        /// A plain List raises no change notifications, so every add or remove is followed by a
        /// manual _ListPresets.Items.Refresh.
        /// </summary>
        public List<CurvePreset> Presets { get; set; }

        private void LoadConfig()
        {
            string mtRoot = AppSettings.ApplicationDirectory;
            // Reads from the application's presets folder, where Save and delete write. Files that
            // fail to load are skipped.
            List<string> list = Directory.EnumerateFiles(mtRoot + "/Editor/WPF/CurveEditor/Presets/").ToList();
            List<CurvePreset> nPresets = new List<CurvePreset>();
            foreach (string curvePresetPath in list)
            {
                CurvePreset curvePreset = CurvePreset.LoadFromXaml(curvePresetPath);
                if (curvePreset != null)
                    nPresets.Add(curvePreset);
            }
            Presets = nPresets;
        }

        private void OnDbClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Undoes anything applied since the window opened, then closes.
            CurveEditor.NativeEditor.AsyncInvokeDelegate("RestoreBackup");
            Close();
        }

        private void OnApply()
        {
            if (CurrentCurvePreset == null)
                return;
            if (CurrentCurvePreset.IsGeneratedFromScript)
            {
                CurveEditor.OnApplyFormula(CurrentCurvePreset.Script, CurrentCurvePreset.NbControlPoints, CurrentCurvePreset.IsLinear);
            }
            else
            { 
                // Merges the preset's saved block data into the editor's file; only the first
                // returned object is used as the source.
                List<HHBaseObject> presetCurves = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(CurveEditor.NativeEditor.File, CurrentCurvePreset.SavedBlockData);
                if (presetCurves.Count > 0)
                {
                    HHBaseObject presetCurve = presetCurves[0];
                    List<HHBaseObject> resources = new List<HHBaseObject>() { CurveEditor.EditableResource, presetCurves[0] };
                    List<KeyValuePair<string, List<HHBaseObjectField>>> list = HHBaseObject.GetCommonFields(resources).ToList();
                    foreach (KeyValuePair<string, List<HHBaseObjectField>> field in list)
                    {
                        // A different ValueType is not copied; it is turned into a dimension
                        // change instead: 0 maps to 1, 1 to 2, 2 to 3, and any other value to 4.
                        // For example, a preset ValueType of 1 against an editor value of 3 calls
                        // OnSetDimension(2).
                        if (field.Key == "ValueType" && presetCurve[field.Key].Value != CurveEditor.EditableResource[field.Key].Value)
                        {
                            int dimention = 4;
                            if (presetCurve[field.Key].Value == 0)
                                dimention = 1;
                            else if (presetCurve[field.Key].Value == 1)
                                dimention = 2;
                            else  if (presetCurve[field.Key].Value == 2)
                                dimention = 3;
                            CurveEditor.OnSetDimension(dimention);
                        }
                        else
                        {
                            // The other common fields are copied only when both values have the
                            // same runtime type; fields whose types differ are left unchanged.
                            if (presetCurve[field.Key].Value.GetType() == CurveEditor.EditableResource[field.Key].Value.GetType())
                            {
                                CurveEditor.EditableResource[field.Key].Value = presetCurve[field.Key].Value;
                            }
                        }
                    }
                    // The merged objects are deleted after copying so they do not stay in the
                    // file, and then the editor refreshes from its source.
                    foreach (HHBaseObject obj in presetCurves)
                        obj.Delete();
                    CurveEditor.NativeEditor.AsyncInvokeDelegate("RefreshFromSource");
                }
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // The backup is not restored here, so the applied preset stays in place.
            OnApply();
            Close();
        }

        private void OnNewPreset(object sender, RoutedEventArgs e)
        {
            // The new preset holds only a name and is saved to disk right away.
            CurvePreset newPreset = new CurvePreset(NewPresetName);
            Presets.Add(newPreset);
            newPreset.Save();
            // Suggests the next name from the count after the add; with three presets this gives
            // "Preset 3". The setter re-checks it, so the button is disabled if that name already
            // exists.
            NewPresetName = "Preset " + Presets.Count;
            _ListPresets.Items.Refresh();
        }

        private void OnSavePreset(object sender, RoutedEventArgs e)
        {
            if (CurrentCurvePreset == null)
                return;
            CurrentCurvePreset.Save();
        }

        private void OnCaptureCurve(object sender, RoutedEventArgs e)
        {
            if (CurrentCurvePreset == null)
                return;
            List<HHBaseObject> curves = new List<HHBaseObject>();
            curves.Add(CurveEditor.EditableResource);
            CurrentCurvePreset.SavedBlockData = HHBaseObjectManager.Instance.ConvertToString(curves);
            // Marking the preset as not script-based sends OnApply down the merge path; Script is
            // left as it was.
            CurrentCurvePreset.IsGeneratedFromScript = false;
            CurrentCurvePreset.Save();
        }

        private void OnKeyPress(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && CurrentCurvePreset != null)
            {
                // Builds the same path that Save writes to, so the Delete key removes the preset's
                // file as well as its list entry.
                HHTools.Utils.FileOperations.DeleteFileOrFolder(AppSettings.ApplicationDirectory + "\\Editor\\WPF\\CurveEditor\\Presets\\" + CurrentCurvePreset.PresetName + ".xml", true);
                Presets.Remove(CurrentCurvePreset);
                _ListPresets.Items.Refresh();
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
