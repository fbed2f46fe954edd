/*
 * A borderless dialog for editing bake options whose properties read and write straight through to
 * the shared project settings, so edits land as soon as bindings push them, not on OK. Enter or OK
 * sets Validate true, and Escape or Cancel sets it false, before closing. While the dialog is
 * open, content browser events stay locked.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.Generic;
using HHTools.Resources;

using Microsoft.CSharp;
using ICSharpCode.AvalonEdit;

namespace HHTools {
	/// <summary>
	/// Interaction logic for BakeSettings.xaml
	/// </summary>
	public partial class BakeSettings : Window, INotifyPropertyChanged {
		// Binding
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propertyName) {
			if( PropertyChanged != null )
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private void m_BorderTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			DragMove();
		}

		#region Resize
		/// <summary>
		/// Each thumb splits its drag delta between the two points passed to
		/// ControlsHelper.ResizeWindow and puts zeros where its edge does not move; the
		/// bottom-right thumb, for instance, passes (0,0) and (dx,dy).
		/// </summary>
		private void m_ThumbSizeTopNWSE_DragDelta(object sender, DragDeltaEventArgs e) {
			ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, e.VerticalChange), new Point(0, 0), this);
		}
		private void m_ThumbSizeTopNS_DragDelta(object sender, DragDeltaEventArgs e) {
			ControlsHelper.ResizeWindow(new Point(0, e.VerticalChange), new Point(0, 0), this);
		}
		private void m_ThumbSizeTopNESW_DragDelta(object sender, DragDeltaEventArgs e) {
			ControlsHelper.ResizeWindow(new Point(0, e.VerticalChange), new Point(e.HorizontalChange, 0), this);
		}
		private void m_ThumbSizeLeftWE_DragDelta(object sender, DragDeltaEventArgs e) {
			ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, 0), new Point(0, 0), this);
		}
		private void m_ThumbSizeRightWE_DragDelta(object sender, DragDeltaEventArgs e) {
			ControlsHelper.ResizeWindow(new Point(0, 0), new Point(e.HorizontalChange, 0), this);
		}
		private void m_ThumbSizeBottomNESW_DragDelta(object sender, DragDeltaEventArgs e) {
			ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, 0), new Point(0, e.VerticalChange), this);
		}
		private void m_ThumbSizeBottomNS_DragDelta(object sender, DragDeltaEventArgs e) {
			ControlsHelper.ResizeWindow(new Point(0, 0), new Point(0, e.VerticalChange), this);
		}
		private void m_ThumbSizeBottomNWSE_DragDelta(object sender, DragDeltaEventArgs e) {
			ControlsHelper.ResizeWindow(new Point(0, 0), new Point(e.HorizontalChange, e.VerticalChange), this);
		}
		#endregion

		/// <summary>
		/// Holds the dialog's outcome: true after Enter or OK, false after Escape or Cancel, so
		/// code can read it once the window closes.
		/// </summary>
		public bool Validate = false;

		public ProjectLocalSettings ProjectLocalSettings {
			get { return Editor.m_ProjectSettings; }
		}

		public List<PlatformSettings> PlatformSettingsList {
			get { return ProjectLocalSettings.GlobalSettings.PlatformSettingsList; }
		}

		public bool SaveOnBake {
			get { return ProjectLocalSettings.SaveOnBake; }
			set { ProjectLocalSettings.SaveOnBake = value; }
		}

		/// <summary>
		/// While BakeAll is true the platform list is disabled; the null check covers binding
		/// writes made before the list exists.
		/// </summary>
		public bool BakeAll {
			get { return ProjectLocalSettings.BakeAll; }
			set {
				ProjectLocalSettings.BakeAll = value;
				if( _PlatformSettingsList != null )
					_PlatformSettingsList.IsEnabled = !value;
			}
		}

		public bool BakeDependencies {
			get { return ProjectLocalSettings.BakeDependencies; }
			set { ProjectLocalSettings.BakeDependencies = value; }
		}

		public bool ForceFullBake {
			get { return ProjectLocalSettings.ForceFullBake; }
			set { ProjectLocalSettings.ForceFullBake = value; }
		}

		/// <summary>
		/// DataContext is set before InitializeComponent so bindings resolve against this window as
		/// they are built; the BakeAll check comes after because _PlatformSettingsList exists only
		/// once the markup has loaded.
		/// </summary>
		public BakeSettings() {
			DataContext = this;
			InitializeComponent();

			if(ProjectLocalSettings.BakeAll && _PlatformSettingsList != null )
				_PlatformSettingsList.IsEnabled = false;
		}

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
			// Centres the window in the primary screen's working area: with Left 0, a width of
			// 1920 and a window 800 wide, Left = 0 + (1920 - 800) / 2 = 560.
			Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left + ( System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width ) / 2;
			Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top + ( System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - this.Height ) / 2;
			// The lock lasts while the dialog is open; OnClosed releases it.
			ContentBrowserViewModel.ViewModel.EventLocked = true;
			_OKBT.Focus();
			Activate();
        }

		private void OnKeyDown(object sender, KeyEventArgs e) {
			// Every key is marked handled, not just Enter and Escape.
			e.Handled = true;
			if( e.Key == Key.Return )
				OnOk(sender, e);
			else if( e.Key == Key.Escape )
				OnCancel(sender, e);
		}
		
		/// <summary>
		/// Does the same as OnKeyDown for the list, but leaves the key unhandled.
		/// </summary>
		private void OnEnterInList(object sender, KeyEventArgs e) {
			if( e.Key == Key.Return ) {
				Validate = true;
				Close();
			}
			else if( e.Key == Key.Escape ) {
				Validate = false;
				Close();
			}
		}
		
		private void OnOk(object sender, RoutedEventArgs e) {
			Validate = true;
			e.Handled = true;
			Close();
		}

		private void OnCancel(object sender, RoutedEventArgs e) {
			Validate = false;
			e.Handled = true;
			Close();
		}

		
        private void OnClosed(object sender, EventArgs e)
        {
			// The unlock is queued on the UI dispatcher rather than run inline.
			DispatcherHelper.UIThread.BeginInvoke(new Action(delegate
			{
				ContentBrowserViewModel.ViewModel.EventLocked = false;
			} ));
        }
	}
}
