using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using HHTools.BaseObjects;
using HHTools.Helper;

namespace HHTools.Editors
{
	/// <summary>
	/// Core of the editors of a resource: the native editor object ("EDITOR" in the resource's file)
	/// and the edited "Resource" object, the undo history, the native view, the commands and the
	/// window's title.
	/// </summary>
	public partial class BaseEditor : DockableEditor, IResourceEditor, INotifyPropertyChanged, IDisposable
	{
		public HHBaseObject NativeEditor { get; private set; }
		public HHBaseObject EditableResource { get; set; }
		public string ResourcePath { get; set; }
		public bool IsGameLoaded { get; private set; }
		public HHActions.ActionManager ActionManager { get; private set; }
		public List<string> m_OpenedFileList = new List<string>();
		public long LastTicks;
		// Time since the last save; reset when saving.
		protected long m_ElapsedTimeBeforeLastSave;
		protected UIElement _Context;

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// e is the native editor object; its file is the edited resource. An embedded
		/// (non-floating) editor shares the undo history its file already has.
		/// </summary>
		public BaseEditor(HHBaseObject e, bool floating, string editorName) : base(floating, editorName)
		{
			NativeEditor = e;
			ResourcePath = e.File.Path;
			m_OpenedFileList.Add(ResourcePath);

			AsyncBaseObjectResult resource = new AsyncBaseObjectResult();
			HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(ResourcePath + "/Resource", resource);
			EditableResource = resource.GetObject();

			ActionManager = floating ? new HHActions.ActionManager() : e.File.ActionManager;
			if (floating)
				RegisterActionManager();

			// The native view fills the container; input on the container goes to the native editor.
			_Context = new RenderingContext(e);
			Container.Children.Add(_Context);
			Container.Focusable = true;
			Container.GotKeyboardFocus += OnGotFocus;
			Container.LostKeyboardFocus += OnLostFocus;
			Container.KeyDown += OnKeyDown;
			Container.KeyUp += OnKeyUp;
			Container.PreviewMouseDown += OnPreviewMouseDown;
			Container.PreviewMouseUp += OnPreviewMouseUp;
			Container.PreviewMouseWheel += OnPreviewMouseWheel;
			Container.MouseEnter += OnMouseEnter;
			Container.MouseLeave += OnMouseLeave;
			Container.DragOver += OnDragOver;
			Container.Drop += OnDrop;
			m_BorderContainer.SizeChanged += _SizeChanged;
			Loaded += (s, a) => OnLoaded();

			// Commands bind to the floating window (which forwards their shortcuts while the
			// container has focus), otherwise to the container. They are registered before the
			// tools, whose menus and toolbars bind RegisteredCommands when loaded.
			if (m_FloatingEditor != null)
			{
				RegisterCommands(m_FloatingEditor);
				m_FloatingEditor.InputElement = Container;
			}
			else
				RegisterCommands(Container);

			RegisterTools();
			if (m_FloatingEditor != null)
				m_FloatingEditor.LoadLayout();
			UpdateTitlebar();
		}

		public virtual string EditorTitle()
		{
			return "Editor";
		}

		public void UpdateTitlebar()
		{
			SetTitle(EditorTitle() + " - " + ResourcePath + (NativeEditor.File.IsModified ? " *" : ""));
		}

