/*
 * Base grid for property editors that holds the edited PropertyItem and an optional Content
 * element; Dispose forwards to the virtual OnDispose for subclass cleanup, and default focus goes
 * to the grid itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace HHTools
{
    using HHTools;
    using HHTools.Utils;
    using HHActions;

    public class ValueEditorBase : Grid, IDisposable
    {
        public UIElement Content { get; set; }

	    public ValueEditorBase() { }

		public void Dispose()
		{
			OnDispose();
		}
		
		public virtual void OnDispose()
		{}
		
        public ValueEditorBase(PropertyItem property)
        {
            Property = property;
        }

        public virtual void FocusFirstElement()
        {
            this.Focus();
        }

        public PropertyItem Property
        {
            get;
            set;
        }
    }
}
