/*
 * MeshEditor_Animation is the animation panel of the mesh editor and serves as its own
 * DataContext. Dropping an animation from the content browser adds a string pair to the edited
 * resource's PublishedAnims array: String0 holds the file name and String1 the virtual path plus
 * "/Resource". Play, pause and stop keep PlayStateIcon and IsPlaying in step and send the matching
 * named delegate to the native editor asynchronously. Choosing a published entry writes its
 * String0 into the native AnimVirtualName. The properties are plain auto-properties, so bindings
 * see a change only when OnPropertyChanged is called explicitly.
 */
namespace HHTools.Editors
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using HHTools;

    public partial class MeshEditor_Animation : Grid, INotifyPropertyChanged
    {
        public bool IsTick;

        public event PropertyChangedEventHandler PropertyChanged;

        public MeshEditor_Animation(MeshEditor ed)
        {
            // PlayStateIcon is set before InitializeComponent, so the first binding reads
            // "TimeLine_Play" without needing a notification.
            base.DataContext = this;
            this.m_Editor = ed;
            this.PlayStateIcon = "TimeLine_Play";
            this.InitializeComponent();
        }

        private void OnAnimationDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ContentBrowserItem)))
            {
                ContentBrowserItem data = (ContentBrowserItem)e.Data.GetData(typeof(ContentBrowserItem));
                HHBaseObjectArrayLink publishedArray = this.m_Editor.EditableResource["PublishedAnims"].Value;
                // The duplicate check runs before the type check. An item whose VirtualPath plus
                // "/Resource", as the drop stores it, equals any published entry's String1 is
                // refused, whatever its type.
                foreach (HHBaseObjectLink link in publishedArray)
                {
                    if (link.BaseObject["String1"].Value == data.VirtualPath + "/Resource")
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                }
                // Once past the duplicate check, only Animation resources allow Copy; everything
                // else, including data that is not a ContentBrowserItem, shows no drop effect.
                if (data.ResourceTypeID == HHTools.Resources.EResourceType.Animation)
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// The drop checks the resource type again but does not repeat the duplicate check from the
        /// drag-over handler.
        /// </summary>
        private void OnAnimationDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ContentBrowserItem)))
            {
                ContentBrowserItem data = (ContentBrowserItem)e.Data.GetData(typeof(ContentBrowserItem));
                if (data.ResourceTypeID == HHTools.Resources.EResourceType.Animation)
                {
                    HHBaseObjectArrayLink publishedArray = this.m_Editor.EditableResource["PublishedAnims"].Value;
                    HHBaseObjectFile fileLink = this.m_Editor.EditableResource.File;
                    // The pair is created in the edited resource's own file, and String1 uses the
                    // same path-plus-"/Resource" form that the drag-over check compares against.
                    HHBaseObject publication = AsyncBaseObjectResult.WaitingNewBaseObject(fileLink, "CBaseObjectStringPair", null, new Point());
                    publication["String0"].Value = data.FileName;
                    publication["String1"].Value = data.VirtualPath + "/Resource";
                    publishedArray.Add(new HHBaseObjectLink(publication.FullName));
                    this.m_Editor.EditableResource["PublishedAnims"].Value = publishedArray;
                }
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Every click sends "OnPlay", even while already playing, whereas pause sends "OnPause"
        /// only when IsPlaying is true.
        /// </summary>
        private void OnPlay(object sender, RoutedEventArgs e)
        {
            this.PlayStateIcon = "TimeLine_Pause";
            this.OnPropertyChanged("PlayStateIcon");
            this.IsPlaying = true;
            this.m_Editor.NativeEditor.AsyncInvokeDelegate("OnPlay");
        }

        private void OnPause(object sender, RoutedEventArgs e)
        {
            this.PlayStateIcon = "TimeLine_Play";
            this.OnPropertyChanged("PlayStateIcon");
            if (this.IsPlaying)
            {
                this.IsPlaying = false;
                this.m_Editor.NativeEditor.AsyncInvokeDelegate("OnPause");
            }
        }

        /// <summary>
        /// Stop sets the native CurrentAnimCursor to 0 before sending "OnStop", and it leaves
        /// PlayStateIcon as it is.
        /// </summary>
        private void Stop()
        {
            this.IsPlaying = false;
            this.m_Editor.NativeEditor["CurrentAnimCursor"].Value = 0f;
            this.m_Editor.NativeEditor.AsyncInvokeDelegate("OnStop");
        }

        private void OnStop(object sender, RoutedEventArgs e)
        {
            this.Stop();
        }

        private void OpenAnchorWindow(object sender, EventArgs e)
        {
        }

        private void OnLostMouseCaptureEvent(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void OnGotMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        /// <summary>
        /// Only the first added item is used. A pure deselection leaves AnimVirtualName and
        /// IsAnimValid unchanged, and nothing here sets IsAnimValid back to false.
        /// </summary>
        private void OnPublishedAnimsSelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                HHBaseObjectLink link = e.AddedItems[0] as HHBaseObjectLink;
                this.m_Editor.NativeEditor["AnimVirtualName"].Value = link.BaseObject["String0"].Value;
                this.IsAnimValid = true;
                this.OnPropertyChanged("IsAnimValid");
            }
        }

        private void OnPublishedAnimsSelectedItemChanged(object sender, RoutedEventArgs e)
        {

        }

        public MeshEditor m_Editor { get; set; }

        /// <summary>
        /// IsPlaying raises no change notification, so it serves the play and pause logic rather
        /// than bindings.
        /// </summary>
        public bool IsPlaying { get; set; }

        public string Duration { get; set; }

        public bool IsAnimValid { get; set; }

        public string PlayStateIcon { get; set; }
    }
}
