/*
 * Declares a query that returns one float cost per line of a script editor instance. Also declares
 * a disposable result that pairs a managed float array with an unmanaged buffer of the same
 * length.
 */
using System;
using System.Collections.Generic;

using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using Message = System.Windows.MessageBox;
using HHTools.Helper;

namespace HHTools.Editors
{
	public interface IScriptEditorBackend
	{
		List<float> ListCostPerLine(ScriptEditorInstance scriptEditorInstance);
	};

	public class AsyncViewPerformanceCostsResult : IDisposable
	{
		public AsyncViewPerformanceCostsResult(int nLines)
		{
			Lines = new float[nLines];
			// The buffer holds nLines floats and is zero-filled by copying the fresh array into
			// it. Dispose frees it, so call Dispose once when done.
			ResultArray = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(float)) * nLines);
			Marshal.Copy(Lines, 0, ResultArray, nLines);
		}

		public void Dispose()
		{
			Marshal.FreeHGlobal(ResultArray);
		}

		public IntPtr ResultArray { get; private set; }
		public float[] Lines { get; private set; }
	}
}
