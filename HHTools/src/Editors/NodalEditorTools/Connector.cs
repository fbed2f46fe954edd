using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HHTools.Editors.NodalEditorTools
{
    /// <summary>
    /// The round handle of a block's field where links end; inputs sit on the left of the block,
    /// outputs on the right.
    /// </summary>
    public class Connector : Border
    {
        public BaseFieldData Field { get; private set; }
        public ConnectorOrientation Orientation { get; set; }

        public Connector(BaseFieldData field)
        {
            Field = field;
            Width = 10;
            Height = 10;
            CornerRadius = new CornerRadius(5);
            Background = Brushes.LightGray;
            BorderBrush = Brushes.Black;
            BorderThickness = new Thickness(1);
            Margin = new Thickness(2);
        }
    }
}
