/*
 * A window that picks the camera an editor object is bound to: selecting a name binds that camera,
 * and another button restores the default camera.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using HHTools.Resources;
using System.Dynamic;
using ICSharpCode.AvalonEdit.Highlighting;

using Ionic.Zip;


using ICSharpCode.AvalonEdit.CodeCompletion;

using Ookii.Dialogs.Wpf;

using HHTools;
using Microsoft.CSharp;
using ICSharpCode.AvalonEdit;
using System.Runtime.InteropServices;
using HHDock;

namespace HHTools.Editors {
	/// <summary>
	/// Interaction logic for CameraSettings.xaml
	/// </summary>
    public partial class CameraSettings : Window {
		/// <summary>
		/// CameraList starts empty before InitializeComponent so its binding never sees null.
		/// </summary>
		public CameraSettings(HHBaseObject ed) {
			Editor = ed;
			CameraList = new List<string>();
			DataContext = this;
			InitializeComponent();
		}

		public List<string> CameraList { get; set;}
		public bool IsLightsIgnored { get; set;}

		#region Editor
		/// <summary>
		/// Typed dynamic, so BindCamera and BindDefaultCamera are looked up at run time.
		/// </summary>
		public dynamic Editor { get; set; }
		#endregion
		
		private void OnCameraChanged(object sender, SelectionChangedEventArgs e)
        {
			if( e.AddedItems.Count > 0 )
			{
				string linkedName = e.AddedItems[0] as String;
				// Only the first newly selected name is used; it is passed as a pointer to an
				// unmanaged ANSI copy of the string.
				Editor.BindCamera(Marshal.StringToHGlobalAnsi(linkedName));
			}
        }

        private void OnBindDefaultCamera(object sender, RoutedEventArgs e)
        {
			Editor.BindDefaultCamera();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
			Close();
        }
	}
}