		public virtual void RegisterCommands(FrameworkElement ctrl)
		{
			RegisterCommand("Save", ctrl, OnSave);
			RegisterCommand("Undo", ctrl, OnUndo);
			RegisterCommand("Redo", ctrl, OnRedo);
			RegisterCommand("ShowPreferences", ctrl, OnShowPreferences);
			RegisterCommand("ShowDebug", ctrl, OnChangeModeShowDebug);
			RegisterCommand("FullScreen", ctrl, OnChangeModeFullScreen);
			RegisterCommand("GrabInput", ctrl, OnChangeGrabInput);
			RegisterCommand("RenderFill", ctrl, OnChangeModeRenderFill);
			RegisterCommand("RenderFillReverse", ctrl, OnChangeModeRenderFillReverse);
			RegisterCommand("DebugBuffer", ctrl, OnChangeModeDebugBuffer);
			RegisterCommand("DebugBufferReverse", ctrl, OnChangeModeDebugBufferReverse);
			RegisterCommand("DebugPanel", ctrl, OnChangeModeDebugPanel);
			RegisterCommand("DebugPanelReverse", ctrl, OnChangeModeDebugPanelReverse);
			RegisterCommand("FrameLimiter", ctrl, OnChangeModeFrameLimiter);
			RegisterCommand("FrameLimiterReverse", ctrl, OnChangeModeFrameLimiterReverse);
			RegisterCommand("Playback", ctrl, OnChangeModePlayback);
			RegisterCommand("PlaybackReverse", ctrl, OnChangeModePlaybackReverse);
			RegisterCommand("CenterView", ctrl, OnCenterView);
			RegisterCommand("ResetView", ctrl, OnResetView);
			RegisterCommand("SnapCamera_Right", ctrl, OnSnapCamera_Right);
			RegisterCommand("SnapCamera_Left", ctrl, OnSnapCamera_Left);
			RegisterCommand("SnapCamera_Top", ctrl, OnSnapCamera_Top);
			RegisterCommand("SnapCamera_Bottom", ctrl, OnSnapCamera_Bottom);
			RegisterCommand("SnapCamera_Front", ctrl, OnSnapCamera_Front);
			RegisterCommand("SnapCamera_Back", ctrl, OnSnapCamera_Back);
			RegisterCommand("IncreaseMoveSpeed", ctrl, OnIncreaseMoveSpeedCoeff);
			RegisterCommand("DecreaseMoveSpeed", ctrl, OnDecreaseMoveSpeedCoeff);
			RegisterCommand("None", ctrl, OnChangeModeNone);
			RegisterCommand("Translate", ctrl, OnChangeModeTranslate);
			RegisterCommand("Rotate", ctrl, OnChangeModeRotate);
			RegisterCommand("Scale", ctrl, OnChangeModeScale);
			RegisterCommand("CreateThumbnail", ctrl, OnCreateThumbnail);
			RegisterCommand("CaptureViewCoordinates", ctrl, OnCaptureViewCoordinates);
			RegisterCommand("Resolution", ctrl, OnResolutionChanged);
			RegisterCommand("CaptureSettings", ctrl, OnShowCaptureSettings);
		}

		public virtual void OnSave(object s, ExecutedRoutedEventArgs e)
		{
			NativeEditor.File.SaveFile("", false, false);
			m_ElapsedTimeBeforeLastSave = 0;
			UpdateTitlebar();
		}

		/// <summary>The editor's files record their undoable changes in this editor's history.</summary>
		public virtual void RegisterActionManager()
		{
			NativeEditor.File.ActionManager = ActionManager;
			ActionManager.ReadyToRecord();
		}

		public virtual void UnregisterActionManager()
		{
			NativeEditor.File.ActionManager = null;
		}

		public virtual void OnLoaded()
		{
		}

		/// <summary>Run on the UI thread once the native side has loaded the editor.</summary>
		public virtual void OnGameLoaded()
		{
			IsGameLoaded = true;
			RefreshFrameLimiter();
		}

		public virtual void OnProcessRenameFile(string oldFilePath, string newFilePath)
		{
		}

		/// <summary>Called on each update of the editor's updatable module.</summary>
		public virtual void UpdateLayoutIFN()
		{
			UpdateTitlebar();
		}

		/// <summary>Receives the native build events addressed to this editor.</summary>
		public virtual void SendEvent(CustomUIDispatcher.SEventDeclaration decl)
		{
		}

		/// <summary>Takes the limiter's name from the configured maximum frame rate.</summary>
		public void RefreshFrameLimiter()
		{
			float maxFPS = ModuleConfigManager.ModulesConfig["Core"]["MaxFPS"].Value;
			OnSetFrameLimiter(maxFPS == 60.0f ? "FrameLimiter_60" : maxFPS == 30.0f ? "FrameLimiter_30" : maxFPS == 15.0f ? "FrameLimiter_15" : "FrameLimiter_Infinity");
		}

		public void SetFocusVisual(bool focused)
		{
			m_Border.BorderBrush = new SolidColorBrush(focused ? Color.FromRgb(255, 160, 0) : Color.FromRgb(30, 30, 30));
		}

		public override void OnClosed()
		{
			if (m_FloatingEditor != null)
				m_FloatingEditor.SaveLayout();
			string key = AbstractEditorManager.m_RegisteredEditors.FirstOrDefault(kv => kv.Value == this).Key;
			if (key != null)
				AbstractEditorManager.UnregisterEditor(key);
			Dispose();
		}

		protected virtual void OnDispose()
		{
		}

		public void Dispose()
		{
			OnDispose();
			if (m_IsFloating)
				UnregisterActionManager();
		}
	}
}
