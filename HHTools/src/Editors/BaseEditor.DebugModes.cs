/*
 * Routed-command handlers that step the native editor's debug buffer mode and debug panel settings
 * through their allowed values, wrapping at either end by the size of each setting's GTTValues
 * collection.
 */
using ICSharpCode.AvalonEdit.Document;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace HHTools.Editors
{
    public partial class BaseEditor : DockableEditor, IResourceEditor, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Stepping back from 0 wraps to Count - 1; with 4 values, 0 becomes 3.
        /// </summary>
        public void OnChangeModeDebugBufferReverse(object s, ExecutedRoutedEventArgs e) { dynamic mode = NativeEditor["DebugBufferMode"]; mode.Value = mode.Value != 0 ? mode.Value - 1 : mode["GTTValues"].Count - 1; }
        /// <summary>
        /// The modulo wraps forward; with 4 values, 3 becomes 0.
        /// </summary>
        public void OnChangeModeDebugPanel(object s, ExecutedRoutedEventArgs e) { dynamic panel = NativeEditor["DebugPanel"]; panel.Value = (panel.Value + 1) % panel["GTTValues"].Count; }
        public void OnChangeModeDebugPanelReverse(object s, ExecutedRoutedEventArgs e) { dynamic panel = NativeEditor["DebugPanel"]; panel.Value = panel.Value != 0 ? panel.Value - 1 : panel["GTTValues"].Count - 1; }
    }
}
