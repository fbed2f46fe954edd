/*
 * Creates a routed UI command named by a string, adds any keyboard shortcut that preferences hold
 * for that name, and makes a CommandBinding for it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using HHTools.Utils;
using HHTools.Preferences;

namespace HHTools.Editors
{
	public class HHCommand : DependencyObject
	{
		public HHCommand(string commandName, Type t)
		{
            Command = new RoutedUICommand(commandName, commandName, t);
			
			// If no shortcut is stored under this name, the command gets no input gesture.
			EditorKeyGesture shortcut = Preferences.Shortcuts.FindFromName(commandName);
			if (shortcut != null)
			{
				Command.InputGestures.Add(shortcut);
			}
			
			CommandBinding = new CommandBinding(Command);
        }

        public RoutedUICommand Command { get; private set; }
        public CommandBinding CommandBinding { get; private set; }
    }
}
