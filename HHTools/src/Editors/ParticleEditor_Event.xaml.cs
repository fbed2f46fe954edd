/*
 * Code-behind for a WPF panel that lists a particle effect's events and lets each event's
 * EventAction link be pointed at a layer of the edited effect, at a particle effect resource
 * picked in a dialog or dropped from the content browser, or cleared. The panel is its own
 * DataContext. ParticlesEffectList supplies the combo box choices and is rebuilt from the effect's
 * LayerGroups links at construction and whenever OnDropDownOpened runs. Selection, clearing and
 * dialog picks all go through HandleNewPath, while drops write the link directly. External effect
 * paths are stored with a "/Spawner" suffix, which OnEventActionUpdated strips for display.
 */
using HHTools.Data;
using HHTools.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.IO;

namespace HHTools.Editors
{
    public partial class ParticleEditor_Event : Grid, INotifyPropertyChanged
    {
        public ParticleEventsList EventList { get; private set; }
        /// <summary>
        /// Its File's ActionManager wraps event deletion in a transaction.
        /// </summary>
        public HHBaseObject BaseObject { get; set; }

        /// <summary>
        /// Handed to the resource dialog in OnSelectResource; its handler ignores the path it
        /// receives.
        /// </summary>
        public DelegateCommand<string> ModifyResourcePathCommand;

        public ObservableCollection<EventParticleEffect> ParticlesEffectList { get; set; }

        /// <summary>
        /// Source of the layer group links that fill ParticlesEffectList.
        /// </summary>
        private ParticleEditor ParticleEditor { get; set; }

        public ParticleEditor_Event(ParticleEventsList evList, ParticleEditor ed, HHBaseObject pDesc)
        {
            this.EventList = evList;
            this.BaseObject = pDesc;
            this.ParticlesEffectList = new ObservableCollection<EventParticleEffect>();
            this.DataContext = this;
            this.ParticleEditor = ed;
            this.ModifyResourcePathCommand = new DelegateCommand<string>(OnModifyResourcePathCommand);

            // Filled before InitializeComponent, so the markup's elements are created against a
            // populated list.
            this.InitParticlesEffectList();

            InitializeComponent();
        }

        private void InitParticlesEffectList()
        {
            var layerArray = this.ParticleEditor.ToolLayers.m_ParticleEffect.BaseObject["LayerGroups"].Value as HHBaseObjectArrayLink;
            this.ParticlesEffectList.Clear();
            // An effect with no layer groups still gets one "{Empty}" entry with FullPath "",
            // matching a cleared action. When layers exist, no empty entry is added.
            if (layerArray.Count == 0)
                ParticlesEffectList.Add(new EventParticleEffect(null, true));
            foreach (HHBaseObjectLink link in layerArray)
                ParticlesEffectList.Add(new EventParticleEffect(link.TargetPath, true));
        }


