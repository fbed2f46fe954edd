/*
 * Declares the MIDI event kinds and an internal sequential struct mirroring a native MIDI buffer
 * header.
 */
using System;
using System.Runtime.InteropServices;

namespace HHTools.InputDevices
{
    public enum EMidiEventType
    {
        Empty,
        Short,
        Sysex,
        Meta
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MidiHeader
    {
        public IntPtr data;
        public int bufferLength;
        public int bytesRecorded;
        public int user;
        public int flags;
        public IntPtr next;
        public int reserved;
        public int offset;
        /// <summary>
        /// SizeConst = 4 makes the array marshal inline as exactly four ints.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] reservedArray;
    }
}
