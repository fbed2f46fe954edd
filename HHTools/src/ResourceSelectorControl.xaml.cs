/*
 * Shows a resource path property as a clipped path button plus a thumbnail preview, and lets the
 * user pick, drop or reset the path. TrimTextBlock clips text to its parent button by keeping the
 * end of the string behind a "..." prefix. ResourceSelectorControl maps the property's path to a
 * content-browser item through RefreshImgSource, holding that item in cache and listening to its
 * thumbnail and death events. Notifiers from the property and the content browser re-run that
 * refresh, and OnDispose removes the subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;
using System.Linq;

using HHTools.File;
using HHTools.Data;
using HHTools.Resources;
using HHTools.Editors;
using HHTools.Utils;

namespace HHTools
{
	#region Classes
	public class TrimTextBlock : IMultiValueConverter
	{
		/// <summary>
		/// Estimates how much of the front to drop from the proportion of surplus width. Example:
		/// available 60, desired 100 gives ratio 0.4, so a 20-char text starts at index 8 and keeps
		/// its last 12 chars. If that is still too wide, it re-measures and recurses; each pass
		/// drops at least one char, and zero available width yields an empty string.
		/// </summary>
		private static string ClipTextToWidth( TextBlock tb, string text, double availableWidth, double desiredWidth )
		{
			double ratio = 1.0 - availableWidth / desiredWidth;
			int indexBegin = Math.Max( 0, Math.Min( text.Length, ( int )Math.Ceiling( text.Length * ratio ) ) );

			int charCount = text.Length - indexBegin;
			if ( charCount > 0 )
			{
				string partial = text.Substring( indexBegin, charCount );

				tb.Text = partial;
				// An unbounded measure gives the text's natural single-line width, not a width
				// limited by layout.
				tb.Measure( new System.Windows.Size( double.MaxValue, double.MaxValue ) );
				double partialDesiredWidth = tb.DesiredSize.Width;
				if ( partialDesiredWidth > availableWidth )
				{
					partial = ClipTextToWidth( tb, partial, availableWidth, partialDesiredWidth );
				}

				return partial;
			}

			return string.Empty;
		}
		/// <summary>
		/// Sets tb.Text as a side effect and returns it. The text must sit directly inside a
		/// Button, whose width minus 6 is the room available.
		/// </summary>
		public static string ClipTextToWidth( TextBlock tb, string srcText )
		{
			Button btn = tb.Parent as Button;
			double availableWidth = btn.ActualWidth - 6;

			tb.Text = srcText;
			tb.Measure( new System.Windows.Size( double.MaxValue, double.MaxValue ) ); // precompute the text desired size
			double normalTextWidth = tb.DesiredSize.Width;
			if ( normalTextWidth > availableWidth )
			{
				tb.Text = "...";
				tb.Measure( new System.Windows.Size( double.MaxValue, double.MaxValue ) ); // precompute the text desired size
				// The 4 extra units plus the ellipsis width are reserved before the tail is fitted
				// into what remains.
				double otherTextWidth = tb.DesiredSize.Width + 4;
				double availableTextWidth = Math.Max( 0.0, availableWidth - otherTextWidth );

				tb.Text = "..." + ClipTextToWidth( tb, srcText, availableTextWidth, normalTextWidth );
			}

			return tb.Text;
		}
		#region IMultiValueConverter Members
		/// <summary>
		/// Expects exactly two values, the TextBlock then the text; any other count gives null, and
		/// an empty or non-string text gives "".
		/// </summary>
		public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture )
		{
			if ( values.Count() != 2 )
				return null;

			TextBlock tb = ( TextBlock )values[ 0 ];
			if ( values[ 1 ] is string )
			{
				string text = ( string )values[ 1 ];
			
				if ( string.IsNullOrEmpty( text ) )
					return "";

				return ClipTextToWidth( tb, text );
			}

			return "";
		}

		public object[] ConvertBack( object value, Type[] targetTypes, object parameter, CultureInfo culture )
		{
			throw new NotSupportedException();
		}
		#endregion
	}
	#endregion

	public partial class ResourceSelectorControl : ValueEditorBase, IComponentConnector
	{
		static private Type thisType = typeof( ResourceSelectorControl );

		public static readonly DependencyProperty ResourceProperty =
			DependencyProperty.Register( "Resource", typeof( ContentBrowserItem ), thisType );

		/// <summary>
		/// One placeholder item shared by every instance, shown while no registered item matches
		/// the path.
		/// </summary>
		public static ContentBrowserItem DummyRes = new ContentBrowserItem();

		public ContentBrowserItem Resource
		{
			get
			{
				return ( ContentBrowserItem ) GetValue( ResourceProperty );
			}
			set
			{
				SetValue( ResourceProperty, value );
			}
		}

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged( string propertyName )
		{
			if ( PropertyChanged != null )
				PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
		}
		#endregion
		#region Data
		public DelegateCommand<string> ModifyResourcePathCommand;
		public EventHandler SelectResourceHandler;
		private TextBlock _Path;
		#endregion
		#region Defaults
		public override void OnDispose()
		{
			Property.UpdateFromSourceNotifier -= UpdateFromSourceNotifier;

			if ( Resource != null )
			{
				Resource.DeathNotifier -= OnDeathNotifier;
				Resource.UpdateThumbnailNotifier -= OnUpdateThumbnailNotifier;
				// Releases the cache hold taken when this item was attached in RefreshImgSource.
				--Resource.ForceInCache;
			}

			ContentBrowser.Instance.RegisterResourceNotifier -= OnRegisterResourceNotfier;
		}
		private void OnOpenFileLocation( object sender, RoutedEventArgs e )
		{
			var startInfo = new System.Diagnostics.Process();

			string localPath = Property.Value as string;
			// Explorer's /select switch opens the folder with the file highlighted; nothing starts
			// when the virtual path has no physical mapping.
			string physicalPath = EditorBackend.VirtualToPhysical( localPath );
			if ( !string.IsNullOrEmpty( physicalPath ) )
			{
				startInfo.StartInfo.FileName = "explorer.exe";
				startInfo.StartInfo.Arguments = "/select,\"" + System.IO.Path.GetFullPath( physicalPath ) + "\"";

				startInfo.Start();
			}
		}

		public bool _UpdateValuesFromProperty = true;
		public bool _UpdateSource;
		#endregion

		public ResourceSelectorControl()
		{
			DataContext = this;
			InitializeComponent();

			// Moves _CustomPanel out of _Container so it can become this control's Content.
			_Container.Children.Remove( _CustomPanel );
			Content = _CustomPanel;

			Expander.ToggleChanged += OnToggleChanged;
			Expander.CycleState = HHExpander.EToggleCycleState.Normal;

			RefreshImgSource();

			Property.UpdateFromSourceNotifier += UpdateFromSourceNotifier;
		}

		public ResourceSelectorControl( PropertyItem it ) : base( it )
		{
			DataContext = this;
			InitializeComponent();

			ModifyResourcePathCommand = new DelegateCommand<string>( OnModifyResourcePathCommand );

			_Container.Children.Remove( _CustomPanel );
			Content = _CustomPanel;

			Expander.ToggleChanged += OnToggleChanged;
			Expander.CycleState = HHExpander.EToggleCycleState.Normal;

			RefreshImgSource();

			ContentBrowser.Instance.RegisterResourceNotifier += OnRegisterResourceNotfier;
			Property.UpdateFromSourceNotifier += UpdateFromSourceNotifier;
		}

		#region Overrides
		private bool UpdateFromSourceNotifier( object o )
		{
			// Clearing _UpdateValuesFromProperty makes source updates leave the preview and the
			// clipped path untouched. _Path is null until its TextBlock has loaded, and clipping
			// is skipped then.
			if ( _UpdateValuesFromProperty )
			{
				_UpdateSource = false;
				RefreshImgSource();
				if ( _Path != null )
					TrimTextBlock.ClipTextToWidth( _Path, Property.Value as string );
				_UpdateSource = true;
			}

			return true;
		}

		private bool OnRegisterResourceNotfier( ContentBrowserItem it )
		{
			string value = Property.Value as string;
			// Registry keys are lowercase physical paths, so the value is converted the same way
			// before comparing; only the matching item triggers a refresh.
			string fullPath = ( EditorBackend.VirtualToPhysical( value ) ).ToLower();

			if ( it.FullKey == fullPath )
			{
				RefreshImgSource();
			}
			return true;
		}

		private bool OnDeathNotifier( ContentBrowserItem it )
		{
			// After the item dies, this control unsubscribes and clears Resource, and the change
			// event lets bindings drop the dead item.
			it.DeathNotifier -= OnDeathNotifier;
			Resource = null;
			OnPropertyChanged( "Resource" );

			return true;
		}

		private bool OnUpdateThumbnailNotifier( ContentBrowserItem it )
		{
			if ( Resource != null && !Resource.PreviewNotFound )
				Resource.ReloadThumbnailIFN(false);

			// Hidden rather than Collapsed keeps the image's layout space when there is no
			// preview.
			if ( Resource != null && !Resource.PreviewNotFound )
				_CustomPanelIMG.Visibility = Visibility.Visible;
			else
				_CustomPanelIMG.Visibility = Visibility.Hidden;

			OnPropertyChanged( "Resource" );
			return true;
		}

		/// <summary>
		/// Swaps Resource for the registry entry of the current path, keeping notifier
		/// subscriptions and the ForceInCache count paired with the item held. Three outcomes:
		/// registered path gives the registry item; unregistered non-empty path gives a standalone
		/// item with a texture loaded from the path; empty path keeps DummyRes and minimizes the
		/// expander. It always ends by updating thumbnail visibility.
		/// </summary>
		private void RefreshImgSource()
		{
			string value = Property.Value as string;

			// Release the previous item before the placeholder replaces it
			if ( Resource != null && Resource != DummyRes )
			{
				Resource.DeathNotifier -= OnDeathNotifier;
				Resource.UpdateThumbnailNotifier -= OnUpdateThumbnailNotifier;
				--Resource.ForceInCache;
			}

			Resource = DummyRes;

			++Resource.ForceInCache;

			// Lowercased to match the key form of m_RegisteredEntries.
			string fullPath = ( EditorBackend.VirtualToPhysical( value ) ).ToLower();

			if( string.IsNullOrEmpty( value ) )
			{
				Expander.CycleState = HHExpander.EToggleCycleState.Minimized;
			}

			if ( ContentBrowser.Instance.ViewModel.ContentItems.m_RegisteredEntries.ContainsKey( fullPath ) )
			{
				--Resource.ForceInCache;

				// Remove notifiers
				if ( Resource != DummyRes )
				{
					Resource.DeathNotifier -= OnDeathNotifier;
					Resource.UpdateThumbnailNotifier -= OnUpdateThumbnailNotifier;
				}

				// Search for the element in the registry
				Resource = ContentBrowser.Instance.ViewModel.ContentItems.m_RegisteredEntries[ fullPath ];

				// Add notifiers
				if ( Resource != null && Resource != DummyRes )
				{
					Resource.UpdateThumbnailNotifier += OnUpdateThumbnailNotifier;
					Resource.DeathNotifier += OnDeathNotifier;

					++Resource.ForceInCache;
				}
			}
			else if( !string.IsNullOrEmpty( value ) )
			{
				// A standalone item is not in the registry, so it gets no notifiers and no cache
				// hold; a failed image load minimizes the expander.
				Resource = new ContentBrowserItem();
				
				Resource.TextureSource = EditorBackend.GetImageFromPath( value, true );

				if( Resource.TextureSource == null )
				{
					Expander.CycleState = HHExpander.EToggleCycleState.Minimized;
				}
			}

			OnUpdateThumbnailNotifier( Resource );
		}

		private void OnSelectResource( object sender, RoutedEventArgs e )
		{
			string path = ( string ) Property.Value;

			// Property.Attributes carries the allowed path type handed to the dialog.
			Resources.EResourcePathType type = ( Resources.EResourcePathType ) Property.Attributes;

			string result = HHFileDialog.SelectResource( null, path, ModifyResourcePathCommand, type );

			ApplyNewPath( result );
		}

		/// <summary>
		/// A null or empty path stores "" rather than null, so the property always holds a string.
		/// </summary>
		private void ApplyNewPath( string newPath )
		{
			if ( !string.IsNullOrEmpty( newPath ) )
			{
				Property.Value = newPath;
			}
			else
			{
				Property.Value = "";
			}
		}

		private void OnModifyResourcePathCommand( string newPath )
		{
			ApplyNewPath( newPath );
		}
		#endregion
		#region Auto generated 
		public override void FocusFirstElement()
		{
			Keyboard.Focus( Expander.HeaderContent as IInputElement );
		}

		#region Events

		private void OnReset( object sender, RoutedEventArgs e )
		{
			Property.Value = "";
			Resource = null;
			RefreshImgSource();
		}

		private void OnDragOver( object sender, System.Windows.DragEventArgs e )
		{

		}

		/// <summary>
		/// Browser items and file drops are made relative to the startup pack. Example: startup
		/// "d:/game/data" and path "d:/game/data/tex/a.dds" give "tex/a.dds"; the +1 drops the
		/// joining slash. Paths outside the pack are stored whole for browser items.
		/// </summary>
		private void OnDrop( object sender, System.Windows.DragEventArgs e )
		{
			if ( e.Data.GetDataPresent( typeof( ContentBrowserItem ) ) )
			{
				ContentBrowserItem cbi = e.Data.GetData( typeof( ContentBrowserItem ) ) as ContentBrowserItem;

				if ( cbi != null && !cbi.IsDirectory )
				{
					string path = cbi.FullKey.Replace( '\\', '/' );
					string startup = Editor.StartupPack.ToLower().Replace( '\\', '/' ).TrimEnd( '/' );

					if ( path.ToLower().Contains( startup ) )
					{
						path = path.Substring( startup.Length + 1 );
					}

					Property.Value = path;
				}
			}
			else if ( e.Data.GetDataPresent( System.Windows.DataFormats.FileDrop ) )
			{
				string[] files = e.Data.GetData( System.Windows.DataFormats.FileDrop, true ) as string[];

				string startup = Editor.StartupPack.ToLower().Replace( '\\', '/' ).TrimEnd( '/' );

				if ( files != null )
				{
					// Directories and files outside the startup pack are ignored; when several
					// files qualify, each overwrites the value, so the last one wins.
					foreach ( string s in files )
					{
						string lpath = s.Replace( '\\', '/' );
						if ( !System.IO.Directory.Exists( lpath ) )
						{
							if ( lpath.ToLower().Contains( startup ) )
							{
								Property.Value = lpath.Substring( startup.Length + 1 );
							}
						}
					}
				}
			}
		}

		private void OnToggleChanged( object sender, EventArgs e )
		{
			if ( Expander.CycleState == HHExpander.EToggleCycleState.Minimized )
				Content.Visibility = Visibility.Collapsed;
			else
				Content.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Re-clips the path text whenever the button width changes, since the clip depends on
		/// ActualWidth.
		/// </summary>
		private void OnButtonResized( object sender, SizeChangedEventArgs e )
		{
			Button btn = sender as Button;
			TextBlock txt = btn.Content as TextBlock;

			TrimTextBlock.ClipTextToWidth( txt, Property.Value as string );
		}

		private void _TextLoaded( object sender, RoutedEventArgs e )
		{
			// Kept so source updates can re-clip the path text without a resize.
			_Path = sender as TextBlock;
		}
		#endregion
		#endregion
	}
}
