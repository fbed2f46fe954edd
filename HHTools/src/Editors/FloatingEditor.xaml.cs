/*
 * Hosts a docked editor in its own WPF window and saves and restores the window's bounds and dock
 * layout as XML files. Both files are read from a per-user local folder; when a local file is
 * missing, it is first seeded from a default copy in the application folder. When
 * LoadWindowSettings runs before the window has loaded, it stores the restored state in
 * LoadedWindowState, and OnLoaded applies it later. Keyboard shortcuts are matched by hand in
 * PreviewKeyDown against EditorKeyGesture instances found in the window's input and command
 * bindings.
 */
using System;
using System.Windows;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Input;
using HHTools.Utils;
using HHTools;
using HHDock;
using System.Windows.Markup;
using System.Windows.Controls;

namespace HHTools.Editors
{
	/// <summary>
	/// Interaction logic for FloatingEditor.xaml
	/// </summary>
	public partial class FloatingEditor : Window
    {
		/// <summary>
		/// Minimum bounds for a saved or restored size. A 160-wide window, for example, is neither
		/// written out nor applied on load.
		/// </summary>
		const int kMinWindowWidth = 170;
		const int kMinWindowHeight = 42;

		public DockSite			m_DockingManager { get { return _DockSite; } }
		public string			m_EditorName;
		/// <summary>
		/// Every window passed to RegisterDockWindow is kept here as well as being docked.
		/// </summary>
		public List<HHDock.DockWindow>	m_RegisteredDockWindows { get; set; }
		public DockableEditor		m_Editor = null;
		/// <summary>
		/// Window_PreviewKeyDown checks keyboard focus on this element before running a
		/// command-binding gesture, so it has to be assigned before such a gesture can match.
		/// </summary>
		public IInputElement		InputElement;
		/// <summary>
		/// LoadWindowSettings sets this when it runs before the window has loaded, and OnLoaded
		/// applies it.
		/// </summary>
		public WindowState		LoadedWindowState;

		public void AddMenu(Menu menu)
		{
			_MenuContainer.Children.Add(menu);
		}

		/// <summary>
		/// The XAML file must have a Menu as its root. If the root is any other type, nothing is
		/// added and null is returned. The menu's DataContext is this window, so its bindings
		/// resolve against this window.
		/// </summary>
		public Menu AddMenu(string filePath)
		{
			using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				Menu newMenu = System.Windows.Markup.XamlReader.Load(stream, new ParserContext()) as Menu;
				if (newMenu != null)
				{
					newMenu.DataContext = this;
					this.AddMenu(newMenu);
				}
				return newMenu;
			}
		}

		public void RegisterDockWindow(HHDock.DockWindow w, eDockSide side)
		{
			m_RegisteredDockWindows.Add(w);
			this.m_DockingManager.DockWindow(w, side);
		}

		/// <summary>
		/// No editor is given here, so both close handlers test m_Editor for null first.
		/// </summary>
		public FloatingEditor(string editorName) { 
			m_EditorName = editorName;
			m_RegisteredDockWindows = new List<HHDock.DockWindow>();
			InitializeComponent();
			Closed += (param0, param1) =>
			{
				if (this.m_Editor != null)
				{
					this.m_Editor.OnClosed();
				}
			};
			Closing += (sender, e) =>
			{
				if (this.m_Editor != null && !this.m_Editor.OnClosing())
					e.Cancel = true;
			};
			DataContext = this;
			PreviewKeyDown += Window_PreviewKeyDown;
			Loaded += OnLoaded;
		}

		/// <summary>
		/// m_Editor is used without a null test in both close handlers. Its content is docked in
		/// the centre, which needs _DockSite from the XAML and so must come after
		/// InitializeComponent.
		/// </summary>
		public FloatingEditor(DockableEditor ed, string editorName)
		{
			m_EditorName = editorName;
			m_RegisteredDockWindows = new List<HHDock.DockWindow>();
			m_Editor = ed;
			InitializeComponent();
			Closed += (param0, param1) =>
			{
				m_Editor.OnClosed();
			};
			// When the editor's OnClosing returns false, the window stays open.
			Closing += (sender, e) =>
			{
				if (!m_Editor.OnClosing())
					e.Cancel = true;
			};
			DataContext = this;
			RegisterDockWindow(m_Editor.m_Content, eDockSide.Center);
			PreviewKeyDown += Window_PreviewKeyDown;
			Loaded += OnLoaded;
		}

