/*
 * BlockData is the view model behind one node block. It holds a selection flag as a dependency
 * property that also raises a plain .NET event, plus lists of input and output link fields built
 * from the base object's fields. The constructor branches on the exact HandlerName. Meta blocks
 * get a MetaBlockData and return with the field lists left null. Layer blocks get a LayerBlockData
 * and empty lists. Every other block gets a base-class output field and its link fields split by
 * direction. The ToggleMinizedMode command cycles the minification mode and moves the owner block
 * after layout. Dispose only drops the BaseObject reference.
 */
namespace HHTools.Editors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Controls;
    using HHTools;
    using HHTools.Resources;
    using System.Windows.Markup;
    using HHTools.Utils;

    public class BlockData : DependencyObject, IDisposable
    {
        /// <summary>
        /// IsSelected defaults to false, and the change callback forwards each value change to the
        /// IsSelectedChanged event.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(BlockData), new UIPropertyMetadata(false, OnIsSelectedChanged));

        public event EventHandler IsSelectedChanged;

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so setting the same value
        /// twice raises the event once.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var block = o as BlockData;
            if (block.IsSelectedChanged != null)
                block.IsSelectedChanged(block, EventArgs.Empty);
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public OutputFieldData BaseClassField { get; private set; }
        public List<InputFieldData> InputFields { get; set; }
        public List<OutputFieldData> OutputFields { get; set; }
        public HHBaseObject BaseObject { get; private set; }
        public MetaBlockData MetaBlockData { get; private set; }
        public LayerBlockData LayerBlockData { get; private set; }

        public HHTools.Utils.DelegateCommand ToggleMinizedMode { get; set; }
        public VirtualBlock OwnerBlock { get; private set; }

        private void OnMinimizedChanged()
        {
            // The width is read before the mode changes so it can be compared with the width after
            // layout.
            double oldWidth = OwnerBlock.m_Rect.Width;

            // Cycle values
            BaseObject.MinificationMode = (HHBaseObject.EMinificationMode)( (Convert.ToInt32(BaseObject.MinificationMode) + 1) % (Convert.ToInt32(HHBaseObject.EMinificationMode.Maximized) + 1) );

            // Every input field raises a change for IsVisible, so bindings read it again under the
            // new mode.
            foreach (InputFieldData inputFieldData in InputFields)
            {
                inputFieldData.OnPropertyChanged("IsVisible");
            }

            // Layout is forced here so that the second read of m_Rect.Width below happens after
            // the visual has been re-measured.
            OwnerBlock.Visual.UpdateLayout();

            double widthDifference = OwnerBlock.m_Rect.Width - oldWidth;
            // The block moves left by the width change, which keeps its right edge fixed: X 100
            // and width 200 shrinking to 150 gives a difference of -50, so the new X is 150 and
            // the right edge stays at 300.
            if(widthDifference != 0)
            {
		        Point newPosition = new Point(OwnerBlock.m_Rect.X - widthDifference, OwnerBlock.m_Rect.Y);
		        OwnerBlock.Move(newPosition);
            }
        }

        public BlockData(HHBaseObject baseObject, VirtualBlock block)
        {
            this.OwnerBlock = block;
            this.ToggleMinizedMode = new HHTools.Utils.DelegateCommand(OnMinimizedChanged);

            this.BaseObject = baseObject;

            // These tests compare the HandlerName string exactly, whereas Block chooses its
            // resources with IsTypeOf.
            if (BaseObject.HandlerName == "CNEdMetaBlock")
            {
                this.MetaBlockData = new MetaBlockData(baseObject, block, this);
                return;
            }

            if(BaseObject.HandlerName == "CNEdLayerBlock")
            {
                this.LayerBlockData = new LayerBlockData(baseObject,block);
                this.InputFields = new List<InputFieldData>();
                this.OutputFields = new List<OutputFieldData>();
                return;
            }
            {
			    // The base class itself is shown as an output field with no underlying field,
			    // named after the handler and given Index uint.MaxValue.
			    this.BaseClassField = new OutputFieldData(null, block, BaseObject)
			    {
			        Index = uint.MaxValue,
			        FieldName = BaseObject.HandlerName,
			        FieldDescrition = BaseObject.HandlerName
			    };

			    // Link fields that are not outputs become inputs, and array fields get the
			    // ArrayInputFieldData form; link outputs fill OutputFields in field order.
			    var i = from f in BaseObject.Fields
			            where f.IsLink && !f.IsLinkOutput
			            select f;
			    this.InputFields = (from f in i
			                        select f.IsArray ? new ArrayInputFieldData(f, block, BaseObject) as InputFieldData : new InputFieldData(f, block, baseObject, null)
			    ).ToList<InputFieldData>();

			    var o = from f in BaseObject.Fields
			            where f.IsLink && f.IsLinkOutput
			            select f;
			    this.OutputFields = (from f in o
			                         select new OutputFieldData(f, block, BaseObject)).ToList<OutputFieldData>();
		    }
        }

        #region IDisposable Membres

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Disposing

        /// <summary>
        /// The flag makes repeated calls do nothing. BaseObject is cleared only when called from
        /// Dispose(), not on the disposing == false path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.m_BaseObjectDisposed)
            {
                if (disposing)
                {
                    this.BaseObject = null;
                }
                this.m_BaseObjectDisposed = true;
            }
        }
        private bool m_BaseObjectDisposed;

        #endregion Disposing
    }
}
