/*
 * Starts the editor from a launcher process. It first checks native and managed dependencies, then
 * parses the command line and offers the requested file to an already running editor over a named
 * pipe. A new editor process is started only if no running instance accepted the file.
 * DependencyChecker runs once from OnStartup, with the working directory set to the executable
 * directory for the check, and LaunchEditor then runs on a background thread. For effect files,
 * the launcher may pick an editor build from a sibling release folder whose assembly version
 * matches the revision recorded in the file's project.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Net.Sockets;
using System.IO;
using System.Xml;
using System.Windows;
using System.IO.Pipes;
using System.Reflection;
using HHTools.Utils;
using HHTools.Remoting;
using HHFxEditor;
using System.Runtime.InteropServices;

namespace PKLauncher
{
	class DependencyChecker
	{
		/// <summary>
		/// Refilled by each CheckDependencies call. It holds full system paths for graphics driver
		/// failures and bare file names for everything else.
		/// </summary>
		List<String>			m_MissingDependencies;

		/// <summary>
		/// Probed with LoadLibrary from the system directory rather than checked on disk, so a
		/// library that exists but cannot load also counts as missing.
		/// </summary>
		private String[]		m_GraphicsDriversDependencies = new String[] {
			"d3d9.dll"
		};

		/// <summary>
		/// Only consulted after loading the bridge assembly has thrown. It is a file-existence
		/// list, not a load test.
		/// </summary>
		private String[]		m_Dependencies = new String[] {
			"avcodec-55.dll",
			"avdevice-55.dll",
			"avfilter-4.dll",
			"avformat-55.dll",
			"avutil-52.dll",
			"postproc-52.dll",
			"swresample-0.dll",
			"swscale-2.dll",
			"cg.dll",
			"cgD3D8.dll",
			"cgD3D9.dll",
			"cgD3D10.dll",
			"cgD3D11.dll",
			"cgGL.dll",
			"d3dx9_43.dll",
			"CrashRpt.dll",
			"dbghelp.dll",
			"fmodex.dll",
			"fmodexL.dll",
			"FreeImage.dll",
			"FreeImageNET.dll",
			"ICSharpCode.AvalonEdit.dll",
			"Ionic.Zip.dll",
			"Ookii.Dialogs.Wpf.dll"
		};

		#region Constructor

		public DependencyChecker()
		{
			m_MissingDependencies = new List<string>();
		}

		#endregion

		/// <summary>
		/// Joins the missing names with ", ". For instance, [a.dll, b.dll] gives "a.dll, b.dll",
		/// and an empty list gives "".
		/// </summary>
		public String MissingDependencies
		{
			get
			{
				String	missingDeps = "";

				for (int i = 0; i < m_MissingDependencies.Count; ++i)
				{
					missingDeps += m_MissingDependencies[i];
					if (i + 1 < m_MissingDependencies.Count)
						missingDeps += ", ";
				}

				return missingDeps;
			}
		}

		/// <summary>
		/// Returns true only when the driver probe found nothing missing and a bridge assembly
		/// loaded. The release bridge is preferred over the debug one. If neither exists, only the
		/// release name is reported.
		/// </summary>
		public bool CheckDependencies()
		{
			m_MissingDependencies.Clear();
			CheckGraphicsDriversDependencies();
			try
			{
				String	hhbridge_r = "HH-Bridge_r.dll";
				String	hhbridge_d = "HH-Bridge_d.dll";

				if (File.Exists(AppSettings.ExecutableDirectory + '/' + hhbridge_r))
				{
					Assembly.LoadFile(AppSettings.ExecutableDirectory + '/' + hhbridge_r);
				}
				else if (File.Exists(AppSettings.ExecutableDirectory + '/' + hhbridge_d))
				{
					Assembly.LoadFile(AppSettings.ExecutableDirectory + '/' + hhbridge_d);
				}
				else
				{
					m_MissingDependencies.Add(hhbridge_r);
					return false;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("CheckDependencies Failed : " + e.Message);
				// A failed load says nothing about which file is at fault, so the result is
				// replaced by a scan of the expected files. That scan also discards the driver
				// results gathered above.
				return DetermineMissingDependencies();
			}

			return m_MissingDependencies.Count == 0;
		}

		private void CheckGraphicsDriversDependencies()
		{
			String windir = Environment.SystemDirectory + "\\";
			for (int i = 0; i < m_GraphicsDriversDependencies.Length; ++i)
			{
				String currDep = windir + m_GraphicsDriversDependencies[i];
				// A successful load is released straight away; the handle only proves the library
				// can be loaded.
				System.IntPtr hModule = LoadLibrary(currDep);
				if (hModule == System.IntPtr.Zero)
					m_MissingDependencies.Add(currDep);
				else
					FreeLibrary(hModule);
			}
		}

		/// <summary>
		/// Always returns false, even when every listed file exists. A load failure that reaches
		/// this method therefore always counts as a failed check.
		/// </summary>
		private bool DetermineMissingDependencies()
		{
			m_MissingDependencies.Clear();
			for (int i = 0; i < m_Dependencies.Length; ++i)
			{
				if(!File.Exists(AppSettings.ExecutableDirectory + '/' + m_Dependencies[i]))
					m_MissingDependencies.Add(m_Dependencies[i]);
			}
			return false;
		}

		[DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern System.IntPtr LoadLibrary(string libname);

		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		private static extern bool FreeLibrary(System.IntPtr hModule);
	}

	public class Launcher : Application
	{
		/// <summary>
		/// Created in OnStartup before any other use.
		/// </summary>
		DependencyChecker				m_DependencyChecker;

		NamedPipeServerStream			m_NamedPipeServer;
		/// <summary>
		/// The running editor being queried. The response thread reads it, so it must be set before
		/// that thread starts.
		/// </summary>
		Process							m_CurrentProcess;
		CommunicationProtocol			m_CommunicationProtocol;
		/// <summary>
		/// Set when a running editor answers "yes". It stops the search over instances and
		/// suppresses any new launch.
		/// </summary>
		bool							m_Registered;

		#region Initialization

		[STAThread]
		public static int Main(string[] arglist)
		{
			Launcher launcher = new Launcher();
			// Run raises OnStartup, which does all the work and then shuts the application down,
			// so Main always returns 0.
			launcher.Run();
			return 0;
		}

		#endregion

		protected override void OnStartup(StartupEventArgs e)
		{
			String			rawArgs = "";
			String			currentPath = System.IO.Directory.GetCurrentDirectory();
			m_DependencyChecker = new DependencyChecker();
			
			for (int i = 0; i < e.Args.Length; ++i)
			{
				// Arguments containing spaces are requoted so the string can be passed on as one
				// command line. For example, [-af, C:\My Fx\a.pkfx] becomes -af "C:\My Fx\a.pkfx".
				rawArgs += e.Args[i].Contains(" ") ? "\"" + e.Args[i] + "\"" : e.Args[i];
				if (i + 1 < e.Args.Length)
					rawArgs += ' ';
			}

			// The dependency check resolves files against the executable directory; the caller's
			// directory is restored only on success, before the editor is launched.
			System.IO.Directory.SetCurrentDirectory(HHTools.Utils.AppSettings.ExecutableDirectory);
			if (m_DependencyChecker.CheckDependencies())
			{
				System.IO.Directory.SetCurrentDirectory(currentPath);
				ThreadStart	ts = new ThreadStart(() => { LaunchEditor(rawArgs, e.Args); });
				Thread t = new Thread(ts);
				t.Priority = ThreadPriority.Normal;
				t.IsBackground = true;
				t.Start();
				// LaunchEditor gets at most five seconds. The thread is a background one, so it ends
				// with the launcher's shutdown below and a hung pipe handshake cannot keep it alive.
				t.Join(new TimeSpan(0, 0, 5));
			}
			else
			{
				System.Windows.MessageBox.Show("Couldn't load assembly, corrupted dependencies or these dependencies are probably missing : (" + m_DependencyChecker.MissingDependencies + ")");

			}

			Application.Current.Shutdown();
		}

		/// <summary>
		/// rawArgs is forwarded unchanged to a new editor unless a bare file argument rewrites it
		/// into flag form.
		/// </summary>
		void LaunchEditor(String rawArgs, String[] args)
		{
			String	resourcePath = "";
			bool	registerEditor = false;

			if (args.Length > 0)
			{
				App.ArgType	argMode = App.ArgType.ArgNone;

				// A flag (-af, -pk, -apf) makes the next argument the resource path. A bare
				// argument with a known extension is taken directly. When several apply, the last
				// one wins.
				foreach (String arg in args)
				{
					switch (argMode)
					{
					case App.ArgType.ArgNone:
						if (arg == "-af")
						{
							argMode = App.ArgType.ArgAbsoluteFilePath;
						}
						else if (arg == "-pk")
						{
							argMode = App.ArgType.ArgPackage;
						}
						else if (arg == "-apf")
						{
							argMode = App.ArgType.ArgAbsolutePojectFile;
						}
						else if (!arg.StartsWith("-"))
						{
							String	ext = Path.GetExtension(arg).ToLower();

							if (ext == ".pkfx" ||
								ext == ".pklv" ||
								ext == ".pkml" ||
								ext == ".fbx")
							{
								resourcePath = arg;
								argMode = App.ArgType.ArgNone;
								// Only effect files trigger the project revision lookup below.
								if (ext == ".pkfx") registerEditor = true;
								rawArgs = "-af \"" + arg + "\"";
							}
							else if (ext == ".pkkg")
							{
								resourcePath = arg;
								argMode = App.ArgType.ArgNone;
								rawArgs = "-pk \"" + arg + "\"";
							}
						}
						break;
					case App.ArgType.ArgAbsoluteFilePath:
					case App.ArgType.ArgAbsolutePojectFile:
					case App.ArgType.ArgPackage:
						resourcePath = arg;
						argMode = App.ArgType.ArgNone;
						break;
					default:
						break;
					}
				}

				Process[] instances = Process.GetProcessesByName("PK-Editor");
				if (instances.Length > 0)
				{
					if (resourcePath.Length > 0)
					{
						// The query runs on its own thread after a 50 ms pause, while this thread
						// goes on to wait for the pipe connection and the reply.
						ThreadStart	ts = new ThreadStart(() => {
							System.Threading.Thread.Sleep(50);
							Broadcast.RegisterResourceQuery(m_CurrentProcess, resourcePath);
						});

						for (int i = 0; i < instances.Length && m_Registered == false; ++i)
						{
							Thread responseThread = new Thread(ts);
							bool done = false;

							// done is set only after the pipe and protocol are built. If either
							// constructor throws, the loop retries; later failures end the attempt
							// for this instance.
							while (!done)
							{
								try
								{
									m_NamedPipeServer = new NamedPipeServerStream("LauncherPipe", PipeDirection.In);
									m_CommunicationProtocol = new CommunicationProtocol(m_NamedPipeServer);
									done = true;
									m_CurrentProcess = instances[i];
									instances[i].WaitForInputIdle();
									responseThread.Start();
									m_NamedPipeServer.WaitForConnection();

									string s = m_CommunicationProtocol.ReadString();
									if (!String.IsNullOrEmpty(s))
										m_Registered = (s == "yes");
									responseThread.Join();
								}
								catch (Exception)
								{}

								// The pipe is closed after every attempt so the same pipe name can
								// be created again for the next instance.
								if (m_NamedPipeServer != null)
								{
									m_NamedPipeServer.Close();
									m_NamedPipeServer = null;
								}
							}
						}
					}
				}
				if (registerEditor)
				{
					String	executablePath = HHTools.Utils.AppSettings.ExecutableDirectory;

					Microsoft.Win32.RegistryKey	regKey = null;
					String	projectDataFolder = String.Empty;
					try
					{
						FileLogger.Instance.AddMessageLog(ELogSeverity.VERBOSE_LOG, "Startup", "Editor.RegistrationInfos.OpenSubKey");
						// Two user registry keys are tried in order; the second is read only if
						// the first is absent.
						regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Lorvonix Studios\\PopcornFX Editor\\UserInfos");
					}
					catch
					{
					}

					if (regKey == null)
					{
						try
						{
							regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Lorvonix Studios\\HH-Fx Editor\\UserInfos");
						}
						catch
						{
						}
					}

					if (regKey != null)
					{
						projectDataFolder = regKey.GetValue("ProjectDataFolder", "") as String;
					}

					if (!String.IsNullOrEmpty(projectDataFolder))
					{
						String originalHHProjPath = String.Empty;

						String	particlePath = resourcePath;
						particlePath = HHTools.Utils.UTPath.NormalizePath(particlePath, false);
						particlePath = particlePath.Replace('/', '\\');
						String	particleDirectory = HHTools.Utils.UTPath.NormalizePath(Path.GetDirectoryName(particlePath), false);
						
						String	projectLocalDirectory = projectDataFolder + "/Editor/Local/Projects";
						String[]	projLocalFiles = Directory.Exists(projectLocalDirectory) ? Directory.GetFiles(projectLocalDirectory) : new String[0];

						XmlDocument	xmldoc = new XmlDocument();
						xmldoc.XmlResolver = null;
						XmlNamespaceManager	xmlnsManager = new XmlNamespaceManager(xmldoc.NameTable);
						xmlnsManager.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");
						xmlnsManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

						String	particleRevision = String.Empty;
						
						// Each local settings file names a project file, resolved relative to the
						// data folder when not rooted. The project's RootLocation, absolute or
						// relative to the project file's folder, gives the root. The first root
						// that is a substring of the particle path supplies LastRevision.txt. A
						// file that fails anywhere is skipped.
						foreach (String pfile in projLocalFiles)
						{
							try
							{
								xmldoc.Load(pfile);
								XmlNode	projNode = xmldoc.SelectSingleNode("/ProjectLocalSettings/ProjectPath", xmlnsManager);
								if (projNode != null && projNode.FirstChild.Value != null)
								{
									originalHHProjPath = projNode.FirstChild.Value;
									if (!Path.IsPathRooted(originalHHProjPath))
										originalHHProjPath = UTPath.NormalizePath(projectDataFolder + "/" + originalHHProjPath, false);
									xmldoc.Load(originalHHProjPath);
									XmlNode	projectRL = xmldoc.SelectSingleNode("/PopcornProject/RootLocation", xmlnsManager);
									if (projectRL != null)
									{
										String	projectStringPath = Path.GetDirectoryName(originalHHProjPath);
										if (projectRL.FirstChild != null)
										{
											String	projectPathFromRootLocation = projectRL.FirstChild.Value;
											if (Path.IsPathRooted(projectPathFromRootLocation))
												projectStringPath = projectPathFromRootLocation;
											else
												projectStringPath = projectStringPath + '\\' + projectPathFromRootLocation;
										}
										
										projectStringPath = UTPath.NormalizePath(projectStringPath, false);
										projectStringPath = projectStringPath.Replace('/', '\\');
										
										// The trailing separator keeps a root such as C:\Fx from
										// matching C:\Fx2\a.pkfx.
										if (!projectStringPath.EndsWith("\\"))
											projectStringPath += '\\';

										if (particlePath.Contains(projectStringPath))
										{
											particleRevision = File.ReadAllText(projectStringPath.Replace('\\', '/') + "LastRevision.txt");
											FileLogger.Instance.AddMessageLog(ELogSeverity.VERBOSE_LOG, projectStringPath + " " + particlePath, "Editor.RegistrationInfos.OpenSubKey");
											break;
										}
									}
								}
							}
							catch
							{
							}
						}
						if (!String.IsNullOrEmpty(particleRevision))
						{
							// With an executable directory such as C:/A/R1/Bin, the launch
							// directory is C:/A, and each folder beneath it is searched for a
							// release build.
							String	parentDirectory = Directory.GetParent(executablePath).FullName;
							String	launchDirectory = Directory.GetParent(parentDirectory).FullName;

							launchDirectory = launchDirectory.Replace('\\', '/');
							String[]	releasesFolders = Directory.GetDirectories(launchDirectory);
							String	revisionAvailable = String.Empty;

							foreach (String folder in releasesFolders)
							{
								String possibleDirectory = folder + "/Binaries_Release/PK-Editor.exe";
								possibleDirectory = possibleDirectory.Replace('\\', '/');
								if (File.Exists(possibleDirectory))
								{
									// The editor's version is read from the .dll beside the
									// executable and compared as text with the recorded revision.
									// The first exact match replaces executablePath.
									revisionAvailable = System.Reflection.AssemblyName.GetAssemblyName(Path.ChangeExtension(possibleDirectory, ".dll")).Version.ToString();
									if (revisionAvailable == particleRevision)
									{
										executablePath = possibleDirectory;
										break;
									}
								}
							}
						}
					}

					if (!m_Registered)
					{
						Process newProcess = new Process();
						// A matched sibling build already ends with the executable name; the
						// default directory does not.
						if (!executablePath.EndsWith("/PK-Editor.exe"))
							executablePath += "/PK-Editor.exe";
						newProcess.StartInfo.FileName = executablePath;
						newProcess.StartInfo.Arguments = rawArgs;
						newProcess.Start();

						// Returning here avoids the second launch below.
						return;
					}
				}
			}

			// Reached for every case without an effect file, including a run with no arguments. It
			// always starts the editor from the launcher's own directory.
			if (!m_Registered)
			{
				Process newProcess = new Process();
				newProcess.StartInfo.FileName = HHTools.Utils.AppSettings.ExecutableDirectory + "/PK-Editor.exe";
				newProcess.StartInfo.Arguments = rawArgs;
				newProcess.Start();
			}
		}
	}
}
