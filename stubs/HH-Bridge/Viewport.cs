// Stand-in for the native engine bridge: the engine's viewport. Without the renderer it is a blank
// child window of the host WPF gives (RenderingContext, through the editor object's named
// delegates), and "Load" has no scene to load the resource into.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HHBridge
{
    public static class Viewport
    {
        const int WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000;
        static readonly List<IntPtr> s_Windows = new List<IntPtr>();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr CreateWindowEx(int exStyle, string className, string name, int style, int x, int y, int w, int h, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        static extern bool DestroyWindow(IntPtr hwnd);

        public static bool Load()
        {
            HHStartup.Log("Nothing is shown in the viewport: the engine is not present.");
            return true;
        }

        public static IntPtr BuildWindowCore(IntPtr parent)
        {
            IntPtr hwnd = CreateWindowEx(0, "STATIC", "", WS_CHILD | WS_VISIBLE, 0, 0, 1, 1, parent, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            lock (s_Windows) s_Windows.Add(hwnd);
            return hwnd;
        }

        /// <summary>The call names no window: the last one built goes.</summary>
        public static void DestroyWindowCore()
        {
            lock (s_Windows)
            {
                if (s_Windows.Count == 0)
                    return;
                DestroyWindow(s_Windows[s_Windows.Count - 1]);
                s_Windows.RemoveAt(s_Windows.Count - 1);
            }
        }

        public static void DestroyAll()
        {
            lock (s_Windows)
            {
                s_Windows.ForEach(w => DestroyWindow(w));
                s_Windows.Clear();
            }
        }
    }
}
