/*
 * Keeps at most one NodalEditorDock per file path in a shared dictionary, reached through the
 * static Instance. A raw resource name is resolved to an HHBaseObject through
 * HHBaseObjectManager.Interface, and that object's file path becomes the key. If a dock already
 * exists for that key it is shown again and returned. Otherwise the file is fetched through
 * HHBaseObjectManager.Instance, and a new dock is built, shown and stored. An entry stays in the
 * dictionary until RemoveWorkSpace is called with the same path.
 */
using System.Collections.Generic;

namespace HHTools.Editors
{
    public class NodalEditorManager : AbstractEditorManager
    {
        /// <summary>
        /// Shared instance; the constructor is protected, so outside code reaches the manager
        /// through this field.
        /// </summary>
        public static NodalEditorManager Instance = new NodalEditorManager();
        /// <summary>
        /// Keys are file paths compared as exact strings by the default comparer, so two spellings
        /// of the same file get two separate docks.
        /// </summary>
        private Dictionary<string, NodalEditorDock> m_ListEditors = new Dictionary<string, NodalEditorDock>();

        protected NodalEditorManager()
        {
        }

        protected override void RegisterHighLevelResources()
        {
        }

        /// <summary>
        /// Returns true only when the name resolves to an object and a dock is found or created for
        /// that object's file.
        /// </summary>
        public override bool OpenHighLevelResource(string resourcePath)
        {
            if (FocusBlockAndAddWorkspaceIFN(resourcePath) != null)
            {
                return true;
            }
            return false;
        }

        public override string Path()
        {
            return "HBO";
        }

        /// <summary>
        /// Returns the cached dock after showing it, or loads the file and creates, shows and
        /// caches a new one; returns null when no file object comes back.
        /// </summary>
        public NodalEditorDock AddWorkspaceIFN(string filePath)
        {
            using (new Scope())
            {
                // Creating an editor
                if (m_ListEditors.ContainsKey(filePath))
                {
                    m_ListEditors[filePath].Show(true);
                    return m_ListEditors[filePath];
                }

                //No opened editor, we create one
                AsyncBaseObjectFileResult file = new AsyncBaseObjectFileResult();
                HHBaseObjectManager.Instance.BaseObjectFileAndCreateIFN(filePath, true, file);

                // The result is read straight after the call, and this method does no waiting of
                // its own.
                HHBaseObjectFile baseObject = file.GetFile();

                // Nothing is cached on this path, so a later call with the same path tries the
                // load again.
                if (baseObject == null)
                {
                    return null;
                }

                NodalEditorDock dock = new NodalEditorDock(baseObject);
                if (dock != null)
                {
                    dock.Show(true);
                    // Stored under the same path string that the lookup at the top of this method
                    // uses.
                    m_ListEditors.Add(filePath, dock);
                    return dock;
                }
            }
            return null;
        }

        public NodalEditorDock FindWorkspace(string filePath)
        {
            if (m_ListEditors.ContainsKey(filePath))
            {
                return m_ListEditors[filePath];
            }

            return null;
        }

        public bool RemoveWorkSpace(NodalEditor editor)
        {
            // Uses the editor file's Path, which must equal the key it was opened under
            // (obj.File.Path) for the entry to be found.
            return RemoveWorkSpace(editor.m_File.Path);
        }

        /// <summary>
        /// Returns false for an unknown path; it only drops the dictionary entry and does not close
        /// or hide the dock.
        /// </summary>
        public bool RemoveWorkSpace(string filePath)
        {
            if (!m_ListEditors.ContainsKey(filePath))
            {
                return false;
            }
            return m_ListEditors.Remove(filePath);
        }

        public NodalEditorDock FocusBlockAndAddWorkspaceIFN(HHBaseObject obj)
        {
            return AddWorkspaceIFN(obj.File.Path);
        }

        public NodalEditorDock FocusBlockAndAddWorkspaceIFN(string rawName)
        {
            AsyncBaseObjectResult result = new AsyncBaseObjectResult();
            // Resolution goes through Interface, whereas AddWorkspaceIFN loads files through
            // Instance.
            HHBaseObjectManager.Interface.BaseObjectAndCreateIFN(rawName, result);
            HHBaseObject obj = result.GetObject();

            if (obj != null)
            {
                return FocusBlockAndAddWorkspaceIFN(obj);
            }

            return null;
        }
    }
}
