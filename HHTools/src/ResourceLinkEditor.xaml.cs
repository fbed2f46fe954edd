/*
 * Edits a resource-link property by hosting a ResourceLinkControl. The property constructor binds
 * the control's Value to the property's "Value", copies its ReferenceField, adds the control to
 * Children and shows the control's EditorContent as this editor's Content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

using HHTools.File;
using HHTools.Data;
using HHTools.Resources;
using HHTools.Editors;
using HHTools.Utils;

namespace HHTools
{
	public partial class ResourceLinkEditor : ValueEditorBase, IComponentConnector
	{
		static private Type thisType = typeof( ResourceLinkEditor );

		private ResourceLinkControl ctrl;

		public ResourceLinkEditor()
		{
			DataContext = this;
			InitializeComponent();
		}

		public ResourceLinkEditor( PropertyItem property ) : base( property )
		{
			DataContext = this;
			InitializeComponent();

			ctrl = new ResourceLinkControl();

			// The binding links the control's Value to the property's "Value", so an edit on
			// either side reaches the other without copying code here.
			Tools.CreateBinding( ctrl, ResourceLinkControl.ValueProperty, property, "Value" );

			ctrl.ReferenceField = property.ReferenceField;
			Children.Add( ctrl );
			Content = ctrl.EditorContent;
		}

		public override void FocusFirstElement()
		{
			// Keyboard focus goes to the hosted link control rather than to this editor.
			Keyboard.Focus( ctrl );
		}
	}
}
