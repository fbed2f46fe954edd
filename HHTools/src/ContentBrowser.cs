/*
 * Hosts the editor's main content browser window as a lazily created singleton and keeps its asset
 * tree in step with the disk. File-system events (FSItem_*) run under a process-wide
 * FileEventScope lock, notify EditorBackend, update ViewModel.ContentItems, and bump
 * SyncContentBrowserItems, which a hop through the PK thread and back to the UI thread later
 * decrements. Calls that may arrive from other threads (transactions, build and trace reports,
 * camera lists) are handed to the UI thread through DispatcherHelper. Other processes can pass a
 * file path with WM_COPYDATA; WndProc answers them over a named pipe and opens or imports the
 * file. The window also handles drag-and-drop import, baking, deletion, .tmp recovery and saving
 * layout and settings on close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using Microsoft.Win32.SafeHandles;
using HHTools.Controls;
using HHTools.Editors;
using HHTools.Preferences;
using HHTools.Remoting;
using HHTools.Utils;

namespace HHTools
{
	public class		ContentBrowser : FloatingEditor
	{
		/// <summary>
		/// Trace listener that sends assert failures into LogHistoryFile and drops all other trace
		/// output.
		/// </summary>
		private class	MyTraceListener : System.Diagnostics.TraceListener
		{
			/// <summary>
			/// Writes the assert only while LogHistoryFile is non-null, which RunTestingHistories
			/// arranges for one history file at a time.
			/// </summary>
			public override void Fail(string msg, string detailedMsg)
			{
				if (LogHistoryFile != null)
				{
					LogHistoryFile.WriteLine("Assert: " + msg);
            		LogHistoryFile.WriteLine(detailedMsg);
          			LogHistoryFile.WriteLine("----------------------------------------------");
				}
			}
	        /// <summary>
	        /// Write and WriteLine deliberately discard text, so only Fail produces output.
	        /// </summary>
	        public	override void	Write(string msg) { }
	        public	override void	WriteLine(string msg) { }
		}

		/// <summary>
		/// Spin lock shared by all instances: the constructor acquires it and Dispose releases it,
		/// so the FSItem handlers and ForceSelectionFI never run at the same moment on different
		/// threads. It must not be nested on one thread, because the inner constructor would wait
		/// forever for the outer Dispose.
		/// </summary>
		public sealed class FileEventScope : IDisposable
		{
			public FileEventScope()
			{
				// Atomically moves the flag from 0 to 1; while another scope holds it, Sleep(0)
				// gives up the rest of the time slice and the loop tries again.
				while (Interlocked.CompareExchange(ref _FileSystemEventProcessing, 1, 0) != 0)
					Thread.Sleep(0);
			}

			~FileEventScope()
			{
			}

			public void Dispose()
			{
				// Sets the flag back from 1 to 0, letting exactly one spinning constructor get
				// through.
				Interlocked.Decrement(ref _FileSystemEventProcessing);
			}

			/// <summary>
			/// 0 means free and 1 means held; it is static, so it is one lock for the whole
			/// process.
			/// </summary>
			private static	int	_FileSystemEventProcessing;
		}
	  
		private const int						WM_COPYDATA = 0x004A;

		private static ContentBrowser			_uniqueInstance = null;
		private static bool						_initialized = false;

		public static string					WindowTitle = "ContentBrowser";
		
		private static System.IO.TextWriter		LogHistoryFile = null;

		/// <summary>
		/// Creates the window the first time it is read. There is no locking, so the first read
		/// must happen on the UI thread.
		/// </summary>
		public	static ContentBrowser			Instance
		{
			get
			{
				if (!_initialized)
				{
					// The flag is set before construction, so any read of Instance made while the
					// constructor is still running returns null.
					_initialized = true;
					_uniqueInstance = new ContentBrowser();
				}
				return _uniqueInstance;
			}
		}

		/// <summary>
		/// Optional callback that FSItem_Changed calls with the changed item after reloading its
		/// thumbnail; its bool result is ignored.
		/// </summary>
		public	Func<ContentBrowserItem, bool>	RegisterResourceNotifier { get; set; }
		
		public	Dock_Filter						m_DockFilter;
		public	Dock_Details					m_DockDetails;
		public	Dock_Thumbnails					m_DockThumbnails;
		public	Dock_Treeview					m_DockTreeview;

		// === Delegators === ===================
	
		public VisualStudio_ExecuteCommandDelegate	VisualStudio_ExecuteCommand;
		public Output_LogMessageDelegate			Output_LogMessage;
		public ShowCameraListDelegate				ShowCameraList;
		public BeginTransactionDelegate				BeginTransaction;
		public EndTransactionDelegate				EndTransaction;
		public ShowContextMenuDelegate				ShowContextMenu;
		public ShowTraceReportDelegate				ShowTraceReport;
		public ShowBuildReportDelegate				ShowBuildReport;
		public RefreshDisassemblyDelegate			RefreshScriptTimings;
		public ParticleEditor_ResetAttributesValues	ParticleEditorResetAttributesValues;

		/// <summary>
		/// Maps a command name to its HHCommand so that RegisterCommand reuses one routed command
		/// per name.
		/// </summary>
		private Dictionary<string, HHCommand>		m_RegisteredCommands;

		// === Menu File/Help/Edit ===

		public	DelegateCommand	ShowPreferencesCommand { get; set; }
		public	DelegateCommand	ShowProjectSettingsCommand { get; set; }
		public	DelegateCommand	ShowPerfSettingsCommand { get; set; }
		public	DelegateCommand	ShowAnswerHubCommand { get; set; }
		public	DelegateCommand	ShowDocEditorCommand { get; set; }
		public	DelegateCommand	ShowDocScriptsCommand { get; set; }
		public	DelegateCommand	ShowDocNodesCommand { get; set; }
		public	DelegateCommand	ShowTutorialsCommand { get; set; }
		public	DelegateCommand	ShowRoadmapCommand { get; set; }
		public	DelegateCommand	ShowAboutCommand { get; set; }
		public	DelegateCommand	CheckForUpdateCommand { get; set; }

		/// <summary>
		/// The HwndSource only exists once the native window has been created, so the message hook
		/// is installed here and not in the constructor.
		/// </summary>
		protected override void	OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
		}
		
		/// <summary>
		/// Handles WM_COPYDATA sent by another process that carries a file path. It replies "yes"
		/// or "no" on the local pipe "LauncherPipe" and then opens, imports or focuses. It always
		/// returns IntPtr.Zero; handled becomes true only when a non-empty payload was read.
		/// </summary>
		protected static IntPtr	WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WM_COPYDATA)
			{			
				BroadcastImports.COPYDATASTRUCT	copyData = new BroadcastImports.COPYDATASTRUCT();
				copyData = (BroadcastImports.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(BroadcastImports.COPYDATASTRUCT));
				// An empty payload is ignored and no pipe is opened.
				if (copyData.cbData > 0)
				{
					// The payload is read as a null-terminated ANSI string, and forward slashes
					// are turned into backslashes so it can be compared with the root folder,
					// which is normalised the same way.
					string				argFile = Marshal.PtrToStringAnsi(copyData.lpData).Replace('/', '\\');
					string				rootToolsFolder = Editor.m_ProjectSettings.RootProjectFolder.Replace('/', '\\');

					// Output-only client on the local machine; Connect below blocks with no
					// timeout until the other side's pipe server is listening.
					using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "LauncherPipe", PipeDirection.Out))
					{
						CommunicationProtocol protocol = new CommunicationProtocol(pipeClient);

						// Connect to the pipe or wait until the pipe is available.
						pipeClient.Connect();
						// A broken pipe during a write raises NotSupportedException, which is
						// swallowed so the drain and close below still run.
						try
						{
							handled = true;
							string	argExt = Path.GetExtension(argFile).ToLower();
							if (argExt == ".pkfx" || argExt == ".pkml" || argExt == ".fbx")
							{
								// Example: root "C:\Proj" and file "C:\Proj\Fx\A.pkfx" gives
								// Substring "\Fx\A.pkfx", which becomes "/Fx/A.pkfx" for
								// OpenResourceFile.
								if (argFile.Contains(rootToolsFolder))
								{
									protocol.WriteString("yes");
									Instance.OpenResourceFile(argFile.Substring(rootToolsFolder.Length).Replace('\\', '/'));
								}
								else
								{
									protocol.WriteString("no");
								}
							}
							else if (argExt == ".pkkg")
							{
								protocol.WriteString("yes");
								// Packages are accepted from any location and imported into the
								// current project.
								Package.Import(Editor.m_ProjectSettings, argFile);
							}
							else if (argExt == ".pkproj")
							{
								if (argFile.Contains(rootToolsFolder))
								{
									protocol.WriteString("yes");
									Instance.Focus();
								}
								else
								{
									protocol.WriteString("no");
								}
							}
						}
						catch (NotSupportedException)
						{
							//use this to get Exception of type 'NotSupportedException' : Pipe is broken.
						}
						// Blocks until the reader has taken everything written, so the reply is
						// not lost when the pipe closes.
						pipeClient.WaitForPipeDrain();
						pipeClient.Close();
					}
				}
			}
			return IntPtr.Zero;
		}
 
		/// <summary>
		/// Creates the docks, registers them, and closes each one so that LoadLayout decides which
		/// ones appear. It wires the delegate hooks, then binds the routed commands before the menu
		/// is loaded.
		/// </summary>
		public					ContentBrowser() : base("ContentBrowser")
		{
			m_RegisteredCommands = new Dictionary<string, HHCommand>();

			Title = WindowTitle;
			
			CheckForUpdateCommand	= new DelegateCommand(OnCheckForUpdate);
			ShowAnswerHubCommand	= new DelegateCommand(OnShowAnswerHub);
			ShowDocEditorCommand	= new DelegateCommand(OnShowDocEditor);
			ShowDocScriptsCommand	= new DelegateCommand(OnShowDocScripts);
			ShowDocNodesCommand		= new DelegateCommand(OnShowDocNodes);
			ShowTutorialsCommand	= new DelegateCommand(OnShowTutorials);
			ShowRoadmapCommand		= new DelegateCommand(OnShowRoadmap);
			ShowAboutCommand		= new DelegateCommand(OnShowAbout);
			ShowPerfSettingsCommand	= new DelegateCommand(OnShowPerfSettings);
			ShowProjectSettingsCommand = new DelegateCommand(OnShowProjectSettings);
			ShowPreferencesCommand	= new DelegateCommand(OnShowPreferences);

			// Delegators
			BeginTransaction		= OnBeginTransaction;
			// Both transaction hooks queue their work on the UI thread and return right away.
			EndTransaction			= OnEndTransaction;
			
			m_DockThumbnails	= new Dock_Thumbnails();
			m_DockTreeview		= new Dock_Treeview();
			m_DockFilter		= new Dock_Filter();
			m_DockDetails		= new Dock_Details();
			
			RegisterDockWindow(OutputLog.Instance, HHDock.eDockSide.Bottom);
			RegisterDockWindow(m_DockDetails, HHDock.eDockSide.Right);
			RegisterDockWindow(m_DockFilter, HHDock.eDockSide.Left);
			RegisterDockWindow(m_DockThumbnails, HHDock.eDockSide.Middle);
			RegisterDockWindow(m_DockTreeview, HHDock.eDockSide.Middle);

			// All five docks are closed right after registration; LoadLayout below runs
			// afterwards.
			m_DockTreeview.Close();
			m_DockThumbnails.Close();
			m_DockFilter.Close();
			m_DockDetails.Close();
			OutputLog.Instance.Close();
			
			// Closing can veto shutdown through _OnShutdown; Closed shuts down the backend.
			Closed += new EventHandler(OnClosed);
			Closing += new System.ComponentModel.CancelEventHandler(OnClosing);

			// Delegates
			VisualStudio_ExecuteCommand = VisualStudio.ExecuteCommand;
			// Log messages go straight to the output dock's log, which exists because
			// OutputLog.Instance was registered above.
			Output_LogMessage = OutputLog.Instance.m_Output.AddMessageLog;
			ShowCameraList = ListCameras;
			ShowContextMenu = OnShowContextMenu;
			ShowTraceReport = ParticleTraceReport;
			ShowBuildReport = ParticleBuildReport;
			RefreshScriptTimings = ParticleRefreshScriptTimings;
			ParticleEditorResetAttributesValues = OnParticleEditor_ResetAttributesValues;
			// =========

			LoadLayout();

			RegisterCommands(this);

			// After RegisterCommands, so that the menu can bind the routed commands.
			AddMenu(AppSettings.ApplicationDirectory + "/Editor/WPF/ContentBrowser/Menu.xaml");

			SetDataContextViewModel();
		}

		public ContentBrowserViewModel ViewModel { get { return ContentBrowserViewModel.ViewModel; } }

		/// <summary>
		/// Gives all four docks the same shared view model so that their selections and filters
		/// stay in step; it always returns true.
		/// </summary>
		public bool SetDataContextViewModel()
		{
			m_DockTreeview.SetDataContext(ViewModel);
			m_DockThumbnails.SetDataContext(ViewModel);
			m_DockFilter.SetDataContext(ViewModel);
			m_DockDetails.SetDataContext(ViewModel);
			return true;
		}

		/// <summary>
		/// Runs on the UI thread. It looks up (or creates) the base-object file for fileName and
		/// opens a global transaction, silent or not, on its action manager. It returns false when
		/// no file object is obtained.
		/// </summary>
		public	bool	_OnBeginTransaction(string actionName, string actionDescription, string fileName, bool silent, string BOPath)
		{
			HHBaseObjectFile boFile = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(fileName, false);
			if (boFile != null)
			{
				if (silent)
					boFile.ActionManager.CreateAndRegisterGlobalTransactionSilent(actionName, actionDescription, BOPath);
				else
					boFile.ActionManager.CreateAndRegisterGlobalTransaction(actionName, actionDescription, BOPath);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Ends the last transaction on the file's action manager, or returns false when no file
		/// object is obtained.
		/// </summary>
		public	bool	_OnEndTransaction(string fileName, bool silent)
		{
			HHBaseObjectFile boFile = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(fileName, false);
			if (boFile != null)
			{
				if (silent)
					boFile.ActionManager.EndLastTransactionSilent();
				else
					boFile.ActionManager.InvokeEndLastTransaction();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Always returns true before the queued _OnBeginTransaction runs, so callers never see its
		/// real result.
		/// </summary>
		public	bool	OnBeginTransaction(string actionName, string actionDescription, string fileName, bool silent, string BOPath)
		{
			DispatcherHelper.UIThread.BeginInvoke(new Func<string, string, string, bool, string, bool>(_OnBeginTransaction),
				actionName, actionDescription, fileName, silent, BOPath);
			return true;
		}
		
		/// <summary>
		/// Like OnBeginTransaction, the true result does not tell whether a transaction was
		/// actually ended.
		/// </summary>
		public	bool	OnEndTransaction(string fileName, bool silent)
		{
			DispatcherHelper.UIThread.BeginInvoke(new Func<string, bool, bool>(_OnEndTransaction), fileName, silent);
			return true;
		}

		/// <summary>
		/// Deletes the selected files and folders after a Yes/No confirmation. The whole operation
		/// stops, with nothing deleted, if any selected file is open in an editor.
		/// </summary>
		public	void	DeleteSelectedItems(bool deletePermanently)
		{
			// Copies taken now so the loops below go over fixed lists even if deleting changes the
			// view model's selections.
			List<ContentBrowserItem>	selectedFolders = new List<ContentBrowserItem>(ViewModel.SelectedFolders);
			List<ContentBrowserItem>	selectedItems = new List<ContentBrowserItem>(ViewModel.SelectedItems);
			List<string>				folders = new List<string>();
			List<string>				files = new List<string>();

			foreach (ContentBrowserItem item in selectedItems)
			{
				IResourceEditor			editor = AbstractEditorManager.FindFromResourcePath(item.VirtualPath);
				if (editor != null)
				{
					MessageBox.Show("An editor is currently editing this resource.\nCannot delete: " + item.VirtualPath +
						"\nPlease close the corresponding editor and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
					// Returns on the first open resource, before anything is shown or deleted.
					return;
				}	
				files.Add(item.VirtualPath);
			}
			
			foreach (ContentBrowserItem item in selectedFolders)
			{
				// Folders are shown as "PackName/VirtualPath" in the confirmation text; files show
				// only their virtual path.
				string		folder = item.Pack.PackName + '/' + item.VirtualPath;
				folders.Add(folder);
			}
				
			string	questionMessage = "Are you sure you want to delete " + (deletePermanently ? "permanently " : "") + ":\n";
			if (folders.Count > 0)
			{
				questionMessage += "- Directories :\n";
				foreach (string folder in folders)
					questionMessage += folder + '\n';
			}
			if (files.Count > 0)
			{
				questionMessage += "- Files :\n";
				foreach (string file in files)
					questionMessage += file + '\n';
			}

			if (MessageBox.Show(questionMessage, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
			{
				// Files are deleted before folders.
				foreach (ContentBrowserItem item in selectedItems)
					item.SilentDelete(deletePermanently);
				foreach (ContentBrowserItem item in selectedFolders)
					item.SilentDeleteDirectory(deletePermanently);
			}
		}

		/// <summary>
		/// Finds every registered item with a .tmp extension and lets the user choose which ones to
		/// keep. Kept files are restored by stripping .tmp; the rest are deleted. Nothing happens
		/// when there are no .tmp items or the dialog is canceled.
		/// </summary>
		public	void	OnRecoverAllTmpFiles()
		{
			List<string>	paths = new List<string>();
			foreach (KeyValuePair<string, ContentBrowserItem> item in ViewModel.ContentItems.m_RegisteredEntries)
			{
				if (item.Value.Extension == ".tmp")
					paths.Add(item.Value.VirtualPath);
			}
			if (paths.Count > 0)
			{
				PackageSortedItemList	sortedItems = new PackageSortedItemList(Editor.m_ProjectSettings);
				foreach (string path in paths)
				{
					// -1 marks a file that is registered but missing on disk; otherwise the byte
					// length, cast to int, is shown in the list.
					int				size = -1;
					string			full = EditorBackend.VirtualToPhysical(path);
					if (System.IO.File.Exists(full))
					{
						FileInfo	info = new FileInfo(full);
						size = (int)info.Length;
					}
					// Each entry is (virtual path, true, size), sorted before it is shown.
					sortedItems.Add(new Tuple<string, bool, int>(path, true, size));
				}
				sortedItems.Sort();
				
				ItemCheckList	itemList = new ItemCheckList("Please select the items you wish to recover:", sortedItems.itemList, true);
				itemList.ShowDialog();

				if (!itemList.m_Canceled)
				{
					List<string>	filteredItems = itemList.FilteredItems();
					List<string>	excludedItems = itemList.ExcludedItems();
					List<string>	UnmovedItems = new List<string>();
					string			ErrorList = "";

					// Entries left unchecked are deleted from disk; failures go into the same
					// error list as failed restores.
					foreach (string path in excludedItems)
					{
						string	full = EditorBackend.VirtualToPhysical(path);
						try
						{
							if (System.IO.File.Exists(full))
								FileOperations.DeleteFileOrFolder(full, true);
						}
						catch
						{
							// Only the first 8 failing paths are written into the message; every
							// failure is still counted.
							if (UnmovedItems.Count < 8)
								ErrorList += '\n' + path;
							UnmovedItems.Add(path);
						}
					}
					foreach (string path in filteredItems)
					{
						string	full = EditorBackend.VirtualToPhysical(path);
						// Stripping the last extension restores the name: ".../Fx/A.pkfx.tmp"
						// becomes ".../Fx/A.pkfx".
						string	featureFile = Path.GetFileNameWithoutExtension(full);
						string	directory = Path.GetDirectoryName(full);
						featureFile = directory + '/' + featureFile;

						try
						{
							if (!Directory.Exists(directory))
								Directory.CreateDirectory(directory);
							// Copies over any existing file, then deletes the .tmp; if the copy
							// throws, the .tmp stays.
							System.IO.File.Copy(full, featureFile, true);
							FileOperations.DeleteFileOrFolder(full, true);
						}
						catch
						{
							if (UnmovedItems.Count < 8)
								ErrorList += '\n' + path;
							UnmovedItems.Add(path);
						}
					}
					if (UnmovedItems.Count != 0)
					{
						// With 8 or more failures, "..." is added after the listed paths.
						if (UnmovedItems.Count >= 8)
							ErrorList += "\n...";
						MessageBox.Show(UnmovedItems.Count + " items were not copied:\n" + ErrorList + "\n\nPlease check these files have write-access.",
							"Error during copy", MessageBoxButton.OK, MessageBoxImage.Hand);
					}
				}
			}
		}

		/// <summary>
		/// Forwards to the view model's registry rebuild.
		/// </summary>
		public void OnRebuildRegistryIFN()
		{
			ViewModel.OnRebuildRegistry();
		}

		public void RebuildAssetIFN()
		{
		}

		/* Preferences */

		protected void	OnShowPreferencesUI()
		{
			Preferences.Preferences.Instance.Pop();
		}

		/* AdvancedProjectSettings */
			
		protected	void	OnShowProjectSettingsUI()
		{
			AdvancedProjectSettings.Instance.PopDisabled(Editor.m_ProjectSettings);
		}

		private	void	OnShowProjectSettings()
		{
			// Queues the dialog on the UI thread so the command can be raised from any thread.
			DispatcherHelper.UIThread.BeginInvoke(new Action(OnShowProjectSettingsUI));
		}
		
		/* Performance Settings */
			
		protected	void	OnShowPerfSettingsUI()
		{
			PerfSettings.Instance.Pop();
		}

		private	void	OnShowPerfSettings()
		{
			DispatcherHelper.UIThread.BeginInvoke(new Action(OnShowPerfSettingsUI));
		}

		/* Preferences */

		private	void	OnShowPreferences()
		{
			DispatcherHelper.UIThread.BeginInvoke(new Action(OnShowPreferencesUI));
		}

		/* Help */
        public static void OnShowAnswerHub()
        {
            // UseShellExecute lets the system's default handler open the address.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://answers.vendor.example") { UseShellExecute = true });
        }

		public static void OnShowDocEditor()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.vendor.example/index.php/Editor") { UseShellExecute = true });
        }
		
		public static void OnShowDocScripts()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.vendor.example/index.php/Scripting_reference") { UseShellExecute = true });
        }
		
		public static void OnShowDocNodes()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.vendor.example/index.php/Particle_node_reference") { UseShellExecute = true });
        }
		
		public static void OnShowTutorials()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.vendor.example/index.php/Particle_tutorials") { UseShellExecute = true });
        }

		public static void OnShowRoadmap()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://trello.com/b/00000000/roadmap") { UseShellExecute = true });
        }

		private static void OnShowAboutUI()
		{
			Help.About about = new Help.About();
			about.ShowDialog();
		}

		/// <summary>
		/// Queues the modal About dialog on the UI thread and returns at once.
		/// </summary>
		public static void OnShowAbout()
		{
			 DispatcherHelper.UIThread.BeginInvoke(new Action(OnShowAboutUI));
		}

		private void OnCheckForUpdate()
		{
			Editor.CheckForUpdates();
		}

		/// <summary>
		/// Shows a non-modal camera settings window for the editor's base object with the given
		/// camera names; a null array shows nothing.
		/// </summary>
		private	void	_ListCameras(string fullPathEditor, string[] cams)
		{
			if (cams != null)
			{
				AsyncBaseObjectResult res = new AsyncBaseObjectResult();
				// Fills res with the base object for the editor path, which is then passed to
				// CameraSettings.
				HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(fullPathEditor, res);
				
				CameraSettings	cameraSettings = new CameraSettings(res.GetObject());
				List<string>	strCameras = cams.ToList();
				cameraSettings.CameraList.AddRange(strCameras);
				cameraSettings.Show();
			}
		}
		
		private	void	_OnShowContextMenu(string fullPathEditor)
		{
		}
		
		/// <summary>
		/// Runs inline when already on the UI thread, and otherwise queues the work; the same
		/// pattern is used by ListCameras and the particle report hooks.
		/// </summary>
		private	void	OnShowContextMenu(string fullPathEditor)
		{
			if (DispatcherHelper.UIThread.CheckAccess())
			{
				_OnShowContextMenu(fullPathEditor);
			}
			else
			{
				DispatcherHelper.UIThread.BeginInvoke(new Action<string>(_OnShowContextMenu), fullPathEditor);
			}
		}
		
		private	void	ListCameras(string fullPathEditor, string[] cams)
		{
			if (DispatcherHelper.UIThread.CheckAccess())
			{
				_ListCameras(fullPathEditor, cams);
			}
			else
			{
				DispatcherHelper.UIThread.BeginInvoke(new Action<string, string[]>(_ListCameras), fullPathEditor, cams);
			}
		}

		// =============================== Editor of type Particle
		private void	_OnParticleEditor_ResetAttributesValues(string particleEditor)
		{
			ParticleEditor peditor = ParticleEditorManager.Instance.GetEditor<ParticleEditor>(particleEditor);
			if (peditor != null)
				peditor.ResetAttributesValues();
		}

		private	void	OnParticleEditor_ResetAttributesValues(string particleEditor)
		{
			if (DispatcherHelper.UIThread.CheckAccess())
			{
				_OnParticleEditor_ResetAttributesValues(particleEditor);
			}
			else
			{
				DispatcherHelper.UIThread.BeginInvoke(new Action<string>(_OnParticleEditor_ResetAttributesValues), particleEditor);
			}
		}

		/// <summary>
		/// Passes a finished script build to the script editor registered under resourcePath; paths
		/// with no registered editor, or a null entry, are ignored.
		/// </summary>
		private	void	_ParticleBuildReport(int buildSucceeded, float budget, string resourcePath, string report, string parsed, string disassembly, string externals, int nConstant, IntPtr constantsPtr)
		{
			if (ScriptEditorInstance.m_RegisteredScriptEditors.ContainsKey(resourcePath))
			{
				ScriptEditorInstance editor = ScriptEditorInstance.m_RegisteredScriptEditors[resourcePath];
				if (editor != null)
					editor.RefreshBuildReport(report, budget, parsed, disassembly, externals, buildSucceeded, nConstant, constantsPtr);
			}
		}

		private	void	ParticleBuildReport(int buildSucceeded, float budget, string fullPathEditor, string report, string parsed, string disassembly, string externals, int nConstant, IntPtr constantsPtr)
		{
			if (DispatcherHelper.UIThread.CheckAccess())
			{
				_ParticleBuildReport(buildSucceeded, budget, fullPathEditor, report, parsed, disassembly, externals, nConstant, constantsPtr);
			}
			else
			{
				// When queued, the native memory behind constantsPtr must stay valid until the UI
				// thread runs the call, because only the pointer is passed on.
				DispatcherHelper.UIThread.BeginInvoke(new Action<int, float, string, string, string, string, string, int, IntPtr>(_ParticleBuildReport), buildSucceeded, budget, fullPathEditor, report, parsed, disassembly, externals, nConstant, constantsPtr);
			}
		}

		/// <summary>
		/// Same lookup as the build report, but it only forwards the disassembly used to refresh
		/// timings.
		/// </summary>
		private	void _ParticleRefreshScriptTimings(string resourcePath, string disassembly)
		{
			if (ScriptEditorInstance.m_RegisteredScriptEditors.ContainsKey(resourcePath))
			{
				ScriptEditorInstance editor =  ScriptEditorInstance.m_RegisteredScriptEditors[resourcePath];
				if (editor != null)
					editor.ParticleRefreshScriptTimings(disassembly);
			}
		}

		private	void	ParticleRefreshScriptTimings(string fullPathEditor, string disassembly)
		{
			if (DispatcherHelper.UIThread.CheckAccess())
			{
				_ParticleRefreshScriptTimings(fullPathEditor, disassembly);
			}
			else
			{
				DispatcherHelper.UIThread.BeginInvoke(new Action<string, string>(_ParticleRefreshScriptTimings), fullPathEditor, disassembly);
			}
		}

		/// <summary>
		/// Trace reports go to CustomUIDispatcher, either directly or through the UI queue.
		/// </summary>
		private	void	ParticleTraceReport(string fullPathEditor, string report, string mediumList)
		{
			if (DispatcherHelper.UIThread.CheckAccess())
			{
				CustomUIDispatcher.AddParticleTraceReport(fullPathEditor, report, mediumList);
			}
			else
			{
				DispatcherHelper.UIThread.BeginInvoke(new Action<string, string, string>(CustomUIDispatcher.AddParticleTraceReport), fullPathEditor, report, mediumList);
			}
		}

		/// <summary>
		/// Updates the status text and its color on the view model, with a new brush on each call.
		/// </summary>
		public void SetMessageLog(string msg, Color c)
		{
			ViewModel.LastLogMessage = msg;
			ViewModel.LastLogColor = new SolidColorBrush(c);
		}

		public void OnItemListviewDoubleClick(object sender, MouseButtonEventArgs e)
		{
		}

		// =====================================================================

		private	void	OnAddPack(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Runs after the window has closed: it ends the stats session and shuts down the editor
		/// backend.
		/// </summary>
		private	void	OnClosed(object sender, System.EventArgs e)
		{
			Editor.WebStatsTool.TerminateSession();
			EditorBackend.Shutdown();
		}

		/// <summary>
		/// Adds the lowercased "pack/virtualPath" of every expanded node in the subtree. It
		/// recurses into all children, so expanded nodes under collapsed parents are recorded too.
		/// It always returns true.
		/// </summary>
		private bool	FillExpandedPaths(ContentBrowserItem it, ref List<string> paths)
		{
			if (it.IsExpanded)
			{
				string	fullpath = UTPath.Join(it.PackName, it.VirtualPath).ToLower();
				paths.Add(fullpath);
			}
			foreach (ContentBrowserItem item in it.Items)
				FillExpandedPaths(item, ref paths);
			return true;
		}

		/// <summary>
		/// Offers to save unsaved changes, then saves the layout, the expanded tree paths and the
		/// selection into the project settings. It returns true when the user canceled the save
		/// dialog.
		/// </summary>
		private	bool	_OnShutdown()
		{
			bool				canceled = false;

			// Save all asking questions
			SaveChanges			saveChanges = new SaveChanges(true);
			if (saveChanges.m_SavesCollection.Count != 0)
			{
				saveChanges.ShowDialog();
				if (saveChanges.m_Canceled)
					canceled = true;
			}

			// Layout and settings are saved even when the user cancels, so the state is kept while
			// the window stays open.
			SaveLayout();

			List<string>		expanded = new List<string>();
			foreach (ContentBrowserItem item in ViewModel.ContentItems)
				FillExpandedPaths(item, ref expanded);
			ContentBrowserItem			selectedFolder = ViewModel.SelectedFolder;
			// The selected folder is stored lowercased, in the same "pack/virtualPath" form as the
			// expanded paths.
			if (selectedFolder != null)
				Editor.m_ProjectSettings.SelectedFolderPath = UTPath.Join(selectedFolder.PackName, selectedFolder.VirtualPath).ToLower();
			ContentBrowserItemCollection	selectedItems = ViewModel.SelectedItems;
			List<string>			selectedResources = new List<string>();
			if (selectedItems != null)
				foreach (ContentBrowserItem item in selectedItems)
				{
					string	fullpath = UTPath.Join(item.PackName, item.VirtualPath).ToLower();
					selectedResources.Add(fullpath);
				}
			Editor.m_ProjectSettings.SelectedResourcePaths = selectedResources;
			Editor.m_ProjectSettings.ExpandedPaths = expanded;
			// Writes all project settings, including the three values set above.
			Editor.m_ProjectSettings.SaveAll();
			return canceled;
		}
		
		/// <summary>
		/// Runs _OnShutdown synchronously on the UI thread and cancels closing if the user canceled
		/// the save dialog.
		/// </summary>
		private	void	OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			bool				canceled = (bool)DispatcherHelper.UIThread.Invoke(new Func<bool>(_OnShutdown));
			e.Cancel = canceled;
		}

		private void	OnZoomChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
		}

		/// <summary>
		/// Replays each history file in the physical "History" folder (without subfolders) and
		/// writes a log next to it with the same name and a .log extension.
		/// </summary>
		public	void	RunTestingHistories()
		{
			string[]	historyPath = Directory.GetFiles(EditorBackend.VirtualToPhysical("History"));
			foreach (string item in historyPath)
			{
				// The check is case-sensitive, so ".PKAH" files are skipped.
				if (Path.GetExtension(item) == ".pkah")
				{
					// While this writer is set, assert failures raised during the replay are
					// appended to it by MyTraceListener.Fail.
					LogHistoryFile = new StreamWriter(Path.ChangeExtension(item, ".log"));
					Editor.ImportHistory(item);
					LogHistoryFile.WriteLine("Procedure's end reached.");
					LogHistoryFile.Close();
					LogHistoryFile = null;
				}
			}
		}
		
		/// <summary>
		/// Records the path as a recent file, then opens .pkfx files in the particle editor and
		/// .fbx files in the mesh editor. Other extensions, .pkml among them, are recorded but open
		/// nothing. An empty path does nothing.
		/// </summary>
		public	void	OpenResourceFile(String fpath)
		{
			if (String.IsNullOrEmpty(fpath))
				return ;
			// The recent-file entry is added before opening, so it stays even if opening throws.
			Editor.m_ProjectSettings.AddRecentFile(fpath);
			string		ext = Path.GetExtension(fpath).ToLower();
			try
			{
				if (ext == ".pkfx")
				{
					ParticleEditorManager.Instance.OpenHighLevelResource(fpath);
				}
				else if (ext == ".fbx")
				{
					MeshEditorManager.Instance.OpenHighLevelResource(fpath);
				}
			}
			catch (Exception)
			{
				// Any exception while opening is caught and reported to the user; it is not passed
				// on to the caller.
				string messageError = "There was an error opening this resource, possibly due to a corruption of the file.\nPlease report this problem to the PopcornFX team, if possible with the resource file that caused this problem:\n\n\"" + fpath + "\"\n\nWe advise you to restart the editor as soon as possible, and apologize for the inconvenience.";
				MessageBox.Show(messageError, "Error opening resource", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Returns whether a .pkfx or .fbx resource is already open; other extensions and empty
		/// paths give false.
		/// </summary>
		public	bool	ResourceFileIsOpen(String fpath)
		{
			if (String.IsNullOrEmpty(fpath))
				return false;
			string		ext = Path.GetExtension(fpath).ToLower();
			try
			{
				if (ext == ".pkfx")
				{
					return AbstractEditorManager.IsAlreadyOpen(fpath);
				}
				else if (ext == ".fbx")
				{
					return AbstractEditorManager.IsAlreadyOpen(fpath);
				}
			}
			catch
			{
				MessageBox.Show("There was an error opening this resource, possibly due to a corruption of the file.\nPlease report this problem to the PopcornFX team, if possible with the resource file that caused this problem:\n\n\"" + fpath + "\"\n\nWe advise you to restart the editor as soon as possible, and apologize for the inconvenience.", "Error opening resource", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			return false;
		}

		public	void	OpenResourceObject(string virtualPath)
		{
		}
		
		/// <summary>
		/// Exposes the same dictionary that RegisterCommand fills.
		/// </summary>
		public	Dictionary<string, HHTools.Editors.HHCommand>	RegisteredCommands
		{
			get { return m_RegisteredCommands; }
		}

		// === Content File ===
		public virtual void	RegisterCommands(FrameworkElement ctrl) 
		{
			// Sets the element that receives input, then binds each named command to ctrl.
			InputElement = ctrl;
			RegisterCommand("SaveLayout", ctrl, OnSaveLayout);
			RegisterCommand("LoadLayout", ctrl, OnLoadLayout);
			RegisterCommand("ResetLayout", ctrl, OnResetLayout);
			RegisterCommand("BakeSilent", ctrl, OnBakeSilent);
			RegisterCommand("Bake", ctrl, OnBake);
		}

		/// <summary>
		/// Both layout commands use the fixed scenario name "ContentBrowser".
		/// </summary>
		public void			OnSaveLayout(object s, ExecutedRoutedEventArgs e)
		{
			string		scenarioName = "ContentBrowser";
			OnSaveLayout(scenarioName);
		}
	
		public void OnLoadLayout(object s, ExecutedRoutedEventArgs e)
		{
			string		scenarioName = "ContentBrowser";
			OnLoadLayout(scenarioName);
		}
		
		public void OnResetLayout(object s, ExecutedRoutedEventArgs e)
		{
			OnResetLayout();
		}

		public void	OnRename(object s, ExecutedRoutedEventArgs e)
		{
			foreach (ContentBrowserItem cbItem in ViewModel.SelectedItems)
			{
				cbItem.OnRenameCommand();
				// Only the first selected item is renamed.
				break ;
			}
		}

		// === Bake Ressource  ===
		
		public void OnBake(object s, ExecutedRoutedEventArgs e)
		{
			// ShowDialog blocks until the bake settings dialog closes; baking runs only when its
			// Validate is true.
			BakeSettings settings = new BakeSettings();
			settings.ShowDialog ();	// Modal
			if (settings.Validate == true)
				OnBakeSilent(s, e);
		}

		public void OnBakeSilent(object s, ExecutedRoutedEventArgs e)
		{
			// Baking needs at least one output platform in the project settings.
			if (Editor.m_ProjectSettings.GlobalSettings.PlatformSettingsList.Count <= 0)
			{
				MessageBox.Show("Cannot bake: There are no output platforms defined.\nSee the 'Baking' section in the project settings.",
					"Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			// Selected items take priority; folders are baked only when no item is selected.
			if (ViewModel.SelectedItems != null && ViewModel.SelectedItems.Count > 0)
			{
				foreach (ContentBrowserItem cbItem in ViewModel.SelectedItems)
				{
					cbItem.OnBakeSilent();
				}
			}
			else if (ViewModel.SelectedFolders != null && ViewModel.SelectedFolders.Count > 0)
			{
				foreach (ContentBrowserItem folder in ViewModel.SelectedFolders)
				{
					BakeFolder(folder);
				}
			}
		}

		/// <summary>
		/// Bakes every file under the folder, going down through its subfolders.
		/// </summary>
		private void BakeFolder(ContentBrowserItem folder)
		{
			foreach (ContentBrowserItem cbItem in folder.Items)
			{
				if (cbItem.IsFile)
					cbItem.OnBakeSilent();
				else if (cbItem.IsDirectory)
					BakeFolder(cbItem);
			}
		}

		private void ImportThumbnail(string fileName, string absString, string outFolderR)
		{
			string thumblnailRelativePath = "Editor/Thumbnails/" + outFolderR;
			string thumblnailFromProject = absString + ".png";
			string thumblnailDest = EditorBackend.VirtualToPhysical(thumblnailRelativePath + "/" + fileName + ".png");

			if (System.IO.File.Exists(thumblnailFromProject))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(thumblnailDest));
				System.IO.File.Copy(thumblnailFromProject, thumblnailDest, true);
			}
		}

		/// <summary>
		/// Copies dropped effects (.pkfx) and meshes (.fbx), loose or found anywhere inside dropped
		/// folders, into the selected project folder, keeping their subfolder layout. It then
		/// builds the meshes and imports dropped .pkkg packages. Failures are counted and reported
		/// in one message at the end.
		/// </summary>
		public	void OnImport(string[] droppedFilePaths)
		{
			ContentBrowserItem	selectedFolder = ViewModel.SelectedFolder;
			// Falls back to the first implicitly selected folder; with no folder at all, or a root
			// folder (no parent), the project root "" is the target.
			if (selectedFolder == null && ViewModel.ImplicitSelectedFolders.Count > 0)
				selectedFolder = ViewModel.ImplicitSelectedFolders[0];
			string outFolderR = null;
			if (selectedFolder != null)
			{
				if (selectedFolder.Parent == null)
					outFolderR = "";
				else
					outFolderR = selectedFolder.VirtualPath;
			}
			else
				outFolderR = "";

			string outFolder = EditorBackend.VirtualToPhysical(outFolderR);
			// If the target folder does not exist on disk, the drop is ignored.
			if (!Directory.Exists(outFolder))
				return;
			
			List<Tuple<string, string>>	meshPaths = new List<Tuple<string, string>>();
			List<Tuple<string, string>>	efxPaths = new List<Tuple<string, string>>();
			List<Tuple<string, string>>	packages = new List<Tuple<string, string>>();
			List<string>				errors = new List<string>();

			// Build lists
			foreach (string absString in droppedFilePaths)
			{
				if (Directory.Exists(absString))
				{
					string		dir = Path.GetFileName(absString);
					try
					{
						foreach (string f in Directory.EnumerateFiles(absString, "*", SearchOption.AllDirectories))
						{
							// Builds the subfolder relative to the drop. Example: drop "D:\A\Fx"
							// with file "D:\A\Fx\Sub\a.pkfx" gives "Fx" + "\Sub" = "Fx\Sub", then
							// rootDir "/" plus the purified path.
							string		file = dir + Path.GetDirectoryName(f).Substring(absString.Length);
							string		rootDir = '/' + (string.IsNullOrEmpty(file) ? "" : EditorBackend.PurifyPath(file));
							string		ext = Path.GetExtension(f).ToLower();

							Tuple< string, string>	item = new Tuple<string, string>(f, rootDir);
							if (ext.Equals(".pkfx", StringComparison.OrdinalIgnoreCase))
								efxPaths.Add(item);
							else if (ext.Equals(".fbx", StringComparison.OrdinalIgnoreCase))
								meshPaths.Add(item);
							else if (ext.Equals(".pkkg", StringComparison.OrdinalIgnoreCase))
								packages.Add(item);
						}
					}
					catch
					{
						// One error is counted per folder that fails to enumerate; files already
						// collected from it are still imported.
						errors.Add("Error importing directory \"" + absString + "\"");
					}
				}
				else
				{
					string		absExt = Path.GetExtension(absString).ToLower();
					// Loose files go straight into the target folder, marked by the subpath "/".
					Tuple< string, string>	item = new Tuple<string, string>(absString, "/");
					if (absExt.Equals(".pkfx", StringComparison.OrdinalIgnoreCase))
						efxPaths.Add(item);
					else if (absExt.Equals(".fbx", StringComparison.OrdinalIgnoreCase))
						meshPaths.Add(item);
					else if (absExt.Equals(".pkkg", StringComparison.OrdinalIgnoreCase))
						packages.Add(item);
				}
			}

			foreach (Tuple<string, string> item in efxPaths)
			{
				string		absString = item.Item1;
				string		absEffect = Path.GetFileName(absString);
				string		outFolderR2 = outFolderR + item.Item2;
				string		outFolder2 = EditorBackend.VirtualToPhysical(outFolderR2);
				string		dest = outFolder2 + '/' + absEffect;

				// Finds the compiled side file by swapping the extension: "fire.pkfx" becomes
				// "fire.pkcf".
				int idx = absString.LastIndexOf('.');
				string		absString2 = absString.Substring(0, idx + 1) + "pkcf";
				try
				{
					// The subpath "/" means the target folder itself, which was already checked to
					// exist.
					if (item.Item2 != "/")
						Directory.CreateDirectory(outFolder2);
					bool found = true;
					// An effect that already exists at the destination is left untouched, along
					// with its .pkcf and thumbnail.
					if (System.IO.File.Exists(dest))
						found = false;

					if (found)
					{
						System.IO.File.Copy(absString, dest, true);
						string destCompiledFolder = Editor.m_ProjectSettings.GlobalSettings.PrefferedResourceFolder_Effects;
						if (System.IO.File.Exists(absString2))
						{
							int idx2 = dest.LastIndexOf('.');
							string		absStringCF2 = dest.Substring(0, idx2 + 1) + "pkcf";

							System.IO.File.Copy(absString2, absStringCF2, true);
						}

						// The thumbnail is imported only when the effect itself was copied.
						ImportThumbnail(absEffect, absString, outFolderR2);
					}
				}
				catch
				{
					errors.Add("Error importing effect \"" + absString + "\"");
				}
			}

			List<string>	importedMeshes = new List<string>();
			foreach (Tuple<string, string> item in meshPaths)
			{
				string		absString = item.Item1;
				string		absMesh = Path.GetFileName(absString);
				string		outFolderR2 = outFolderR + item.Item2;
				string		outFolder2 = EditorBackend.VirtualToPhysical(outFolderR2);
				string		dest = outFolder2 + '/' + absMesh;

				int idx = absString .LastIndexOf('.');
				string		absString2 = absString.Substring(0, idx + 1) + "pkcf";

				try
				{
					if (item.Item2 != "/")
						Directory.CreateDirectory(outFolder2);
					// Existing meshes are not overwritten, but they still go to the build list
					// below.
					if (!System.IO.File.Exists(dest))
					{
						System.IO.File.Copy(absString, dest, true);
						if (System.IO.File.Exists(absString2))
						{
							int idx2 = dest.LastIndexOf('.');
							string		absStringCF2 = dest.Substring(0, idx2 + 1) + "pkcf";
							System.IO.File.Copy(absString2, absStringCF2, true);
						}

						string destCompiledFolder = Editor.m_ProjectSettings.GlobalSettings.PrefferedResourceFolder_Meshes;


						ImportThumbnail(absMesh, absString, outFolderR2);
					}
					// Every mesh whose steps did not throw is added, whether it was copied now or
					// already there.
					importedMeshes.Add(dest);
				}
				catch
				{
					errors.Add("Error importing mesh \"" + absString + "\"");
				}
			}

			// Builds all collected meshes in one call, even if the list is empty.
			MeshEditor.AutoBuildMeshes(importedMeshes, true, true);

			// Package imports are not inside a try; if one throws, the error summary below is not
			// shown.
			foreach (Tuple<string, string> item in packages)
			{
				string		absString = item.Item1;
				Package.Import(Editor.m_ProjectSettings, absString);
			}

			// Example: 1 error shows "Failed importing 1 asset.", 3 errors show "Failed importing
			// 3 assets.".
			if (errors.Count != 0)
				MessageBox.Show("Failed importing " + errors.Count + " asset" + (errors.Count > 1 ? "s" : "") + ".", "Import failed", MessageBoxButton.OK, MessageBoxImage.Hand);
		}

		// ===== Commands

		public void	OnCanExecuteCommand(object o, CanExecuteRoutedEventArgs e)
		{
			// Every registered command is always enabled.
			e.CanExecute = true;
		}

		/// <summary>
		/// Gets or creates the HHCommand for the name and adds the handler and the binding to f.
		/// Each call adds another Executed handler and another binding, so registering one name
		/// twice with a handler runs it twice.
		/// </summary>
		public	void	RegisterCommand(string commandName, FrameworkElement f, ExecutedRoutedEventHandler h)
		{
			HHCommand	hhCommand = FindCommandIFP(commandName);
			if (hhCommand == null)
			{
				// New commands are created with DockableEditor as their owner type.
				m_RegisteredCommands.Add(commandName, new HHCommand(commandName, typeof(DockableEditor)));
				hhCommand = FindCommandIFP(commandName);
			}
			if (hhCommand != null)
			{
				if (h != null)
					hhCommand.CommandBinding.Executed += h;
				// CanExecute always allows the command; see OnCanExecuteCommand.
				hhCommand.CommandBinding.CanExecute += OnCanExecuteCommand;
				f.CommandBindings.Add(hhCommand.CommandBinding);
			}
		}

		/// <summary>
		/// Returns null for unknown names instead of throwing.
		/// </summary>
		public HHCommand	FindCommandIFP(string commandName)
		{
			if (m_RegisteredCommands.ContainsKey(commandName))
			{
				return m_RegisteredCommands[commandName];
			}
			return null;
		}

		// ===== Helpers

		public	void	RemoveContentItem(ContentBrowserItem it, bool forceRefresh, bool forceSelection, bool disconnectChild)
		{
			// Children are removed first with disconnect false, so it.Items is not changed while
			// it is being enumerated; the refresh and selection restore are left to the top-level
			// call.
			if (it.IsDirectory && it.Items.Count > 0)
			{
				foreach (ContentBrowserItem item in it.Items)
				{
					RemoveContentItem(item, false, false, false);
				}
			}

			// Push parent/selection
			var						par = it.Parent;
			// The selection is captured before unregistering because it may point at the removed
			// item; the first selected item and the selected folder are restored later.
			// SelectedItems must not be null here.
			ContentBrowserItemCollection	currSel = ViewModel.SelectedItems;
			ContentBrowserItem		contentBrowserIt = null;
			ContentBrowserItem		parItem = ViewModel.SelectedFolder;
			if (currSel.Count > 0)
				contentBrowserIt = currSel[0];

			// The item is taken out of both the registry index and the top-level list.
			ViewModel.ContentItems.UnRegisterContentItem(it);
			ViewModel.ContentItems.Remove(it);
			
			if (par != null)
			{
				// Only when disconnecting is the item removed from its parent's children, and the
				// parent's filtered views refreshed.
				if (disconnectChild)
				{
					par.Items.Remove(it);
					par.FilterContentFolders();
					par.RefreshFilteredItemIFN(true);
				}
			}

			if (forceRefresh == true)
				ContentBrowserViewModel.ViewModel.QueryFilterChanged();
			// Queued on the UI thread so the selection is restored after the current removal has
			// finished.
			if (forceSelection)
				DispatcherHelper.UIThread.BeginInvoke(new Action<ContentBrowserItem, ContentBrowserItem>(ForceSelectionFI), parItem, contentBrowserIt);
		}

		/// <summary>
		/// Looks up the item by virtual path and pack; unknown paths do nothing.
		/// </summary>
		public	void	RemoveContentItem(string packPath, string virtualPath, bool forceRefresh, bool forceSelection, bool disconnectChild)
		{
			ContentBrowserItem	entry = ViewModel.ContentItems.FindItem(virtualPath, packPath);
			if (entry != null)
			{
				RemoveContentItem(entry, forceRefresh, forceSelection, disconnectChild);
			}
		}
		
		// === DataBackend event handlers ===

		private	void	Thumbnail_Changed(string packPath, string virtualPath)
		{
			// Maps a thumbnail path back to its owning item and uses the lowercased "pack/path"
			// form as the registry key.
			string	thumbPath = ContentBrowserItem.GetVirtualPathFromThumbnail(virtualPath);
			string	thumbFullVpath = UTPath.Join(packPath, thumbPath).ToLower();
			if (ViewModel.ContentItems.m_RegisteredEntries.ContainsKey(thumbFullVpath)) // Found -> Toss
			{
				ViewModel.ContentItems.m_RegisteredEntries[thumbFullVpath].ForceReloadThumbnail();
			}
		}

		private	void	Thumbnail_Created(string packPath, string virtualPath)
		{
		}
		/// <summary>
		/// Asks the owning item to reload its thumbnail IFN with false, where Changed forces a
		/// reload.
		/// </summary>
		private	void	Thumbnail_Deleted(string packPath, string virtualPath)
		{
			string	thumbPath = ContentBrowserItem.GetVirtualPathFromThumbnail(virtualPath);
			string	thumbFullVpath = UTPath.Join(packPath, thumbPath).ToLower();
			if (ViewModel.ContentItems.m_RegisteredEntries.ContainsKey(thumbFullVpath)) // Found -> Toss
			{
				ViewModel.ContentItems.m_RegisteredEntries[thumbFullVpath].ReloadThumbnailIFN(false);
			}
		}
		
		/// <summary>
		/// A rename counts as deleting the old thumbnail and changing the new one.
		/// </summary>
		private	void	Thumbnail_Renamed(string packPath, string oldVirtualPath, string newVirtualPath)
		{
			Thumbnail_Deleted(packPath, oldVirtualPath);
			Thumbnail_Changed(packPath, newVirtualPath);
		}

		/// <summary>
		/// Each FSItem handler that gets past its early returns increments SyncContentBrowserItems
		/// once; this decrement on the UI thread balances it, so a nonzero value means syncs are
		/// still pending.
		/// </summary>
		private void	_OnSyncContentBrowserItemsFinishedUI()
		{
			ContentBrowserViewModel.ViewModel.SyncContentBrowserItems--;
		}

		/// <summary>
		/// Runs on the PK thread: it queues the decrement on the UI thread and, when asked,
		/// triggers a filter refresh.
		/// </summary>
		private void	_OnSyncContentBrowserItemsFinished(ContentBrowserViewModel v, bool refresh)
		{
			DispatcherHelper.UIThread.GetDispatcher().BeginInvoke(new Action(_OnSyncContentBrowserItemsFinishedUI));
			if (refresh == true)
				ContentBrowserViewModel.ViewModel.QueryFilterChanged();
		}

		/// <summary>
		/// Handles a content file change: it notifies the backend, reloads the item's thumbnail,
		/// and calls RegisterResourceNotifier for registered entries. Directories are ignored and
		/// thumbnail files only update their owner.
		/// </summary>
		public	void	FSItem_Changed(string packPath, string virtualPath)
		{
			// Holds the shared file-event lock for the whole handler, so it does not interleave
			// with other file events or ForceSelectionFI.
			using (var scope = new FileEventScope())
			{
			string	fullVpath = UTPath.Join(packPath, virtualPath);
			// These early returns come before the counter increment, so they leave
			// SyncContentBrowserItems balanced.
			bool	isDir = Directory.Exists(fullVpath);
			if (isDir == true)
			{	
				return ;
			}
			
			if (ContentBrowserItem.IsThumbnailPath(virtualPath))
			{
				Thumbnail_Changed(packPath, virtualPath);
				return ;
			}
				
			ContentBrowserViewModel.ViewModel.SyncContentBrowserItems++;

			// Notify backend
			EditorBackend.NotifyResourceChange(fullVpath);

			// The backend gets the path in its original case; only the registry lookup uses the
			// lowercased key.
			fullVpath = fullVpath.ToLower();
			if (ViewModel.ContentItems.m_RegisteredEntries.ContainsKey(fullVpath)) // Found -> Toss
			{
				ContentBrowserItem	entry = ViewModel.ContentItems.m_RegisteredEntries[fullVpath];
				entry.ReloadThumbnailIFN(true);

				if (ContentBrowser.Instance.RegisterResourceNotifier != null)
					ContentBrowser.Instance.RegisterResourceNotifier(entry);
			}
			// refresh is false: a changed file does not trigger a filter refresh.
			DispatcherHelper.PKThread.BeginInvoke(new Action<ContentBrowserViewModel, bool>(_OnSyncContentBrowserItemsFinished), ContentBrowserViewModel.ViewModel, false);
			}
		}

		/// <summary>
		/// Reselects the saved folder and item in the tree under the file-event lock, so it does
		/// not run in the middle of a file event handled on another thread.
		/// </summary>
		private	void	ForceSelectionFI(ContentBrowserItem fld, ContentBrowserItem contentBrowserIt)
		{
			using (var scope = new FileEventScope())
			{
			if (fld != null)
			{
				m_DockTreeview._Treeview.SelectFolderIFP(fld);
			}
			if (contentBrowserIt != null)
			{
				m_DockTreeview._Treeview.SelectItemIFP(contentBrowserIt);
			}
			}
		}

		/// <summary>
		/// Clears the tree selection, then selects the item as a folder or as a file; a null item
		/// does nothing.
		/// </summary>
		public	void	ForceSelection(ContentBrowserItem contentBrowserIt)
		{
			if (contentBrowserIt != null)
			{
				m_DockTreeview._Treeview._Treeview.UnselectAll();
				if (contentBrowserIt.IsDirectory)
				{
					m_DockTreeview._Treeview.SelectFolderIFP(contentBrowserIt);
				}
				else
				{
					m_DockTreeview._Treeview.SelectItemIFP(contentBrowserIt);
				}
			}
		}

		/// <summary>
		/// Registers a newly created file or folder, creating any missing parent folders, and adds
		/// a new folder's existing contents recursively.
		/// </summary>
		public	void	FSItem_Created(string packPath, string virtualPath)
		{
			using (var scope = new FileEventScope())
			{
			ContentBrowserItem	fld = ViewModel.SelectedFolder;
			string	fullVpath = UTPath.Join(packPath, virtualPath);
			// The check is made on disk at the time of the event; if the path is already gone, it
			// is treated as a file.
			bool	isDir = Directory.Exists(fullVpath);

			if (ContentBrowserItem.IsThumbnailPath(virtualPath))
			{
				Thumbnail_Created(packPath, virtualPath);
				return ;
			}
				
			ContentBrowserViewModel.ViewModel.SyncContentBrowserItems++;

			// Notify backend
			EditorBackend.NotifyResourceCreate(fullVpath);
			
			fld = ViewModel.SelectedFolder;
			ContentBrowserItem	contentBrowserIt = null;
			if (ViewModel.SelectedItems.Count > 0)
				contentBrowserIt = ViewModel.SelectedItems[0];
	
			// Inserts the item together with any missing parent folder items.
			ViewModel.ContentItems.InsertNewContentItemAndCreateDirectoryChainIFN(virtualPath, isDir, packPath, true);

			if (isDir == true)
			{
				// Check for files beneath the new directory.
				InsertFiles(packPath, virtualPath, isDir);
			}

			// refresh is true so the filtered views show the new item.
			DispatcherHelper.PKThread.BeginInvoke(new Action<ContentBrowserViewModel, bool>(_OnSyncContentBrowserItemsFinished), ContentBrowserViewModel.ViewModel, true);
			}
		}

		/// <summary>
		/// Notifies the backend and removes the item with refresh, reselection and parent
		/// disconnect; thumbnail files only update their owner.
		/// </summary>
		public	void	FSItem_Deleted(string packPath, string virtualPath)
		{
			using (var scope = new FileEventScope())
			{
			string	fullVpath = UTPath.Join(packPath, virtualPath);

			if (ContentBrowserItem.IsThumbnailPath(virtualPath))
			{
				Thumbnail_Deleted(packPath, virtualPath);
				return ;
			}
				
			ContentBrowserViewModel.ViewModel.SyncContentBrowserItems++;

			// Notify backend
			EditorBackend.NotifyResourceDelete(fullVpath);
		
			// Disconnects the item from its parent and restores the selection asynchronously.
			RemoveContentItem(packPath, virtualPath, true, true, true);

			DispatcherHelper.PKThread.BeginInvoke(new Action<ContentBrowserViewModel, bool>(_OnSyncContentBrowserItemsFinished), ContentBrowserViewModel.ViewModel, true);
			}
		}
		
		/// <summary>
		/// Goes through the physical folder and adds each file, and each subfolder with its
		/// contents, as a content item. It does nothing when isDirectory is false.
		/// </summary>
		private	void	InsertFiles(string packPath, string newVirtualPath, bool isDirectory)
		{
			if (isDirectory)
			{
				// Check for files
				foreach (string file in Directory.EnumerateFiles(packPath + '/' + newVirtualPath))
				{
					// Physical paths are converted back to virtual paths before insertion, and
					// that virtual path is what the recursion uses.
					string	physPath = EditorBackend.PhysicalToVirtual(file);
					ViewModel.ContentItems.InsertNewContentItemAndCreateDirectoryChainIFN(physPath, false, packPath, true);
				}
				// Check for subdir
				foreach (string file in Directory.EnumerateDirectories(packPath + '/' + newVirtualPath))
				{
					string	physPath = EditorBackend.PhysicalToVirtual(file);
					ViewModel.ContentItems.InsertNewContentItemAndCreateDirectoryChainIFN(physPath, true, packPath, true);
					InsertFiles(packPath, physPath, true);
				}
			}
		}

		/// <summary>
		/// Handles renames and moves. It renames the open base-object file if one is registered and
		/// notifies editors and backend. It then replaces the old tree item with a new one that
		/// keeps its expanded state, re-adds a folder's contents, and refreshes.
		/// </summary>
		public	void	FSItem_Renamed(string packPath, string oldVirtualPath, string newVirtualPath)
		{
			using (var scope = new FileEventScope())
			{
			string	oldFully = UTPath.Join(packPath, oldVirtualPath);
			string	newFully = UTPath.Join(packPath, newVirtualPath);
			bool	dir = Directory.Exists(newFully);

			// Treated as a thumbnail rename only when both the old and the new paths are thumbnail
			// paths; any other mix goes through the full rename.
			if (ContentBrowserItem.IsThumbnailPath(oldVirtualPath) && ContentBrowserItem.IsThumbnailPath(newVirtualPath))
			{
				Thumbnail_Renamed(packPath, oldVirtualPath, newVirtualPath);
				return ;
			}
				
			ContentBrowserViewModel.ViewModel.SyncContentBrowserItems++;

			// Only resources open in an editor have a base-object file to rename, and that rename
			// is queued on the PK thread.
			if (AbstractEditorManager.m_RegisteredEditors.ContainsKey(oldVirtualPath))
			{
				HHBaseObjectFile	boFile = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(oldVirtualPath, false);
				DispatcherHelper.PKThread.BeginInvoke(new Func<string, bool>(boFile.Rename), newVirtualPath);
			}

			AbstractEditorManager.NotifyResourceRename(oldVirtualPath, newVirtualPath);

			EditorBackend.NotifyResourceRename(oldFully, newFully);

			// The old item's expanded state is carried over; if the old item is not found, the new
			// one starts collapsed.
			bool		expanded = false;
			ContentBrowserItem	oldItem = ViewModel.ContentItems.FindItem(oldVirtualPath, packPath);
			if (oldItem != null)
			{
				expanded = oldItem.IsExpanded;
				RemoveContentItem(oldItem, false, false, true);
			}

			// Folders are inserted empty, and InsertFiles below fills them from disk.
			ContentBrowserItem	newItem = ViewModel.ContentItems.InsertNewContentItemAndCreateDirectoryChainIFN(newVirtualPath, dir, packPath, true);
			newItem.IsExpanded = expanded;
				
			InsertFiles(packPath, newVirtualPath, dir);

			DispatcherHelper.PKThread.BeginInvoke(new Action<ContentBrowserViewModel, bool>(_OnSyncContentBrowserItemsFinished), ContentBrowserViewModel.ViewModel, true);
			// Queues ForceSelection with the removed old item; when it was not found, the call
			// does nothing.
			DispatcherHelper.UIThread.BeginInvoke((Action<ContentBrowserItem>)ForceSelection, oldItem);
			}
		}
	}
}
