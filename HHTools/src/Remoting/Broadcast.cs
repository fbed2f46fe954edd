/*
 * Sends a resource path to another process's windows through Win32 messaging. EnumWindows walks
 * every top-level window, GetWindowThreadProcessId keeps those owned by the target process, and
 * each of those gets a WM_COPYDATA that carries the path.
 */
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

        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
    }

    /// <summary>
    /// Hands a resource path to a running editor: WM_COPYDATA to each of its top-level windows, the
    /// path as an ANSI string; the content browser's window, whichever window is in front, answers
    /// over the launcher's pipe.
    /// </summary>
    public static class Broadcast
    {
        public static void RegisterResourceQuery(Process process, string path)
        {
            // This is the unmanaged copy of the path that lpData points at; it must outlive every
            // SendMessage, which is why it is freed in the finally block.
            IntPtr text = Marshal.StringToHGlobalAnsi(path);
            try
            {
                BroadcastImports.COPYDATASTRUCT data = new BroadcastImports.COPYDATASTRUCT();
                // The byte count includes the terminating null; for example, "fx/a.pkfx" (9
                // characters) sends 10 bytes.
                data.cbData = path.Length + 1;
                data.lpData = text;
                BroadcastImports.EnumWindows((hWnd, unused) =>
                {
                    uint processId;
                    BroadcastImports.GetWindowThreadProcessId(hWnd, out processId);
                    if (processId == process.Id)
                        BroadcastImports.SendMessage(hWnd, BroadcastImports.WM_COPYDATA, IntPtr.Zero, ref data);
                    // Returning true keeps the enumeration going, so every matching window
                    // receives the message, not only the first.
                    return true;
                }, IntPtr.Zero);
            }
            finally
            {
                // SendMessage waits until each window has handled the message, so the buffer can
                // be freed once EnumWindows returns.
                Marshal.FreeHGlobal(text);
            }
        }
    }
}
