/*
 * Code-behind for the model editor's animation panel. It binds to itself, sends play, pause and
 * stop to the native editor as asynchronous named delegates, and manages the editable resource's
 * PublishedAnims list. Dragging a content browser item over the panel allows a copy only for
 * animation resources whose virtual path is not already published. Dropping one adds a new
 * string-pair object to the resource's file and links it into that list. Selecting a published
 * entry writes its stored file name to the native editor's AnimVirtualName and marks the animation
 * valid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;


namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for ModelEditorTools_Animation.xaml
    /// </summary>
    public partial class ModelEditorTools_Animation : UserControl, INotifyPropertyChanged
    {
        public ModelEditor m_Editor { get; set; }
        public bool IsTick = false;
        public bool IsPlaying { get; set; }

        public string Duration { get; set; }
        public bool IsAnimValid { get; set; }
        public string PlayStateIcon { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property. The handler is copied to a local first,
        /// so an unsubscribe between the null check and the call cannot leave a null delegate to
        /// invoke.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
                h(this, new PropertyChangedEventArgs(propertyName));
        }

        public ModelEditorTools_Animation(ModelEditor ed)
        {
            // The control is its own DataContext so the XAML binds to these properties.
            // PlayStateIcon is set before InitializeComponent, so the first bindings read the play
            // glyph without a notification.
            this.DataContext = this;
            m_Editor = ed;
            PlayStateIcon = "TimeLine_Play";
            this.InitializeComponent();

        }

        private void OnPublishedAnimsSelectedItemChanged(object sender, RoutedEventArgs e)
        {
        }

        private void OnPlay(object sender, RoutedEventArgs e)
        {
            // Only the icon change is announced; IsPlaying changes without a notification, so
            // bindings to it do not refresh.
            PlayStateIcon = "TimeLine_Pause";
            OnPropertyChanged("PlayStateIcon");


            IsPlaying = true;
            m_Editor.NativeEditor.AsyncInvokeDelegate("OnPlay");
        }

        private void OnPause(object sender, RoutedEventArgs e)
        {
            // The icon is reset before the IsPlaying check, so pausing while stopped still shows
            // the play glyph but sends nothing to the native editor.
            PlayStateIcon = "TimeLine_Play";
            OnPropertyChanged("PlayStateIcon");

            if (IsPlaying == false) return;

            IsPlaying = false;

            m_Editor.NativeEditor.AsyncInvokeDelegate("OnPause");
        }

        private void Stop()
        {
            IsPlaying = false;
            // The cursor is rewound to zero before the stop delegate is queued.
            m_Editor.NativeEditor["CurrentAnimCursor"].Value = 0.0f;
            m_Editor.NativeEditor.AsyncInvokeDelegate("OnStop");
        }

        private void OnStop(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        private void OpenAnchorWindow(object sender, EventArgs e)
        {
                    
        }

        private void OnLostMouseCaptureEvent(object sender, MouseEventArgs e)
        {
        }

        private void OnGotMouseCapture(object sender, MouseEventArgs e)
        {
        }

        private void OnPublishedAnimsSelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only the first newly selected item is used. Its String0 holds the file name that
                // OnAnimationDrop stored.
                HHBaseObjectLink objectLink = e.AddedItems[0] as HHBaseObjectLink;

                m_Editor.NativeEditor["AnimVirtualName"].Value = objectLink.BaseObject["String0"].Value;

                // Nothing in this class sets IsAnimValid back to false, so it stays true after the
                // first selection.
                IsAnimValid = true;
                OnPropertyChanged("IsAnimValid");

            }
        }

        private void OnAnimationDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ContentBrowserItem)) == true)
            {
                ContentBrowserItem item = e.Data.GetData(typeof(ContentBrowserItem)) as ContentBrowserItem;

                List<HHBaseObjectLink> publishedAnims = m_Editor.EditableResource["PublishedAnims"].Value;

                foreach (HHBaseObjectLink obj in publishedAnims)
                {
                    // String1 holds the virtual path with "/Resource" appended, as OnAnimationDrop
                    // writes it. For an item at Anims/Walk the key compared is
                    // Anims/Walk/Resource.
                    if (obj.BaseObject["String1"].Value == item.VirtualPath + "/Resource")
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                }

                if (item.ResourceTypeID == HHTools.Resources.EResourceType.Animation)
                {
                    e.Effects = DragDropEffects.Copy;
                    return;
                }
                
            }
            // Reached when the data is not a content browser item, or when it is one but not an
            // animation resource.
            e.Effects = DragDropEffects.None;
        }

        private void OnAnimationDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ContentBrowserItem)) == true)
            {
                ContentBrowserItem item = e.Data.GetData(typeof(ContentBrowserItem)) as ContentBrowserItem;

                if (item.ResourceTypeID == HHTools.Resources.EResourceType.Animation)
                {
                    List<HHBaseObjectLink> publishedAnims = m_Editor.EditableResource["PublishedAnims"].Value;
                    HHBaseObjectFile file = m_Editor.EditableResource.File;

                    // Each published animation is a CBaseObjectStringPair: String0 is the display
                    // file name and String1 is the lookup key that OnAnimationDragOver checks.
                    HHBaseObject newObject = file.NewObject(file, "CBaseObjectStringPair", new Point(0, 0));
                    newObject["String0"].Value = item.FileName;
                    newObject["String1"].Value = item.VirtualPath + "/Resource";
                    publishedAnims.Add(new HHBaseObjectLink(newObject.FullName));

                    // The list is assigned back through the property so its setter runs after the
                    // in-place Add.
                    m_Editor.EditableResource["PublishedAnims"].Value = publishedAnims;
                }

            }
        }
    }
}
