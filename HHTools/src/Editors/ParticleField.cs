/*
 * A view-model for one particle field row in a layer's field list. FieldName and FieldType are
 * read and written through a backing HHBaseObject when BaseObject is set, and through private
 * fields otherwise. Derived properties turn the flags into display values: a one-letter symbol,
 * icon keys, visibility and opacity. The commands call handlers that change TransformFilter or
 * EnableSimCacheLerp, copy the new value into BaseObject, and raise PropertyChanged. The reset
 * methods fill the field from defaults, from another field, or from a suggestion; setting
 * CurrentSuggestionSelectionIndex applies a suggestion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using HHTools;
using HHTools.Data;
using HHTools.Editors;
using HHTools.Utils;
using System.ComponentModel;

namespace HHTools.Editors {
  public class ParticleField : DependencyObject, INotifyPropertyChanged {
    /// <summary>
    /// Owning panel; the remove and add handlers use it to rebuild or extend the field list.
    /// </summary>
    private LayerFieldsHelper FieldsPanel;

    /// <summary>
    /// Starts as a read-only, public, unused field with no backing object. Each command passes the
    /// clicked field as its parameter, but the handlers check this instance's flags.
    /// </summary>
    public ParticleField(LayerFieldsHelper pn, string fieldListHboFieldName) {
      FieldsPanel = pn;
      m_FieldListHboFieldName = fieldListHboFieldName;
      IsEditable = false;
      IsVirtual = false;
      IsPrivate = false;
      IsUsed = false;
      IsSpawnContant = false;
      IsEvolveContant = false;

      RemoveFieldCommand = new DelegateCommand<ParticleField>(OnRemoveField);
      CycleFieldStateCommand = new DelegateCommand<ParticleField>(OnCycleFieldState);
      CycleFieldSimCacheLerpCommand = new DelegateCommand<ParticleField>(OnCycleFieldSimCacheLerp);
      AddFieldCommand = new DelegateCommand<ParticleField>(OnAddField);

      // Type name to component count, read by Dimension. Each instance fills its own table.
      m_RegisteredDimensions.Add("u8", 1);
      m_RegisteredDimensions.Add("i8", 1);
      m_RegisteredDimensions.Add("int", 1);
      m_RegisteredDimensions.Add("int2", 2);
      m_RegisteredDimensions.Add("int3", 3);
      m_RegisteredDimensions.Add("int4", 4);
      m_RegisteredDimensions.Add("float", 1);
      m_RegisteredDimensions.Add("float2", 2);
      m_RegisteredDimensions.Add("float3", 3);
      m_RegisteredDimensions.Add("float4", 4);
    }

    // Properties
    public DelegateCommand<ParticleField> RemoveFieldCommand { get; set; }
    public DelegateCommand<ParticleField> CycleFieldStateCommand { get; set; }
    public DelegateCommand<ParticleField> CycleFieldSimCacheLerpCommand { get; set; }
    public DelegateCommand<ParticleField> AddFieldCommand { get; set; }

    // INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName) {
      if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    private string _FieldName;
    public string FieldName {
      get { 
        if(BaseObject != null) { 
          HHBaseObjectField field = BaseObject["FieldName"];
          return field.Value;
        }
        return _FieldName;
      }
      set { 
        if(BaseObject != null) {
          HHBaseObjectField field = BaseObject["FieldName"];
          field.Value = value;
        }
        else
          _FieldName = value;
      }
    }

    private Dictionary<string, int> m_RegisteredDimensions = new System.Collections.Generic.Dictionary<string, int>();
    public int Dimension {
      get { 
        // Throws if FieldType is not one of the registered names; for example "float3" gives 3.
        return m_RegisteredDimensions[FieldType];
      }
    }

    public string m_FieldListHboFieldName;

    public string FieldType {
      get { 
        if(BaseObject != null) { 
          // The stored value is an index into the field's GTTValues list; the getter turns it back
          // into the type name.
          dynamic field = BaseObject["FieldType"];
          return field["GTTValues"][field.Value];
        }
        return _FieldType;
      }
      set { 
        if(BaseObject != null) {
          dynamic field = BaseObject["FieldType"];
          // Stores the position of the name in GTTValues rather than the name itself.
          field.Value = field["GTTValues"].IndexOf(value);
        }
        else
          _FieldType = value;
      }
    }

    private string _FieldType;

    public string FieldSymbol {
      get {
        // The order of the checks matters: an unused field is "_" whatever its constant flags, and
        // a field that is only spawn-constant falls through to "d".
        if(!IsUsed) return "_"; // unused
        if(IsEvolveContant && IsSpawnContant) return "c"; // constant
        if(IsEvolveContant) return "s";
        return "d"; // dynamic
      }
    }

    public string FieldSymbolDesc {
      get {
        if(!IsUsed) return "Unused";
        if(IsEvolveContant && IsSpawnContant) return "Full constant";
        if(IsEvolveContant) return "Evolve constant";
        return "Dynamic";
      }
    }

    public string TransformFilterString {
      get { 
        return TransformFilterList.Icon(TransformFilter, !TransformFiltersEnabled);
      }
    }

    public string SimCacheLerpFilterString { 
      get { 
        // The result is a resource key, for example "Field_SimCacheLerpFilter_Lerp" when lerp is
        // enabled and on.
        if(!SimCacheLerpEnabled) return "Field_SimCacheLerpFilter_Disabled";
        return "Field_SimCacheLerpFilter_" + (EnableSimCacheLerp ? "Lerp" : "NoLerp");
      }
    }

    public Visibility SimCacheLerpFilterVisibility { 
      get { 
        if(!IsSimCacheField) return Visibility.Collapsed;
        return Visibility.Visible;
      }
    }

    public float RemoveButtonOpacity {
      get { 
        // Non-removable rows keep their button but draw it at a quarter opacity.
        if(!IsRemovable) return 0.25f;
        return 1.0f;
      }
    }

    public bool TransformFiltersEnabled { 
      get {
        // Compares the private _FieldType, which is assigned only while BaseObject is null.
        if(IsEditable) return _FieldType == "float3";
        return false;
      }
    }

    public bool SimCacheLerpEnabled { 
      get {
        // A sim-cache field named "id" never offers the lerp toggle.
        if(IsSimCacheField) return FieldName != "id";
        return false;
      }
    }

    public bool IsEditable { get; set; }
    public bool IsVirtual { get; set; }
    public bool IsPrivate { get; set; }
    public bool IsSimCacheField { get; set; }

    public bool IsRemovable {
      get { 
        // Sim-cache fields stay fixed even when editable.
        return IsEditable && !IsSimCacheField;
      }
    }

    public bool IsPrivateAndNonEditable { 
      get { 
        return IsPrivate && !IsEditable;
      }
    }

    public bool IsPublicAndNonEditable {
      get { 
        return !IsPrivate && !IsEditable;
      }
    }

    public bool IsPublicSimCacheField { 
      get {
        return !IsPrivate && IsEditable && IsSimCacheField;
      }
    }

    public bool IsUsedOrVirtual { 
      get { return IsUsed || IsVirtual; }
    }

    public bool IsUsed { get; set; }
    public bool IsSpawnContant { get; set; }
    public bool IsEvolveContant { get; set; }
    public uint StorageSize { get; set; }

    public int TransformFilter { get; set; }
    public bool EnableSimCacheLerp { get; set; }
    public HHBaseObject BaseObject { get; set; }

    // event handling
    private void OnRemoveField(ParticleField f) {
      // Deletion and the panel refresh run inside one global transaction, which is closed after
      // the refresh.
      BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("RemoveField", "Remove Field", null);
      BaseObject.Delete();
      // Reapplies the panel's current descriptor after the delete.
      f.FieldsPanel.SetCurrentDescriptor(f.FieldsPanel.GetCurrentDescriptor());
      BaseObject.File.ActionManager.InvokeEndLastTransaction();
    }

    private void OnAddField(ParticleField f) {
      FieldsPanel.AddField(f);
    }

    private void OnCycleFieldState(ParticleField f) {
      if(IsEditable) {
        // Cycles through 0, 1, 2, 3 and then back to 0.
        f.TransformFilter = (f.TransformFilter + 1) % 4;
        OnPropertyChanged("TransformFilterString");
        if(f.BaseObject != null) {
          // Mirrors the new index into the backing object so that it persists with it.
          f.BaseObject["TransformFilter"].Value = f.TransformFilter;
        }
      }
    }

    private void OnCycleFieldSimCacheLerp(ParticleField f) {
      // Both flags are checked on this instance, not on the field passed in.
      if(IsSimCacheField && IsEditable) {
        f.EnableSimCacheLerp = !f.EnableSimCacheLerp;
        OnPropertyChanged("SimCacheLerpFilterString");
        if(f.BaseObject != null) {
          f.BaseObject["EnableSimCacheLerp"].Value = f.EnableSimCacheLerp;
        }
      }
    }

    /// <summary>
    /// Turns the row into a fresh, editable, used float3 field with the given name. When BaseObject
    /// is set, the name and type are written into it.
    /// </summary>
    public void ResetToNewFieldValues(string name) {
      IsUsed = true;
      IsSpawnContant = false;
      IsEvolveContant = false;
      StorageSize = 0;
      IsEditable = true;
      IsVirtual = false;
      IsPrivate = false;
      TransformFilter = 0;
      FieldName = name;
      EnableSimCacheLerp = false;
      IsSimCacheField = false;
      FieldType = "float3";
      // Only the properties listed here are announced; bindings to the other flags do not refresh.
      OnPropertyChanged("TransformFilterString");
      OnPropertyChanged("SimCacheLerpFilterString");
      OnPropertyChanged("SimCacheLerpFilterVisibility");
      OnPropertyChanged("FieldName");
      OnPropertyChanged("FieldType");
    }

    /// <summary>
    /// Copies the name, type and the two filter settings from other, while the usage, constant and
    /// visibility flags are forced to new-field defaults.
    /// </summary>
    public void ResetToNewFieldValuesFrom(ParticleField other) {
      IsUsed = true;
      IsSpawnContant = false;
      IsEvolveContant = false;
      StorageSize = 0;
      IsEditable = true;
      IsVirtual = false;
      IsPrivate = false;
      TransformFilter = other.TransformFilter;
      EnableSimCacheLerp = other.EnableSimCacheLerp;
      IsSimCacheField = other.IsSimCacheField;
      FieldName = other.FieldName;
      FieldType = other.FieldType;
      OnPropertyChanged("TransformFilterString");
      OnPropertyChanged("SimCacheLerpFilterString");
      OnPropertyChanged("SimCacheLerpFilterVisibility");
      OnPropertyChanged("FieldName");
      OnPropertyChanged("FieldType");      
    }

    public List<SuggestionItem> CurrentSuggestionItems { get; set; }

    /// <summary>
    /// The getter always returns -1, so no item stays selected and picking the same suggestion
    /// again still calls the setter.
    /// </summary>
    public int CurrentSuggestionSelectionIndex {
      get { return -1; }
      set {
        int index = value;
        // A null list or an out-of-range index only raises the notification.
        if(CurrentSuggestionItems != null && index >= 0 && index < CurrentSuggestionItems.Count()) {
          SuggestionItem si = CurrentSuggestionItems[index];
          if(si != null) {
            ResetToNewFieldValuesFrom(si);
          }
        }
        OnPropertyChanged("CurrentSuggestionSelectionIndex");
      }
    }

    public void SetCurrentSuggestions(List<SuggestionItem> suggestions) {
      CurrentSuggestionItems = suggestions;
      OnPropertyChanged("CurrentSuggestionItems");
    }

    /// <summary>
    /// Unlike the other overloads, this one leaves IsUsed, IsEditable and the constant flags
    /// unchanged. TransformFilter is the position of the suggestion's filter in
    /// TransformFilterList.List.
    /// </summary>
    public void ResetToNewFieldValuesFrom(SuggestionItem si) {
      TransformFilter = TransformFilterList.List.IndexOf(si.TransformFilter);
      EnableSimCacheLerp = false;
      IsSimCacheField = false;
      FieldName = si.FieldName;
      FieldType = si.FieldType;
      OnPropertyChanged("TransformFilterString");
      OnPropertyChanged("SimCacheLerpFilterString");
      OnPropertyChanged("SimCacheLerpFilterVisibility");
      OnPropertyChanged("FieldName");
      OnPropertyChanged("FieldType");
    }
  }

}
