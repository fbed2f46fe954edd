/*
 * Edits a list of resource links by showing one ResourceLinkControl per element of the Value
 * dependency property inside a stack panel. A change to Value always rebuilds the controls through
 * OnValuePropertyChanged and RefreshContentControl. RefreshValues does the reverse: it gathers the
 * controls' current links into a new array and assigns it to Value, which triggers another
 * rebuild. OnNewLink appends the dummy link's value in the same way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using HHTools;
using HHTools.Utils;

namespace HHTools
{
	/// <summary>
	/// Interaction logic for ArrayLinksEditor.xaml
	/// </summary>
	public partial class ArrayLinksEditor : ValueEditorBase, INotifyPropertyChanged
	{
		/// <summary>
		/// Its change callback rebuilds the child controls, so any assignment that differs from the
		/// current value redraws the editor.
		/// </summary>
		public static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(HHBaseObjectArrayLink), typeof(ArrayLinksEditor), new PropertyMetadata(OnValuePropertyChanged));
		
		private static Type thisType = typeof(ArrayLinksEditor);
		
		/// <summary>
		/// Set while RefreshContentControl rebuilds the controls, so RefreshValues ignores calls
		/// made during that rebuild.
		/// </summary>
		private bool isUpdating;
		private StackPanel m_StackPanel;
		private List<ResourceLinkControl> LinkControls = new List<ResourceLinkControl>();
		
		public ArrayLinksEditor()
		{
			DataContext = this;
			InitializeComponent();
			m_StackPanel = new StackPanel();
			m_StackPanel.Margin = new Thickness(8, 0, 8, 0);
			Content = m_StackPanel;
		}
		
		public ArrayLinksEditor(PropertyItem property) : base(property)
		{
			DataContext = this;
			m_StackPanel = new StackPanel();
			m_StackPanel.Margin = new Thickness(8, 0, 8, 0);
			Content = m_StackPanel;
			
			// The binding and the first rebuild run before InitializeComponent, so the controls
			// match the bound property's value from the start.
			Tools.CreateBinding(this, ArrayLinksEditor.ValueProperty, property, "Value");
			RefreshContentControl();
			InitializeComponent();
			_DummyLink.ReferenceField = property.ReferenceField;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		
		/// <summary>
		/// Discards every existing control and creates one per element of Value, in order, each
		/// using the property's ReferenceField.
		/// </summary>
		public void RefreshContentControl()
		{
			isUpdating = true;
			LinkControls.Clear();
			m_StackPanel.Children.Clear();
			foreach (var element in Value)
			{
				ResourceLinkControl rescLinkControl = new ResourceLinkControl(false, this);
				rescLinkControl.Value = element;
				rescLinkControl.ReferenceField = Property.ReferenceField;
				LinkControls.Add(rescLinkControl);
				m_StackPanel.Children.Add((UIElement)rescLinkControl);
			}
			
			isUpdating = false;
		}
		
		public void RefreshValues()
		{
			if (isUpdating)
				return;
			
			// A fresh array is built instead of editing the current one. Links with an empty
			// TargetPath are dropped, so cleared rows disappear on the next rebuild.
			HHBaseObjectArrayLink link = new HHBaseObjectArrayLink();
			foreach (ResourceLinkControl linkCtrl in LinkControls)
			{
				if (!String.IsNullOrEmpty(linkCtrl.Value.TargetPath))
				{
					link.Add(linkCtrl.Value);
				} 
			}
			Value = link;
		}
		
		public HHBaseObjectArrayLink Value
		{
			get { return (HHBaseObjectArrayLink)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}
		
		public static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			ArrayLinksEditor arrayLinksEditor = d as ArrayLinksEditor;
			arrayLinksEditor.RefreshContentControl();
		}

		public override void FocusFirstElement()
		{
		}
		
		private void OnNewLink(object sender, RoutedEventArgs e)
		{
			// Copying into a new instance gives Value a different reference, so the change
			// callback fires and the new row appears. Nothing is added while the dummy link has no
			// target path.
			HHBaseObjectArrayLink link = new HHBaseObjectArrayLink();
			link.AddRange(Value);
			if (!String.IsNullOrEmpty(_DummyLink.Value.TargetPath))
			{
				link.Add(_DummyLink.Value);
				Value = link;
			}
		}
	}
}
