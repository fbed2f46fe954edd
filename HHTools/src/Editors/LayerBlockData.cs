/*
 * LayerBlockData keeps a layer block's rectangle enclosing its sub-blocks. The constructor
 * collects the SubBlocks entries that already exist in the editor's m_Blocks, subscribes to their
 * BoundsChanged events, and computes the bounds once; any later child change recomputes them.
 * Color turns the layer's four-float Color vector into a brush.
 */
namespace HHTools.Editors
{
    using HHTools.Resources;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using HHTools.Utils;

    public class LayerBlockData : DependencyObject
    {
        List<VirtualBlock> Childs = new List<VirtualBlock>();
        HHBaseObject BaseObjectLayer;

        public VirtualBlock BlockLayer { get; set; }

        /// <summary>
        /// Each float is scaled by 255 and converted with rounding, so 0.5 becomes 128 and a value
        /// above 1 makes Convert.ToByte throw. FromArgb takes alpha first, so element 0 becomes
        /// alpha and elements 1 to 3 become red, green and blue.
        /// </summary>
        public SolidColorBrush Color { get { HHBaseObjectVector<float> color = BaseObjectLayer["Color"].Value as HHBaseObjectVector<float>; return new SolidColorBrush(System.Windows.Media.Color.FromArgb( Convert.ToByte( color[0] * 255), Convert.ToByte(color[1] * 255), Convert.ToByte(color[2] * 255), Convert.ToByte(color[3] * 255))); } }

        public LayerBlockData(HHBaseObject baseObject, VirtualBlock block)
        {
            this.BaseObjectLayer = baseObject;
            this.BlockLayer = block;

            NodalEditor nodalEditor = this.BlockLayer.m_Editor;
            HHBaseObjectArrayLink subBlocksArray = this.BaseObjectLayer["SubBlocks"].Value;
            // Sub-blocks that are not yet in m_Blocks are skipped and never tracked, so they play
            // no part in the bounds.
            foreach(HHBaseObjectLink subBlockLink in subBlocksArray)
            {
                if(nodalEditor.m_Blocks.ContainsKey(subBlockLink.BaseObject))
                {
                    VirtualBlock subBlock = nodalEditor.m_Blocks[subBlockLink.BaseObject];

                    subBlock.BoundsChanged += OnChildBoundsChanged;
                    Childs.Add(subBlock);
                }
            }

            BuildBounds();
        }

        /// <summary>
        /// The first child sets the area, so the default empty Rect at the origin is never part of
        /// the union. With no children the area stays (0,0,0,0) and the padding turns it into
        /// (-20,-40,40,60).
        /// </summary>
        private void BuildBounds()
        {
            bool first = true;
            Rect area = new Rect();
            foreach (VirtualBlock child in Childs)
            {
                if (first)
                {
                    area = child.m_Rect;
                    first = false;
                }
                else
                {
                    area.Union(child.m_Rect);
                }
            }

            // The padding adds 20 on the left and right, 40 above and 20 below.
            area.X -= 20;
            area.Y -= 40;
            area.Width += 40;
            area.Height += 60;

            BlockLayer.m_Rect = area;
            if (BlockLayer.Visual != null)
            {
                Canvas.SetLeft(BlockLayer.Visual, BlockLayer.m_Rect.Left);
                Canvas.SetTop(BlockLayer.Visual, BlockLayer.m_Rect.Top);
                // A z-index of -200 keeps the layer drawn behind blocks with a higher z-index.
                Panel.SetZIndex(BlockLayer.Visual, -200);
            }
            BlockLayer.OnPropertyChanged("Bounds");
        }

        void OnChildBoundsChanged(object sender, EventArgs e)
        {
            BuildBounds();
        }

    }
}
