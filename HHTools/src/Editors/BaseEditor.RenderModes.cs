/*
 * Command handlers that cycle native editor modes by treating each mode's Value as an index into
 * its GTTValues list; render fill steps forward or back, debug buffer forward, and both wrap at
 * the ends.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace HHTools.Editors
{
	public partial class BaseEditor : DockableEditor, IResourceEditor, INotifyPropertyChanged, IDisposable
	{
		public void OnChangeModeRenderFill(object s, ExecutedRoutedEventArgs e)
		{
			var renderFillMode = NativeEditor["RenderFillMode"];
			// With four entries, Value 3 becomes (3+1)%4 = 0, the first mode.
			renderFillMode.Value = (renderFillMode.Value + 1) % renderFillMode["GTTValues"].Count;
		}

		public void OnChangeModeRenderFillReverse(object s, ExecutedRoutedEventArgs e)
		{
			var renderFillMode = NativeEditor["RenderFillMode"];
			// From 0 this jumps to Count - 1, since subtracting would go below the first index.
			renderFillMode.Value = renderFillMode.Value != 0 ? (renderFillMode.Value - 1) : (renderFillMode["GTTValues"].Count - 1);
		}

		public void OnChangeModeDebugBuffer(object s, ExecutedRoutedEventArgs e)
		{
			var debugBufferMode = NativeEditor["DebugBufferMode"];
			// The same modulo wrap as the fill mode, so the last entry returns to 0.
			debugBufferMode.Value = (debugBufferMode.Value + 1) % debugBufferMode["GTTValues"].Count;
		}
	}
}
