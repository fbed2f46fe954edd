/*
 * Builds the four docks of the atlas editor: the image list, the rectangle list with its grid cut,
 * rename and corner fields, the settings panel and the atlas view. Every edit made from a dock
 * goes through DockParts.Record, which gives an action to the shared ActionManager and marks the
 * project as unsaved. The two list boxes are handed to ProjectInfos, and their selection is
 * written into SelectedImageId and SelectedRectangleId. The atlas view rebuilds itself from
 * ProjectInfos whenever ProjectInfos or SoftwareSettings raises a property change, or the global
 * rectangle list changes.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using HHDock;
using HHTools.Editors;

namespace AtlasBuilder
{
    /// <summary>
    /// Builds the small button rows of the docks.
    /// </summary>
    static class DockParts
    {
        public static void AddButton(Panel bar, string text, RoutedEventHandler onClick)
        {
            Button button = new Button { Content = text, Margin = new Thickness(2) };
            button.Click += onClick;
            bar.Children.Add(button);
        }

        /// <summary>
        /// Every dock edit ends here, so a recorded action always clears ModifsSaved as well.
        /// </summary>
        public static void Record(HHActions.AbstractAction action)
        {
            SoftwareSettings.Instance.ActionManager.RecordAction(action);
            SoftwareSettings.Instance.ModifsSaved = false;
        }
    }

    /// <summary>
    /// The loaded images: remove, reorder, clear their rectangles, export their sub-images.
    /// </summary>
    public class ImagesDock : DockWindow
    {
        /// <summary>
        /// The list is bound straight to LoadedImages, so a SelectedIndex here is also an index
        /// into LoadedImages, and ImageInfos.ImageName gives the text of each entry.
        /// </summary>
        private ListBox _List = new ListBox { DisplayMemberPath = "ImageName" };

        public ImagesDock()
        {
            Name = "_Images";
            Header = "Images";
            _List.ItemsSource = ProjectInfos.Instance.LoadedImages;
            // The index is written only when it differs, so an index that is already in place is
            // not set again.
            _List.SelectionChanged += (s, e) => { if (ProjectInfos.Instance.SelectedImageId != _List.SelectedIndex) ProjectInfos.Instance.SelectedImageId = _List.SelectedIndex; };
            ProjectInfos.Instance.ImageListBox = _List;

            WrapPanel bar = new WrapPanel();
            // SelectedIndex is -1 when nothing is selected, so the button then does nothing.
            DockParts.AddButton(bar, "Remove", (s, e) => { if (_List.SelectedIndex >= 0) DockParts.Record(new ActionRemoveImage(_List.SelectedIndex)); });
            DockParts.AddButton(bar, "Up", (s, e) => Move(-1));
            DockParts.AddButton(bar, "Down", (s, e) => Move(1));
            DockParts.AddButton(bar, "Clear rectangles", (s, e) => { if (_List.SelectedItem != null) DockParts.Record(new ActionClearRectangles((ImageInfos)_List.SelectedItem)); });
            DockParts.AddButton(bar, "Export sub-images", (s, e) => { if (_List.SelectedIndex >= 0) new ExportSubImages().ShowDialog(); });

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            panel.Children.Add(bar);
            panel.Children.Add(_List);
            Content = panel;
        }

        // The image is moved here; the recorded action skips its first Execute and undoes the move.
        private void Move(int offset)
        {
            // The move must stay inside the list. With three images, Down on index 2 gives 3,
            // which equals Count and is refused, and Up on index 0 gives -1, which is also
            // refused.
            int oldIndex = _List.SelectedIndex;
            int newIndex = oldIndex + offset;
            if (oldIndex < 0 || newIndex < 0 || newIndex >= ProjectInfos.Instance.LoadedImages.Count)
                return;
            ProjectInfos.Instance.LoadedImages.Move(oldIndex, newIndex);
            // The packer runs on the order as it stands after the move, and it runs before the
            // action is recorded.
            PackTextures.StandardAlgorithmPack();
            DockParts.Record(new ActionReorderImages(oldIndex, newIndex));
            // The selection follows the moved image to its new index.
            ProjectInfos.Instance.SelectedImageId = newIndex;
        }
    }

    /// <summary>
    /// The rectangles of the selected image: cut into a grid, rename, and the corners of the
    /// selected one.
    /// </summary>
    public class RectanglesDock : DockWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// This dock is registered as SoftwareSettings.InfosPanel. The corner boxes bind to it, and
        /// OnPropertyChanged is public so that a caller can make them read the corners again.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private ListBox _List = new ListBox { DisplayMemberPath = "RectangleName" };
        /// <summary>
        /// These boxes give the grid for Cut as columns by rows, with 2 by 2 as the default.
        /// </summary>
        private TextBox _Columns = new TextBox { Text = "2", Width = 30 };
        private TextBox _Rows = new TextBox { Text = "2", Width = 30 };

        public RectanglesDock()
        {
            Name = "_Rectangles";
            Header = "Rectangles";
            // The list follows ProjectInfos.SelectedImageRectangles through a binding, so changing
            // the selected image swaps its contents.
            _List.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SelectedImageRectangles") { Source = ProjectInfos.Instance });
            _List.SelectionChanged += (s, e) => { if (ProjectInfos.Instance.SelectedRectangleId != _List.SelectedIndex) ProjectInfos.Instance.SelectedRectangleId = _List.SelectedIndex; };
            ProjectInfos.Instance.RectangleListBox = _List;
            SoftwareSettings.Instance.InfosPanel = this;

            WrapPanel bar = new WrapPanel();
            bar.Children.Add(_Columns);
            bar.Children.Add(new TextBlock { Text = "x", Margin = new Thickness(2) });
            bar.Children.Add(_Rows);
            DockParts.AddButton(bar, "Cut", OnCut);
            DockParts.AddButton(bar, "Rename", (s, e) => { if (Selected != null) new RenameInput(Selected).ShowDialog(); });

            StackPanel corners = new StackPanel { DataContext = this };
            // Each box binds two-way to one of the corner properties below. A TextBox writes back
            // when it loses focus, and text that does not convert to a float never reaches the
            // setter.
            foreach (string name in new[] { "RectangleTopLeftX", "RectangleTopLeftY", "RectangleBottomRightX", "RectangleBottomRightY" })
            {
                TextBox box = new TextBox();
                box.SetBinding(TextBox.TextProperty, new Binding(name));
                // "Rectangle" has nine characters, so "RectangleTopLeftX" gets the label
                // "TopLeftX".
                corners.Children.Add(new TextBlock { Text = name.Substring(9) });
                corners.Children.Add(box);
            }

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            DockPanel.SetDock(corners, Dock.Bottom);
            panel.Children.Add(bar);
            panel.Children.Add(corners);
            // A DockPanel stretches its last child, so the list is added last to take the space
            // between the bar and the corner fields.
            panel.Children.Add(_List);
            Content = panel;
        }

        private EditableRect Selected
        {
            get
            {
                var rects = ProjectInfos.Instance.SelectedImageRectangles;
                int id = ProjectInfos.Instance.SelectedRectangleId;
                // Null when no image is selected, when the index is -1, or when it is past the end
                // of the list.
                return (rects != null && id >= 0 && id < rects.Count) ? rects[id] : null;
            }
        }

        private void OnCut(object sender, RoutedEventArgs e)
        {
            int cols, rows;
            // Both boxes must hold integers, and a 0 in either one means nothing is recorded.
            if (Selected != null && int.TryParse(_Columns.Text, out cols) && int.TryParse(_Rows.Text, out rows) && cols != 0 && rows != 0)
                DockParts.Record(new ActionCut(Selected, cols, rows));
        }

        // Each corner field moves one side of the selected rectangle, as one undoable action.
        private float GetCorner(bool bottomRight, bool y)
        {
            // With no rectangle selected, every corner field reads 0.
            if (Selected == null)
                return 0;
            Vector2f corner = bottomRight ? Selected.BottomRight : Selected.TopLeft;
            return y ? corner.Y : corner.X;
        }

        private void SetCorner(bool bottomRight, bool y, float value)
        {
            EditableRect rect = Selected;
            if (rect == null)
                return;
            // Vector2f is a class, so copies are edited instead of the rectangle's own corners.
            // The rectangle stays as it was, and the action receives its current corners as the
            // old values and the edited copies as the new ones.
            Vector2f topLeft = new Vector2f(rect.TopLeft), bottomRightNew = new Vector2f(rect.BottomRight);
            Vector2f corner = bottomRight ? bottomRightNew : topLeft;
            // Kept inside the image, as a dragged corner is.
            value = System.Math.Max(0, System.Math.Min(y ? rect.FatherImage.Height : rect.FatherImage.Width, value));
            if (y) corner.Y = value; else corner.X = value;
            DockParts.Record(new ActionTransformRectangle(new Vector2f(rect.TopLeft), topLeft, new Vector2f(rect.BottomRight), bottomRightNew, rect));
        }

        public float RectangleTopLeftX { get { return GetCorner(false, false); } set { SetCorner(false, false, value); } }
        public float RectangleTopLeftY { get { return GetCorner(false, true); } set { SetCorner(false, true, value); } }
        public float RectangleBottomRightX { get { return GetCorner(true, false); } set { SetCorner(true, false, value); } }
        public float RectangleBottomRightY { get { return GetCorner(true, true); } set { SetCorner(true, true, value); } }
    }

    /// <summary>
    /// The atlas properties, with the packing and overlay switches and the export options.
    /// </summary>
    public class SettingsDock : DockWindow
    {
        public SettingsDock()
        {
            Name = "_Settings";
            Header = "Settings";
            StackPanel panel = new StackPanel { DataContext = SoftwareSettings.Instance };
            panel.Children.Add(new AtlasProperties());
            string[] names = { "AutoResize", "ShowOverlay", "TransparentBackground", "AllowTransparency", "PremultiplyAlpha" };
            for (int i = 0; i < names.Length; i++)
            {
                // The first two are the tool's switches; the others, the project's export options.
                CheckBox box = new CheckBox { Content = names[i] };
                // The two sources have different types, so one of them is cast to object to give
                // the conditional a single type.
                box.SetBinding(CheckBox.IsCheckedProperty, new Binding(names[i]) { Source = i < 2 ? (object)SoftwareSettings.Instance : ProjectInfos.Instance });
                panel.Children.Add(box);
            }
            Content = panel;
        }
    }

    /// <summary>
    /// The atlas as packed, under the tool bar: background, images at their place and, with the
    /// overlay, their rectangles. A click selects a rectangle; dragging moves the selected one's bottom-right
    /// corner, recorded as one action on release.
    /// </summary>
    public class VisualizerDock : DockWindow
    {
        public PanZoomViewer _ZoomViewer = new PanZoomViewer { ClipToBounds = true };
        private Canvas _Atlas = new Canvas { ClipToBounds = true };
        /// <summary>
        /// _Dragged is the rectangle being dragged, and the two corners are copies taken at the
        /// press. They become the "before" values of the action recorded on release.
        /// </summary>
        private EditableRect _Dragged;
        private Vector2f _DragTopLeft, _DragBottomRight;

        public VisualizerDock()
        {
            Name = "_Visualizer";
            Header = "Atlas";
            _ZoomViewer.Content = _Atlas;
            // The whole view takes the wheel (zoom) and the middle button (pan).
            DockPanel panel = new DockPanel { Background = Brushes.Transparent };
            AtlasBuilderToolBar toolBar = new AtlasBuilderToolBar();
            DockPanel.SetDock(toolBar, Dock.Top);
            panel.Children.Add(toolBar);
            panel.Children.Add(_ZoomViewer);
            Content = panel;
            _ZoomViewer.SetControl(this);
            // Registered so that code elsewhere can reach this view through SoftwareSettings.
            SoftwareSettings.Instance.VisualizerPannel = this;
            // Any of these changes rebuilds the whole canvas.
            ProjectInfos.Instance.PropertyChanged += (s, e) => RefreshControls();
            ProjectInfos.Instance.GlobalRectangleList.CollectionChanged += (s, e) => RefreshControls();
            SoftwareSettings.Instance.PropertyChanged += (s, e) => RefreshControls();
            _Atlas.MouseLeftButtonDown += OnMouseDown;
            _Atlas.MouseMove += OnMouseMove;
            _Atlas.MouseLeftButtonUp += OnMouseUp;
        }

        public void RefreshControls()
        {
            ProjectInfos project = ProjectInfos.Instance;
            // Every call removes all children and creates them again from the project. The canvas
            // takes the project's texture size, and a null background colour gives a transparent
            // one.
            _Atlas.Children.Clear();
            _Atlas.Width = project.TextureWidth;
            _Atlas.Height = project.TextureHeight;
            _Atlas.Background = (Brush)project.BackgroundColor ?? Brushes.Transparent;
            foreach (ImageInfos image in project.LoadedImages)
            {
                // Each image sits at its Position, in atlas pixels, and its Source is bound so
                // that channel changes redraw it.
                Image view = new Image { Width = image.Width, Height = image.Height };
                view.SetBinding(Image.SourceProperty, new Binding("Source") { Source = image });
                Canvas.SetLeft(view, image.Position.X);
                Canvas.SetTop(view, image.Position.Y);
                _Atlas.Children.Add(view);
            }
            // With the overlay off, only the images are drawn.
            if (!SoftwareSettings.Instance.ShowOverlay)
                return;
            EditableRect selected = null;
            if (project.SelectedImageRectangles != null && project.SelectedRectangleId >= 0 && project.SelectedRectangleId < project.SelectedImageRectangles.Count)
                selected = project.SelectedImageRectangles[project.SelectedRectangleId];
            foreach (EditableRect rect in project.OrderedGlobalRectangleList)
            {
                // Each frame is placed at the rectangle's absolute corner, and its Tag holds the
                // EditableRect so that a click can find it. The selected rectangle is drawn in
                // orange and the others in lime.
                Rectangle frame = new Rectangle { Width = rect.Size.X, Height = rect.Size.Y, Stroke = rect == selected ? Brushes.Orange : Brushes.Lime, StrokeThickness = 1, Fill = Brushes.Transparent, Tag = rect };
                Canvas.SetLeft(frame, rect.AbsoluteTopLeft.X);
                Canvas.SetTop(frame, rect.AbsoluteTopLeft.Y);
                _Atlas.Children.Add(frame);
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a click on an overlay frame counts. A click on an image or on the background
            // starts nothing.
            Rectangle frame = e.OriginalSource as Rectangle;
            EditableRect rect = frame == null ? null : frame.Tag as EditableRect;
            if (rect == null)
                return;
            int image = ProjectInfos.Instance.LoadedImages.IndexOf(rect.FatherImage);
            // The image is selected first, because the rectangle index that follows refers to that
            // image's SonsRectangles.
            ProjectInfos.Instance.SelectedImageId = image;
            ProjectInfos.Instance.SelectedRectangleId = rect.FatherImage.SonsRectangles.IndexOf(rect);
            _Dragged = rect;
            _DragTopLeft = new Vector2f(rect.TopLeft);
            _DragBottomRight = new Vector2f(rect.BottomRight);
            // While the mouse is captured, moves and the release reach the canvas even when the
            // pointer leaves it.
            _Atlas.CaptureMouse();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_Dragged == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Point p = e.GetPosition(_Atlas);
            ImageInfos father = _Dragged.FatherImage;
            // The pointer is made relative to the image, then clamped to its size. For an image at
            // X 256 that is 128 wide, a pointer at 300 gives 44, and a pointer at 500 gives 128.
            float x = (float)System.Math.Max(0, System.Math.Min(father.Width, p.X - father.Position.X));
            float y = (float)System.Math.Max(0, System.Math.Min(father.Height, p.Y - father.Position.Y));
            // The corner changes live and is redrawn at once, with nothing recorded until the
            // release.
            _Dragged.BottomRight = new Vector2f(x, y);
            RefreshControls();
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release with no drag running only frees the mouse, and an unchanged bottom-right
            // corner records nothing.
            _Atlas.ReleaseMouseCapture();
            EditableRect rect = _Dragged;
            _Dragged = null;
            if (rect == null || (rect.BottomRight.X == _DragBottomRight.X && rect.BottomRight.Y == _DragBottomRight.Y))
                return;
            Vector2f topLeftAfter = new Vector2f(rect.TopLeft), bottomRightAfter = new Vector2f(rect.BottomRight);
            // The rectangle is set back to its state at the press, and the action is then recorded
            // with the before and after corners.
            rect.TopLeft = new Vector2f(_DragTopLeft);
            rect.BottomRight = new Vector2f(_DragBottomRight);
            DockParts.Record(new ActionTransformRectangle(_DragTopLeft, topLeftAfter, _DragBottomRight, bottomRightAfter, rect));
        }
    }
}
