/*
 * Contract for a nodal-editor child with movable bounds, a change event, and a visual it creates
 * and disposes separately.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
    public interface INodalEditorVirtualChild
    {
        Rect Bounds { get; }
        void Move(Point at);
        event EventHandler BoundsChanged;
        UIElement Visual { get;}
        UIElement CreateVisual();
        void DisposeVisual();
    }
}
