using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace HHTools.Remoting
{
    public static class BroadcastImports
    {
        public const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);
    }

    /// <summary>
    /// Hands a resource path to a running editor: WM_COPYDATA to its main window, the path as an
    /// ANSI string; the editor answers over the launcher's pipe.
    /// </summary>
    public static class Broadcast
    {
        public static void RegisterResourceQuery(Process process, string path)
        {
            IntPtr text = Marshal.StringToHGlobalAnsi(path);
            try
            {
                BroadcastImports.COPYDATASTRUCT data = new BroadcastImports.COPYDATASTRUCT();
                data.cbData = path.Length + 1;
                data.lpData = text;
                BroadcastImports.SendMessage(process.MainWindowHandle, BroadcastImports.WM_COPYDATA, IntPtr.Zero, ref data);
            }
            finally
            {
                Marshal.FreeHGlobal(text);
            }
        }
    }
}
