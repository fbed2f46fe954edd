/*
 * Hosts script editing in a dock window that also exposes a static shared instance. It keeps a map
 * from script objects to their open editor instances. Opening a script first looks in the shared
 * instance's map and asks ScriptEditorInstance to create an editor only when none is found, then
 * shows it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace HHTools.Editors
{
    //! Event
    public class NewScriptInstanceEventArgs : EventArgs
    {
        public string Name;
        public NewScriptInstanceEventArgs(string name)
        {
            Name = name;
        }
    }

    //! Class
    public partial class ScriptEditor : HHDock.DockWindow
    {
        // Singleton
        private static ScriptEditor _uniqueInstance = new ScriptEditor();
        /// <summary>
        /// Created eagerly when the type initializes. The public constructor still allows other
        /// instances, each with its own registry.
        /// </summary>
        public static ScriptEditor Instance { get { return _uniqueInstance; } }
        
        /// <summary>
        /// Keyed by script object. This class only reads the map; the shown code adds no entries to
        /// it.
        /// </summary>
        public Dictionary<HHBaseObject, ScriptEditorInstance> m_RegisteredScripInstances;

        public HHDock.DockSite DockingManager { get { return _dockingManager; } }

        public ScriptEditor()
        {
            InitializeComponent();                     
            m_RegisteredScripInstances = new Dictionary<HHBaseObject, ScriptEditorInstance>();
        }               

        /// <summary>
        /// Returns the registered instance, or null when the script has none.
        /// </summary>
        public ScriptEditorInstance GetScriptInstanceIFP(HHBaseObject script)
        {            
            if (m_RegisteredScripInstances.ContainsKey(script))
            {
                return m_RegisteredScripInstances[script];
            }

            return null;
        }
        
        /// <summary>
        /// Looks up the script in the shared instance's registry, not in this object's. It returns
        /// false only when no instance is registered and creation also yields null; otherwise it
        /// shows the instance and returns true.
        /// </summary>
        public bool EditAndCreateIFN(BaseEditor parentEditor, HHBaseObject script)
        {
            ScriptEditorInstance instance = ScriptEditor.Instance.GetScriptInstanceIFP(script);
            if (instance == null)
            {
                instance = ScriptEditorInstance.GetScriptEditorInstanceFromObjectAndCreateIFN(parentEditor, script);
                if (instance == null)
                    return false;
            }
            
            instance.Show(true);
            return true;
        }
    }
}
