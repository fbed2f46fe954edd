// Stand-in for the Visual Studio host automation that ContentBrowser calls (a host program, not
// rebuilt): it only starts devenv with the command.
using System;
using System.Diagnostics;

namespace HHTools
{
    /// <summary>
    /// Hands a command to Visual Studio (the engine asks for it, for instance to open a script at
    /// a line): starts devenv with /Command. Returns false when it cannot be started.
    /// </summary>
    public static class VisualStudio
    {
        public static bool ExecuteCommand(string command, string commandArgs)
        {
            try
            {
                Process.Start(new ProcessStartInfo("devenv", "/Command \"" + command + " " + commandArgs + "\"") { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
