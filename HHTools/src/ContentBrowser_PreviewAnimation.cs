/*
 * Builds a preview panel for a content browser item that shows its TextureSource image above its
 * VirtualPath text, then calls the item's ReloadThumbnailIFN.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace HHTools
{
    /// <summary>
    /// The preview dock's view of an animation: the item's thumbnail and its path.
    /// </summary>
    public class ContentBrowser_PreviewAnimation : UserControl
    {
        public ContentBrowser_PreviewAnimation(ContentBrowserItem item)
        {
            // The bindings below name no source, so they read from this item through the inherited
            // data context.
            DataContext = item;
            var name = new TextBlock();
            name.SetBinding(TextBlock.TextProperty, new Binding("VirtualPath"));
            var image = new Image();
            image.SetBinding(Image.SourceProperty, new Binding("TextureSource"));
            var panel = new DockPanel();
            DockPanel.SetDock(name, Dock.Bottom);
            panel.Children.Add(name);
            // The image is added last, so it fills the space the panel leaves above the name
            // docked at the bottom.
            panel.Children.Add(image);
            Content = panel;
            item.ReloadThumbnailIFN(false);
        }
    }
}
