/*
 * A WPF user control draws one editor block. The parameterless constructor always merges the
 * default block resources. The data constructor binds the given BlockData as the DataContext and
 * then merges one resource dictionary, chosen by the type of the block's base object.
 */
namespace HHTools.Editors
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using HHTools.Utils;
    using System.Windows;

    public partial class Block : UserControl
    {
        public Block()
        {
            this.InitializeComponent();
            this.Resources.MergedDictionaries.Add(new DefaultBlockResource());
        }

        /// <summary>
        /// DataContext is assigned before InitializeComponent, so bindings in the markup find Data
        /// as soon as they are created.
        /// </summary>
        public Block(BlockData data)
        {
            this.Data = data;
            base.DataContext = this.Data;
            this.InitializeComponent();
            // The tests run in this order and the first match wins, so an object that passes
            // several type checks gets the earliest one's resources; anything else gets the
            // default dictionary.
            if (this.Data.BaseObject.IsTypeOf("CNEdMetaBlock"))
            {
                this.Resources.MergedDictionaries.Add(new MetaBlockResource());
            }
            else if (this.Data.BaseObject.IsTypeOf("CNEdLayerBlock"))
            {
                this.Resources.MergedDictionaries.Add(new LayerBlockResource());
            }
            else if (this.Data.BaseObject.IsTypeOf("CActionFactoryParticleSpawnerBase"))
            {
                this.Resources.MergedDictionaries.Add(new ParticleBlockResource());
            }
            else if (this.Data.BaseObject.IsTypeOf("CEntityFactory"))
            {
                this.Resources.MergedDictionaries.Add(new EntityBlockResource());
            }
            else
            {
                this.Resources.MergedDictionaries.Add(new DefaultBlockResource());
            }
        }

        public BlockData Data { get; set; }
    }
}
