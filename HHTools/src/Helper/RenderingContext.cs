/*
 * Hosts a native window inside WPF by delegating creation and teardown to an editor object through
 * DirectInvoke. The parent handle goes to the editor's BuildWindowCore, and the handle it returns
 * is wrapped for WPF.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Helper
{
    public class RenderingContext : System.Windows.Interop.HwndHost
    {
        public RenderingContext(HHTools.HHBaseObject nEditor)
        {
            Editor = nEditor;
            Focusable = false;
        }

        HHTools.HHBaseObject Editor = null;

        protected override HandleRef BuildWindowCore(System.Runtime.InteropServices.HandleRef hwndParent)
        {
            // The cast needs a boxed IntPtr back from the editor; a null or other result throws
            // when unboxed.
            IntPtr win = (IntPtr)Editor.DirectInvoke("BuildWindowCore", new object[]{hwndParent.Handle});
            return new HandleRef(Editor, win);
        }

        protected override void DestroyWindowCore(System.Runtime.InteropServices.HandleRef hwnd)
        {
            Editor.DirectInvoke("DestroyWindowCore", null);
        }
    }
}
