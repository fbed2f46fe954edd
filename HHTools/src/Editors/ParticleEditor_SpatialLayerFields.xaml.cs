/*
 * Hosts the editing panel for a spatial layer's custom particle fields. It binds a field list
 * helper to the layer's descriptor and listens for changes on the descriptor's "CustomFields"
 * entry, and on any change it rebuilds the field list. After each refresh it shows the total
 * storage size of the non-virtual fields. Undo and Redo commands go to the editor's file action
 * manager, and new fields come from a dialog seeded with the helper's suggestions.
 */
#region Usings / Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;


#endregion

namespace HHTools.Editors
{
	/// <summary>
	/// Interaction logic for ParticleEditor_SpatialLayerFields.xaml
	/// </summary>
	public partial class ParticleEditor_SpatialLayerFields : DockPanel
	{
		const string k_HboFieldName_Fields = "CustomFields";
		public ParticleEditor m_Editor;
		public HHBaseObject m_CurrentDescriptor { get; set; }
		
		public HHBaseObject GetCurrentDescriptor()
		{
			return m_CurrentDescriptor;
		}

		public LayerFieldsHelper m_CurrentFieldList { get; set; }
		public List<PropertyItem> CurrentPropertyItems
		{
			// The list is rebuilt from the descriptor on every read, and any item whose category
			// contains "Internal" is left out.
			get { return HBOProperties.BuildPropertyItems(m_CurrentDescriptor).Where(r => (r.Category.Contains("Internal") == false)).ToList(); }
		}

		void _OnRefreshFieldsUI()
		{
		}
		
		/// <summary>
		/// Views bind to TotalSize, and OnRefreshFields sets it after each field list refresh.
		/// </summary>
		public static DependencyProperty TotalSizeProperty = DependencyProperty.Register("TotalSize", typeof(uint), typeof(ParticleEditor_SpatialLayerFields));
		public uint TotalSize
		{
			get { return (uint)GetValue(TotalSizeProperty); }
			set { SetValue(TotalSizeProperty, value); }
		}

		List<ParticleEvolverSpline> ArrayEvolvers = new List<ParticleEvolverSpline>();

		/// <summary>
		/// The order matters here: the descriptor is set before the notifier is attached because
		/// that step reads from m_CurrentDescriptor. DataContext is assigned before
		/// InitializeComponent so that the XAML bindings resolve against this panel.
		/// </summary>
		public ParticleEditor_SpatialLayerFields(ParticleEditor ed, SpatialLayerDescriptor spDescriptor)
		{
			m_Editor = ed;

			// Create a legit field list
			m_CurrentFieldList = new LayerFieldsHelper(m_Editor, null, k_HboFieldName_Fields, "FillParticleFieldsFromSpatialDescriptor", OnRefreshFields);
			SetCurrentFields(spDescriptor.BaseObject);

			// Attach notifier to add/remove fields from the Descriptor
			var CustomFieldsHboField = m_CurrentDescriptor[k_HboFieldName_Fields];
			CustomFieldsHboField.Notifiers += OnCustomFieldsChanged;

			// Bind the custom UI
			DataContext = this;

			InitializeComponent();

			// Undo/Redo
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, this.ExecuteUndo, this.CanExecuteUndo));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, this.ExecuteRedo, this.CanExecuteRedo));
		}

		void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
		{
			m_Editor.EditableResource.File.ActionManager.Undo();
		}
		void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			// The Undo button is enabled only while the action manager reports something to undo.
			e.CanExecute = m_Editor.EditableResource.File.ActionManager.CanUndo;
		}

		void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
		{
			m_Editor.EditableResource.File.ActionManager.Redo();
		}
		void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = m_Editor.EditableResource.File.ActionManager.CanRedo;
		}

		void OnRefreshFields()
		{
			uint sum = 0;
			// Virtual fields count as zero; for example, fields of 4 and 12 bytes plus a virtual
			// 8-byte field give a total of 16.
			this.m_CurrentFieldList.FieldList.ForEach(f => sum += ((f.IsVirtual == true) ? 0 : f.StorageSize));
			TotalSize = sum;

			// Refresh
			_CustomFields.Items.Refresh();
		}

		/// <summary>
		/// The descriptor's "CustomFields" entry calls this on each change, and it reloads the
		/// helper's list from the descriptor through the helper's own refresh callback.
		/// </summary>
		bool OnCustomFieldsChanged(object newValue)
		{
			m_CurrentFieldList.GetFieldList(m_CurrentDescriptor, true, m_CurrentFieldList._OnRefresh, true);
			return true;
		}

		public void SetCurrentFields(HHBaseObject pDesc)
		{
			// Nothing changes for a missing descriptor or one that is destroyed or being
			// destroyed.
			if( pDesc == null )
				return;
			if( pDesc.NativeBaseObject == null || pDesc.IsDestroyed || pDesc.IsDestroying )
				return;

			// The native descriptor must be prepared before resetting the UI.
			// So, any set should be done only when the descriptor is built.
			m_Editor.NativeEditor.AsyncInvokeDelegate("HookOnRebuildSpatialDeclarationCB", pDesc.NativeBaseObject);
			// The check runs again after the native hook, and if the descriptor was lost during
			// it, the previous descriptor stays current.
			if( pDesc.NativeBaseObject == null || pDesc.IsDestroyed )
				return;
			m_CurrentDescriptor = pDesc;

			// Set
			m_CurrentFieldList.SetCurrentDescriptor(pDesc);
		}
		
		void OnRemoveField(object sender, RoutedEventArgs e)
		{
			foreach (var evolver in ArrayEvolvers)
				evolver.OnPropertyChanged("ListFields");
		}

		public ParticleField m_FieldToAdd { get; set; }
		public void OnAddField(object o, EventArgs e)
		{
			if (m_CurrentDescriptor != null)
			{
				// Prepare list
				var newField = new ParticleEditor_NewField(m_CurrentFieldList.m_CurrentSuggestionItems);
				// A field is added only when the dialog returns true; a false or null result does
				// nothing.
				if (true == newField.ShowDialog())
				{
					ParticleField field = new ParticleField(m_CurrentFieldList, k_HboFieldName_Fields);
					// The new field takes its name, type and transform filter from the dialog
					// before it joins the list.
					field.ResetToNewFieldValuesFrom(new SuggestionItem(newField.FieldName, newField.FieldType, newField.TransformFilter));
					m_CurrentFieldList.AddField(field);
				}
			}
		}
	}
}
