using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace HHTools.Editors
{
    /// <summary>
    /// Looks of the nodal editor's blocks, one per kind of object; Block merges the one that fits.
    /// Each gives "BlockBorderStyle", the style of the block's frame (orange while selected).
    /// </summary>
    public class DefaultBlockResource : ResourceDictionary
    {
        public DefaultBlockResource() { this["BlockBorderStyle"] = BlockStyle(new SolidColorBrush(Color.FromRgb(70, 70, 70))); }

        internal static Style BlockStyle(object background)
        {
            Style style = new Style(typeof(Border));
            style.Setters.Add(new Setter(Border.BackgroundProperty, background));
            style.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.Black));
            DataTrigger selected = new DataTrigger { Binding = new Binding("IsSelected"), Value = true };
            selected.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.Orange));
            style.Triggers.Add(selected);
            return style;
        }
    }

    public class MetaBlockResource : ResourceDictionary
    {
        public MetaBlockResource() { this["BlockBorderStyle"] = DefaultBlockResource.BlockStyle(new SolidColorBrush(Color.FromRgb(60, 90, 60))); }
    }

    public class ParticleBlockResource : ResourceDictionary
    {
        public ParticleBlockResource() { this["BlockBorderStyle"] = DefaultBlockResource.BlockStyle(new SolidColorBrush(Color.FromRgb(110, 70, 40))); }
    }

    public class EntityBlockResource : ResourceDictionary
    {
        public EntityBlockResource() { this["BlockBorderStyle"] = DefaultBlockResource.BlockStyle(new SolidColorBrush(Color.FromRgb(40, 70, 110))); }
    }

    /// <summary>A layer block is a frame in the layer's colour around its blocks.</summary>
    public class LayerBlockResource : ResourceDictionary
    {
        public LayerBlockResource()
        {
            Style style = DefaultBlockResource.BlockStyle(new Binding("LayerBlockData.Color"));
            style.Setters.Add(new Setter(FrameworkElement.WidthProperty, new Binding("OwnerBlock.Bounds.Width")));
            style.Setters.Add(new Setter(FrameworkElement.HeightProperty, new Binding("OwnerBlock.Bounds.Height")));
            this["BlockBorderStyle"] = style;
        }
    }
}
