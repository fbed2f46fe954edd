/*
 * WPF dock window that shows the title and custom panel of the node selected in the mesh editor
 * tree. The tree window sets NodeType, NodeIcon and NodeName and swaps panels in through
 * AttachCustomPanel or ClearEditor. The property-change callbacks and RefreshTitle raise
 * notifications for the two computed visibility properties, so the title and the no-selection
 * placeholder switch places. Undo and Redo in this window go to the action manager of the editor's
 * editable resource file.
 */
using HHDock;

using HHTools;
using System;
using System.IO;

using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Microsoft.Win32;

namespace HHTools.Editors
{
    public partial class MeshEditor_Properties : DockWindow, System.ComponentModel.INotifyPropertyChanged
    {
        public MeshEditor m_Backend;
        public MeshEditor_Properties(MeshEditor backend)
        {
            m_Backend = backend;

            // DataContext is set to the window itself before InitializeComponent, so the XAML
            // bindings to NodeType, NodeName and the visibility properties resolve against this
            // instance.
            this.DataContext = this;
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, ExecuteUndo, CanExecuteUndo));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, ExecuteRedo, CanExecuteRedo));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        // Global title visibility
        public Visibility NodeVisibility
        {
            // The title shows when either the type or the name is non-empty, and the icon is not
            // considered. For example, type "" with name "" collapses the title and shows the
            // placeholder, while type "CMaterialList" shows the title.
            get { return (string.IsNullOrEmpty(NodeType) && string.IsNullOrEmpty(NodeName)) ? Visibility.Collapsed : Visibility.Visible; }
        }
        public Visibility NoSelectedNodeVisibility
        {
            get { return (string.IsNullOrEmpty(NodeType) && string.IsNullOrEmpty(NodeName)) ? Visibility.Visible : Visibility.Collapsed; }
        }
        /// <summary>
        /// Setting NodeName raises no notification of its own, so callers invoke this after
        /// changing the name to re-evaluate both visibility properties.
        /// </summary>
        public void RefreshTitle()
        {
            OnPropertyChanged("NodeVisibility");
            OnPropertyChanged("NoSelectedNodeVisibility");
        }

        // NodeType
        private static Type thisType = typeof(MeshEditor_Properties);
        public static readonly DependencyProperty NodeTypeProperty =
            DependencyProperty.Register("NodeType", typeof(string), thisType,
            new PropertyMetadata("", OnNodeTypeChanged));
        public string NodeType
        {
            get { return (string)GetValue(NodeTypeProperty); }
            set { SetValue(NodeTypeProperty, value); }
        }
        /// <summary>
        /// WPF runs this only when the stored value actually changes, so assigning the same type
        /// again raises nothing.
        /// </summary>
        private static void OnNodeTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MeshEditor_Properties p = d as MeshEditor_Properties;
            p.OnPropertyChanged("NodeVisibility");
            p.OnPropertyChanged("NoSelectedNodeVisibility");
        }

        // NodeIcon
        public static readonly DependencyProperty NodeIconProperty =
            DependencyProperty.Register("NodeIcon", typeof(string), thisType,
            new PropertyMetadata("", OnNodeIconChanged));
        public string NodeIcon
        {
            get { return (string)GetValue(NodeIconProperty); }
            set { SetValue(NodeIconProperty, value); }
        }
        private static void OnNodeIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MeshEditor_Properties p = d as MeshEditor_Properties;
            p.OnPropertyChanged("NodeVisibility");
            p.OnPropertyChanged("NoSelectedNodeVisibility");
        }

        // NodeName
        public static readonly DependencyProperty NodeNameProperty =
            DependencyProperty.Register("NodeName", typeof(string), thisType,
            new PropertyMetadata(""));
        public string NodeName
        {
            get { return (string)GetValue(NodeNameProperty); }
            set { SetValue(NodeNameProperty, value); }
        }

        private void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            m_Backend.EditableResource.File.ActionManager.Undo();
        }
        private void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marking the query handled stops it from routing further. The command's enabled state
            // then follows whether the action manager has anything to undo.
            e.Handled = true;
            e.CanExecute = m_Backend.EditableResource.File.ActionManager.CanUndo;
        }
        private void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
            m_Backend.EditableResource.File.ActionManager.Redo();
        }
        private void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = m_Backend.EditableResource.File.ActionManager.CanRedo;
        }

        public void ClearEditor()
        {
            _Properties.Children.Clear();
        }

        /// <summary>
        /// Clearing first keeps at most one panel in the host, and a null element leaves the host
        /// empty, the same as ClearEditor.
        /// </summary>
        public void AttachCustomPanel(UIElement el)
        {
            _Properties.Children.Clear();
            if (el != null)
                _Properties.Children.Add(el);
        }
    }
}
