/*
 * Declares the delegate signatures the editor uses for callbacks: running a command, opening and
 * closing a transaction, logging and showing reports. Their MarshalAs attributes make them
 * callable across a native boundary. LPStr parameters travel as narrow ANSI strings and LPWStr
 * parameters as wide UTF-16 strings.
 */
using System;
using System.Runtime.InteropServices;
using HHTools.Utils;


namespace HHTools
{
    public delegate bool VisualStudio_ExecuteCommandDelegate(string command, string commandArgs);

    public delegate bool BeginTransactionDelegate(string actionName, string actionDescription, string fileName, bool silent, string BOPath);
    public delegate bool EndTransactionDelegate(string fileName, bool silent);

    /// <summary>
    /// module and message are marshalled as narrow ANSI strings, while level passes as the enum's
    /// integer value.
    /// </summary>
    public delegate void Output_LogMessageDelegate(ELogSeverity level, [MarshalAs(UnmanagedType.LPStr)] string module, [MarshalAs(UnmanagedType.LPStr)] string message);

    public delegate void ShowContextMenuDelegate([MarshalAs(UnmanagedType.LPWStr)] string fullPathEditor);
    /// <summary>
    /// nConstants gives the number of entries behind constantsPtr. The pointer is passed raw and is
    /// not marshalled, so reading that memory is up to the receiver.
    /// </summary>
    public delegate void ShowBuildReportDelegate(int buildSucceed, float budget, [MarshalAs(UnmanagedType.LPWStr)] string fullPathEditor, [MarshalAs(UnmanagedType.LPStr)] string report, [MarshalAs(UnmanagedType.LPStr)] string parsed, [MarshalAs(UnmanagedType.LPStr)] string disassembly, [MarshalAs(UnmanagedType.LPStr)] string externals, int nConstants, IntPtr constantsPtr);
    public delegate void ShowTraceReportDelegate([MarshalAs(UnmanagedType.LPWStr)] string fullPathEditor, [MarshalAs(UnmanagedType.LPStr)] string report, [MarshalAs(UnmanagedType.LPStr)] string mediumList);
    public delegate void ShowCameraListDelegate([MarshalAs(UnmanagedType.LPWStr)] string fullPathEditor, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] camList);
    public delegate void RefreshDisassemblyDelegate([MarshalAs(UnmanagedType.LPWStr)] string fullPathEditor, [MarshalAs(UnmanagedType.LPStr)] string disassembly);

    public delegate void ParticleEditor_ResetAttributesValues([MarshalAs(UnmanagedType.LPWStr)] string fullPathEditor);
}
