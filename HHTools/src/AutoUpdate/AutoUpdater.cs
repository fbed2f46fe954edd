/*
 * Declares update-flow types: a three-value next-action enum, plus delegates for loop start, loop
 * finish and update detection.
 */
using System.Security.Cryptography;
using System.Windows.Controls;
using Ookii.Dialogs.Wpf;

namespace HHTools.AutoUpdate
{
	public enum nNextUpdateAction
	{
		showStandardUserInterface = 1,
		performUpdateUnattended = 2,
		prohibitUpdate = 3
	}

	public delegate void LoopStartedOperation(object sender);
	public delegate void LoopFinishedOperation(object sender, bool UpdateRequired);
	public delegate void UpdateDetected(object sender, UpdateDetectedEventArgs e);
}
