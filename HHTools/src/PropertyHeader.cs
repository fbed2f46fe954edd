using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace HHTools
{
    /// <summary>
    /// The category row of a PropertyGrid: its toggle collapses or expands SubFields, the rows of
    /// that category.
    /// </summary>
    public class PropertyHeader : PropertyItem
    {
        public List<PropertyItem> SubFields { get; set; }

        public PropertyHeader(string category)
        {
            Category = category;
            DisplayName = category;
        }

        /// <summary>
        /// The header shows only while one of its rows is meant to be visible.
        /// </summary>
        public void Refresh()
        {
            Visibility = SubFields.Any(f => f.Visible) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
