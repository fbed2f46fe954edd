/*
 * Starts the WPF editor and turns its command line into startup state. Main shows the About window
 * as a splash screen, then creates and runs the App, and running it calls OnStartup. OnStartup
 * checks the global settings, then reads the arguments in order, where a switch stores in nextArg
 * what kind of value the next argument holds. The collected project folder, project name, resource
 * file and package path are passed to Editor.Startup once HHStartup.Hook has run. Every exit path
 * from OnStartup closes the splash screen.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO;
using System.Runtime.InteropServices;
using HHTools;
using HHTools.Utils;
using HHBridge;

namespace HHFxEditor
{
    public partial class App : Application
    {
        /// <summary>
        /// Records what the next command-line argument holds: a switch sets it, and it goes back to
        /// ArgNone once that value is consumed. ArgAdmin and ArgClient have no case in the parsing
        /// switch, so a value that follows them reaches the default branch and is dropped.
        /// </summary>
        public enum ArgType
        {
            ArgNone = 0,

            ArgAdmin = 1,

            ArgProject = 2,
            /// <summary>
            /// Numbering continues from ArgProject = 2, so ArgResource is 3 and ArgClientKey ends
            /// at 9.
            /// </summary>
            ArgResource,
            ArgAbsoluteFilePath,
            ArgAbsolutePojectFile,

            ArgClient,
            ArgServer,
            ArgPackage,
            ArgClientKey
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void SHChangeNotify(UInt32 wEventId, UInt32 uFlags, IntPtr dwItem1, IntPtr dwItem2);
            #region >>>	ATTACHING CONSOLE	<<<

        [DllImport("kernel32.dll", SetLastError = true)]
        static internal extern Int32 AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        static internal extern Int32 FreeConsole();

        /// <summary>
        /// Passing -1 attaches to the parent process's console, so output reaches the terminal that
        /// launched this GUI program.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        static extern bool AttachConsole(int dwProcessId);

        #endregion

        /// <summary>
        /// Tests the current process's Windows identity for membership in the built-in
        /// Administrators role.
        /// </summary>
        static private bool HasAdministratorPrivileges()
        {
            System.Security.Principal.WindowsIdentity identity = null;
            System.Security.Principal.WindowsPrincipal principal = null;
            System.Security.Principal.WindowsBuiltInRole role = 0;

            identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            principal = new System.Security.Principal.WindowsPrincipal(identity);
            role = System.Security.Principal.WindowsBuiltInRole.Administrator;
            return (principal.IsInRole(role));
        }

        /// <summary>
        /// Returns fullPath relative to containingFolder, or null when mustBeInContainingFolder is
        /// set and the result would climb out of that folder. Both paths must be absolute, because
        /// new Uri throws on a relative string. An empty containingFolder throws at the
        /// trailing-character check.
        /// </summary>
        public static string GetRelativePath(string fullPath, string containingFolder, bool mustBeInContainingFolder = false)
        {
            Uri fullPathUri = new Uri(fullPath);
            // Without the trailing separator, MakeRelativeUri treats the folder's last segment as
            // a file name and the result comes out one level off.
            if (containingFolder[containingFolder.Length - 1] != Path.DirectorySeparatorChar)
            {
                containingFolder += Path.DirectorySeparatorChar;
            }

            Uri containingFolderUri = new Uri(containingFolder);
            // For example, C:\a\b\c.txt against C:\a gives "b\c.txt". The unescape step turns URI
            // escapes such as %20 back into the characters of the original path.
            string relativePath = Uri.UnescapeDataString(containingFolderUri.MakeRelativeUri(fullPathUri).ToString().Replace('/', Path.DirectorySeparatorChar));
            
            // A leading ".." means the path climbs above containingFolder, so it does not lie
            // inside it.
            if (mustBeInContainingFolder && relativePath.IndexOf("..") == 0)
            {
                return null;
            }
            return (relativePath);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            string[] arglist = e.Args;
            // The dialogs shown before the content browser must not end the program when they
            // close; Editor.Startup sets the mode back once the main window is up.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Default mode unless a -sv or -cl switch later changes it.
            Editor.m_StartMode = Editor.EStartMode.Default;
            FileLogger.Instance.AddMessageLog(ELogSeverity.Debug, "Startup", "LoadArgs");

            string projectPath = null;
            string ProjectContainingFolder = null;
            string fileName = null;
            string sPackagePath = null;

            ArgType nextArg = ArgType.ArgNone;
            var settings = new AppSettings();

            FileLogger.Instance.AddMessageLog(ELogSeverity.Debug, "Startup", "Editor.AppSettings");
            // Missing or failing global settings end the program before any argument is read.
            if (Editor.GlobalAppSettings == null || !Editor.GlobalAppSettings.Startup())
            {
                if (Editor.GlobalAppSettings == null)
                    FileLogger.Instance.AddMessageLog(ELogSeverity.Debug, "Startup", "GlobalAppSettings == null");
                FileLogger.Instance.AddMessageLog(ELogSeverity.Debug, "Startup", "Editor.Shutdown");
                // The bridge is not hooked yet at this point, so the hook may still be unset.
                EditorBackend.Shutdown?.Invoke();
                HHTools.Help.About.CloseInstanceIFP();
                // An explicit Shutdown is required here because ShutdownMode was set to
                // OnExplicitShutdown above.
                Shutdown();
                return;
            }

            FileLogger.Instance.AddMessageLog(ELogSeverity.Debug, "Startup", "Editor.Arglist");
            // Holds the length of the longest project root that has matched so far. With nested
            // projects, the deepest root containing the file wins.
            int maxProjectPathLength = 0;

            foreach (string arg in arglist)
            {
                // This argument is the value for the previous switch. After it is handled, nextArg
                // is reset, so each switch consumes exactly one following argument.
                if (nextArg != ArgType.ArgNone)
                {
                    switch (nextArg)
                    {
                        case ArgType.ArgAbsoluteFilePath:
                            {
                                // The path is put in backslash form so that the Contains test
                                // below compares it against roots in the same form.
                                string absoluteFilePath = UTPath.NormalizePath(arg).Replace('/', '\\');
                                string containingDirectory = UTPath.NormalizePath(Path.GetDirectoryName(absoluteFilePath));

                                string projectDataFolder = Editor.UserInfos.ProjectDataFolder;
                                string projectsFolder = projectDataFolder + @"\Editor\Local\Projects";

                                // This call sits outside the per-file try, so a missing projects
                                // folder makes it throw out of OnStartup.
                                string[] files = Directory.GetFiles(projectsFolder);
                                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                                // With no resolver set, loading does not fetch external resources
                                // such as DTDs that the XML refers to.
                                xmlDoc.XmlResolver = null;
                                System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(xmlDoc.NameTable);
                                nsmgr.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");
                                nsmgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                                // Each local settings file points at a project file. Any failure
                                // in a file, such as an empty ProjectPath element whose FirstChild
                                // is null, is swallowed and that file is skipped.
                                foreach (string projectFile in files)
                                {
                                    try
                                    {
                                        xmlDoc.Load(projectFile);
                                        var node = xmlDoc.SelectSingleNode(@"/ProjectLocalSettings/ProjectPath", nsmgr);
                                        if (node != null && node.FirstChild.Value != null)
                                        {
                                            string sProjectFilepath = node.FirstChild.Value;
                                            if (!Path.IsPathRooted(sProjectFilepath))
                                            {
                                                // A relative project path is resolved against the
                                                // user's project data folder.
                                                sProjectFilepath = UTPath.NormalizePath(projectDataFolder + "/" + sProjectFilepath);
                                            }
                                            // The same XmlDocument is reused and now holds the
                                            // project file itself.
                                            xmlDoc.Load(sProjectFilepath);
                                            var node2 = xmlDoc.SelectSingleNode(@"/PopcornProject/RootLocation", nsmgr);
                                            if (node2 != null)
                                            {
                                                // An empty RootLocation leaves the root as the
                                                // project file's folder. An absolute location
                                                // replaces the root, and a relative one is appended
                                                // to it.
                                                string projectRootFolder = Path.GetDirectoryName(sProjectFilepath);
                                                if (node2.FirstChild != null)
                                                {
                                                    string path = node2.FirstChild.Value;
                                                    if (Path.IsPathRooted(path))
                                                        projectRootFolder = path;
                                                    else
                                                        projectRootFolder = projectRootFolder + @"\" + path;
                                                }
                                                projectRootFolder = UTPath.NormalizePath(projectRootFolder);
                                                projectRootFolder = projectRootFolder.Replace('/', '\\');
                                                // The trailing backslash stops a root such as
                                                // C:\proj\ from matching a file under C:\project2\.
                                                if (!projectRootFolder.EndsWith(@"\"))
                                                    projectRootFolder += @"\";

                                                // For example, with the roots C:\p\ (length 5) and
                                                // C:\p\sub\ (length 9) and the file
                                                // C:\p\sub\fx\a.xml, the second root wins and
                                                // fileName becomes "fx/a.xml".
                                                if (absoluteFilePath.Contains(projectRootFolder) && maxProjectPathLength < projectRootFolder.Length)
                                                {
                                                    ProjectContainingFolder = Path.GetDirectoryName(sProjectFilepath).Replace('\\', '/');
                                                    fileName = absoluteFilePath.Substring(projectRootFolder.Length).Replace('\\', '/');
                                                    maxProjectPathLength = projectRootFolder.Length;
                                                }
                                            }
                                        }
                                    }
                                    catch { }
                                }
                                break;
                            }
                        case ArgType.ArgAbsolutePojectFile:
                            {
                                // The path names the project file, and only its directory is kept.
                                ProjectContainingFolder = Path.GetDirectoryName(arg);
                                break;
                            }
                        case ArgType.ArgProject:
                            {
                                projectPath = arg;
                                break;
                            }
                        case ArgType.ArgResource:
                            {
                                // This branch and -af both write fileName, so whichever appears
                                // later on the command line wins.
                                fileName = arg;
                                break;
                            }
                        case ArgType.ArgPackage:
                            {
                                sPackagePath = arg;
                                break;
                            }
                        case ArgType.ArgServer:
                            {
                                // The value after -sv is stored as Editor.IPClient.
                                Editor.IPClient = arg;
                                break;
                            }
                        case ArgType.ArgClientKey:
                            {
                                Editor.m_StartKey = (arg);
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                    nextArg = ArgType.ArgNone;
                }
                else if (arg == "-af")
                    nextArg = ArgType.ArgAbsoluteFilePath;
                else if (arg == "-apf" || arg == "-apr")
                    nextArg = ArgType.ArgAbsolutePojectFile;
                else if (arg == "-ah")
                {
                    // This switch takes no value, so nextArg stays ArgNone.
                    Editor.IsTestingHistories = true;
                }
                else if (arg == "-pr")
                    nextArg = ArgType.ArgProject;
                else if (arg == "-rc")
                    nextArg = ArgType.ArgResource;
                else if (arg == "-pk")
                    nextArg = ArgType.ArgPackage;
                else if (arg == "-h" || arg == "--help")
                {
                    nextArg = ArgType.ArgNone;
                    string[] options = new string[] {
                        "",
                        "PopcornFX editor v" + Editor.Version.ToString(),
                        "-af \"PATH\" : Absolute path to a resource file.",
                        "    Editor will try to locate the project this file is in from",
                        "    your local projects list, open it, and open that file.",
                        "-apr \"PATH\" : Absolute path to a PopcornProject.xml file.",
                        "    Editor will open the project.",
                        "-apf \"PATH\" : Same as -apr, deprecated since v1.11",
                        "-pr \"NAME\" : Project name as it appears in your local project list.",
                        "    Editor will open the project.",
                        "-rc \"PATH\" : Path to a resource file, relative to its project root.",
                        "    Editor will open the project, and that file.",
                        "    Must be used with the -pr or -apf switch.",
                        "-pk \"PATH\" : Absolute path to a .pkkg package file.",
                        "    Editor will show the import package window.",
                        "-h : Show this help, and exit.",
                    };
                    // A GUI process has no console of its own, so the help text is written to the
                    // parent's console and the process detaches afterwards.
                    AttachConsole(-1);
                    foreach (string opt in options)
                        System.Console.WriteLine(opt);
                    FreeConsole();
                    HHTools.Help.About.CloseInstanceIFP();
                    // Help exits before HHStartup.Hook and Editor.Startup ever run.
                    Shutdown();
                    return;
                }
                else if (arg == "-sv")
                {
                    nextArg = ArgType.ArgServer;
                    // This switch changes the start mode and also expects a value, which the
                    // ArgServer case stores.
                    Editor.m_StartMode = Editor.EStartMode.EditorAsServer;
                }
                else if (arg == "-cl")
                {
                    nextArg = ArgType.ArgClient;
                    // This switch changes the start mode. Its following value is consumed but
                    // dropped, because ArgClient has no case.
                    Editor.m_StartMode = Editor.EStartMode.EditorAsClient;
                }
                else if (arg == "-key")
                {
                    nextArg = ArgType.ArgClientKey;
                }
                else if (arg == "-enable_legacy_nodal")
                {
                    Editor.HasNodalEditor = true;
                }
                else if (arg == "-enable_devmode")
                {
                    Editor.IsDeveloperVersion = true;
                }
            }

            FileLogger.Instance.AddMessageLog(ELogSeverity.Debug, "Startup", "HHStartup.Hook");
            // Hook runs only after all arguments are parsed and before Editor.Startup, which is
            // why the earlier failure path treats the shutdown hook as possibly unset.
            HHStartup.Hook();
            FileLogger.Instance.AddMessageLog(ELogSeverity.Debug, "Startup", "Editor.Startup");
            Editor.Startup(projectPath, ProjectContainingFolder, fileName, sPackagePath);
            HHTools.Help.About.CloseInstanceIFP();
        }

        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] arglist)
        {
            // The splash is shown before the App exists, so it stays visible through OnStartup
            // until one of that method's exit paths closes it.
            HHTools.Help.About.Instance.Show();
            App app = new App();
            // Run blocks until Shutdown is called, and Main then returns 0 whatever the outcome.
            app.Run();
            return 0;
        }
    }
}
