/*
 * Acts as the shared base for editor managers, with static registries that every subclass uses:
 * resource type to manager, resource path to open editor, and the files those editors opened.
 * RegisterEditor refuses a path that is already open and focuses its editor instead. Otherwise it
 * offers an autosave, checks that "<path>/Resource" exists, then gets or creates the
 * "<path>/EDITOR" object with the wanted handler. It builds the editor by reflection, runs its
 * "Load" delegate, and registers it only if that succeeds. UnregisterEditor drops an entry, and
 * once no editor remains it unloads every collected file on the PK thread.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using HHTools.Resources;

namespace HHTools.Editors
{
    public class AbstractEditorManager : HHTools.Utils.IModule
    {
        // Managers
        public static Dictionary<EResourceType, AbstractEditorManager> m_OpenWith = new Dictionary<EResourceType, AbstractEditorManager>();

        /// <summary>
        /// One editor per resource path; the path key is what TryAlreadyOpen, UnregisterEditor and
        /// NotifyResourceRename look up.
        /// </summary>
        public static Dictionary<string, IResourceEditor> m_RegisteredEditors = new Dictionary<string, IResourceEditor>();
        /// <summary>
        /// Can hold the same file several times, because each editor's list is appended as it is;
        /// duplicates are removed with Distinct only when everything is unloaded.
        /// </summary>
        public static List<string> m_RegisteredOpenFiles = new List<string>();
        protected List<string> m_HLResSupportedType = new List<string>();

        public AbstractEditorManager()
        {
        }

        protected virtual void RegisterHighLevelResources()
        {
        }

        /// <summary>
        /// Subclasses fill m_HLResSupportedType and similar state in RegisterHighLevelResources;
        /// Startup itself always reports success.
        /// </summary>
        public virtual bool Startup()
        {
            RegisterHighLevelResources();

            return true;
        }

        public virtual void Shutdown()
        {
        }

        /// <summary>
        /// Returns null both when no editor is registered for the path and when the registered
        /// editor is not a T, since the result goes through an "as" cast.
        /// </summary>
        public T GetEditor<T>(string resourcePath) where T : class
        {
            // already exists
            IResourceEditor old = null;

            if (m_RegisteredEditors.ContainsKey(resourcePath) && m_RegisteredEditors.TryGetValue(resourcePath, out old))
            {
                return old as T;
            }

            return null;
        }

        public static bool IsAlreadyOpen(string resourcePath)
        {
            return m_RegisteredEditors.ContainsKey(resourcePath);
        }

        /// <summary>
        /// A true result means the caller must stop, and the existing editor has already been given
        /// focus.
        /// </summary>
        private static bool TryAlreadyOpen(string resourcePath)
        {
            // already exists
            if (IsAlreadyOpen(resourcePath))
            {
                IResourceEditor old = null;

                if (m_RegisteredEditors.TryGetValue(resourcePath, out old))
                {
                    old.Focus();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false for an already open path as well as for a missing resource, so callers
        /// cannot tell the two apart from the result.
        /// </summary>
        public static bool Valid(string resourcePath)
        {
            if(TryAlreadyOpen(resourcePath))
            {
                return false;
            }

            // Recorded before loading so the check can tell whether it loaded the file itself;
            // only in that case is the file unloaded again at the end.
            bool bIsOpenedFile = HHBaseObjectManager.BaseObjectFiles.ContainsKey(resourcePath);

            // Attempt to load file and os file

            HHBaseObjectFile file = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(resourcePath, false);

            // For resourcePath "a/b", the object checked is "a/b/Resource".
            string editorResource = resourcePath + "/Resource";

            AsyncBaseObjectResult stub = new AsyncBaseObjectResult();
            HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(editorResource, stub);
            HHBaseObject obj = stub.GetObject();

            bool res = obj != null;

            if(!res)
            {
                MessageBox.Show("Resource :'" + editorResource + "' does not exist !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if(!bIsOpenedFile)
            {
                HHBaseObjectManager.Instance.UnloadFile(resourcePath);
                
            }

            return res;
        }

        /// <summary>
        /// editorType needs a constructor taking the editor object and a bool, because the
        /// reflection call passes (e, true) and casts the result to BaseEditor.
        /// </summary>
        protected bool RegisterEditor(string resourcePath, string nativeHandlerName, System.Type editorType)
        {
            if (TryAlreadyOpen(resourcePath))
            {
                return false;
            }

            // The dialog appears only when an autosave file was found; cancelling it aborts before
            // any file or object is loaded.
            LoadAutoSave loadAutoSV = new LoadAutoSave(resourcePath);
            if (loadAutoSV.File != "")
            {
                loadAutoSV.ShowDialog();

                if (loadAutoSV.m_Canceled)
                {
                    return false;
                }
            }

            if (Valid(resourcePath) == false)
            {
                return false;
            }

            string editorHandler = "EDITOR";

            // In the case the base object file isn't open
            AsyncBaseObjectFileResult stub0 = new AsyncBaseObjectFileResult();
            HHBaseObjectManager.Instance.BaseObjectFileAndCreateIFN(resourcePath, true, stub0);
            HHBaseObjectFile file = stub0.GetFile();

            // In the case the virtual editor isn't open
            AsyncBaseObjectResult stub = new AsyncBaseObjectResult();
            HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(resourcePath + "/" + editorHandler, stub);
            HHBaseObject e = stub.GetObject();

            // An existing "EDITOR" object whose handler differs from nativeHandlerName is deleted,
            // and a new one is then created at (0, 0) with the right handler.
            if (e != null)
            {
                if (e.HandlerName != nativeHandlerName)
                {
                    e.Delete();
                    e = null;
                }
            }

            if (e == null)
            {
                file = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(resourcePath, true);
                e = AsyncBaseObjectResult.WaitingNewBaseObject(file, nativeHandlerName, editorHandler, new Point(0, 0));
            }

            if (e != null)
            {
                BaseEditor editorObj = System.Activator.CreateInstance(editorType, e, true) as BaseEditor;
                editorObj.Show(true);

                // Load must return exactly true; false, null or a non-bool result closes the
                // editor, and nothing is registered.
                if (e.InvokeDelegate("Load") as bool? != true)
                {
                    editorObj.OnClosed();
                    return false;
                }

                // Registration comes only after a successful load, so a failed editor is never
                // tracked or counted by UnregisterEditor.
                m_RegisteredEditors.Add(resourcePath, editorObj);
                m_RegisteredOpenFiles.AddRange(editorObj.m_OpenedFileList);

                // OnGameLoaded is queued on the UI thread, so it runs after this method has
                // returned and the editor is registered.
                DispatcherHelper.UIThread.BeginInvoke(new System.Action(editorObj.OnGameLoaded));

                if (editorObj.m_FloatingEditor != null)
                {
                    editorObj.m_FloatingEditor.Activate();
                }

                return true;
            }

            return false;
        }

        protected bool RegisterPendingOpenFiles(string f)
        {
            m_RegisteredOpenFiles.Add(f);
            return true;
        }

        /// <summary>
        /// Runs on the PK thread through the overload below; it unloads each file, then asks the
        /// backend to unload its opened files.
        /// </summary>
        protected static bool UnregisterAllPendingOpenFiles(List<string> fileToUnload)
        {
            fileToUnload.ForEach((b) =>
            {
                HHBaseObjectManager.Instance.UnloadFile(b);
            });

            EditorBackend.UnloadOpenedFiles();

            return true;
        }

        /// <summary>
        /// Deduplicates the list, then calls the PK thread synchronously inside a BlockedScope, and
        /// clears the list only after that call returns.
        /// </summary>
        protected static bool UnregisterAllPendingOpenFiles()
        {
            List<string> fileToUnload = m_RegisteredOpenFiles.Distinct().ToList();

            using (var block = new BlockedScope())
            {
                DispatcherHelper.PKThread.Invoke((System.Func<List<string>, bool>)UnregisterAllPendingOpenFiles, fileToUnload);
            }

            m_RegisteredOpenFiles.Clear();

            return true;

        }

        /// <summary>
        /// An unknown path is a no-op. Files are unloaded only when the last editor closes, so
        /// files shared between editors stay loaded while any editor remains.
        /// </summary>
        public static bool UnregisterEditor(string filePath)
        {
            if (m_RegisteredEditors.ContainsKey(filePath))
            {
                m_RegisteredEditors.Remove(filePath);
            }

            if (m_RegisteredEditors.Count == 0)
            {
                UnregisterAllPendingOpenFiles();
            }

            return true;
        }

        public virtual bool OpenHighLevelResource(string resourcePath)
        {
            return false;
        }

        public virtual string Path()
        {
            return null;
        }

        public virtual BitmapSource CreateItemPreview(string name)
        {
            return null;
        }

        // Resource Link system

        public static IResourceEditor FindFromResourcePath(string resourcePath)
        {
            if (m_RegisteredEditors.ContainsKey(resourcePath))
            {
                return m_RegisteredEditors[resourcePath];
            }

            return null;
        }

        public static AbstractEditorManager GetEditorManagerFromResourceType(EResourceType resourceType)
        {
            if (m_OpenWith.ContainsKey(resourceType))
            {
                return m_OpenWith[resourceType];
            }

            return null;
        }

        /// <summary>
        /// Only the registry key is moved for editors that are not BaseEditor; a BaseEditor is
        /// first told of the rename and then given the new ResourcePath.
        /// </summary>
        public static void NotifyResourceRename(string oldVirtualPath, string newVirtualPath)
        {
            if (m_RegisteredEditors.ContainsKey(oldVirtualPath))
            {
                IResourceEditor editor = m_RegisteredEditors[oldVirtualPath];
                m_RegisteredEditors.Remove(oldVirtualPath);
                m_RegisteredEditors.Add(newVirtualPath, editor);

                var baseEditor = editor as BaseEditor;
                if (baseEditor != null)
                {
                    baseEditor.OnProcessRenameFile(oldVirtualPath, newVirtualPath);

                    baseEditor.ResourcePath = newVirtualPath;
                }
            }
        }
    }

}