        public void RefreshFields(HHBaseObject decl)
        {
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnDropDownOpened(object sender, EventArgs e)
        {
            InitParticlesEffectList();
            NotifyPropertyChanged("ParticlesEffectList");
        }


        // Events
        public void OnRemoveEvent(object sender, RoutedEventArgs e)
        {
            var fe = sender as FrameworkElement;
            var decl = fe.Tag as HHBaseObject;
            // The delete runs between creating a global transaction and ending it, so the action
            // manager records it as one named "Delete" step.
            this.BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Delete", "Deleted "+decl.Name);
            decl.Delete();
            this.BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }

        private void OnNewEvent(object sender, RoutedEventArgs e)
        {
            EventList.NewEventCommand.Execute(null);
        }

        private void OnEventActionUpdated(object sender, DataTransferEventArgs args)
        {
            var tb = sender as TextBlock;
            var evAct = tb.Tag as HHBaseObjectLink;
            var path = evAct.TargetPath;
            // Null and empty paths both show as "{None}".
            if (path == "" || path == null)
                tb.Text = "{None}";
            else
                if (path.EndsWith("/Spawner"))
                    tb.Text = path.Substring(0, path.Length - 8);
                else
                    tb.Text = "{Local}/" + Path.GetFileName(path);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var cb = sender as ComboBox;
            var eventAct = cb.Tag as HHBaseObject;
            var particleEventAction = eventAct["EventAction"].Value as HHBaseObjectLink;
            int i = 0;
            // Selects the first entry whose FullPath equals the event's current target, and leaves
            // the selection as it was if none matches. Setting SelectedIndex raises
            // SelectionChanged, but HandleNewPath then sees the same path and writes nothing.
            foreach (var v in this.ParticlesEffectList)
            {
                if (v.FullPath == particleEventAction.TargetPath)
                {
                    cb.SelectedIndex = i;
                    return;
                }
                ++i;
            }
        }

        private void OnItemDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ContentBrowserItem)))
            {
                var b = e.Data.GetData(typeof(ContentBrowserItem)) as ContentBrowserItem;
                // Only particle effect resources may be linked. Every other drag shows no drop
                // effect. The content browser's drags allow Copy or Move, and an effect outside
                // those refuses the drop.
                if (b.ResourceTypeID == HHTools.Resources.EResourceType.ParticleEffect)
                {
                    e.Effects = DragDropEffects.Copy;
                    return;
                }
            }
            e.Effects = DragDropEffects.None;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes a selection leaves the event's link untouched.
            if (e.AddedItems.Count == 0)
                return;
            var particleEffect = e.AddedItems[0] as EventParticleEffect;
            HandleNewPath(sender, particleEffect.FullPath);
        }

        private void HandleNewPath( object sender, string NewPath )
        {
            var fe = sender as FrameworkElement;
            var decl = fe.Tag as HHBaseObject;
            HHBaseObjectLink particleEventAction = decl["EventAction"].Value;
            var val = new HHBaseObjectLink(NewPath);
            // Links are compared by their string form, and only a different target is assigned, so
            // reselecting the current entry causes no write.
            if (!particleEventAction.ToString().Equals(val.ToString()))
            {
                decl["EventAction"].Value = val;
            }
        }

        public void OnCleanEventAction( object sender, RoutedEventArgs e )
        {
            // An empty path clears the action, and OnEventActionUpdated shows it as "{None}".
            HandleNewPath(sender, "" );
        }

        private void OnSelectResource(object sender, RoutedEventArgs e)
        {
            var newPath = File.HHFileDialog.SelectResource(null, "", ModifyResourcePathCommand, HHTools.Resources.EResourcePathType.ParticleEffect);
            // Only .pkfx selections are used, stored as e.g. "Fx/Fire.pkfx/Spawner". Any other
            // result leaves the event unchanged.
            if (newPath.EndsWith(".pkfx"))
            {
                HandleNewPath(sender, newPath +"/Spawner");
            }
        }

        private void OnModifyResourcePathCommand(string newPath)
        {
            // Empty
        }

        void OnItemDrop(object sender, DragEventArgs e)
        {
            // Only a content browser item dropped on an event row's ContentPresenter, whose
            // DataContext is the event's link, is handled.
            if (e.Data.GetDataPresent(typeof(ContentBrowserItem)) && e.Source is ContentPresenter)
            {
                ContentPresenter fe = e.Source as ContentPresenter;
                if (fe.DataContext is HHBaseObjectLink)
                {
                    HHBaseObjectLink link = fe.DataContext as HHBaseObjectLink;
                    var b = e.Data.GetData(typeof(ContentBrowserItem)) as ContentBrowserItem;
                    if (b.ResourceTypeID == HHTools.Resources.EResourceType.ParticleEffect)
                    {
                        // The link's BaseObject is the owning event. Unlike HandleNewPath, this
                        // writes even when the target is unchanged.
                        link.BaseObject["EventAction"].Value = new HHBaseObjectLink(b.VirtualPath + "/Spawner");
                        NotifyPropertyChanged("EventList");

                        // Relies on the item template layout: the ContentPresenter's visual child
                        // is a StackPanel whose second child is a Panel whose second child is the
                        // ComboBox. OnLoaded then re-selects the entry matching the new path.
                        var panel = (System.Windows.Media.VisualTreeHelper.GetChild(fe, 0) as StackPanel).Children[1];
                        var inner = (panel as Panel).Children[1];
                        OnLoaded(inner, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One combo box choice. A null path gives "{Empty}" with FullPath "". A layer keeps its path
    /// and is named "{Local}/" plus its last segment. A non-layer path gains "/Spawner", so
    /// ("Fx/Fire.pkfx", false) gives FullPath "Fx/Fire.pkfx/Spawner" and Name "Fire.pkfx".
    /// </summary>
    public class EventParticleEffect : DependencyObject
    {
        public bool IsLayer { get; set; }
        public string Name { get; set; }
        public string FullPath { get; set; }
        public EventParticleEffect(string path, bool isLayer)
        {
            this.IsLayer = isLayer;
            if ( path == null)
            {
                this.Name = "{Empty}";
                this.FullPath = "";
            }
            else
            {
                if (isLayer)
                {
                    this.FullPath = path;
                    this.Name = "{Local}/" + Path.GetFileName(this.FullPath);
                }else
                {
                    this.FullPath = path + "/Spawner";
                    this.Name = Path.GetFileName(path);

                }
            }
        }   
    }

    /// <summary>
    /// Ten fixed type names, listed from u8 through float4 in this order.
    /// </summary>
    public class TypeList : List<string>
    {
        public TypeList()
        {
            Add("u8");
            Add("i8");
            Add("int");
            Add("int2");
            Add("int3");
            Add("int4");
            Add("float");
            Add("float2");
            Add("float3");
            Add("float4");
        }
    }
}
