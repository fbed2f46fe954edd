/*
 * Holds the editor's keyboard shortcuts in one static list shared by every Shortcuts control and
 * by static lookups. The first construction fills the list with defaults. RefreshList then
 * replaces it with the list read from an XML file under Editor\Local in the working directory, if
 * that read succeeds. FindFromName searches the current list, and OnSave writes it back to the
 * same file. File errors are swallowed, so a bad or missing file leaves the existing list in
 * place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using HHTools;
using System.Xml.Serialization;
using HHTools.Utils;

namespace HHTools.Preferences
{
    /// <summary>
    /// Interaction logic for Shortcuts.xaml
    /// </summary>
    public partial class Shortcuts : UserControl
    {
        /// <summary>
        /// Null until the first Shortcuts is constructed; after that it holds the defaults or the
        /// last list loaded from the file, and nothing here sets it back to null.
        /// </summary>
        public static List<EditorKeyGesture> m_ShortcutList { get; set; }

        public Shortcuts()
        {
            // Defaults are built only once per process; later constructions keep whatever list is
            // current, including one loaded from the file.
            if (m_ShortcutList == null)
            {
                m_ShortcutList = new List<EditorKeyGesture>();

                // Each entry pairs a command name, matched exactly by FindFromName, with a key and
                // optional modifier flags; one key can serve several commands under different
                // modifiers, e.g. Ctrl+S for Save and Ctrl+Shift+S for SaveAs.
                m_ShortcutList.Add(new EditorKeyGesture("Save", Key.S, ModifierKeys.Control));
                m_ShortcutList.Add(new EditorKeyGesture("SaveAs", Key.S, ModifierKeys.Control | ModifierKeys.Shift));
                m_ShortcutList.Add(new EditorKeyGesture("ShowDebug", Key.D, ModifierKeys.Control));

                // Camera
                m_ShortcutList.Add(new EditorKeyGesture("RenderFill", Key.F3));
                m_ShortcutList.Add(new EditorKeyGesture("RenderFillReverse", Key.F3, ModifierKeys.Shift));
                m_ShortcutList.Add(new EditorKeyGesture("CenterView", Key.E, ModifierKeys.Control));
                m_ShortcutList.Add(new EditorKeyGesture("ResetView", Key.E, ModifierKeys.Shift));

                // Camera snapping
                m_ShortcutList.Add(new EditorKeyGesture("SnapCamera_Right", Key.H));
                m_ShortcutList.Add(new EditorKeyGesture("SnapCamera_Left", Key.H, ModifierKeys.Shift));
                m_ShortcutList.Add(new EditorKeyGesture("SnapCamera_Top", Key.J));
                m_ShortcutList.Add(new EditorKeyGesture("SnapCamera_Bottom", Key.J, ModifierKeys.Shift));
                m_ShortcutList.Add(new EditorKeyGesture("SnapCamera_Front", Key.K));
                m_ShortcutList.Add(new EditorKeyGesture("SnapCamera_Back", Key.K, ModifierKeys.Shift));

                // Renders
                m_ShortcutList.Add(new EditorKeyGesture("DebugBuffer", Key.F4));
                m_ShortcutList.Add(new EditorKeyGesture("DebugBufferReverse", Key.F4, ModifierKeys.Shift));
                m_ShortcutList.Add(new EditorKeyGesture("DebugPanelReverse", Key.F8, ModifierKeys.Shift));
                m_ShortcutList.Add(new EditorKeyGesture("DebugPanel", Key.F8));
                m_ShortcutList.Add(new EditorKeyGesture("FrameLimiter", Key.F9));
                m_ShortcutList.Add(new EditorKeyGesture("FrameLimiterReverse", Key.F9, ModifierKeys.Shift));

                // Path
                m_ShortcutList.Add(new EditorKeyGesture("Playback", Key.F2));
                m_ShortcutList.Add(new EditorKeyGesture("PlaybackReverse", Key.F2, ModifierKeys.Shift));
                m_ShortcutList.Add(new EditorKeyGesture("RecordPathTrack", Key.P, ModifierKeys.Alt));

                // Misc
                m_ShortcutList.Add(new EditorKeyGesture("IncreaseMoveSpeed", Key.OemCloseBrackets));
                m_ShortcutList.Add(new EditorKeyGesture("DecreaseMoveSpeed", Key.OemOpenBrackets));

                // Transformation
                m_ShortcutList.Add(new EditorKeyGesture("None", Key.Q));
                // Plain E here differs from CenterView (Ctrl+E) and ResetView (Shift+E) only by
                // its modifiers.
                m_ShortcutList.Add(new EditorKeyGesture("Translate", Key.W));
                m_ShortcutList.Add(new EditorKeyGesture("Rotate", Key.E));
                m_ShortcutList.Add(new EditorKeyGesture("Scale", Key.R));
                m_ShortcutList.Add(new EditorKeyGesture("ResetFX", Key.R, ModifierKeys.Control));

                // Hide/Show
                m_ShortcutList.Add(new EditorKeyGesture("HideAll", Key.H, ModifierKeys.Control));
                m_ShortcutList.Add(new EditorKeyGesture("HideAllExceptSelected", Key.H, ModifierKeys.Control | ModifierKeys.Shift));

                m_ShortcutList.Add(new EditorKeyGesture("ShowGrid", Key.G, ModifierKeys.Control));
                m_ShortcutList.Add(new EditorKeyGesture("ShowBounds", Key.N, ModifierKeys.Control));
                m_ShortcutList.Add(new EditorKeyGesture("ShowBoundsReverse", Key.N, ModifierKeys.Control | ModifierKeys.Shift));

                // Undo/Redo
                m_ShortcutList.Add(new EditorKeyGesture("Undo", Key.Z, ModifierKeys.Control));
                m_ShortcutList.Add(new EditorKeyGesture("Redo", Key.Y, ModifierKeys.Control));

                // Misc
                m_ShortcutList.Add(new EditorKeyGesture("ShowColorPicker", Key.C));
                m_ShortcutList.Add(new EditorKeyGesture("ShowPreferences", Key.P, ModifierKeys.Control));

                // Compile/Compile+Start
                m_ShortcutList.Add(new EditorKeyGesture("BakeSilent", Key.B, ModifierKeys.Control));
                m_ShortcutList.Add(new EditorKeyGesture("Bake", Key.B, ModifierKeys.Control | ModifierKeys.Shift));
            }

            // RefreshList must follow InitializeComponent because it assigns the list to
            // _CommandList, which InitializeComponent sets up.
            InitializeComponent();
            RefreshList();
        }
        public static EditorKeyGesture FindFromName(string name)
        {
            // Constructing a throwaway control is what fills the defaults and loads the file, so a
            // lookup made before any UI exists still finds a list; it needs a thread that can
            // create WPF controls.
            if (m_ShortcutList == null)
            {
                Shortcuts instance = new Shortcuts();
            }
            if (m_ShortcutList != null)
            {
                // Linear search that returns the first exact, case-sensitive match; a name absent
                // from the list, such as one left out of a loaded file, yields null.
                for (int i = 0; i < m_ShortcutList.Count; i++)
                {
                    if (m_ShortcutList[i].CommandName == name)
                        return m_ShortcutList[i];
                }
            }
            return null;
        }
        public void RefreshList()
        {
            // The path depends on the process working directory rather than the executable's
            // location.
            string dir = System.Environment.CurrentDirectory;
            ParserContext parseContext = new ParserContext();
            parseContext.BaseUri = System.IO.Packaging.PackUriHelper.Create(new Uri(dir));
            string file = System.IO.Path.Combine(dir, "Editor\\Local\\ZENDARIX-Designer_Shortcuts.xml");

            try
            {
                if (System.IO.File.Exists(file))
                {
                    TextReader reader = new StreamReader(file);

                    try
                    {
                        // Reads a whole List<EditorKeyGesture>, the same type OnSave writes;
                        // malformed XML throws into the empty inner catch, the current list is
                        // kept, and the reader is still closed afterwards.
                        XmlSerializer serializer = new XmlSerializer(typeof(List<EditorKeyGesture>));

                        // deserialise shortcut list   
                        List<EditorKeyGesture> shortcuts = serializer.Deserialize(reader) as List<EditorKeyGesture>;

                        // if no errors occured
                        if (shortcuts != null)
                        {
                            // set new shortcuts list
                            m_ShortcutList = shortcuts;
                        }
                    }
                    catch
                    {
                    }
                    // close reader
                    reader.Close();
                }
            }
            catch
            {
            }

            // List<T> raises no change notifications, so Items.Refresh makes the view re-read the
            // list even when ItemsSource already holds the same instance.
            _CommandList.ItemsSource = m_ShortcutList;
            _CommandList.Items.Refresh();
        }
        public void OnSave(object o, EventArgs e)
        {
            string dir = System.Environment.CurrentDirectory;
            ParserContext parseContext = new ParserContext();
            parseContext.BaseUri = System.IO.Packaging.PackUriHelper.Create(new Uri(dir));
            // Same file that RefreshList reads, so a save is picked up by the next RefreshList
            // call or new control.
            string file = System.IO.Path.Combine(dir, "Editor\\Local\\ZENDARIX-Designer_Shortcuts.xml");

            try
            {
                // StreamWriter overwrites any existing file; a missing Editor\Local folder or a
                // null list throws here, and the catch drops the failure silently.
                StreamWriter writer = new StreamWriter(file);
                XmlSerializer serializer = new XmlSerializer(m_ShortcutList.GetType());

                // serialise shortcut list
                serializer.Serialize(writer, m_ShortcutList);

                // close writer
                writer.Close();
            }
            catch
            {
                
            }
        }
    }
}
