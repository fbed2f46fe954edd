// Stand-in for the native engine bridge: the engine's viewport. Without the renderer it is a blank
// child window of the host WPF gives (RenderingContext, through the editor object's named
// delegates), and "Load" has no scene to load the resource into.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using HHTools;

namespace HHBridge
{
    public static class Viewport
    {
        const int WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000;
        static readonly List<IntPtr> s_Windows = new List<IntPtr>();

        delegate bool LoadCall();
        delegate IntPtr BuildWindowCoreCall(IntPtr parent);
        delegate void DestroyWindowCoreCall();
        delegate void SelectNodeCall(IntPtr node, IntPtr parent);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr CreateWindowEx(int exStyle, string className, string name, int style, int x, int y, int w, int h, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        static extern bool DestroyWindow(IntPtr hwnd);

        /// <summary>
        /// Gives an editor's native object the delegates its view calls: each is bound to this
        /// object and its window (DestroyWindowCore is given no handle). The view selects nothing
        /// in a blank viewport.
        /// </summary>
        public static void Attach(HHBaseObject o)
        {
            IntPtr window = IntPtr.Zero;
            ObjectStore.AddCall(o, "Load", new LoadCall(() => Load(o)));
            ObjectStore.AddCall(o, "BuildWindowCore", new BuildWindowCoreCall(parent => window = Build(parent)));
            ObjectStore.AddCall(o, "DestroyWindowCore", new DestroyWindowCoreCall(() => { Destroy(window); window = IntPtr.Zero; }));
            ObjectStore.AddCall(o, "SelectNode", new SelectNodeCall((node, parent) => { }));
        }

        static bool Load(HHBaseObject o)
        {
            HHStartup.Log(o.File.Path + ": nothing is shown in the viewport, the engine is not present.");
            return true;
        }

        static IntPtr Build(IntPtr parent)
        {
            IntPtr hwnd = CreateWindowEx(0, "STATIC", "", WS_CHILD | WS_VISIBLE, 0, 0, 1, 1, parent, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            lock (s_Windows) s_Windows.Add(hwnd);
            return hwnd;
        }

        static void Destroy(IntPtr hwnd)
        {
            lock (s_Windows)
                if (s_Windows.Remove(hwnd))
                    DestroyWindow(hwnd);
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
