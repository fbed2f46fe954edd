using System;
using System.Collections.Generic;
using HHTools.Helper;
using HHTools.InputDevices;
using HHTools.Resources;
using HHTools.Utils;
using HHTools.WebStats;

namespace HHTools
{
    /// <summary>
    /// The editor's global state: how it was started, who uses it, the current project, and the
    /// services shared by every window. Startup, upgrades and the other jobs live in the other
    /// Editor.*.cs files.
    /// </summary>
    public static partial class Editor
    {
        public enum EStartMode
        {
            Default,
            EditorAsServer,
            EditorAsClient,
        }

        public static EStartMode            m_StartMode = EStartMode.Default;
        /// <summary>
        /// The value after -sv.
        /// </summary>
        public static string                IPClient;
        /// <summary>
        /// The value after -key.
        /// </summary>
        public static string                m_StartKey;
        public static bool                  IsTestingHistories;
        public static bool                  HasNodalEditor;
        public static bool                  IsDeveloperVersion;

        /// <summary>
        /// The editor's revision is the version of this assembly; projects store theirs in
        /// LastRevision.txt, and the launcher matches it against PK-Editor.exe's version.
        /// </summary>
        public static readonly System.Version Revision = typeof(Editor).Assembly.GetName().Version;

        public static string                Version { get { return Revision.ToString(); } }

        public static AppSettings           GlobalAppSettings { get; set; }
        public static RegistrationInfos     UserInfos { get; set; }
        /// <summary>
        /// The project open in the editor.
        /// </summary>
        public static ProjectLocalSettings  m_ProjectSettings { get; set; }
        /// <summary>
        /// The root folder of the project opened at startup; resource keys are stored relative to it.
        /// </summary>
        public static string                StartupPack = "";

        public static EditorWebStats        WebStatsTool { get; set; }
        /// <summary>
        /// The progress window of the running asset import, null when none runs.
        /// </summary>
        public static ImportAssetProgression ImportAssetProgression { get; set; }
        public static InputValueUpdater     InputController_ValueUpdater = new InputValueUpdater();

        /// <summary>
        /// Which input of a device ("Input 1".."Input 6") drives which control.
        /// </summary>
        public class InputValueUpdater
        {
            private Dictionary<IControlledValueUpdater, string> m_Components = new Dictionary<IControlledValueUpdater, string>();

            public void RegisterComponent(IControlledValueUpdater component, string inputName)
            {
                m_Components[component] = inputName;
            }

            public void UnregisterComponent(IControlledValueUpdater component)
            {
                m_Components.Remove(component);
            }
        }
    }
}
