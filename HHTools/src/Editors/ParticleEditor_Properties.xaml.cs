/*
 * Dockable properties window for the particle editor, showing a header for the selected node above
 * one swappable content panel. NodeType, NodeIcon, NodeName and SelectedItemsDesc are dependency
 * properties set from outside. Changes to NodeType and NodeIcon raise PropertyChanged for two
 * computed visibility properties that are always opposites. AttachCustomPanel replaces whatever
 * panel is shown, and TitleConverter builds the header text. Undo and Redo go to the backend
 * file's action manager.
 */
using HHDock;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for ParticleEditor_Properties.xaml
    /// </summary>
    public partial class ParticleEditor_Properties : DockWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Backend editor; its file's ActionManager drives Undo and Redo here.
        /// </summary>
        public ParticleEditor m_Backend;

        //the static DependencyPropery have to be declared before the DependencyPropertyChanged
        static Type thisType = typeof(ParticleEditor_Properties);


        #region NotifyPropertyChanged events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used for the computed visibility properties, which are not dependency properties, so
        /// bindings only re-read them when this event is raised.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Nodetype

        /// <summary>
        /// Visible when either the type or the name is non-empty; for example, an empty type with
        /// the name "A" gives Visible.
        /// </summary>
        public Visibility NodeVisibility
        {
            get
            {
                if (string.IsNullOrEmpty(NodeType) && string.IsNullOrEmpty(NodeName))
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }


        public Visibility NoSelectedNodeVisibility
        {
            get
            {
                if (string.IsNullOrEmpty(NodeType) && string.IsNullOrEmpty(NodeName))
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// NodeName has no change callback, so callers use this to refresh both visibilities after
        /// setting the name.
        /// </summary>
        public void RefreshTitle()
        {
            OnPropertyChanged("NodeVisibility");
            OnPropertyChanged("NoSelectedNodeVisibility");
        }

        public static readonly DependencyProperty NodeTypeProperty =
             DependencyProperty.Register("NodeType", typeof(string), thisType, new PropertyMetadata("", OnNodeTypeChanged));

        public string NodeType
        {
            get { return (string)GetValue(NodeTypeProperty); }
            set { SetValue(NodeTypeProperty, value); }
        }

        /// <summary>
        /// The callback only runs on instances of the type the property was registered on, so the
        /// as-cast yields this window.
        /// </summary>
        static void OnNodeTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParticleEditor_Properties p = d as ParticleEditor_Properties;
            p.OnPropertyChanged("NodeVisibility");
            p.OnPropertyChanged("NoSelectedNodeVisibility");
        }

        #endregion

        #region Nodeicon

        public static readonly DependencyProperty NodeIconProperty =
            DependencyProperty.Register("NodeIcon", typeof(string), thisType, new PropertyMetadata("", OnNodeIconChanged));

        public string NodeIcon
        {
            get { return (string)GetValue(NodeIconProperty); }
            set { SetValue(NodeIconProperty, value); }
        }

        /// <summary>
        /// Raises the same two notifications as a type change, even though neither visibility reads
        /// the icon.
        /// </summary>
        static void OnNodeIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParticleEditor_Properties p = d as ParticleEditor_Properties;
            p.OnPropertyChanged("NodeVisibility");
            p.OnPropertyChanged("NoSelectedNodeVisibility");
        }

        #endregion

        #region Nodename

        /// <summary>
        /// Registered without a change callback, so setting it alone does not update
        /// NodeVisibility; RefreshTitle covers that.
        /// </summary>
        public static readonly DependencyProperty NodeNameProperty =
            DependencyProperty.Register("NodeName", typeof(string), thisType, new PropertyMetadata(""));

        public string NodeName
        {
            get { return (string)GetValue(NodeNameProperty); }
            set { SetValue(NodeNameProperty, value); }
        }

        #endregion

        #region SelectedItemsDesc

        public static readonly DependencyProperty SelectedItemsDescProperty =
            DependencyProperty.Register("SelectedItemsDesc", typeof(string), thisType, new PropertyMetadata(""));

        public string SelectedItemsDesc
        {
            get { return (string)GetValue(SelectedItemsDescProperty); }
            set { SetValue(SelectedItemsDescProperty, value); }
        }

        #endregion


        public ParticleEditor_Properties(ParticleEditor backend)
        {
            m_Backend = backend;

            DataContext = this;
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, ExecuteUndo, CanExecuteUndo));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, ExecuteRedo, CanExecuteRedo));
        }

        private void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            m_Backend.EditableResource.File.ActionManager.Undo();
        }

        private void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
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
            // Empties the panel host; a later AttachCustomPanel call fills it again.
            _Properties.Children.Clear();
        }

        /// <summary>
        /// Keeps at most one child panel at a time; passing null simply leaves the host empty.
        /// </summary>
        public void AttachCustomPanel(UIElement el)
        {
            _Properties.Children.Clear();
            if (el != null)
                _Properties.Children.Add(el);
        }
    }

    public class TitleConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// The values arrive in MultiBinding order: type, then name. Non-string values become null
        /// through the as-cast. Both must be non-empty, so ("Layer", "Spawner") gives
        /// "Layer\nSpawner", while a type with an empty name gives "No node selected" even though
        /// NodeVisibility would be Visible.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string NodeType = values[0] as string;
            string NodeName = values[1] as string;
            if (String.IsNullOrEmpty(NodeType) || String.IsNullOrEmpty(NodeName))
                return "No node selected";

            return NodeType + "\n" + NodeName;
        }

        /// <summary>
        /// The binding is one-way only, so any conversion back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
