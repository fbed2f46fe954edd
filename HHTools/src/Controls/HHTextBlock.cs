/*
 * Derives from TextBlock and adds no members; its constructor is empty.
 */
using System.Windows.Controls;

namespace HHTools.Controls
{
    internal class HHTextBlock : TextBlock
    {
        public HHTextBlock()
        {
        }
    }
}
