using System.Windows;
using System.Windows.Controls;

namespace HHTools
{
    public partial class PropertyGrid : DockPanel
    {
    }
}