		/// <summary>
		/// Must run after construction with an editor. Once shown, the content can float but cannot
		/// be closed.
		/// </summary>
		public void	ShowEditor()
		{
			Show();
			m_Editor.m_Content.CanFloat = true;
			m_Editor.m_Content.CanClose = false;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			WindowState = LoadedWindowState;
		}

		/// <summary>
		/// First pass: any window input binding whose EditorKeyGesture matches runs its command
		/// with 0 as the parameter. Second pass: any RoutedCommand in the command bindings with a
		/// matching gesture runs with this window as target, but only when keyboard focus is inside
		/// InputElement. The event is never marked handled, so the key keeps routing afterwards.
		/// </summary>
		public void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			foreach (InputBinding ib in InputBindings)
			{
				EditorKeyGesture kig = ib.Gesture as EditorKeyGesture;
				if (kig != null)
				{
					if (kig.MatchesF(this, e) && ib.Command != null)
					{
						ib.Command.Execute(0);
					}
				}
			}

			foreach (CommandBinding cb in CommandBindings)
			{
				RoutedCommand RC = cb.Command as RoutedCommand;
				if (RC != null)
				{
					foreach (InputGesture ig in RC.InputGestures)
					{
						EditorKeyGesture kg = ig as EditorKeyGesture;
						if (kg != null)
						{
							if (kg.MatchesF(this, e) && InputElement.IsKeyboardFocusWithin)
							{
								RC.Execute(0, this);
							}
						}
					}
				}
			}
		}



		/// <summary>
		/// With no user info, the path is relative to the working directory; for an editor named
		/// Graph this gives "./Editor/WPF/Graph/".
		/// </summary>
		public string	LocalConfigFolderPath()
		{
			if (Editor.UserInfos != null)
				return Editor.UserInfos.ProjectDataFolder + "/Editor/WPF/" + ConfigFolderName() + "/";
			return "./Editor/WPF/" + ConfigFolderName() + "/";
		}

		public string	EditorConfigFolderPath()
		{
			return AppSettings.ApplicationDirectory + "/Editor/WPF/" + ConfigFolderName() + "/";
		}

		/// <summary>
		/// Both the local and application config paths end in this name, so overriding it moves
		/// both.
		/// </summary>
		public virtual string	ConfigFolderName() { return m_EditorName; }

		/// <summary>
		/// If the dialog is cancelled, the layout is still saved, to the local Layout.xml.
		/// contextName must not be null, because its Length is read.
		/// </summary>
		public void		OnSaveLayout(string contextName)
		{
			string configFile = LocalConfigFolderPath() + "Layout.xml";
            SaveFileDialog fileDialog = new SaveFileDialog();
			fileDialog.RestoreDirectory = true;
			fileDialog.Title = "Save layout" + (contextName.Length != 0 ? " ("+contextName+")" : "");
            fileDialog.Filter = "PopcornFX Editor layout | *.xml";
            fileDialog.FileName = "Layout" + (contextName.Length != 0 ? "_"+contextName : "") + ".xml";
            if (fileDialog.ShowDialog() == true)
                configFile = fileDialog.FileName;
			SaveLayout(configFile);
		}
		/// <summary>
		/// The picked file is copied over the local Layout.xml and then loaded from there, so it
		/// becomes the persistent layout. If the dialog is cancelled, source and destination are
		/// equal, the copy is skipped, and the local layout is simply reloaded.
		/// </summary>
		public void		OnLoadLayout(string contextName)
		{
			string globalConfigFile = LocalConfigFolderPath() + "Layout.xml";
			string configFile = globalConfigFile;
			OpenFileDialog fileDialog = new OpenFileDialog();
			fileDialog.RestoreDirectory = true;
			fileDialog.Title = "Load layout" + (contextName.Length != 0 ? " ("+contextName+")" : "");
            fileDialog.Filter = "PopcornFX Editor layout | *.xml";
            if (fileDialog.ShowDialog() == true)
				configFile = fileDialog.FileName;
			CopyLayout(configFile, globalConfigFile, true);
			LoadLayout(globalConfigFile);
		}

		public void OnResetLayout()
		{
			MessageBoxResult result = MessageBox.Show("Are you sure you want to reset the current layout to the default one?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
			if (result == MessageBoxResult.No)
				return;
			// The application-folder default overwrites the local layout, which is then reloaded.
			string globalConfigFile = EditorConfigFolderPath() + "Layout.xml";
			string configFile = LocalConfigFolderPath() + "Layout.xml";
			CopyLayout(globalConfigFile, configFile, true);
			LoadLayout(configFile);
		}

		public void		LoadLayout()
		{
			// Window bounds are restored before the dock layout.
			string configFile = LocalConfigFolderPath() + "WindowSettings.xml";
			LoadWindowSettings(configFile);
			configFile = LocalConfigFolderPath() + "Layout.xml";
			LoadLayout(configFile);
		}

		public void		SaveLayout()
		{
			string configFile = LocalConfigFolderPath() + "WindowSettings.xml";
			SaveWindowSettings(configFile);
			configFile = LocalConfigFolderPath() + "Layout.xml";
			SaveLayout(configFile);
		}
		/// <summary>
		/// A rectangle counts as visible if it overlaps the working area of at least one screen.
		/// </summary>
		private bool IsVisibleOnAnyScreen(Rectangle rect)
		{
			foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
			{
				if (screen.WorkingArea.IntersectsWith(rect))
				{
					return true;
				}
			}
			return false;
		}

		public void		SaveWindowSettings(string path)
		{
			WindowSettings ws = new WindowSettings();
			try
			{
				ws.WindowSize = new System.Windows.Size(this.Width, this.Height);
				ws.WindowLocation = new System.Windows.Point(this.Left, this.Top);
				// While minimized, the restore bounds are saved instead, provided they are finite,
				// so the next start reopens at the normal size.
				if (this.WindowState == WindowState.Minimized)
				{
					if (!this.RestoreBounds.IsEmpty
						&& !double.IsInfinity(this.RestoreBounds.Width)
						&& !double.IsInfinity(this.RestoreBounds.Height)
						&& !double.IsInfinity(this.RestoreBounds.Left)
						&& !double.IsInfinity(this.RestoreBounds.Top))
					{
						ws.WindowSize = new System.Windows.Size(RestoreBounds.Width, RestoreBounds.Height);
						ws.WindowLocation = new System.Windows.Point(RestoreBounds.Left, RestoreBounds.Top);
					}
				}
				// A minimized state is saved as Normal, so the window never reopens minimized.
				if (WindowState != WindowState.Minimized)
				{
					ws.WindowState = WindowState;
				}
				else
				{
					ws.WindowState = WindowState.Normal;
				}
			}
			catch
			{
				return;
			}
			// Off-screen or undersized bounds cancel the save, which leaves any earlier file
			// unchanged.
			if (!IsVisibleOnAnyScreen(new Rectangle((int)ws.WindowLocation.X, (int)ws.WindowLocation.Y, (int)ws.WindowSize.Width, (int)ws.WindowSize.Height)))
				return;
			if (ws.WindowSize.Width < kMinWindowWidth || ws.WindowSize.Height < kMinWindowHeight)
				return;
            StreamWriter XWriter = null;
			// A missing file gets its directory created and is opened by CreateText. An existing
			// file is overwritten by the StreamWriter below.
			if (!System.IO.File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                XWriter = System.IO.File.CreateText(path);
            }
			try
			{
				if (XWriter == null)
					XWriter = new StreamWriter(path);
				var xs = new XmlSerializer(typeof(WindowSettings));
				xs.Serialize(XWriter, ws);
				XWriter.Close();
			}
			catch
			{
				MessageBox.Show("Can't write \"" + path + "\"", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// The dock site's layout string is written verbatim. Write errors are reported in a
		/// message box rather than thrown.
		/// </summary>
		public void		SaveLayout(string path)
		{
            StreamWriter XWriter = null;
			if (!System.IO.File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                XWriter = System.IO.File.CreateText(path);
            }
			try
			{
				if (XWriter == null)
                    XWriter = new StreamWriter(path);
				string layout = m_DockingManager.Layout;
				XWriter.Write(layout);
				XWriter.Close();
			}
			catch
			{
				MessageBox.Show("Could not save Layout : " + path, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		public void		LoadWindowSettings(string configFile)
		{
			// A missing local file is seeded from the application default. If the default is
			// missing too, the method returns and the window is left unchanged.
			if (!System.IO.File.Exists(configFile))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(configFile));
                    string	globalConfigFile = EditorConfigFolderPath() + "WindowSettings.xml";
					if (!System.IO.File.Exists(globalConfigFile))
						return;
                    System.IO.File.Copy(globalConfigFile, configFile);
                }
                catch(Exception)
                {
                    MessageBox.Show(EditorConfigFolderPath(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

			if (System.IO.File.Exists(configFile))
			{
				try
				{
					TextReader reader = new StreamReader(configFile);
					try
					{
						var serializer = new XmlSerializer(typeof(WindowSettings));
						WindowSettings ws = serializer.Deserialize(reader) as WindowSettings;
						reader.Close();
						// Position is applied only when the saved rectangle is on a screen. Size
						// is applied only when it also meets both minimums.
						if (IsVisibleOnAnyScreen(new Rectangle((int)ws.WindowLocation.X, (int)ws.WindowLocation.Y, (int)ws.WindowSize.Width, (int)ws.WindowSize.Height)))
						{
							Left = ws.WindowLocation.X;
							Top = ws.WindowLocation.Y;
							if (ws.WindowSize.Width >= kMinWindowWidth && ws.WindowSize.Height >= kMinWindowHeight)
							{
								Width = ws.WindowSize.Width;
								Height = ws.WindowSize.Height;
							}
						}
						WindowState actual_ws = ws.WindowState;
						if (actual_ws == WindowState.Minimized)
							actual_ws = WindowState.Normal;
						// Before loading, the state is parked for OnLoaded rather than set
						// directly.
						if (IsLoaded)
							WindowState = actual_ws;
						else
							this.LoadedWindowState = actual_ws;
					}
					catch
					{
						reader.Close();
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Does nothing when both paths are equal or the source is missing. Without forceCopy, the
		/// copy only replaces an existing destination; a missing destination just gets its
		/// directory created. Errors are shown in a message box.
		/// </summary>
		public static void	CopyLayout(string srcLayoutPath, string dstLayoutPath, bool forceCopy = false)
		{
			if (srcLayoutPath == dstLayoutPath)
				return;
			try
			{
				if (System.IO.File.Exists(srcLayoutPath))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(dstLayoutPath));
					if (!forceCopy && !System.IO.File.Exists(dstLayoutPath))
						return;
					System.IO.File.Copy(srcLayoutPath, dstLayoutPath, true);
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Error copying layout", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// A missing local layout is seeded from the application default first.
		/// </summary>
		public void		LoadLayout(string configFile)
		{
			if (!System.IO.File.Exists(configFile))
			{
				string	globalConfigFile = EditorConfigFolderPath() + "Layout.xml";
				CopyLayout(globalConfigFile, configFile, true);
			}

			if (System.IO.File.Exists(configFile))
			{
				try
				{
					string layout = System.IO.File.ReadAllText(configFile);
					// Panels saved as collapsed are forced visible, so every dock window shows
					// after loading.
					layout = layout.Replace("Visibility=\"Collapsed\"", "Visibility=\"Visible\"");
					m_DockingManager.Layout = layout;
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
