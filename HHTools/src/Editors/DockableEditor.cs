/*
 * Wraps editor content in a bordered DockPanel tree and sends showing, titles, menus, toolbars and
 * status bars either to a floating window or to a docked document. The constructor builds the tree
 * _Grid, then m_BorderContainer, then m_Border, then Container. When isFloating is true, it also
 * creates the document content and the floating window, and that window's docking manager becomes
 * m_CurrentDockingManager. Menus, toolbars and status bars are loaded from XAML files, with the
 * editor as their DataContext. Commands are stored by name, so repeated registrations of the same
 * name share one command binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.IO;
using System.Collections.Generic;

using HHDock;

using HHTools.Controls.Timeline;

namespace HHTools.Editors
{
	public class DockableEditor : UserControl
	{
		public bool					m_IsFloating;

		public EditorDocumentContent m_Content;
		DockPanel					_Grid;
		public ToolBarTray			m_Tray;      

		public DockPanel			Container;
		public DockPanel			m_BorderContainer;
		public Border				m_Border;
		public DockSite				m_CurrentDockingManager;
		
		public FloatingEditor		m_FloatingEditor
		{
			get;set;
		}
		

		public DockPanel Root 
		{
			get { return _Grid; }
		}

		public virtual void			OnClosed()
		{
		}

		public virtual bool			OnClosing()
		{
			return true;
		}

		public void Detach()
		{
			if (m_Content != null)
			{
				m_Content.Detach();
			}
		}
		
		public void Show(bool visible)
		{
			if (m_FloatingEditor == null)
			{
				if (m_Content != null)
				{
					m_Content.CanDockAsDocument = true;
					// In docked mode, passing false only sets CanDockAsDocument; the content is
					// not removed from the dock.
					if (visible)
					{
						m_CurrentDockingManager.DockWindow( m_Content, eDockSide.Document );
						m_Content.IsSelected = true;
						m_Content.FocusContent();
					}
				}
			}
			else
			{
				if (visible)
				{
					m_FloatingEditor.ShowEditor();
				}
				else
				{
					m_FloatingEditor.Hide();
				}
			}
		}

		public void SetResolution(Size size)
		{
			m_Border.Width  = size.Width;
			m_Border.Height = size.Height;
		}
		
		public void SetTitle(string title)
		{
			if (m_FloatingEditor == null)
			{
				if (m_Content != null)
				{
					m_Content.Header = title;
				}
			}
			else
			{
				m_FloatingEditor.Title = title;
			}
		}


		public DockableEditor() : this(true, "Unknown")
		{			
		}
		
		public double CurrentTime = 1.0;
		public double OldTime = 1.0;

		private Dictionary<string, HHCommand> m_RegisteredCommands = new Dictionary<string, HHCommand>();

		public DockableEditor(bool isFloating, string editorName)
		{
			m_IsFloating = isFloating;
			if (isFloating)
			{
				m_Content	= new EditorDocumentContent(this);
			}
			
			// m_IsFloating was just copied from isFloating, so both blocks run together. A
			// non-floating editor gets neither content nor window and leaves m_Content and
			// m_FloatingEditor null, which the other methods test before choosing where to put
			// things.
			if (m_IsFloating)
			{
				m_FloatingEditor	= new FloatingEditor(this, editorName);
				m_CurrentDockingManager = m_FloatingEditor.m_DockingManager;
			}
			
			_Grid = new DockPanel();

			Container = new DockPanel();
			Container.Background = new SolidColorBrush(Colors.Transparent);
			// Key presses under Container tunnel through this handler first, so the floating
			// window can act on them before any child sees them.
			Container.PreviewKeyDown  += new KeyEventHandler(Floating_PreviewKeyDown);

			m_BorderContainer = new DockPanel();
			m_Border = new Border();
			m_Border.BorderThickness = new Thickness( 2 );
			m_Border.BorderBrush = new SolidColorBrush( Color.FromRgb( 30, 30, 30 ) );
			m_Border.Child = Container;
			m_BorderContainer.Children.Add(m_Border);
			_Grid.Children.Add(m_BorderContainer);
			
			this.AddChild(_Grid);

			// Lets the editor itself take keyboard focus.
			this.Focusable = true;
		}

		public void Floating_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Keys are forwarded only while the content reports itself floating. They are then
			// marked handled, so the elements under Container never receive them.
			if (m_Content != null && m_Content.IsFloating())
			{
				m_FloatingEditor.Window_PreviewKeyDown(sender, e);
				e.Handled = true;
			}
		}
		
		public virtual void UpdateKey(string oldFilePath, string newFilePath)
		{
		}
		
		/// <summary>
		/// This uses m_Content, so it needs an editor built with isFloating true. The timeline
		/// starts collapsed inside the content's status panel.
		/// </summary>
		public AnimationTracks AddTimeline() 
		{
			TimelineControl c = new TimelineControl();
			c.DataContext = this;
			c.Visibility = Visibility.Collapsed;
			m_Content.m_Status.Children.Add(c);
			return c.m_AnimationTimeline;
		}
		
		/// <summary>
		/// The file's root must be a Menu; otherwise null is returned. The menu is attached only
		/// when a floating window exists, and otherwise the caller gets it unattached.
		/// </summary>
		public Menu AddMenu( string filePath )
		{
			using (FileStream stream = new FileStream( filePath, FileMode.Open, FileAccess.Read ))
			{
				Menu menu = XamlReader.Load(stream, new ParserContext()) as Menu;
				if (menu != null)
				{
					menu.DataContext = this;

					if ( m_FloatingEditor != null )
					{
						m_FloatingEditor.AddMenu(menu);
					}
				}
				return menu;
			}
		}

		public ToolBar AddToolbar( string filePath )
		{
			using (FileStream stream = new FileStream( filePath, FileMode.Open, FileAccess.Read ))
			{
				ToolBar tools = XamlReader.Load(stream, new ParserContext()) as ToolBar;
				if (tools != null)
				{
					tools.DataContext = this;

					if (m_Content != null)
					{
						m_Content.m_Tray.ToolBars.Add(tools);
					}
					else
					{
						if (m_Tray == null)
						{
							m_Tray = new ToolBarTray();
							// Inserting at index 0 keeps m_BorderContainer as the last child,
							// which a DockPanel stretches over the remaining space below the tray.
							// The tray is created once and reused for later toolbars.
							_Grid.Children.Insert(0, m_Tray);
							DockPanel.SetDock(m_Tray, Dock.Top);
						}
						m_Tray.ToolBars.Add(tools);
						m_Tray.Focusable = true;
					}

					ContextMenu m = tools.FindName("_MenuTimeControl") as ContextMenu;
					if (m != null )
					{
						// The context menu receives a copy of the bindings registered so far.
						// Commands registered later are not added to it.
						m.CommandBindings.AddRange(CommandBindings);
					}
				}
				return tools;
			}
		}

		public DockPanel AddStatusBar(string filePath)
		{
			using (FileStream stream = new FileStream( filePath, FileMode.Open, FileAccess.Read ))
			{
				DockPanel panel = XamlReader.Load(stream, new ParserContext()) as DockPanel;
				if (panel != null)
				{
					panel.DataContext = this;
					
					if (m_Content != null)
					{
						m_Content.m_Status.Children.Add(panel);
					}
					else
					{
						// Inserted first, like the toolbar tray, so the border container stays
						// last and fills the space between them.
						_Grid.Children.Insert(0, panel);
						DockPanel.SetDock(panel, Dock.Bottom);
					}
				}
				return panel;
			}
		}
		
		public Dictionary<string, HHCommand> RegisteredCommands 
		{
			get
			{
				return m_RegisteredCommands;
			}
		}
		
		public void OnCanExecuteCommand(object o, CanExecuteRoutedEventArgs e)
		{
			// Every registered command is always executable.
			e.CanExecute = true;
		}
		
		/// <summary>
		/// For example, two calls for "Save" with different elements create one HHCommand. Both
		/// handlers join its single binding, so Executed runs both and CanExecute is hooked twice.
		/// Each element then holds that same binding.
		/// </summary>
		public void RegisterCommand(string commandName, FrameworkElement f, ExecutedRoutedEventHandler h)
		{
			HHCommand c = FindCommandIFP( commandName );
			if (c == null)
			{
				m_RegisteredCommands.Add( commandName, new HHCommand( commandName, typeof(DockableEditor) ) );
				c = FindCommandIFP( commandName );
			}

			if (c != null)
			{
				if (h != null)
				{
					c.CommandBinding.Executed += h;
				}
				c.CommandBinding.CanExecute += new CanExecuteRoutedEventHandler(OnCanExecuteCommand);
				f.CommandBindings.Add(c.CommandBinding);
			}
		}
		
		public HHCommand FindCommandIFP( string commandName )
		{
			if (m_RegisteredCommands.ContainsKey(commandName))
			{
				return m_RegisteredCommands[commandName];
			}
			return null;
		}
	}

}
