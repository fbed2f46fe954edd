/*
 * Part of BaseEditor that holds the selection and timeline playback modes and adds the default
 * menu, toolbar and status bar from XAML files under the application directory.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;

using HHTools.Controls;
using HHTools.Data;
using HHTools.Utils;

namespace HHTools.Editors
{
	public partial class BaseEditor : DockableEditor, IResourceEditor, INotifyPropertyChanged, IDisposable
    {
        private void OnDrop(object o, DragEventArgs args)
        {
        }

        public enum SelectionMode
        {
            SelectionMode_None,
            SelectionMode_Translate,
            SelectionMode_Rotate,
            SelectionMode_Scale
        };

        enum ETimelinePlaybackMode
        {
            Timeline_Pause,
            Timeline_Play,
            Timeline_StepForward,
            Timeline_StepBackward
        }

        /// <summary>
        /// The menu is added only when there is a floating editor, and the toolbar and status bar
        /// only when there is content. Subclasses that add their own toolbar first and then call
        /// this place theirs before the base ones.
        /// </summary>
        public virtual void RegisterTools()
        {
            if (m_FloatingEditor != null)
            {
                AddMenu(AppSettings.ApplicationDirectory + "/Editor/WPF/BaseEditor/Menu.xaml");
            }

            if (m_Content != null)
            {
                AddToolbar(AppSettings.ApplicationDirectory + "/Editor/WPF/BaseEditor/Toolbar.xaml");
                AddStatusBar(AppSettings.ApplicationDirectory + "/Editor/WPF/BaseEditor/StatusBar.xaml");
            }
        }

    }
}
