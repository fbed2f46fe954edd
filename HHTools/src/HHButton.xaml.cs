using System.Windows;
using System.Windows.Controls;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for HHButton.xaml
    /// </summary>
    public partial class HHButton : UserControl
    {
        /// <summary>
        /// Placeholder control. Its XAML holds only an empty grid.
        /// </summary>
        public HHButton()
        {
            InitializeComponent();
        }
    }
}
