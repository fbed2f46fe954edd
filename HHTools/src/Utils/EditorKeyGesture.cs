/*
 * An input gesture that pairs a key, modifier keys and a right-mouse-button state, optionally
 * tagged with a command name, and is tested through MatchesF. Keyboard input needs the exact
 * current modifiers, the event's key, and a live right-button state equal to MouseState. Any other
 * input is read as a mouse event and needs Key held down and the event's right-button state to
 * match. ToString formats the modifiers and key for display.
 */
using System.Windows.Input;
using System.Windows;

using HHTools;

namespace HHTools.Utils
{
    public class EditorKeyGesture : InputGesture
    {
        public string CommandName { get; set; }
        public Key Key { get; set; }
        public ModifierKeys Modifier { get; set; }

        public MouseButtonState MouseState { get; set; }
        public MouseButton MouseButton { get; set; }

        public EditorKeyGesture()
        {
            // ModifierKeys.None is also the enum default, so constructors that skip Modifier
            // behave the same.
            Modifier = ModifierKeys.None;
        }

        public EditorKeyGesture(Key key)
        {
            Key = key;
        }

        public EditorKeyGesture(string commandName, Key key, MouseButtonState mouseState, MouseButton mouseButton)
        {
            CommandName = commandName;
            Key = key;

            MouseState = mouseState;
            MouseButton = mouseButton;
        }

        public EditorKeyGesture(string commandName, Key key) {
            CommandName = commandName;
            Key = key;
        }

        public EditorKeyGesture(string commandName, Key key, ModifierKeys modifier) {
            CommandName = commandName;
            Key = key;
            Modifier = modifier;
        }

        public EditorKeyGesture(Key key, MouseButtonState mouseState, MouseButton mouseButton)
        {
            Key = key;

            MouseState = mouseState;
            MouseButton = mouseButton;
        }

        public bool MatchesF(object targetElement, InputEventArgs inputEventArgs)
        {
            KeyEventArgs keyEventArgs = inputEventArgs as KeyEventArgs;
            if (keyEventArgs != null)
            {
                // The comparison is exact: with Modifier None, holding Ctrl prevents a match.
                if (Modifier != Keyboard.Modifiers)
                    return false;


                if (Key != keyEventArgs.Key)
                    return false;

                // The key event's right-button check reads the live Mouse.RightButton.
                if (MouseState != Mouse.RightButton)
                    return false;

                return true;
            }
            else
            {
                MouseEventArgs mouseEventArgs = inputEventArgs as MouseEventArgs;

                if (Keyboard.IsKeyDown(Key) == false)
                    return false;

                if (MouseState != mouseEventArgs.RightButton)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Returns false for every input. Matching is done in MatchesF.
        /// </summary>
        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            return false;
        }

        /// <summary>
        /// The keys as the shortcut list shows them, e.g. "Ctrl+Shift+S".
        /// </summary>
        public override string ToString()
        {
            string key = new KeyConverter().ConvertToString(Key);
            // With Modifier None and Key S this returns "S". Otherwise the converted modifiers are
            // joined to the key with "+".
            return Modifier == ModifierKeys.None ? key : new ModifierKeysConverter().ConvertToString(Modifier) + "+" + key;
        }
    }
}
