/*
 * Hosts the general settings panel of a particle editor. The edited base object is wrapped in a
 * single ParticleEditorComponent titled "Configuration" and exposed through AttributeList for the
 * XAML to display. Undo and Redo are forwarded to the action manager of the editor's file.
 * ParticleEditorComponent only carries the editor, this panel, the object and a title so that
 * templates can bind to them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for ParticleEditor_General.xaml
    /// </summary>
    public partial class ParticleEditor_General : DockPanel
    {
        /// <summary>
        /// Holds exactly one component after construction; it is a plain List, so items added later
        /// would not notify bindings.
        /// </summary>
        public List<ParticleEditorComponent> AttributeList { get; set; }
        public ParticleEditor Editor { get; set; }

        /// <summary>
        /// Object being edited; it is passed on unchanged to the "Configuration" component.
        /// </summary>
        public HHBaseObject BaseObject { get; set; }

        public ParticleEditor_General(HHBaseObject nativeEditor, ParticleEditor ed)
        {
            BaseObject = nativeEditor;
            Editor = ed;

            InitializeComponent();
            DataContext = this;

            AttributeList = new List<ParticleEditorComponent>();
            // The component keeps references back to both the editor and this panel, so a template
            // bound to it can reach either one.
            AttributeList.Add(new ParticleEditorComponent(Editor, this, BaseObject, "Configuration"));

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, ExecuteUndo, CanExecuteUndo));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, ExecuteRedo, CanExecuteRedo));
        }

        private void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            Editor.EditableResource.File.ActionManager.Undo();
        }

        private void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            // Handling the query stops further routing, so the command state reflects only this
            // file's undo stack.
            e.Handled = true;
            e.CanExecute = Editor.EditableResource.File.ActionManager.CanUndo;
        }

        private void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
            Editor.EditableResource.File.ActionManager.Redo();
        }

        private void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = Editor.EditableResource.File.ActionManager.CanRedo;
        }

        ~ParticleEditor_General()
        {
        }
    }

    /// <summary>
    /// ParticleEditorComponent used to display objects into ParticleEditor_General
    /// </summary>
    public class ParticleEditorComponent : DependencyObject
    {
        /// <summary>
        /// Stores the four values as given, with no checks; a null object or title is passed
        /// through to the bindings.
        /// </summary>
        public ParticleEditorComponent(ParticleEditor ed, ParticleEditor_General attrEditor, HHBaseObject decl, string title)
        {
            EditorGeneral = attrEditor;
            Editor = ed;
            BaseObject = decl;
            Title = title;
        }

        public ParticleEditor Editor { get; set; }
        public ParticleEditor_General EditorGeneral { get; set; }

        public HHBaseObject BaseObject { get; set; }

        public string Title { get; set; }
    }
}
