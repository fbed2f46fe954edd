/*
 * Lets the user view and extend two lists of particle fields for one descriptor: its custom fields
 * and its virtual parent fields. Each list is kept by a LayerFieldsHelper that is given a refresh
 * callback into this panel. SetCurrentFields points both helpers at the same descriptor. After
 * that, OnAddField and OnAddParentField open the new-field dialog and give the result to the
 * matching helper. The custom-field callback also recomputes TotalSize, and Undo/Redo go to the
 * action manager of the edited file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for ParticleEditor_Fields.xaml
    /// </summary>
    public partial class ParticleEditor_Fields : DockPanel
    {
        // list of evolvers, used so that they can be refreshed
        List<ParticleEvolverSpline> ArrayEvolvers = new List<ParticleEvolverSpline>();

        /// <summary>
        /// Owning editor; it is passed to both helpers, and its file's ActionManager serves the
        /// Undo and Redo commands.
        /// </summary>
        public ParticleEditor m_Editor;
        /// <summary>
        /// Set only by SetCurrentFields once a descriptor passes its liveness checks; while it is
        /// null both add handlers return without opening the dialog.
        /// </summary>
        public HHBaseObject m_CurrentDescriptor;

        public LayerFieldsHelper m_CurrentFieldList
        {
            get;
            set;
        }

        public LayerFieldsHelper m_CurrentParentFieldList
        {
            get;
            set;
        }



        #region DependencyProperty : TotalSize

        public HHBaseObject GetCurrentDescriptor()
        {
            return m_CurrentDescriptor;
        }

        /// <summary>
        /// Sum of StorageSize over the non-virtual custom fields, written by OnRefreshFields; a
        /// dependency property so that XAML bindings pick up each new total.
        /// </summary>
        public static DependencyProperty TotalSizeProperty =
                            DependencyProperty.Register("TotalSize", typeof(UInt32), typeof(ParticleEditor_Fields));

        public UInt32 TotalSize
        {
            get { return (UInt32)GetValue(TotalSizeProperty); }
            set { SetValue(TotalSizeProperty, value); }
        }

        #endregion


        public ParticleEditor_Fields(ParticleEditor ed)
        {
            m_Editor = ed;

            // Both helpers start with no descriptor until SetCurrentFields is called;
            // "CustomFields" is also the tag OnAddField gives its new fields, and
            // "VirtualParentFields" pairs the same way with OnAddParentField.
            m_CurrentFieldList = new LayerFieldsHelper(m_Editor, null, "CustomFields", "FillParticleFields", OnRefreshFields);
            m_CurrentParentFieldList = new LayerFieldsHelper(m_Editor, null, "VirtualParentFields", "FillParticleParentFields", OnRefreshParentFields);
        

            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this panel and its helper properties as soon as they are built.
            DataContext = this;
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, ExecuteUndo, CanExecuteUndo));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, ExecuteRedo, CanExecuteRedo));
        }

        void OnRefreshFields()
        {
            UInt32 sum = 0;
            // Virtual fields count as zero; for example, sizes 4 and 12 plus a virtual field of
            // size 8 give a TotalSize of 16.
            m_CurrentFieldList.FieldList.ForEach(f => sum += f.IsVirtual ? 0 : f.StorageSize);
            TotalSize = sum;
            // FieldList is a plain List that raises no change notifications, so the bound control
            // has to be told to re-read it.
            _CustomFields.Items.Refresh();
        }

        void OnRefreshParentFields()
        {
            _CustomParentFields.Items.Refresh();
        }


        private void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            m_Editor.EditableResource.File.ActionManager.Undo();
        }

        private void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marking the query handled stops it from routing further, so undo availability comes
            // only from this file's action manager.
            e.Handled = true;
            e.CanExecute = m_Editor.EditableResource.File.ActionManager.CanUndo;
        }

        private void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
            m_Editor.EditableResource.File.ActionManager.Redo();
        }

        private void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = m_Editor.EditableResource.File.ActionManager.CanRedo;
        }
        public void SetCurrentFields(HHBaseObject pDesc)
        {
            // A null descriptor, one without a native object, or one that is destroyed or being
            // destroyed is ignored, and the previous descriptor and both helpers stay as they
            // were.
            if (pDesc == null || pDesc.NativeBaseObject == null ||
                pDesc.IsDestroyed || pDesc.IsDestroying)
                return;

            if (pDesc.NativeBaseObject == null || pDesc.IsDestroyed)
                return;

            m_CurrentDescriptor = pDesc;

            // Both helpers are re-pointed together so the custom and parent lists always describe
            // the same descriptor.
            m_CurrentFieldList.SetCurrentDescriptor(pDesc);
            m_CurrentParentFieldList.SetCurrentDescriptor(pDesc);
        }

        #region interface accessing fields

        /// <summary>
        /// Switches the panel to pDesc as a side effect, then searches the custom fields for an
        /// exact name match. It returns 1 when nothing matches, and if pDesc was rejected the
        /// search runs over the previous descriptor's list.
        /// </summary>
        public int GetFieldDimension(HHBaseObject pDesc, string name)
        {
            SetCurrentFields(pDesc);
            List<ParticleField> fields = m_CurrentFieldList.FieldList;
            foreach (ParticleField field in fields)
            {
                if (field.FieldName == name)
                    return field.Dimension;
            }
            return 1;
        }

        #endregion

        #region methods

        /// <summary>
        /// Removes nothing itself; it raises "ListFields" on each evolver in ArrayEvolvers so that
        /// each one re-reads its field list.
        /// </summary>
        private void OnRemoveField(object sender, RoutedEventArgs e)
        {
            foreach (ParticleEvolverSpline evolver in ArrayEvolvers)
            {
                evolver.OnPropertyChanged("ListFields");
            }
        }

        /// <summary>
        /// The dialog is seeded with the helper's suggestions. Only an OK result (ShowDialog true)
        /// builds a field, tagged "CustomFields" and filled from the dialog's name, type and
        /// filter. Cancelling or closing leaves the list unchanged.
        /// </summary>
        public void OnAddField(object o, EventArgs e)
        {
            if (m_CurrentDescriptor == null)
                return;

            ParticleEditor_NewField ed = new ParticleEditor_NewField(m_CurrentFieldList.m_CurrentSuggestionItems);
            if (ed.ShowDialog() == true)
            {
                ParticleField field = new ParticleField(m_CurrentFieldList, "CustomFields");
                field.ResetToNewFieldValuesFrom(new SuggestionItem(ed.FieldName, ed.FieldType, ed.TransformFilter));
                m_CurrentFieldList.AddField(field);
            }
        }

        /// <summary>
        /// Same flow as OnAddField, but the field is created for and added to the virtual parent
        /// list, tagged "VirtualParentFields".
        /// </summary>
        public void OnAddParentField(object o, EventArgs e)
        {
            if (m_CurrentDescriptor == null)
                return;

            ParticleEditor_NewField ed = new ParticleEditor_NewField(m_CurrentParentFieldList.m_CurrentSuggestionItems);
            if (ed.ShowDialog() == true)
            {
                ParticleField field = new ParticleField(m_CurrentParentFieldList, "VirtualParentFields");
                field.ResetToNewFieldValuesFrom(new SuggestionItem(ed.FieldName, ed.FieldType, ed.TransformFilter));
                m_CurrentParentFieldList.AddField(field);
            }
        }
        #endregion
    }
}
